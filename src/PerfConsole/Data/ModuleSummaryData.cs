/*
 * Module-level summary list built on BaseProfileDataList with Module entries. It supplies the
 * empty clone, the comparers, and console and HTML printers; sorting, searching, trimming and
 * printing come from the base class.
 */
using System;
using System.Collections.Generic;
using PerfConsole.Data.Types;
using PerfConsole.Data.Output;
using PerfConsole.Data.Output.Html;
using PerfConsole.Settings;

namespace PerfConsole.Data
{
    public sealed class ModuleSummaryData : BaseProfileDataList<Module, ModuleTablePrinter, ModuleTablePrinterHtml>
    {
		public ModuleSummaryData(string name)
			: base(name)
		{
		}

		public override PerfData CloneEmpty()
		{
			// Copies name and command stack but no entries; Clone adds the entries afterwards.
			ModuleSummaryData ms = new ModuleSummaryData(Name);
			ms.CloneInternal(this);
			return ms;
		}

		///////////////////////////////////////////////////////

		protected override ModuleTablePrinter GetTablePrinter()
		{
			return new ModuleTablePrinter("Module Name");
		}

		protected override IComparer<Module> GetComparer(SortField field, SortDirection direction)
		{
			// There is no Address case, so Sort(SortField.Address) on module data throws
			// ArgumentException.
			switch (field)
			{
				case SortField.Name:
					return new Module.NameSort(direction);
				case SortField.ExclusivePercentage:
					return new Module.ExclusiveSort(direction);
				case SortField.InclusivePercentage:
					return new Module.InclusiveSort(direction);
				default:
					throw new ArgumentException("Sort order: " + field + " is not supported on this type");
			}
		}
		protected override ModuleTablePrinterHtml GetHtmlTablePrinter(FormCommandCollection commands)
		{
			// ShowCounts is read at each call, as in the function summary.
			return new ModuleTablePrinterHtml(this, commands, PublicSettings.ShowCounts);
		}
	}
}
