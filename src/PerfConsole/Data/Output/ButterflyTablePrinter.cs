/*
 * Renders a butterfly view for the console: for each function passed to Add, a title followed by
 * up to three sub-tables (its callers, the function's own row and its callees). Each sub-table is
 * built by a separate FunctionTablePrinter and appended as a whole to this printer's colored list.
 */
using PerfConsole.Data.Types;
using PerfConsole.Settings;
using PerfConsole.Shared;
using System;

namespace PerfConsole.Data.Output
{
    public class ButterflyTablePrinter : ConsoleTablePrinter<Butterfly>
    {
        public ButterflyTablePrinter(string name)
            : base(name, PublicSettings.ShowCounts)
        {
            // No columns are set up here, so the list is created directly and marked colored so
            // that AddTitle pushes colored text into it.
            sl = new ColoredStringList();
            haveColoredString = true;
        }

        public override void Add(Butterfly b)
        {
            // Each sub-table gets a header but no title, and takes ShowCounts from the settings
            // just as this printer does.
            FunctionTablePrinter outer = new FunctionTablePrinter("Funtion Name", false);
            FunctionTablePrinter callees = new FunctionTablePrinter("Callee Name", false);
            FunctionTablePrinter callers = new FunctionTablePrinter("Caller Name", false);
            if (this.ShowCounts)
                outer.AddInternal(b.ExclusiveSamples, b.InclusiveSamples,
                    (b.ExclusivePercentage / 100F),
                    (b.InclusivePercentage / 100F), b.Name, b.ModuleName);
            else
                outer.AddInternal((b.ExclusivePercentage / 100F),
                (b.InclusivePercentage / 100F), b.Name, b.ModuleName);

            foreach (Function f in b.Callees)
            {
                callees.Add(f);
            }
            foreach (Function f in b.Callers)
            {
                callers.Add(f);
            }
            AddTitle("Butterfly for: " + b.Name);
            // Callers go above the function row and callees below it; an empty side is left out
            // rather than printed as a bare header.
            if (b.Callers.Count > 0)
                sl.Add(callers.PrintTable());
            sl.Add(outer.PrintTable());
            if (b.Callees.Count > 0)
                sl.Add(callees.PrintTable());
            sl.Add(Environment.NewLine);
        }
    }
}
