/*
 * Builds a per-type profile report by grouping function samples by the type prefix of their names.
 * Each function name loses its argument list and final segment, and the rest is split on "." or
 * "::" into a case-insensitive tree of TypeDictionary nodes. Each node accumulates the exclusive
 * percentage and sample count of the functions that end directly at it. The tree is then walked to
 * emit one Type row per node that received functions. TypeSummaryData holds those rows and
 * provides the sorters and the console and HTML table printers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PerfConsole;
using PerfConsole.Commands;
using PerfConsole.Data;
using PerfConsole.Data.Output;
using PerfConsole.Data.Output.Html;
using PerfConsole.Data.Types;
using PerfConsole.Settings;

namespace PerfConsole.Commands.Custom
{
    /// <summary>
    /// An example custom reporting command.  This command does reporting on each Type in the report, based
    /// only on the function names.  That is, I strip off functionname, so:
    ///  Foo.Bar.foo will go in Foo.Bar
    ///  Foo.Bar.Shou.Hou.Jou.Mou.Cou will go in Foo.Bar.Shou.Hou.Jou.Mou
    ///  Shou.Hou.Jou.Mou.Cou will go in Shou.Hou.Jou.Mou
    /// </summary>
    [PerfConsoleCustomCommand]
    class TimeByType : ReflectionCommand
    {
        static readonly string name = "timebytype";
        public override string Name
        {
            get
            {
                return TimeByType.name;
            }
        }

        /// <summary>
        /// Text returned by Help; exclusive times are summed per group, not averaged.
        /// </summary>
        static readonly string help = "Group functions by Type and sum their exclusive times per group.";
        public override string Help
        {
            get
            {
                return TimeByType.help;
            }
        }

        /// <summary>
        /// Does all grouping in the TypeSummaryData constructor; the input list is only read.
        /// </summary>
        public static TypeSummaryData Invoke(FunctionSummaryData list)
        {
            TypeSummaryData data = new TypeSummaryData(list);
            return data;
        }


        /* <Function>
         * add: Accepts a parsed triple (functionnamesegment, moduleName, exclusive).
         * AddInternal: same as add, but takes the name segment without the current level
         *              and will add a child if necessary
         * ExtractTypes: starts iterating through the tree and tells the leaves to send the data up the 
         *               chain. Uses ExtractTypesInternal.  Send data in the form of Type objects.
         *           */

        /// <summary>
        /// Internal tree type for this command.
        /// Each node in this one is a Type or . or :: segment of a function name (e.g., System, Text or Regex for System.Text.Regex).
        /// </summary>
        class TypeDictionary
        {
            /// <summary>
            /// Set once any function lands exactly on this node; nodes that only lead to deeper
            /// types stay false and emit no row.
            /// </summary>
            bool haveMembers;
            string name;
            /// <summary>
            /// Module of the function that first created this node; later functions from other
            /// modules do not change it.
            /// </summary>
            string moduleName;
            /// <summary>
            /// Sum of ExclusivePercentage values from FunctionSummaryData, despite the field's
            /// name.
            /// </summary>
            float exclusiveTime;
            long exclusiveSamples;
            /// <summary>
            /// Joins this node's name to its parent's path on extraction: "." or "::" for child
            /// nodes, "" for the root.
            /// </summary>
            string separator;

            /// <summary>
            /// Keyed by the lowercased segment, so "Foo" and "foo" merge into one node that keeps
            /// the first-seen casing as its name.
            /// </summary>
            Dictionary<string, TypeDictionary> types;

            public TypeDictionary(string name, string moduleName, string splitChar)
            {
                this.haveMembers = false;

                this.name = name;
                this.moduleName = moduleName;

                this.exclusiveTime = 0.0f;
                this.exclusiveSamples = 0;

                this.types = new Dictionary<string, TypeDictionary>();
                separator = splitChar;
            }

            /// <summary>
            /// Recursively consumes one leading segment per level; the final segment (the function
            /// name) stops the descent, so its time lands on the node for the enclosing type.
            /// </summary>
            private void AddInternal(string fullTypeName, string moduleName, float exclusiveTime, long exclusiveSamples, string splitChar)
            {
                // Reached for names ending in a separator, such as "Foo." from Add; the error is
                // logged and that function's time is not added anywhere.
                if (fullTypeName == "")
                {
                    ERROR.WRITE("how did we get here with a fullTypeName==\"\"?");
                    return;
                }

                int idx = fullTypeName.IndexOf(splitChar);
                // An index of 0 means the remaining text starts with the separator; it is also
                // treated as the final segment.
                if ((-1 == idx) || (0 == idx))
                {
                    // means that the passed name was at a leaf node, or there were no leaves (functions) in this type.
                    //   either way, this is the right type, so put the stuff here.
                    this.haveMembers = true;
                    this.exclusiveTime += exclusiveTime;
                    this.exclusiveSamples += exclusiveSamples;
                    return;
                }

                //  otherwise, we retain this level, strip off the root and descend
                string rootType = fullTypeName.Substring(0, idx);
                // - note we don't want a starting . if we stripped off a .Foo
                fullTypeName = fullTypeName.Substring((splitChar == ".") ? idx + 1 : idx + 2);
                TypeDictionary t;
                // Finds or creates the child for rootType under its lowercased key, inheriting
                // this call's module and separator.
                if (!this.types.TryGetValue(rootType.ToLower(), out t))
                {
                    t = new TypeDictionary(rootType, moduleName, splitChar);
                    this.types.Add(rootType.ToLower(), t);
                }

                // The separator chosen in Add is passed down unchanged, so one function's path
                // never mixes "." and "::" splitting below the top level.
                t.AddInternal(fullTypeName, moduleName, exclusiveTime, exclusiveSamples, splitChar);
            }

            /// <summary>
            /// Add a function to the tree.  Strip off the :: or . to see if goes in Type.
            /// </summary>
            public void Add(string functionName, string moduleName, float exclusiveTime, long exclusiveSamples)
            {
                // Drops the argument list at the first '(' so dots or "::" inside parameter types
                // do not create segments.
                int idx = functionName.IndexOf('(');
                string noargs = functionName;
                if (idx != -1)
                {
                    noargs = noargs.Substring(0, idx);
                }

                int pidx = noargs.IndexOf('.');
                int cidx = noargs.IndexOf("::");
                // A name with no separator at all is a global function and is accumulated on the
                // root node.
                if (-1 == pidx && -1 == cidx)
                {
                    //  this means we got a function that doesn't have a type.  that goes directly in us.
                    this.haveMembers = true;
                    this.exclusiveTime += exclusiveTime;
                    this.exclusiveSamples += exclusiveSamples;
                    return;
                }

                //  otherwise we descend to the proper node
                string rootType;
                // When both are present, "." wins even if "::" comes first, e.g. "A::B.c" splits
                // into "A::B" and "c".
                int splitIdx = (-1 != pidx) ? pidx : cidx;
                rootType = noargs.Substring(0, splitIdx);
                noargs = noargs.Substring((-1 != pidx) ? splitIdx + 1 : splitIdx + 2);
                TypeDictionary t;
                if (!this.types.TryGetValue(rootType.ToLower(), out t))
                {
                    // The child's separator is fixed when it is created; later functions reaching
                    // the same key with the other separator reuse it as is.
                    t = new TypeDictionary(rootType, moduleName, (-1 != pidx) ? "." : "::");
                    this.types.Add(rootType.ToLower(), t);
                }

                t.AddInternal(noargs, moduleName, exclusiveTime, exclusiveSamples, (-1 != pidx) ? "." : "::");
            }

            /// <summary>
            /// Depth-first, preorder: typeName arrives as the parent's full path and is extended
            /// with this node's separator and name, e.g. "Foo" + "." + "Bar" gives "Foo.Bar".
            /// </summary>
            private void ExtractTypesInternal(TypeSummaryData data, string typeName)
            {
                if (typeName == "")
                    typeName = name;
                else
                    typeName = typeName + this.separator + name;
                // Only nodes that received functions are emitted, so "Foo.Bar.foo" yields a
                // "Foo.Bar" row but no "Foo" row.
                if (this.haveMembers)
                {
                    data.Add(new Type(typeName, moduleName, exclusiveTime, exclusiveSamples));
                }

                foreach (TypeDictionary td in this.types.Values)
                {
                    td.ExtractTypesInternal(data, typeName);
                }
            }

            /// <summary>
            /// Visits each node in the tree and replies to the caller with a list of Type structures.
            /// </summary>
            public void ExtractTypes(TypeSummaryData data)
            {
                // Entry point on the root: the root row carries its own name, and its children
                // start from "" so top-level types are not prefixed with the root's name.
                if (this.haveMembers)
                {
                    data.Add(new Type(name, moduleName, exclusiveTime, exclusiveSamples));
                }

                foreach (TypeDictionary td in this.types.Values)
                {
                    td.ExtractTypesInternal(data, "");
                }
            }
        } //</TypeDictionary>

        public sealed class Type : FunctionBase<Type>
        {

            /// <summary>
            /// Maps a grouped type onto a function entry: name, module, summed percentage and
            /// samples are kept, and the base constructor gets zero, "" or false for its remaining
            /// arguments.
            /// </summary>
            public Type(
                string name,
                string moduleName,
                float exclusivePercentage,
                long exclusiveSamples)
                : base(name, moduleName, 0, exclusivePercentage, 0, exclusiveSamples, 0, "", 0, false)
            {
            }

            public override PerfData Clone()
            {
                // Copies the four constructor values, then lets the base copy whatever other state
                // CloneInternal handles.
                Type ct = new Type(this.Name, this.ModuleName, this.ExclusivePercentage, this.ExclusiveSamples);
                ct.CloneInternal(this);
                return ct;
            }

            public override PerfData CloneEmpty()
            {
                // Same name and module with zero percentage and samples.
                Type ct = new Type(this.Name, this.ModuleName, 0, 0);
                return ct;
            }
        }

        public sealed class TypeSummaryData : BaseProfileDataList<Type, TypeTablePrinter, TypeTablePrinterHtml>
        {

            /// <summary>
            /// Builds the tree from every function in the input, then extracts rows into this list
            /// through ExtractTypes calling Add.
            /// </summary>
            public TypeSummaryData(FunctionSummaryData data)
                : base(data.Name)
            {
                // The root collects functions with no type prefix; the HTML printer matches its
                // name "Global functions" to render it without a link.
                TypeDictionary types = new TypeDictionary("Global functions", "Various", "");
                for (int idx = 0; idx < data.Count; idx++)
                {
                    Function f = data[idx];
                    types.Add(f.Name, f.ModuleName, f.ExclusivePercentage, f.ExclusiveSamples);
                }
                types.ExtractTypes(this);
            }

            private TypeSummaryData(string name)
                : base(name)
            {
            }

            #region PerfData Members (sort)

            protected override TypeTablePrinter GetTablePrinter()
            {
                return new TypeTablePrinter("Type name");
            }

            /// <summary>
            /// Only Name and ExclusivePercentage are supported; any other field throws
            /// ArgumentException.
            /// </summary>
            protected override IComparer<Type> GetComparer(PerfData.SortField field, PerfData.SortDirection direction)
            {
                switch (field)
                {
                    case PerfData.SortField.Name:
                        return new Type.NameSort(direction);

                    case PerfData.SortField.ExclusivePercentage:
                        return new Type.ExclusiveSort(direction);
                }
                throw new ArgumentException("Not a sortable field for type");
            }
            #endregion

            #region PerfData Members (output)

            protected override TypeTablePrinterHtml GetHtmlTablePrinter(FormCommandCollection commands)
            {
                return new TypeTablePrinterHtml(this, commands, PublicSettings.ShowCounts);
            }

            #endregion

            #region PerfData Members (clone)

            public override PerfData CloneEmpty()
            {
                // Uses the private name-only constructor so no grouping runs, then copies base
                // state from this list.
                TypeSummaryData func = new TypeSummaryData(this.Name);
                func.CloneInternal(this);

                return func;
            }

            #endregion

        }

        public class TypeTablePrinter : ConsoleTablePrinter<Type>
        {
            const ColorHolder.Color COLOR_Signature = ColorHolder.Color.Yellow;
            const ColorHolder.Color COLOR_FunctionName = ColorHolder.Color.Green;

            /// <summary>
            /// Create a printer that lists certain columns.
            /// </summary>
            /// <param name="name">Title</param>
            public TypeTablePrinter(string name)
                : base(name, PublicSettings.ShowCounts)
            {
                // The order in which columns are added must match the argument order of
                // AddInternal in Add; the count column comes first and only exists when ShowCounts
                // is set.
                List<Column> cols = new List<Column>();
                if (this.ShowCounts)
                    cols.Add(new Column(typeof(long), "Exc Count", 10));
                cols.Add(new Column(typeof(float), "Exclusive", 10, true));
                // The pattern captures the whole name as one group, so the entire type name is
                // drawn in the single green color.
                cols.Add(new ColorColumn("Type Name", 100, new Regex("(.*)"), new ColorHolder.Color[] { COLOR_FunctionName }));
                cols.Add(new Column(typeof(string), "Module Name", 15));
                AddColumns(cols.ToArray(), trimToColumn: true);

                AddTitle("Types");
                sl.Add("");
                AddHeader();
            }

            public override void Add(Type item)
            {

                if (this.ShowCounts)
                {
                    // Percentages are divided by 100 before output, e.g. a summed 12.5 is passed
                    // as 0.125.
                    AddInternal(
                        item.ExclusiveSamples,
                        item.ExclusivePercentage / 100,
                        item.Name,
                        item.ModuleName);
                }
                else
                {
                    AddInternal(
                        item.ExclusivePercentage / 100,
                        item.Name,
                        item.ModuleName);
                }
            }
        }

        public class TypeTablePrinterHtml : ConsoleTablePrinterHtml<Type>
        {
            #region commandList

            /// <summary>
            /// Built on first request and then reused by every HTML printer.
            /// </summary>
            private static FormCommandCollection.CommandList typeCommands;
            internal static FormCommandCollection.CommandList GetTypeCommands()
            {
                if (typeCommands != null)
                {
                    return typeCommands;
                }

                // Builds the text "functions <profile> | find Name BeginsWith "<type>" | sort
                // ExclusivePercentage Descending ", listing the profile's functions whose names
                // begin with the type name, biggest first.
                EntryCommand<Type> functionCommand = new EntryCommand<Type>("Get Functions for Type",
                    "functions %%profile%% | find " + PerfData.SearchField.Name.ToString() + " " + PerfData.SearchType.BeginsWith.ToString() + " \"%%name%%\""
                        + " | sort " + PerfData.SortField.ExclusivePercentage.ToString() + " " + PerfData.SortDirection.Descending.ToString() + " ");
                // Placeholders are filled per row: the profile from the data's command chain and
                // the name from the clicked Type.
                functionCommand.AddReplacement("%%profile%%",
                    delegate (PerfData data, Type item)
                    {
                        return data.Commands.BaseDataObject;
                    });
                functionCommand.AddReplacement("%%name%%",
                    delegate (PerfData data, Type item)
                    {
                        return item.Name;
                    });

                typeCommands = new FormCommandCollection.CommandList();
                typeCommands.AddCommand(functionCommand);
                return typeCommands;
            }

            #endregion


            public TypeTablePrinterHtml(PerfData data, FormCommandCollection commands, bool showCounts)
                : base(data, commands, showCounts)
            {
                // Stays 0 when commands are disabled, and idxCommandList is then left unset; Add
                // still passes it to MakeAnchor.
                short stdSortingCommandIdx = 0;
                if (this.UseCommands)
                {
                    stdSortingCommandIdx = commands.AddCommandList(StandardCommands.GetSortingCommands(data));
                    idxCommandList = commands.AddCommandList(TypeTablePrinterHtml.GetTypeCommands());
                }

                List<Column> cols = new List<Column>();
                if (this.ShowCounts)
                    cols.Add(new Column(typeof(long), "Exclusive Count", 100));
#pragma warning disable 612,618
                // Headers become sort links pointing at the standard sorting command list
                // registered above.
                cols.Add(new Column(typeof(float), MakeSortAnchor(PerfData.SortField.ExclusivePercentage, "Exclusive", stdSortingCommandIdx), 100, true));
                // The name column's sort anchor uses the standard sorting index, as the Exclusive
                // column does.
                cols.Add(new Column(typeof(string), MakeSortAnchor(PerfData.SortField.Name, "Type name", stdSortingCommandIdx)));

                // As in the console printer, the column order here must match the argument order
                // of AddInternal in Add.
                cols.Add(new Column(typeof(string), "Module Name", 200));


                AddColumns(cols.ToArray(), trimToColumn: true);

                StartTable();

                if (PublicSettings.ShowCommand)
                {
                    AddTitle(CleanText(data.Commands.ToString()));
                }
                sl.Add("");
                AddHeader();
            }

            public override void Add(Type item)
            {
                // The root row is passed through CleanText as plain text; every other type name
                // becomes a link that runs the command list registered as idxCommandList.
                string name = item.Name == "Global functions" ? CleanText(item.Name) : MakeAnchor(item, item.Name, idxCommandList);
                if (ShowCounts)
                {
                    AddInternal(
                        item.ExclusiveSamples,
                        item.ExclusivePercentage / 100,
                        name,
                        item.ModuleName);
                }
                else
                {
                    AddInternal(
                        item.ExclusivePercentage / 100,
                        name,
                        item.ModuleName);
                }
            }
        }
    }
}
