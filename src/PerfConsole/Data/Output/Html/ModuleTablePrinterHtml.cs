/*
 * HTML table of modules with optional count columns, the percentages, and the module name. All
 * three header cells are sort links, and each module name links to the module commands. It has no
 * separate module column, so rows carry three or five values.
 */
using System;
using System.Collections.Generic;
using PerfConsole.Data.Types;
using PerfConsole.Settings;
using PerfConsole.Shared;

namespace PerfConsole.Data.Output.Html
{
    public class ModuleTablePrinterHtml : ConsoleTablePrinterHtml<Module>
    {
        const ConsoleColor COLOR_ModuleName = ConsoleColor.Green;

        public ModuleTablePrinterHtml(PerfData data, FormCommandCollection commands, bool showCounts)
            : base(data, commands, showCounts)
        {
            // Stays 0 when header commands are off, and the sort anchors then use index 0.
            short cmdId = 0;
            if (this.UseCommands)
            {
                if (UseHeaderCommands)
                {
                    cmdId = this.commands.AddCommandList(StandardCommands.GetSortingCommands(data));
                }
                idxCommandList = this.commands.AddCommandList(StandardCommands.GetModuleCommands());
            }
            List<Column> columns = new List<Column>();
            if (this.ShowCounts)
            {
                columns.Add(new Column(typeof(long), "Exclusive Count", 100));
                columns.Add(new Column(typeof(long), "Inclusive Count", 100));
            }
            columns.Add(new Column(typeof(float), MakeSortAnchor(PerfData.SortField.ExclusivePercentage,
                "Exclusive", cmdId), 100, true));
            columns.Add(new Column(typeof(float), MakeSortAnchor(PerfData.SortField.InclusivePercentage,
                "Inclusive", cmdId), 100, true));

            // The name column has no width limit.
            columns.Add(new Column(typeof(string), MakeSortAnchor(PerfData.SortField.Name,
                "Module Name", cmdId)));

            AddColumns(columns.ToArray(), true);

            this.StartTable();

            if (PublicSettings.ShowCommand)
            {
                AddTitle(CleanText(data.Commands.ToString()));
            }
            sl.Add("");
            AddHeader();
        }

        public override void Add(Module m)
        {
            // The name link comes from MakeAnchor, using the module command list registered in the
            // constructor.
            if (this.ShowCounts)
                this.AddInternal(m.ExclusiveSamples, m.InclusiveSamples,
                (m.ExclusivePercentage / 100F),
                (m.InclusivePercentage / 100F), MakeAnchor(m, m.Name, idxCommandList));
            else
                this.AddInternal((m.ExclusivePercentage / 100F),
                (m.InclusivePercentage / 100F), MakeAnchor(m, m.Name, idxCommandList));
        }
    }
}
