/*
 * HTML call tree with one row per entry; each name sits in a small nested table whose first cell
 * draws the indentation. Optional Shallower and Deeper links reissue the current command stack
 * with a changed trim percentage or callee depth. These link commands come from a clone of the
 * stack that carries a placeholder argument. A delegate fills in the new value, computed from one
 * captured from the current stack. Rows are built with the same depth-first drop-list scheme as
 * the console call tree.
 */
using System;
using System.Collections.Generic;
using PerfConsole.Data.Types;
using PerfConsole.Settings;
using PerfConsole.Shared;
using System.Text;

namespace PerfConsole.Data.Output.Html
{
    public class CallTreeTablePrinterHtml : ConsoleTablePrinterHtml<CallTreeEntry>
    {
		/// <summary>
		/// For each depth level: whether a bar is still owed, and how many children there remain to
		/// be added.
		/// </summary>
		int[] dropListCount;
		bool[] dropList;

		/// <summary>
		/// Returns a copy of the command stack whose trim percentage is the placeholder
		/// "%%percent%%", and gives the current percentage in f.
		/// </summary>
		static CommandStack GetTrimCommandStack(CallTreeData data, out float f)
		{
            // Cloning leaves data.Commands unchanged.
            CommandStack cs = data.Commands.Clone() as CommandStack;
            if (cs.Peek().Name.Equals("trim"))
            {
                // The argument array is cloned too, so the original command keeps its value.
                object[] args = cs.Peek().Arguments.Clone() as object[];
                // The percentage is argument 2 when that is a float, otherwise argument 3, which
                // must then be a float.
                if (args[2] is float)
                {
                    f = (float)args[2];
                    args[2] = "%%percent%%";
                }
                else
                {
                    f = (float)args[3];
                    args[3] = "%%percent%%";
                }
                cs.ReplaceArguments(0, args);
            }
            else
            {
                // With no trim command on top, a new one is pushed and the starting percentage is
                // estimated from the root's first child.
                cs.Push("trim", PerfData.TrimField.InclusivePercentage, PerfData.TrimCutoff.GreaterThan, "%%percent%%");
                if (data.Root.HasChildren)
                {
                    float beneath = data.Root.Children[0].InclusivePercentage;
                    // E.g. a first child at 24 percent gives f = 6 and one at 60 gives 10; with no
                    // children f is 10.
                    if (beneath > 40)
                        f = 10;
                    else
                        f = beneath / 4;
                }
                else
                    f = 10;
            }
			return cs;
		}

        /// <summary>
        /// Returns a copy of the stack with the callee command's argument 2 set to "%%depth%%", and
        /// gives the callee's last argument in depth.
        /// </summary>
        static CommandStack GetCalleeCommandStack(CallTreeData data, out int depth)
        {
            CommandStack cs = data.Commands.Clone() as CommandStack;
            int idx = cs.Find("callee");
            object[] args = cs.Peek(idx).Arguments.Clone() as object[];
            // A callee with two arguments gets -1 appended as a third, so {a, b} becomes {a, b,
            // -1} and depth is -1.
            if (args.Length < 3)
            {
                object[] ca = args;
                args = new object[ca.Length + 1];
                Array.Copy(ca, args, ca.Length);
                args[args.Length - 1] = -1;
            }
            // The last argument must be a boxed int.
            depth = (int)args[args.Length - 1];
            args[2] = "%%depth%%";
            cs.ReplaceArguments(idx, args);
            return cs;
        }

        /// <summary>
        /// True when Find gives callee a greater index than trim; the links then change the callee
        /// depth instead of the trim percentage.
        /// </summary>
        static bool UseCalleeDepth(CallTreeData data)
        {
            if (data.Commands.Find("callee") > data.Commands.Find("trim"))
                return true;
            return false;
        }

