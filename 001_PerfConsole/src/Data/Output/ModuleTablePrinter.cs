using PerfConsole.Data.Types;
using PerfConsole.Settings;
using System;
using System.Collections.Generic;

namespace PerfConsole.Data.Output
{
    /// <summary>
    /// Console module table. The name column has no width, so long names are never cut.
    /// </summary>
    public class ModuleTablePrinter : ConsoleTablePrinter<Module>
    {
        const ConsoleColor COLOR_ModuleName = ConsoleColor.Green;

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

            columns.Add(new Column(typeof(string), "Module Name"));

            AddColumns(columns.ToArray(), true);
            AddTitle(name);
            sl.Add("");
            AddHeader();
        }

        /// <summary>
        /// There is no module-name column, so each row has only two or four values, plus the name.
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
