/*
 * Prints a call tree as a console table, one row per entry, with the function name indented by the
 * entry's depth. Entries must arrive in depth-first order. Two arrays hold, for each depth level,
 * whether a vertical bar is still owed and how many children at that level are yet to come. Add
 * updates them before it builds each row's padding.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PerfConsole.Data.Types;
using PerfConsole.Settings;

namespace PerfConsole.Data.Output
{
    public class CallTreeTablePrinter : ConsoleTablePrinter<CallTreeEntry>
    {
        const ColorHolder.Color COLOR_Signature = ColorHolder.Color.Yellow;
        const ColorHolder.Color COLOR_FunctionName = ColorHolder.Color.Green;

        /// <summary>
        /// Both arrays are indexed by depth: a level's flag stays set while children of the entry
        /// above it remain to be added, and its count says how many remain.
        /// </summary>
        int[] dropListCount;
        bool[] dropList;

        public CallTreeTablePrinter(string name, int maxDepth) : base(name, PublicSettings.ShowCounts)
        {
            List<Column> columns = new List<Column>();
            if (this.ShowCounts)
            {
                columns.Add(new Column(typeof(long), "Exc Count", 10));
                columns.Add(new Column(typeof(long), "Inc Count", 10));
            }
            columns.Add(new Column(typeof(float), "Exclusive", 10, true));
            columns.Add(new Column(typeof(float), "Inclusive", 10, true));
            ColorHolder.Color[] colors = { ColorHolder.Color.Green, ColorHolder.Color.Yellow };
            // Splits each name at its first '(' into a green part and a yellow signature; the
            // padding prepended in Add contains no '(', so it falls in the green part.
            columns.Add(new ColorColumn("Function Name", 100, new Regex(@"^([^\(]*)(.*)"), colors));
            columns.Add(new Column(typeof(string), "Module Name", 15));
            AddColumns(columns.ToArray(), true);
            AddTitle(name);
            sl.Add("");
            AddHeader();
            // maxDepth must exceed the depth of any entry that has children, since Add writes at
            // index depth + 1.
            dropList = new bool[maxDepth];
            dropListCount = new int[maxDepth];
        }

        /// <summary>
        /// Two characters per level above the entry: for depth 3 with dl = {false, true, false} the
        /// result is "  |   ".
        /// </summary>
        string CreatePadding(bool[] dl, int depth)
        {
            string padding = "";
            for (int i = 0; i < depth; i++)
            {
                if (dl[i])
                    padding += "| ";
                else
                    padding += "  ";
            }
            return padding;
        }

        public override void Add(CallTreeEntry cte)
        {
            int depth = cte.Depth;

            if (PublicSettings.CallTreeLines)
            {
                // if it's a lines output, do the visual duby thing
                if ((dropList[depth]) && (dropListCount[depth] > 0))
                {
                    // Each entry uses up one of the pending siblings at its own level.
                    dropListCount[depth]--;
                }

                if (cte.HasChildren)
                {
                    dropList[depth + 1] = true;
                    dropListCount[depth + 1] = cte.Children.Count;
                }

                // The last sibling clears its level, so its descendants get blank space there
                // instead of a bar; a root with children A and B gives A's children "  | " and B's
                // children "    ", provided Children.Count matches the children actually passed to
                // Add.
                if ((dropList[depth]) && (dropListCount[depth] == 0))
                {
                    dropList[depth] = false;
                }
            }
            // With CallTreeLines off the flags all stay false and padding is plain spaces; padding
            // is prepended to the name, so it counts toward the 100-character cut of the name
            // column.
            string padding = CreatePadding(dropList, depth);

            if (this.ShowCounts)
                this.AddInternal(cte.ExclusiveSamples, cte.InclusiveSamples,
                    (cte.ExclusivePercentage / 100F),
                    (cte.InclusivePercentage / 100F), padding + cte.Name, cte.ModuleName);
            else
                this.AddInternal((cte.ExclusivePercentage / 100F),
                (cte.InclusivePercentage / 100F), padding + cte.Name, cte.ModuleName);

            // A dashed separator follows each leaf; its name cell carries only the padding, so the
            // indentation continues through it.
            if (PublicSettings.CallTreeSeparators && !cte.HasChildren)
            {
                if (this.ShowCounts)
                    this.AddInternal(new string('-', 10), new string('-', 10), new string('-', 10), new string('-', 10), padding, new string('-', 15));
                else
                    this.AddInternal(new string('-', 10), new string('-', 10), padding, new string('-', 15));
            }
        }
    }
}
