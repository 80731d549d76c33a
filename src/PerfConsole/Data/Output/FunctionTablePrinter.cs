/*
 * Console table of functions with these columns: sample counts when ShowCounts is set, exclusive
 * and inclusive percentages, the function name, and the module name. The name is green up to its
 * first '(' and yellow for the signature. The public constructor always prints a title; the
 * internal one, used for butterfly sub-tables, can leave it out.
 */
using PerfConsole.Data.Types;
using PerfConsole.Settings;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PerfConsole.Data.Output
{
    public class FunctionTablePrinter : ConsoleTablePrinter<Function>
    {
        const ColorHolder.Color COLOR_Signature = ColorHolder.Color.Yellow;
        const ColorHolder.Color COLOR_FunctionName = ColorHolder.Color.Green;

        public FunctionTablePrinter(string name)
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
            ColorHolder.Color[] colors = { COLOR_FunctionName, COLOR_Signature };
            Regex regex = new Regex(@"^([^\(]*)(.*)");
            columns.Add(new ColorColumn("Function Name", 100, regex, colors));
            columns.Add(new Column(typeof(string), "Module Name", 15));

            AddColumns(columns.ToArray(), true);
            AddTitle(name);
            // Blank line between the title and the header.
            sl.Add("");
            AddHeader();
        }

        /// <summary>
        /// Same columns as the public constructor; only the title is optional.
        /// </summary>
        internal FunctionTablePrinter(string name, bool generateTitle)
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
            ColorHolder.Color[] colors = { COLOR_FunctionName, COLOR_Signature };
            Regex regex = new Regex(@"^([^\(]*)(.*)");
            columns.Add(new ColorColumn("Function Name", 100, regex, colors));
            columns.Add(new Column(typeof(string), "Module Name", 15));

            AddColumns(columns.ToArray(), true);
            if (generateTitle)
            {
                AddTitle(name);
            }
            sl.Add("");
            AddHeader();
        }

        public override void Add(Function f)
        {
            // Percentages are divided by 100 to suit the 'p' format of the two percentage columns,
            // so 12.5 prints as 12.50 percent; values go in column order, with counts first only
            // when the count columns exist.
            if (this.ShowCounts)
                this.AddInternal(f.ExclusiveSamples, f.InclusiveSamples,
                    (f.ExclusivePercentage / 100F),
                    (f.InclusivePercentage / 100F), f.Name, f.ModuleName);
            else
                this.AddInternal((f.ExclusivePercentage / 100F),
                (f.InclusivePercentage / 100F), f.Name, f.ModuleName);
        }
    }
}
