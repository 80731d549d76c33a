/*
 * Built-in console commands, each wrapping one operation on PerfData objects: printing, pulling
 * views out of profiles, reading items and properties, sorting, taking the top entries, compacting
 * call trees, and managing temporaries. Each command class pairs a name and help string with
 * static Invoke overloads. The extraction commands check the profile's supported-data flag, then
 * return the view's Clone() result with its command stack reset. State is shared through the
 * CoreData.temps dictionary: Print stores its output under "last", Save reads "last" and writes
 * lowercased keys, ClearTemps replaces the dictionary, and the default window lists every Profile
 * stored there. CompactTree rebuilds a call tree as a depth-tagged preorder list and collapses
 * runs of forwarder nodes in that list while it is being built.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

using PerfConsole.Data;
using PerfConsole.Data.Types;
using Module = PerfConsole.Data.Types.Module;
using PerfConsole.Data.Output;
using PerfConsole.Data.Output.Html;

namespace PerfConsole.Commands.BuiltIn
{
    public class Print : ReflectionCommand
    {
        /// <summary>
        /// Text uses the object's own Print() lines, Html wraps its HTML in a page, and Type lists
        /// the object's type, interfaces, base types and readable properties instead of its
        /// content.
        /// </summary>
        public enum OutputType
        {
            Text,
            Html,
            Type
        };
        #region ICommand
        private static readonly string name = "print";
        private static readonly string help = "Output PerfData object to either the console or a file in either 'text' or 'html' format. " +
                                                "Additionally the 'print' command can print information about a type including implemented interfaces " +
                                                "and properties which are accessible through the 'getproperty' command.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Wraps a raw string in a one-entry StringList so it goes through the same text path as
        /// any other data.
        /// </summary>
        new public static void Invoke(string str)
        {
            Print.Invoke(new StringList(str), OutputType.Text, null);
        }
        new public static void Invoke(PerfData data)
        {
            Print.Invoke(data, OutputType.Text, null);
        }
        new public static void Invoke(PerfData data, OutputType type)
        {
            Print.Invoke(data, type, null);
        }
        /// <summary>
        /// All other overloads funnel here; a null filename means console output. For Type and Html
        /// the switch replaces data with a StringList that the shared rendering block below then
        /// outputs.
        /// </summary>
        new public static void Invoke(PerfData data, OutputType type, string filename)
        {
            // The stated condition is that data is non-null, since every branch below dereferences
            // it.
            ERROR.CONDITIONAL_THROW(data != null, new OperationNotSupportedException(name, "data must not be null"));

            StringList strs = new StringList();
            // Only Type and Html have cases; Text skips the switch and is rendered from data as
            // given.
            switch (type)
            {
                case OutputType.Type:
                    // Get the Type object
                    Type cur_type = data.GetType();
                    // The first line is the type name, followed by its interfaces when there are
                    // any, e.g. "X -- implements: IList, ISortable".
                    string str = Helpers.TypeToString(cur_type);

                    // Print out the interfaces
                    Type[] interfaces = cur_type.GetInterfaces();
                    if (interfaces.Length > 0)
                    {
                        str += " -- implements: ";
                        // Commas are added between names but not after the last one.
                        for (int i = 0; i < interfaces.Length; i++)
                        {
                            str += interfaces[i].Name;
                            if (i != interfaces.Length - 1)
                                str += ", ";
                        }
                    }
                    strs.Add(str);

                    // Print out the base type heirarchy
                    int idx_d = 0;
                    // Walks up the inheritance chain and stops before System.Object, so object
                    // itself is never listed. Each level is indented two more spaces: the direct
                    // base gets 2 spaces and its base gets 4.
                    while ((cur_type = cur_type.BaseType) != typeof(object))
                    {
                        idx_d += 1;
                        strs.Add(new string(' ', idx_d * 2) + Helpers.TypeToString(cur_type));
                    }

                    // Print out the property names
                    PropertyInfo[] pinfo = data.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.GetProperty);
                    // These are the public instance properties, found with the same binding flags
                    // GetProperty uses, so each name listed here can be passed to getproperty.
                    if (pinfo.Length > 0)
                    {
                        strs.Add("");
                        strs.Add("Properties:");
                        foreach (PropertyInfo info in pinfo)
                        {
                            strs.Add("  " + info.Name);
                        }
                    }

                    data = strs;
                    break;

                case OutputType.Html:
                    // Types that implement IHtmlPrintable supply their own HTML; any other type is
                    // converted through its Print() StringList.
                    PerfData.IHtmlPrintable print = data as PerfData.IHtmlPrintable;
                    // CmdStart.Style is appended inside the body tag, so it must be attribute text
                    // such as a style attribute.
                    strs.Add("<html><body" + CmdStart.Style + ">");
                    if (print == null)
                        strs.Add(data.Print().GetHtml());
                    else
                        strs.Add(print.GetHtml());
                    strs.Add("</body></html>" + Environment.NewLine);
                    data = strs;
                    break;
            }

            // This covers every declared OutputType. Data that is already a StringList (including
            // the lists built above) is rendered directly; anything else is converted with
            // Print().
            if (type == OutputType.Text || type == OutputType.Html || type == OutputType.Type)
            {
                // get all the data into a list for rendering
                if (data is StringList)
                    strs = data as StringList;
                else
                    strs = data.Print();

                // if a filename is given output it to a file
                if (filename != null)
                {
                    // FileMode.Create truncates an existing file. Each entry is written as a line
                    // of its own, as it is on the console.
                    using (StreamWriter writer = new StreamWriter(new FileStream(filename, FileMode.Create)))
                    {
                        // Each entry is written on a line of its own, for text output as well as
                        // HTML.
                        for (int i = 0; i < strs.Count; i++)
                            writer.WriteLine(strs[i]);

                        MESSAGE.WRITE("Html output rendered to: " + filename);
                    }
                }
                else
                    strs.Render();
            }

            // After rendering, data holds the built StringList for Type and Html, or the original
            // object for Text. That value becomes @last.
            Output.WriteLine();

            // set the last command since this is a command with terminal output
            CoreData.temps["last"] = data;
        }
    }

    public class GetItem : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "getitem";
        private static readonly string help = "Get a PerfData object out of a 0 based IPerfDataList.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Returns the Clone() result of the item at the zero-based itemNumber, with its command
        /// stack reset so it starts fresh in the next pipeline.
        /// </summary>
        new public static PerfData Invoke(PerfData.IList data, int itemNumber)
        {
            PerfData clone = (data.GetItem(itemNumber) as PerfData).Clone() as PerfData;
            clone.ResetCommandStack();
            return clone;
        }
    }

    public class GetProperty : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "getproperty";
        private static readonly string help = "Get the value for a property of a PerfData object.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Looks up a public instance property by name, ignoring case, so "count" and "Count" find
        /// the same property. The result holds the value's ToString() as its single entry.
        /// </summary>
        new public static StringList Invoke(PerfData data, string propertyName)
        {
            StringList result = new StringList();

            PropertyInfo p = data.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.GetProperty);
            // A missing property, a property without a getter, or a null value all give an empty
            // list rather than an error.
            if (p != null && p.CanRead)
            {
                object o = p.GetValue(data, null);
                if (o != null)
                    result.Add(o.ToString());
            }

            return result;
        }
    }

    public class Count : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "count";
        private static readonly string help = "Get the count of items in a list.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Wraps the count as a one-entry StringList so it can be printed or piped like any other
        /// result.
        /// </summary>
        new public static StringList Invoke(PerfData.IList data)
        {
            return new StringList(data.Count.ToString());
        }
    }

    public class ClearScreen : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "cls";
        private static readonly string help = "Clear the console.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        new public static void Invoke()
        {
            Console.Clear();
        }
    }

    public class ClearTemps : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "cleartemps";
        private static readonly string help = "Clear all the temporary objects (this will have the effect " + 
                                              "of unloading profiles as well).";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Replacing the dictionary drops every reference held there, including loaded profiles
        /// stored as temporaries.
        /// </summary>
        new public static void Invoke()
        {
            // Clear out all the temporary variables
            CoreData.temps = new Dictionary<string, PerfData>();
            // "last" is re-created with a null value, so later reads of temps["last"] find the key
            // and get null.
            CoreData.temps.Add("last", null);
        }
    }

    public class Save : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "save";
        private static readonly string help = "Save any PerfData object into a temporary variable. If no PerfData object " +
                                              "is provided then @last will be saved to the temporary variable specified. " +
                                              "Usage is '<object> | save tempname'.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        new public static void Invoke(string tempName)
        {
            PerfData data = null;
            try { data = CoreData.temps["last"]; }
            catch (KeyNotFoundException) { data = null; }
            Invoke(data, tempName);
        }

        /// <summary>
        /// Keys are lowercased, so "Prof" and "prof" name the same temporary. Saving a PerfDataNull
        /// deletes the key instead of storing it. Saving to an existing key overwrites it.
        /// </summary>
        public static void SaveData(PerfData data, string key)
        {
            key = key.ToLower();
            if (data is PerfDataNull)
            {
                CoreData.temps.Remove(key);
                return;
            }
            if (CoreData.temps.ContainsKey(key))
                CoreData.temps[key] = data;
            else
                CoreData.temps.Add(key, data);
        }

        new public static void Invoke(PerfData data, string tempName)
        {
            // make sure we don't end with an @
            tempName = tempName.Trim().ToLower();
            // The '@' prefix is how temporaries are referenced elsewhere, e.g. "@prof", so the
            // stored key itself must not start with it.
            ERROR.CONDITIONAL_THROW(tempName[0] != '@', new ArgumentException("temporary name should not have the special '@' temporary indicator"));

            // save the data in the key name
            SaveData(data, tempName);

            // output a message so users will be happy
            string msg = data != null ? Helpers.TypeToString(data.GetType()) : "null";
            MESSAGE.WRITE("Saved " + msg + " to '@" + tempName + "'");
        }
    }

    /// <summary>
    /// Builds a new call tree in which chains of single-child nodes with little exclusive time are
    /// replaced by one marked node whose name gives the number of nodes it stands for.
    /// </summary>
    class CompactTree : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "compacttree";
        private static readonly string help = "Frequently when looking through calltrees there are many 'forwarder' methods " +
                                              "in which the profile spends no actual time (exclusive samples), frequently these " +
                                              "lists can be many methods long and can serve to make calltrees less usable. " +
                                              "'CompactTree' will compact all nodes that look like forwarders (i.e. no exclusive " +
                                              "time, no forking of the calltree) into a single node in the tree. " + Environment.NewLine +
                                              "There is currently no way to show the compacted nodes for a specific calltree, you " +
                                              "must just remove the 'CompactTree' command and re-execute the command sequence. In the " +
                                              "future there will be the ability to expand one or all of the compacted nodes.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Uses the default threshold of 0, so any node with exclusive time above zero ends a
        /// chain.
        /// </summary>
        new public static CallTreeData Invoke(CallTreeData data)
        {
            return doCompaction(data, CompactTree.MIN_EXCLUSIVE_THRESHOLD, false);
        }

        new public static CallTreeData Invoke(CallTreeData data, float exclusiveThreshold)
        {
            return doCompaction(data, exclusiveThreshold, false);
        }

        /// <summary>
        /// Module-based compaction also ends a chain wherever the module changes.
        /// </summary>
        new private static CallTreeData Invoke(CallTreeData data, bool compactByModule)
        {
            return doCompaction(data, CompactTree.MIN_EXCLUSIVE_THRESHOLD, compactByModule);
        }

        /// <summary>
        /// Fewest accumulated chain steps before a run is collapsed; module mode lowers this by
        /// one.
        /// </summary>
        const int MIN_COMPACT_DEPTH = 3;
        const float MIN_EXCLUSIVE_THRESHOLD = 0.0f;
        /// <summary>
        /// The root is not copied. Its children start at depth 0, and the new CallTreeData is built
        /// from the flat preorder list, each entry tagged with its depth.
        /// </summary>
        static CallTreeData doCompaction(CallTreeData data, float exclusiveThreshold, bool compactByModule)
        {
            List<CallTreeEntry> newEntries = new List<CallTreeEntry>();

            CallTreeEntry root = data.Root;
            foreach (CallTreeEntry child in root.Children)
                compact(child, newEntries, 0, 0, exclusiveThreshold, compactByModule);

            return new CallTreeData(data.Name, newEntries);
        }

        /// <summary>
        /// Preorder walk: each node is cloned without children, tagged with a depth and appended,
        /// then its children are visited. depthSinceCompact counts the steps since the last node
        /// that ended a chain.
        /// </summary>
        static void compact(CallTreeEntry node, List<CallTreeEntry> newList, int depthSinceCompact, int depth,
                                float threshold, bool moduleBased)
        {
            // A node ends a chain when its exclusive percentage exceeds the threshold, when it is
            // a leaf, when it forks into two or more children, or (in module mode) when its module
            // differs from the last entry added. Once enough steps have built up, the tail of the
            // list is collapsed before this node is added. A fork resets the count to -1 instead
            // of 0, so the first node below a fork is counted like a top-level child and is kept
            // outside the next collapsed run.
            int minCompactDepth = MIN_COMPACT_DEPTH;
            // if compaction is module based then we change the depth threshold by one to take
            //  better advantage of knowing that we compact by module name
            if (moduleBased == true) minCompactDepth -= 1;

            // if the node meets the meets the compaction requirements
            if ((node.ExclusivePercentage > threshold) || 
                (node.HasChildren == false) ||
                (node.HasChildren && node.Children.Count > 1) ||
                ((moduleBased == true) && (newList.Count > 0) && (node.ModuleName != newList[newList.Count-1].ModuleName)))
            {
                // compact the entries between the last node and the current node
                if (depthSinceCompact >= minCompactDepth) doCompaction(newList, depthSinceCompact, ref depth, moduleBased);

                // we have reached a node which does not meet the condition for compaciton
                if (node.HasChildren && node.Children.Count > 1) depthSinceCompact = -1;
                else depthSinceCompact = 0;
            }

            // depth may have been lowered by the collapse above, so this node is placed directly
            // under the merged node. After a collapse in module mode, the tail entry's module is
            // "COMPACTED", so the next node always compares as a different module.
            CallTreeEntry newNode = node.CloneNoChildren();
            newNode.Depth = depth;
            newList.Add(newNode);

            // Siblings share the same counter and depth values, since these are passed by value.
            foreach (CallTreeEntry child in node.Children)
                compact(child, newList, depthSinceCompact + 1, depth + 1, threshold, moduleBased);
        }

        /// <summary>
        /// Collapses the tail of newList into the first node of the run, in place. Non-module mode
        /// merges the last depthSinceCompact-1 entries and module mode merges the last
        /// depthSinceCompact entries. Example (non-module): A→B→C→D→E with zero exclusive time and
        /// E a leaf. When E is reached the list is [A,B,C,D] with depthSinceCompact 4, so idx = 4-3
        /// = 1. B becomes "[[B : Number of Compacted Nodes=3]]", C and D are removed, and depth
        /// becomes 2, so E lands directly under the merged B.
        /// </summary>
        static void doCompaction(List<CallTreeEntry> newList, int depthSinceCompact, ref int depth, bool moduleBased)
        {
            // Special code to handle the different compaction cases, sometimes we want to compact by
            //  module and other times not.  As such use the following option to reflect that setting.
            int moduleBasedOption = moduleBased == false ? 1 : 0;

            // get a copy of the node we will return us compacted in place
            int idx = newList.Count - (depthSinceCompact - moduleBasedOption);
            // The run's first entry is cloned rather than edited, so the merged node can carry a
            // new name and marking without changing that entry.
            CallTreeEntry compacted = newList[idx].Clone() as CallTreeEntry;

            // build the labels using emphasis to help highlight the compacted region
            string name = ConsoleTablePrinterHtml<CallTreeEntry>.CleanTextNoSig(compacted.Name);
            // The name is built while ModuleName still holds the real module, before it is
            // overwritten below.
            if (moduleBased)
                compacted.Name = "[[" + name + " : " + compacted.ModuleName + " : Number of Compacted Nodes=" + (depthSinceCompact - moduleBasedOption) + "]]";
            else
                compacted.Name = "[[" + name + " : Number of Compacted Nodes=" + (depthSinceCompact - moduleBasedOption) + "]]";

            // update display state for the compacted node
            compacted.Marked = true;
            // The "COMPACTED" module name, together with Marked, identifies merged nodes for
            // display.
            compacted.ModuleName = "COMPACTED";

            // replace the current node with the compacted one we created
            newList[idx] = compacted;

            // remove the extra nodes we just compacted into the current nodes
            newList.RemoveRange(idx + 1, depthSinceCompact - (moduleBasedOption) - 1);

            // the depth is now set where the new end of the node list is
            depth = compacted.Depth + 1;
        }
    }

    /// <summary>
    /// Opens a form showing sample statistics for every loaded profile, with links that start
    /// top-down and bottom-up analyses.
    /// </summary>
    public class DefaultStarterWindow : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "default";
        private static readonly string help = "Show a default set of links to interesting commands for all loaded profiles";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// DefaultWindow produces the content itself; the form only displays it.
        /// </summary>
        public static void Invoke()
        {
            // Invoke the new form then we are done
            LaunchForm.InvokeNewForm(new DefaultWindow());
        }

        /// <summary>
        /// One row per profile: module-summed total samples, error samples, and how many samples
        /// make up one percent.
        /// </summary>
        class GeneralStatsTableHtml : ConsoleTablePrinterHtml<Profile>
        {
            public GeneralStatsTableHtml(PerfData data, FormCommandCollection commands) : base(data, commands, false)
            {
                List<Column> columns = new List<Column>();
                columns.Add(new Column(typeof(string), "Profile Name"));
                columns.Add(new Column(typeof(long), "Total Samples"));
                columns.Add(new Column(typeof(long), "Error Samples"));
                columns.Add(new Column(typeof(string), ""));
                // Columns must be added before StartTable and the header, since the header is
                // built from them.
                this.AddColumns(columns.ToArray(), false);

                this.StartTable();
                this.AddTitle("Summary Profile Statistics");
                this.AddTitle3("An important metric in sample based profiling is the number of samples collected. If it is too small there is a high probability that the percentages computed by perfconsole will be significantly different from one run to the next, frustrating analysis. A general rule of thumb is that 10 samples have 30-60% error, 100 samples have a 10-20% error, and 1000 samples have 3-6% error.  You should insure that the number of samples for methods of interest have error rates smaller than the performance delta that is being measured.  This can be achieved by increasing the sampling rate or modifying the scenario to run longer.  The ‘set ShowCounts true’ command can be used to display the raw counts in all perfconsole displays.");
                this.AddEmptyLine();
                this.AddHeader();
            }

            /// <summary>
            /// Profiles missing either Info or ModuleSummary data get no row at all.
            /// </summary>
            public override void Add(Profile item)
            {
                if (item.SupportsDataType(PerfDataType.Info) && item.SupportsDataType(PerfDataType.ModuleSummary))
                {
                    long total = 0, errors = 0;
                    foreach (Module mod in item.Modules)
                        total += (long)mod.ExclusiveSamples;

                    long samples2;
                    // Broken and aborted counts are added only when they parse as numbers;
                    // unparsable values add nothing.
                    if (long.TryParse(item.Info["Samples (Broken)"], out samples2))
                        errors += samples2;
                    if (long.TryParse(item.Info["Samples (Aborted)"], out samples2))
                        errors += samples2;

                    // Integer division: a total of 12345 shows "1 % = 123 samples", and totals
                    // under 100 show 0.
                    this.AddInternal(item.ShortName, total, errors, "1 % = " + total / 100 + " samples");
                }
            }
        }

        class TopDownAnalysisTableHtml : ConsoleTablePrinterHtml<Profile>
        {
            static FormCommand<Profile>.GetReplacementText func = new FormCommand<Profile>.GetReplacementText((pdata, item) => { return item.ShortName; });

            public TopDownAnalysisTableHtml(PerfData data, FormCommandCollection commands) : base(data, commands, false)
            {
                NewFormCommand<Profile> command = new NewFormCommand<Profile>("CallTree for profile, trimmed to inclusive > 5", "calltree @%%profile%% | trim in > 5");
                command.AddReplacement("%%profile%%", TopDownAnalysisTableHtml.func);
                FormCommandCollection.CommandList cmdList = new FormCommandCollection.CommandList();
                cmdList.AddCommand(command);
                // The command list is registered, and its index kept for MakeAnchor, only when
                // this table uses commands.
                if (this.UseCommands)
                    this.idxCommandList = commands.AddCommandList(cmdList);

                List<Column> columns = new List<Column>();
                columns.Add(new Column(typeof(string), "Profile Name"));
                this.AddColumns(columns.ToArray(), false);

                this.StartTable();
                this.AddTitle("Starting a Top Down Analysis");
                this.AddTitle3("In a top-down analysis, analysis begins at the top of each threads calls stack and analysis proceeds by following the call stacks that account for the greatest percentage of inclusive time. The link(s), below automate the first step in this process by displaying call tree of all methods that account for a significant amount of the total time (5%). This technique is valuable if the code likely to be optimized is near the top dependency hierarchy.");
                this.AddEmptyLine();
            }

            /// <summary>
            /// Each row is a single anchor labelled with the profile's ShortName and bound to the
            /// registered command list.
            /// </summary>
            public override void Add(Profile item)
            {
                this.AddInternal(MakeAnchor(item, item.ShortName, this.idxCommandList));
            }
        }

        class BottomUpAnalysisTableHtml : ConsoleTablePrinterHtml<Profile>
        {
            static FormCommand<Profile>.GetReplacementText func = new FormCommand<Profile>.GetReplacementText((pdata, item) => { return item.ShortName; });

            public BottomUpAnalysisTableHtml(PerfData data, FormCommandCollection commands) : base(data, commands, false)
            {
                // With the same replacement, a profile "p1" links to "functions @p1 | sort ex |
                // top 100".
                NewFormCommand<Profile> command = new NewFormCommand<Profile>("Top 100 exclusive functions in profile", "functions @%%profile%% | sort ex | top 100");
                command.AddReplacement("%%profile%%", BottomUpAnalysisTableHtml.func);
                FormCommandCollection.CommandList cmdList = new FormCommandCollection.CommandList();
                cmdList.AddCommand(command);
                if (this.UseCommands)
                    this.idxCommandList = commands.AddCommandList(cmdList);

                List<Column> columns = new List<Column>();
                columns.Add(new Column(typeof(string), "Profile Name"));
                this.AddColumns(columns.ToArray(), false);

                this.StartTable();
                this.AddTitle("Starting a Bottom Up Analysis");
                this.AddTitle3("In a bottom-up analysis, analysis begins at ‘bottom’ of the call stack, that is at methods that consume a lot of CPU time without calling other methods. The link(s) below automation the first set in this process by displaying a list of functions sorted by their exclusive time. This technique is valuable when the code likely to be optimized is near the bottom of a dependency hierarchy (utility code, primitives ...).");
                this.AddEmptyLine();
            }

            public override void Add(Profile item)
            {
                this.AddInternal(this.MakeAnchor(item, item.ShortName, this.idxCommandList));
            }
        }

        /// <summary>
        /// PerfData holder for the starter form. It stores no data of its own and reads the
        /// profiles from CoreData.temps each time HTML is produced.
        /// </summary>
        class DefaultWindow : PerfData, PerfData.IHtmlPrintable
        {
            /// <summary>
            /// Returns the same instance, so pipeline commands that clone their input all share
            /// this one object.
            /// </summary>
            public override PerfData Clone()
            {
                return this;
            }
            public override PerfData CloneEmpty()
            {
                return this;
            }

            // show stats of the profiles and links to top down and bottom up analysis
            public StringList GetHtml()
            {
                // Each table takes the same profiles in the same order, so rows line up across the
                // three sections.
                ConsoleTablePrinterHtml <Profile> generalStats = new GeneralStatsTableHtml(this, null); 
                ConsoleTablePrinterHtml<Profile> top = new TopDownAnalysisTableHtml(this, null);
                ConsoleTablePrinterHtml<Profile> bottom = new BottomUpAnalysisTableHtml(this, null);

                Profile profile;
                // The "last" key is skipped so a profile that is also @last is not listed twice.
                // Temporaries that are not a Profile are ignored.
                foreach (var key in CoreData.temps.Keys)
                {
                    if (key == "last")
                        continue;
                    profile = CoreData.temps[key] as Profile;
                    if (profile != null)
                    {
                        generalStats.Add(profile);
                        top.Add(profile);
                        bottom.Add(profile);
                    }
                }

                StringList result = new StringList();
                // The sections are joined with paragraph and line-break markup, so the result is
                // meant for the HTML body.
                result.Add(generalStats.PrintTable());
                result.Add("<p/><br/><p/>");
                result.Add(top.PrintTable());
                result.Add("<p/><br/><p/>");
                result.Add(bottom.PrintTable());

                return result;
            }

            // show stats of the profiles and links to top down and bottom up analysis
            public StringList GetHtmlWithCommands(FormCommandCollection commands)
            {
                // Same layout as GetHtml, but with the form's command collection, so the table
                // rows can carry live command links.
                ConsoleTablePrinterHtml<Profile> generalStats = new GeneralStatsTableHtml(this, commands);
                ConsoleTablePrinterHtml<Profile> top = new TopDownAnalysisTableHtml(this, commands);
                ConsoleTablePrinterHtml<Profile> bottom = new BottomUpAnalysisTableHtml(this, commands);

                Profile profile;
                foreach (var key in CoreData.temps.Keys)
                {
                    if (key == "last")
                        continue;
                    profile = CoreData.temps[key] as Profile;
                    if (profile != null)
                    {
                        generalStats.Add(profile);
                        top.Add(profile);
                        bottom.Add(profile);
                    }
                }

                StringList result = new StringList();
                result.Add(generalStats.PrintTable());
                result.Add("<p/><br/><p/>");
                result.Add(top.PrintTable());
                result.Add("<p/><br/><p/>");
                result.Add(bottom.PrintTable());

                return result;
            }
        }
    }

    public class Info : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "profileinfo";
        private static readonly string help = "Get information about a profile (this includes when it was taken, hardware, etc...).";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Fails with OperationNotSupportedException unless the Info flag is set in
        /// SupportedDataTypes. Otherwise returns the Clone() result of the info with its command
        /// stack reset.
        /// </summary>
        new public static ProfileInfo Invoke(Profile profile)
        {
            if ((profile.SupportedDataTypes & PerfDataType.Info) != PerfDataType.Info)
                throw new OperationNotSupportedException(name, "This profile doesn't have profile info");
            ProfileInfo clone = profile.Info.Clone() as ProfileInfo;
            clone.ResetCommandStack();
            return clone;
        }
    }

    public class Functions : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "functions";
        private static readonly string help = "Get the function data out of a profile.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Same pattern as profileinfo, gated on the FunctionSummary flag.
        /// </summary>
        new public static FunctionSummaryData Invoke(Profile profile)
        {
            if ((profile.SupportedDataTypes & PerfDataType.FunctionSummary) != PerfDataType.FunctionSummary)
                throw new OperationNotSupportedException(name, "This profile doesn't have a FunctionSummary");
            FunctionSummaryData clone = profile.Functions.Clone() as FunctionSummaryData;
            clone.ResetCommandStack();
            return clone;
        }
    }

    public class Modules : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "modules";
        private static readonly string help = "Get the module data out of a profile.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Same pattern, gated on the ModuleSummary flag.
        /// </summary>
        new public static ModuleSummaryData Invoke(Profile profile)
        {
            if ((profile.SupportedDataTypes & PerfDataType.ModuleSummary) != PerfDataType.ModuleSummary)
                throw new OperationNotSupportedException(name, "This profile doesn't have a ModulesSummary");
            ModuleSummaryData clone = profile.Modules.Clone() as ModuleSummaryData;
            clone.ResetCommandStack();
            return clone;
        }
    }

    public class Butterfly : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "butterfly";
        private static readonly string help = "Get the butterfly out of a profile.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Same pattern, gated on the CallerCallee flag, returning the caller/callee view.
        /// </summary>
        new public static CallerCalleeData Invoke(Profile profile)
        {
            if ((profile.SupportedDataTypes & PerfDataType.CallerCallee) != PerfDataType.CallerCallee)
                throw new OperationNotSupportedException(name, "This profile doesn't have a Butterfly view");
            CallerCalleeData clone = profile.Butterfly.Clone() as CallerCalleeData;
            clone.ResetCommandStack();
            return clone;
        }
    }

    public class CallTree : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "calltree";
        private static readonly string help = "Get the call tree out of a profile.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Same pattern, gated on the CallTree flag. The result is the input that compacttree and
        /// callee work on.
        /// </summary>
        new public static CallTreeData Invoke(Profile profile)
        {
            if ((profile.SupportedDataTypes & PerfDataType.CallTree) != PerfDataType.CallTree)
                throw new OperationNotSupportedException(name, "This profile doesn't have a CallTree view");
            CallTreeData clone = profile.CallTree.Clone() as CallTreeData;
            clone.ResetCommandStack();
            return clone;
        }
    }

    public class Sort : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "sort";
        private static readonly string help = "Sort a ISortable (e.g. FunctionSummary, ModuleSummary). Each type has " + 
                                              "its own sort types (e.g. 'name', 'address', 'exclusive', etc...).";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Without an explicit direction, sorting is descending, so "sort ex" puts the largest
        /// exclusive values first.
        /// </summary>
        new public static PerfData.ISortable Invoke(PerfData.ISortable data, PerfData.SortField field)
        {
            return Invoke(data, field, PerfData.SortDirection.Descending);
        }
        new public static PerfData.ISortable Invoke(PerfData.ISortable data, PerfData.SortField field, PerfData.SortDirection direction)
        {
            // An ArgumentException from the data's Sort is reported as an unsupported field or
            // direction, naming both in the message.
            try { return data.Sort(field, direction); }
            catch (ArgumentException) {
                throw new OperationNotSupportedException(name, "This data type doesn't support sorting by: '" + field + "' or in direction: '" + direction + "'");
            }
        }
    }

    public class Callee : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "callee";
        private static readonly string help = "Find a specific function or set of functions and extract portions of a " +
                                              "call tree which show you the callers for the specified function or functions.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion


        /// <summary>
        /// Defaults to exact name matching and passes -1 as the depth.
        /// </summary>
        new public static CallTreeData Invoke(CallTreeData data, string functionName)
        {
            return Invoke(data, functionName, PerfData.SearchType.ExactlyMatches, -1);
        }
        new public static CallTreeData Invoke(CallTreeData data, string functionName, int depth)
        {
            return Invoke(data, functionName, PerfData.SearchType.ExactlyMatches, depth);
        }
        /// <summary>
        /// Every overload ends here; the data's GetCalleeMap does all the searching and extraction.
        /// </summary>
        new public static CallTreeData Invoke(CallTreeData data, string functionName, PerfData.SearchType type, int depth)
        {
            return data.GetCalleeMap(functionName, type, depth);
        }
    }

    public class Top : ReflectionCommand
    {
        #region ICommand
        private static readonly string name = "top";
        private static readonly string help = "Show top <num> items from an IList. <num> is optional, if empty the 1 top item is returned.";
        public override string Name { get { return name; } }
        public override string Help { get { return help; } }
        #endregion

        /// <summary>
        /// Returns at most the first item; an empty input gives an empty list of the same type.
        /// </summary>
        new public static PerfData.IList Invoke(PerfData.IList list)
        {
            // CloneEmpty keeps the input's concrete list type, so the result can still be sorted,
            // printed or piped like the original.
            PerfData.IList tlist = (PerfData.IList)((PerfData)list).CloneEmpty();
            if (list.Count > 0)
                tlist.Add(list.GetItem(0));
            // Close is called once all items have been added and before the list is returned.
            tlist.Close();
            return tlist;
        }

        new public static PerfData.IList Invoke(PerfData.IList list, int numToDisplay)
        {
            // The count is capped at the list size: 100 requested from 3 items gives 3, while zero
            // or a negative number gives an empty list.
            int limit = Math.Min(list.Count, numToDisplay);
            PerfData.IList tlist = (PerfData.IList)((PerfData)list).CloneEmpty();
            for (int i = 0; i < limit; i++)
                tlist.Add(list.GetItem(i));
            tlist.Close();
            return tlist;
        }
    }
}
