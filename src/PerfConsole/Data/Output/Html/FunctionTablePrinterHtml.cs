/*
 * HTML table of functions with optional count columns, exclusive and inclusive percentages, the
 * function name as a command link, and the module name. Headers can be sort links built from
 * sorting commands registered in the shared command collection. A caller can replace the name
 * column's header with its own title, as the butterfly view does for its caller and callee tables.
 */
using System.Collections.Generic;
using PerfConsole.Data.Types;
using PerfConsole.Settings;
using PerfConsole.Shared;

namespace PerfConsole.Data.Output.Html
{
    public class FunctionTablePrinterHtml : ConsoleTablePrinterHtml<Function>
    {
        const ColorHolder.Color COLOR_Signature = ColorHolder.Color.Yellow;
        const ColorHolder.Color COLOR_FunctionName = ColorHolder.Color.Green;

        /// <summary>
        /// Public form: the built-in "Function name" header, sortable headers and the command-stack
        /// title.
        /// </summary>
        public FunctionTablePrinterHtml(PerfData data, FormCommandCollection commands,
            bool showCounts)
            : this(data, commands, "", true, true, showCounts)
        {
        }

        internal FunctionTablePrinterHtml(PerfData data, FormCommandCollection commands,
            string title, bool useBuiltInTitle, bool sortableColumns, bool showCounts)
            : base(data, commands, showCounts)
        {
            // Stays 0 if header commands are off, and the sort anchors are then built with index
            // 0.
            short cmdId = 0;
            if (this.UseCommands)
            {
                if (UseHeaderCommands)
                {
                    cmdId = this.commands.AddCommandList(StandardCommands.GetSortingCommands(data));
                }
                // MakeAnchorSig uses this index for every row's name link.
                idxCommandList = this.commands.AddCommandList(StandardCommands.GetFunctionCommands());
            }
            List<Column> columns = new List<Column>();
            if (this.ShowCounts)
            {
                columns.Add(new Column(typeof(long), "Exclusive Count", 100));
                columns.Add(new Column(typeof(long), "Inclusive Count", 100));
            }
            if (sortableColumns)
            {
                columns.Add(new Column(typeof(float), MakeSortAnchor(PerfData.SortField.ExclusivePercentage,
                    "Exclusive", cmdId), 100, true));
                columns.Add(new Column(typeof(float), MakeSortAnchor(PerfData.SortField.InclusivePercentage,
                    "Inclusive", cmdId), 100, true));

                string niceTitle = "Function name";
                // A caller's title replaces the header only when the built-in one is not wanted.
                if (!useBuiltInTitle)
                {
                    niceTitle = title;
                }
                columns.Add(new Column(typeof(string), MakeSortAnchor(PerfData.SortField.Name,
                    niceTitle, cmdId)));
            }
            else
            {
                columns.Add(new Column(typeof(float), "Exclusive", 100, true));
                columns.Add(new Column(typeof(float), "Inclusive", 100, true));

                string niceTitle = "Function name";
                if (!useBuiltInTitle)
                {
                    niceTitle = title;
                }
                columns.Add(new Column(typeof(string), niceTitle));
            }
            // The module name is the only fixed-width text column; the name column is unlimited.
            columns.Add(new Column(typeof(string), "Module Name", 200));
           
            AddColumns(columns.ToArray(), true);

            this.StartTable();

            // The command title appears only with the built-in title, so embedded butterfly tables
            // get none.
            if (useBuiltInTitle && PublicSettings.ShowCommand)
            {
                AddTitle(CleanText(data.Commands.ToString()));
            }

            sl.Add("");
            AddHeader();
        }

        public override void Add(Function f)
        {
            // Percentages are passed as fractions for the percentage columns; the name goes
            // through MakeAnchorSig with this printer's function commands.
            if (this.ShowCounts)
                this.AddInternal(f.ExclusiveSamples, f.InclusiveSamples,
                    (f.ExclusivePercentage / 100F),
                    (f.InclusivePercentage / 100F), MakeAnchorSig(f, f.Name, idxCommandList),
                    CleanText(f.ModuleName));
            else
                this.AddInternal((f.ExclusivePercentage / 100F),
                (f.InclusivePercentage / 100F), MakeAnchorSig(f, f.Name, idxCommandList),
                CleanText(f.ModuleName));
        }
    }
}
