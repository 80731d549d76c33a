/*
 * HTML version of the butterfly view. The constructor opens one outer table. Each Add then builds
 * three FunctionTablePrinterHtml tables (callers, the function's own row and callees), closes
 * them, and nests each inside a row of the outer table.
 */
using System;
using PerfConsole.Data.Types;
using PerfConsole.Settings;
using PerfConsole.Shared;

namespace PerfConsole.Data.Output.Html
{
    public class ButterflyTablePrinterHtml : ConsoleTablePrinterHtml<Butterfly>
    {
        public ButterflyTablePrinterHtml(PerfData data, FormCommandCollection commands, bool showCounts)
            : base(data, commands, showCounts)
        {
            if (this.UseCommands)
            {
                // The index stored here makes the function's own row link to butterfly commands;
                // caller and callee rows link to the function commands registered by their own
                // printers.
                idxCommandList = commands.AddCommandList(StandardCommands.GetButterflyCommands());
            }
            sl = new StringList();
            haveColoredString = true;
            this.StartTable();
            if (PublicSettings.ShowCommand)
            {
                AddTitle(CleanText(data.Commands.ToString()));
            }
        }

        public override void Add(Butterfly b)
        {
            // A non-built-in title makes the given text the name column's header, with unsortable
            // columns; each of these constructors registers its own command lists when its
            // UseCommands holds, so every Add can add three more.
            FunctionTablePrinterHtml outer = new FunctionTablePrinterHtml(data,
                                commands, "Function Name", false, false, ShowCounts);
            FunctionTablePrinterHtml callees = new FunctionTablePrinterHtml(data,
                                commands, "Callee Name", false, false, ShowCounts);
            FunctionTablePrinterHtml callers = new FunctionTablePrinterHtml(data,
                                commands, "Caller Name", false, false, ShowCounts);
            if (this.ShowCounts)
                outer.AddInternal(b.ExclusiveSamples, b.InclusiveSamples,
                    (b.ExclusivePercentage / 100F),
                    (b.InclusivePercentage / 100F),
                    MakeAnchorSig(b, b.Name, idxCommandList), CleanText(b.ModuleName));
            else
                outer.AddInternal((b.ExclusivePercentage / 100F),
                (b.InclusivePercentage / 100F),
                    MakeAnchorSig(b, b.Name, idxCommandList), CleanText(b.ModuleName));

            // Each sub-table is closed before its list is embedded.
            outer.EndTable();
            foreach (Function f in b.Callees)
            {
                callees.Add(f);
            }
            callees.EndTable();
            foreach (Function f in b.Callers)
            {
                callers.Add(f);
            }
            callers.EndTable();
            AddTitle2("Butterfly for: " + CleanTextSeparateSig(b.Name));
            // Each sub-table is wrapped in a table row and cell so it sits inside the outer table;
            // an empty side is skipped.
            if (b.Callers.Count > 0)
            {
                sl.Add("<tr><td>");
                sl.Add(callers.PrintTable());
                sl.Add("</td></tr>");
            }
            sl.Add("<tr><td>");
            sl.Add(outer.PrintTable());
            sl.Add("</td></tr>");
            if (b.Callees.Count > 0)
            {
                sl.Add("<tr><td>");
                sl.Add(callees.PrintTable());
                sl.Add("</td></tr>");
            }
            sl.Add(Environment.NewLine);
        }
    }
}
