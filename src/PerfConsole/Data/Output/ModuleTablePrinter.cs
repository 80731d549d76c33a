/*
 * Console table of modules: optional count columns, exclusive and inclusive percentages, and the
 * module name printed in green, with the title, a blank line and the header first.
 */
using PerfConsole.Data.Types;
using PerfConsole.Settings;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PerfConsole.Data.Output
{
    public class ModuleTablePrinter : ConsoleTablePrinter<Module>
    {
        // Module name color
        private const ColorHolder.Color COLOR_ModuleName = ColorHolder.Color.Green;

        public ModuleTablePrinter(string name)
            : base(name, PublicSettings.ShowCounts)
        {
            List<Column> columns = new List<Column>();
            if (this.ShowCounts)
            {
                columns.Add(new Column(typeof(long), "Exclusive Count", 10));
                columns.Add(new Column(typeof(long), "Inclusive Count", 10));
            }
            columns.Add(new Column(typeof(float), "Exclusive", 10, true));
            columns.Add(new Column(typeof(float), "Inclusive", 10, true));
            ColorHolder.Color[] colors = { COLOR_ModuleName };
            // The pattern captures the whole name in one group, so it prints in the single color;
            // the column is unlimited, so names are never cut or padded.
            columns.Add(new ColorColumn("Module Name", new Regex("^(.*)"), colors));

            // Trimming is on, but only fixed-width string columns are cut and none exist here;
            // header names longer than 10, such as "Exclusive Count", are still cut to the width.
            AddColumns(columns.ToArray(), true);
            AddTitle(name);
            sl.Add("");
            AddHeader();
        }

        /// <summary>
        /// There is no module-name column, so each row has only two or four values, plus the name.
        /// Percentages are stored as 0..100 but passed as fractions, e.g. 42.5 becomes 0.425.
        /// </summary>
        public override void Add(Module m)
        {
            if (this.ShowCounts)
                this.AddInternal(m.ExclusiveSamples, m.InclusiveSamples,
                (m.ExclusivePercentage/ 100F),
                (m.InclusivePercentage / 100F), m.Name);
            else
                this.AddInternal((m.ExclusivePercentage / 100F),
                (m.InclusivePercentage / 100F), m.Name);
        }
    }
}