        static FormCommandCollection.CommandList GetShallowerCommand(CallTreeData data)
		{
			FormCommandCollection.CommandList l = new FormCommandCollection.CommandList();
            FormCommand<string> fc;
            if (!UseCalleeDepth(data))
            {
                float f;
                fc = new FormCommand<string>("Shallower",
                    GetTrimCommandStack(data, out f).ToString());
                fc.AddReplacement("%%percent%%", delegate(PerfData dataObject, string item)
                {
                    // Doubles the percentage up to a cap of 100, so 6 becomes 12 and 60 becomes
                    // 100; the cast to object lets the branches be float and int.
                    return f < 50 ? (object)(f * 2) : 100;
                });

            }
            else
            {
                int depth;
                fc = new FormCommand<string>("Shallower",
                    GetCalleeCommandStack(data, out depth).ToString());
                fc.AddReplacement("%%depth%%", delegate(PerfData dataObject, string item)
                {
                    // Lowers the depth by 2 but leaves depths of 2 or less as they are: 5 becomes
                    // 3, 2 stays 2, -1 stays -1.
                    return depth <= 2 ? depth : depth - 2;
                });
            }
			l.AddCommand(fc);
			return l;
		}

        static FormCommandCollection.CommandList GetDeeperCommand(CallTreeData data)
        {
            FormCommandCollection.CommandList l = new FormCommandCollection.CommandList();
            FormCommand<string> fc;
            if (!UseCalleeDepth(data))
            {
                float f;
                fc = new FormCommand<string>("Deeper",
                    GetTrimCommandStack(data, out f).ToString());
                fc.AddReplacement("%%percent%%", delegate(PerfData dataObject, string item)
                {
                    // Halves the percentage, e.g. 6 becomes 3.
                    return f / 2F;
                });
            }
            else
            {
                int depth;
                fc = new FormCommand<string>("Deeper",
                    GetCalleeCommandStack(data, out depth).ToString());
                fc.AddReplacement("%%depth%%", delegate(PerfData dataObject, string item)
                {
                    // Adds 2 to the depth, e.g. -1 becomes 1.
                    return depth + 2;
                });
            }
            l.AddCommand(fc);
            return l;
        }

        /// <summary>
        /// MakeSpacers replaces both with versions sized to the indentation setting.
        /// </summary>
        string spacer = "&nbsp;";
        string spacerWithLine = "|";

        public CallTreeTablePrinterHtml(PerfData data, FormCommandCollection commands, bool showCounts, int maxDepth)
            : base(data, commands, showCounts)
        {
            // Both stay 0 when header commands are off, and the Shallower and Deeper anchors are
            // still built with that index.
            short cmdShallower = 0;
            short cmdDeeper = 0;
            if (this.UseCommands)
            {
                if (UseHeaderCommands)
                {
                    // The cast means header commands require data to be CallTreeData.
                    cmdShallower = commands.AddCommandList(
                        GetShallowerCommand((CallTreeData)data));
                    cmdDeeper = commands.AddCommandList(
                        GetDeeperCommand((CallTreeData)data));
                }
                idxCommandList = commands.AddCommandList(StandardCommands.GetCallTreeCommands());
            }
            List<Column> columns = new List<Column>();
            if (this.ShowCounts)
            {
                columns.Add(new Column(typeof(long), "Exclusive Count", 100));
                columns.Add(new Column(typeof(long), "Inclusive Count", 100));
            }
            columns.Add(new Column(typeof(float), "Exclusive", 100, true));
            columns.Add(new Column(typeof(float), "Inclusive", 100, true));

            // The name column has no width limit, since it holds the nested padding table.
            columns.Add(new Column(typeof(string), "Function Name"));
            columns.Add(new Column(typeof(string), "Module Name", 200));

            AddColumns(columns.ToArray(), true);

            this.StartTable(PublicSettings.CallTreeWidth);

            if (PublicSettings.ShowCommand)
            {
                AddTitle(CleanText(data.Commands.ToString()));
            }

            // The Shallower | Deeper row spans all columns and appears only when there is a
            // command stack to rewrite.
            if (data.Commands.Count > 0)
            {
                sl.Add("");
                sl.Add("<tr><td colspan='" + this.NumColumns + "'>" +
                    MakeAnchor(null, "Shallower", cmdShallower) + " | " +
                    MakeAnchor(null, "Deeper", cmdDeeper) + "</td></tr>");
            }

            sl.Add("");
            AddHeader();
            // Must run before any Add, since the padding uses spacer and spacerWithLine.
            MakeSpacers();
            dropList = new bool[maxDepth];
            dropListCount = new int[maxDepth];
        }

