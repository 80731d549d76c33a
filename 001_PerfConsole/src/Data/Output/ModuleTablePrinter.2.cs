using System.Collections.Generic;
using PerfConsole.Data.Types;
using System.Text.RegularExpressions;
using PerfConsole.Settings;

namespace PerfConsole.Data.Output
{
    public class ModuleTablePrinter : ConsoleTablePrinter<Module>
    {
		// Module name color
        private const ColorHolder.Color COLOR_ModuleName = ColorHolder.Color.Green;

		///////////////////////////////////////////////////////

        public ModuleTablePrinter(string name)
			: base(name, PublicSettings.ShowCounts)
		{
			// Column order must match the argument order passed to AddInternal in Add, so counts
			// come first only when ShowCounts is set.
			List<Column> columns = new List<Column>();

			// build the column list
			if (ShowCounts)
			{
				columns.Add(new Column(typeof(long), "Exc Count", 10));
				columns.Add(new Column(typeof(long), "Inc Count", 10));
			}
			// The percentage columns get the extra true flag; the count columns do not.
			columns.Add(new Column(typeof(float), "Exclusive", 10, true));
			columns.Add(new Column(typeof(float), "Inclusive", 10, true));
			ColorHolder.Color[] colors = { COLOR_ModuleName };
			columns.Add(new ColorColumn("Module Name", 40, new Regex("^(.*)"), colors));
			AddColumns(columns.ToArray(), true);

			// build the title list
			AddTitle("Module List");
			// Blank line between the title and the header row.
			sl.Add("");

			// add the headings
			AddHeader();
		}

		public override void Add(Module m)
		{
			// Percentages are stored as 0..100 but passed as fractions, e.g. 42.5 becomes 0.425.
			if (ShowCounts)
				AddInternal(m.ExclusiveSamples, m.InclusiveSamples, m.ExclusivePercentage/100.0f, m.InclusivePercentage/100.0f, m.Name);
			else
				AddInternal(m.ExclusivePercentage/100.0f, m.InclusivePercentage/100.0f, m.Name);
		}
    }
}
