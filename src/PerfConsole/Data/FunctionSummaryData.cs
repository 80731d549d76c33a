/*
 * Function-level summary list built on BaseProfileDataList with Function entries. It supplies an
 * empty clone that keeps name and command stack, a comparer for each SortField, and console and
 * HTML printers. Sorting, searching, trimming and printing all run through the base class using
 * these pieces.
 */
using System;
using System.Collections.Generic;
using PerfConsole.Data.Output;
using PerfConsole.Data.Output.Html;
using PerfConsole.Data.Types;
using PerfConsole.Settings;

namespace PerfConsole.Data
{

	public sealed class FunctionSummaryData : BaseProfileDataList<Function, FunctionTablePrinter, FunctionTablePrinterHtml>
	{
		/// Various color constants
		private const ColorHolder.Color COLOR_Signature = ColorHolder.Color.Yellow;
		private const ColorHolder.Color COLOR_FunctionName = ColorHolder.Color.Green;

		///////////////////////////////////////////////////////

		public FunctionSummaryData(string name)
			: base(name)
		{
		}

		///////////////////////////////////////////////////////

		public override PerfData CloneEmpty()
		{
			// Only the name and command stack are copied; entries are left out, and Clone adds
			// them afterwards.
			FunctionSummaryData fs = new FunctionSummaryData(this.Name);
			fs.CloneInternal(this);
			return fs;
		}

		protected override FunctionTablePrinterHtml GetHtmlTablePrinter(FormCommandCollection commands)
		{
			// PublicSettings.ShowCounts is read on each call, so each HTML output follows the
			// setting at that moment.
			return new FunctionTablePrinterHtml(this, commands, PublicSettings.ShowCounts);
		}

		///////////////////////////////////////////////////////

		protected override IComparer<Function> GetComparer(SortField field, SortDirection direction)
		{
			// Every SortField value is handled here. AddressSort takes no direction, so ascending
			// and descending address sorts give the same order.
			switch (field)
			{
				case SortField.Name:
					return new Function.NameSort(direction);
				case SortField.Address:
					return new Function.AddressSort();
				case SortField.ExclusivePercentage:
					return new Function.ExclusiveSort(direction);
				case SortField.InclusivePercentage:
					return new Function.InclusiveSort(direction);
				default:
					// Only reachable with a SortField value outside the declared enum members.
					throw new ArgumentException("Sort order: " + field + " is not supported on this type");
			}
		}

		protected override FunctionTablePrinter GetTablePrinter()
		{
			return new FunctionTablePrinter("Function Name");
		}
	}
}