        /// <summary>
        /// Both spacers take CallTreeIndentation characters: for 3, spacer is three &amp;nbsp; and
        /// spacerWithLine is a bar plus two &amp;nbsp;; a setting of 1 or less yields one character
        /// each.
        /// </summary>
        private void MakeSpacers()
        {
            int i = PublicSettings.CallTreeIndentation;
            spacer = "&nbsp;";
            spacerWithLine = "|";
            for (int j = 1; j < i; j++)
            {
                spacer += "&nbsp;";
                spacerWithLine += "&nbsp;";
            }
        }

        /// <summary>
        /// Wraps functionName, inserted as given, in a one-row table: a monospace cell with one
        /// spacer per level above the entry (barred where dl is set), then a full-width cell for
        /// the name; at depth 0 the first cell is empty.
        /// </summary>
        string CreatePaddingNoCleanText(bool[] dl, int depth, string functionName)
        {
            int ci = PublicSettings.CallTreeIndentation;
            string padding = "";
            if (depth > 0)
            {
                // The capacity is only an estimate; the builder grows past it.
                StringBuilder sbTd = new StringBuilder(depth * 30);
                sbTd.Append("<td style='font-family: \"lucidia console\", courier, serif; font-size: 10pt;'>");
                for (int i = 0; i < depth; i++)
                {
                    if (dl[i])
                        sbTd.Append(spacerWithLine);
                    else
                        sbTd.Append(spacer);
                }
                sbTd.Append("</td>");
                padding = "<table " + CmdStart.Style + " width='100%'><tr valign='top'>" + sbTd.ToString() + "<td width='100%'>" + functionName + "</td></tr></table>";
            }
            else
            {
                padding = "<table " + CmdStart.Style + " width='100%'><tr valign='top'><td></td><td width='100%'>" + functionName + "</td></tr></table>";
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
                    // Same bookkeeping as the console call tree: each entry uses up one sibling at
                    // its level, an entry with children opens the next level with their count, and
                    // the last sibling clears its level so that its descendants get no bar there.
                    dropListCount[depth]--;
                }

                if (cte.HasChildren)
                {
                    // maxDepth must exceed the depth of every entry that has children.
                    dropList[depth + 1] = true;
                    dropListCount[depth + 1] = cte.Children.Count;
                }

                if ((dropList[depth]) && (dropListCount[depth] == 0))
                {
                    dropList[depth] = false;
                }
            }
            string padding = "";
            // Marked entries show the plain cleaned name, without a command link.
            if (cte.Marked)
                padding = CreatePaddingNoCleanText(dropList, depth, CleanText(cte.Name));
            else
                padding = CreatePaddingNoCleanText(dropList, depth, MakeAnchorSig(cte, cte.Name, idxCommandList));
            if (this.ShowCounts)
                this.AddInternal(cte.ExclusiveSamples, cte.InclusiveSamples,
                    (cte.ExclusivePercentage / 100F),
                    (cte.InclusivePercentage / 100F), padding, CleanText(cte.ModuleName));
            else
                this.AddInternal((cte.ExclusivePercentage / 100F),
                (cte.InclusivePercentage / 100F), padding, CleanText(cte.ModuleName));

            if (PublicSettings.CallTreeSeparators && !cte.HasChildren)
            {
                // The separator row keeps the indentation, with a non-breaking space as its name.
                padding = CreatePaddingNoCleanText(dropList, depth, "&nbsp;");
                // The width of the separator row follows this.ShowCounts, as the header does.
                if (this.ShowCounts)
                    this.AddInternal("", "", "", "", padding, "");
                else
                    this.AddInternal("", "", padding, "");
            }
        }
    }
}
