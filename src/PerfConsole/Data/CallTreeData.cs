using System;
using System.Collections.Generic;
using PerfConsole.Shared;
using PerfConsole.Data;
using PerfConsole.Data.Types;
using PerfConsole.Data.Output;
using PerfConsole.Data.Output.Html;
using PerfConsole.Settings;

namespace PerfConsole.Data
{
    /// <summary>
    /// Contains profiler data.
    /// </summary>
    public sealed class CallTreeData : PerfData, PerfData.ISearchable, PerfData.ITrimable, PerfData.IHtmlPrintable, IPerfData
    {
        /// <summary>
        /// Internal class representing a Calltree as a graph.
        /// </summary>
        private class CallTreeMap
        {
            /// <summary>
            /// The entry of the tree which contains the main thread entry
            /// </summary>
            public CallTreeEntry root;

            /// <summary>
            /// The maximum depth of the tree
            /// </summary>
            public int maxDepth;

            /// <summary>
            /// Flags whether one of our construction methods has already been called.
            /// If a method has already been called, we don't need to initialize again.
            /// </summary>
            public bool inited;

            /// <summary>
            /// Creates an empty map
            /// </summary>
            public CallTreeMap()
            {
                maxDepth = 0;
                root = new CallTreeEntry(new PerfConsole.Data.Types.Function("ROOT"));
                inited = false;
            }

            /// <summary>
            /// Receives a list representing the .csv CallTree data, and builds the 
            /// tree data structure from it
            /// </summary>
            /// <param name="list">a list of CallTreeEntries that represent the .csv</param>
            public void Init(List<CallTreeEntry> list)
            {
                // An empty or null list leaves the map uninitialised, so a later Init call can
                // still build it; the root keeps no children and maxDepth stays 0.
                if (list == null || list.Count == 0) { return; }
                if (inited) { ERROR.WRITE("This CallTreeMap has already been initialized"); return; }

                // The stack holds the current path from the synthetic root down to the last entry
                // added; its count is always one more than that entry's depth, and the entries
                // come in pre-order from the list.
                SimpleStack<CallTreeEntry> roots = new SimpleStack<CallTreeEntry>();
                roots.Push(root);

                foreach (CallTreeEntry c in list)
                {   
                    // A shallower or equal entry closes off deeper subtrees: pop until the top of
                    // the stack sits at depth c.Depth - 1, so the entry attaches to its real
                    // parent. For example, with the path ROOT, a(0), b(1), c(2) and a new entry of
                    // depth 1, c and b are popped and sorted, and the new entry goes under a.
                    if(roots.Count > c.Depth) {
                        
                        // Each popped node is complete, because no later pre-order entry can
                        // attach below it, so it is sorted now and never touched again.
                        while(roots.Count > c.Depth + 1){
                            roots.Pop().SortInternal();
                        }

                    }else if (roots.Count == c.Depth) {

                        // When the stack count equals the depth, the top is a sibling at the same
                        // depth, so only that one node is popped.
                        roots.Pop().SortInternal();

                    }
                    
                    // This assumes no entry is more than one level deeper than the entry before
                    // it; if one is, it attaches to whatever is on top of the stack and its own
                    // Depth no longer matches its position.
                    roots.Peek().AddChild(c);

                    roots.Push(c);
                    // maxDepth counts the stack including the synthetic root, so it is one more
                    // than the deepest entry's Depth. An entry at depth 2 gives 4.
                    maxDepth = Math.Max(maxDepth, roots.Count);
                }

                //Get the rest of the tree that hasn't been added/sorted yet...
                while (roots.Count > 0)
                {
                    // This also sorts the synthetic root, which is always the last node popped.
                    roots.Pop().SortInternal();
                }

                //Label ourselves as Initted..
                inited = true;
            }

            /// <summary>
            /// Constructs a deep copy of the passed in CallTreeMap
            /// </summary>
            /// <param name="map">The map to copy</param>
            public void InitCopy(CallTreeMap map)
            {
                if (inited) { ERROR.WRITE("This CallTreeMap has already been initialized"); return; }
                // The whole tree is cloned, so trims and searches on the copy never mutate this
                // map's entries.
                root = (CallTreeEntry)map.root.Clone();
                maxDepth = map.maxDepth;
                inited = true;
            }

            /// <summary>
            /// Constructs a shallow copy of the tree: the resulting tree limits to the depth supplied
            /// </summary>
            /// <param name="map">The map to copy</param>
            /// <param name="depth">The desired depth</param>
            public void InitDepth(CallTreeMap map, int depth)
            {
                //We can only initialize once.
                if (inited) { ERROR.WRITE("This CallTreeMap has already been initialized"); return; }

                // The copy takes maxDepth from the requested depth, not from the depth that was
                // actually reached.
                root = map.root.CloneDepth(depth);
                maxDepth = depth;
                inited = true;
            }

            /// <summary>
            /// Constructs a copy of the tree: the resulting tree contains all the callers of the function name
            /// supplied relative to that function. Functions matched will be at depth 0.
            /// </summary>
            /// <param name="map">The map to copy from</param>
            /// <param name="functionNameToMatch">The function name to try route matching</param>
            /// <param name="type">How to handle matching the function name</param>
            public void InitCaller(CallTreeMap map, string functionNameToMatch, SearchType type)
            {
                //We can only initialize once.
                if (inited) { ERROR.WRITE("This CallTreeMap has already been initialized"); }

                //Remember the original minimum depth, it'll be useful for relevelling
                int originalMinDepth = map.root.HasChildren ? map.root.Children[0].Depth : 0;
                // These are the names of matched ancestors on the current path. A recursive call
                // to a match is not added again beneath an outer call to the same function.
                SimpleStack<string> parentRoutes = new SimpleStack<string>();
                Search(this, map.root, functionNameToMatch, type, parentRoutes);

                // The starting value is the source maxDepth, so the minimum found can never be
                // larger than it; with no matches, root has no children and maxDepth is set to 0.
                int newMinDepth = map.maxDepth;
                foreach (CallTreeEntry c in root.Children) {
                    newMinDepth = Math.Min(newMinDepth, c.Depth);
                    // Each match is re-levelled to the source tree's shallowest depth, so matches
                    // sit at the top level of the result.
                    c.ReLevel(originalMinDepth);
                }
                root.SortInternal();
                maxDepth = map.maxDepth - newMinDepth;
                inited = true;
            }

            /// <summary>
            /// Constructs a copy of the tree: the resulting tree contains all the functions which pass
            /// the threshold as interpreted by the rest of the arguments.
            /// </summary>
            /// <param name="map">The map to copy from</param>
            /// <param name="field">The profile field to test on</param>
            /// <param name="cutoff">The way to test on the field</param>
            /// <param name="amount">The expected value of the field to use in comparison.</param>
            public void InitTrim(CallTreeMap map, TrimField field, TrimCutoff cutoff, float amount)
            {
                //We can only initialize once.
                if (inited) { ERROR.WRITE("This CallTreeMap has already been initialized"); }
                // Each top-level subtree is trimmed separately. A node that fails the cutoff is
                // dropped together with its whole subtree, even if a descendant would pass.
                foreach (CallTreeEntry c in map.root.Children)
                {
                    Trim(root, c, field, cutoff, amount);
                }
                maxDepth = map.maxDepth;
                inited = true;
            }

            /// <summary>
            /// Constructs a copy of the tree much like InitTrim with an exception that, once we have a
            /// valid match for a trim the children are ignored.
            /// </summary>
            /// <param name="map">The map to copy from</param>
            /// <param name="field">The profile field to test on</param>
            /// <param name="cutoff">The way to test on the field</param>
            /// <param name="amount">The expected value of the field to use in comparison.</param>
            /// <param name="functionName">The name to exclude children from</param>
            public void InitTrim2(CallTreeMap map, TrimField field, TrimCutoff cutoff, float amount, SearchType type, string functionName)
            {
                //We can only initialize once.
                if (inited) { ERROR.WRITE("This CallTreeMap has already been initialized"); }
                // This differs from InitTrim in one way: a node whose name matches is copied
                // whole, children included, with no cutoff test applied beneath it.
                foreach (CallTreeEntry c in map.root.Children)
                {
                    Trim2(root, c, field, cutoff, amount, type, functionName);
                }
                maxDepth = map.maxDepth;
                inited = true;
            }

            /// <summary>
            /// Constructs a copy of the tree: the resulting tree contains all the calls of the function name
            /// supplied relative to the root of the tree. Functions matched are the leaf nodes of the tree.
            /// </summary>
            /// <param name="map">The map to copy</param>
            /// <param name="functionNameToMatch">The function name to try route matching</param>
            /// <param name="type">How to handle matching the function name</param>
            public void InitCallee(CallTreeMap map, string functionNameToMatch, SearchType type, int depth)
            {
                // This stack holds the path from the top level down to the node being visited. It
                // is shared through the recursion and pushed and popped once per visit.
                SimpleStack<PerfConsole.Data.Types.CallTreeEntry> roots = new SimpleStack<PerfConsole.Data.Types.CallTreeEntry>();

                foreach (PerfConsole.Data.Types.CallTreeEntry c in map.root.Children)
                {
                    // Each matching node along every path is added separately; identical paths are
                    // merged by Fold.
                    FindCallee(roots, c, functionNameToMatch, type, depth);
                }

                // maxDepth is set to the depth argument, even when it is -1 (no limit).
                maxDepth = depth;
                inited = true;
            }

            /// <summary>
            /// Finds callees to a given function:
            ///     Each "leaf" (cs is the callee)
            ///     
            ///         Child        cs           cs             f2
            ///       _______       ____          ____         Call Tree
            ///         |f1|         |f1| ___\      |f1|        |
            ///          |             |         /___          |f2|
            ///         |f2|           |             \     <--- |cs|
            ///          |           |f2|               \
            ///        |cs|          |cs|
            ///       
            /// </summary>
            /// <param name="roots">The stack that is incrementally built on.</param>
            /// <param name="node">The node we're currently processing.</param>
            /// <param name="functionName">the function name to match</param>
            /// <param name="type">the type of match</param>
            private void FindCallee(SimpleStack<PerfConsole.Data.Types.CallTreeEntry> roots, PerfConsole.Data.Types.CallTreeEntry node, string functionName, SearchType type, int depth)
            {
                // The path for this visit is pushed before the match test, so Peek(i) below
                // reaches the ancestors in order from the nearest upward.
                if (node == null) { return; }

                //Add to the roots...
                roots.Push(node);

                //If we match..
                if (node.IsMatch(functionName, SearchField.Name, type))
                {
                    //Actually grab the number of functions we want to add from the top
                    int until = depth != -1 ? Math.Min(roots.Count, depth) : roots.Count;

                    //Build the path graph internally.
                    //Because we don't know percentages in .csv, we need to fake it. 
                    //I decided on at children receiving their parents inclusive times. It was easier than
                    //adding their own inclusive together going up the tree. It won't matter in the end,
                    //because if they're equivalent functions then it'd be noted at the top level.
                    //Non equivalent functions means they wouldn't have matched this "until" if we had use cs path
                    CallTreeEntry root = roots.Peek().CloneNoChildren();
                    // Only `until` nodes are kept, counting the match itself, so depth 2 keeps the
                    // match and its direct caller only. Each wrapper inverts the path, so the
                    // callee becomes the top node and each caller becomes its child.
                    for (int i = 1; i < until; i++)
                    {
                        CallTreeEntry parent = roots.Peek(i);
                        // A caller's inclusive figure is its own exclusive value plus the
                        // accumulated inclusive of the chain below it. With a callee inclusive of
                        // 10 and a caller exclusive of 3, the wrapper shows 13.
                        CallTreeEntry temp = new CallTreeEntry(new PerfConsole.Data.Types.Function(parent.Name, parent.ModuleName, parent.FunctionAddress, parent.ExclusivePercentage, parent.ExclusivePercentage + root.InclusivePercentage, 0, 0, parent.Filename, parent.LineNumber));
                        // This zeroes the exclusive value on the walked map's entry, so a later
                        // match through the same caller does not count it again. GetCalleeMap
                        // walks a copy, so the source tree keeps its values.
                        parent.ExclusivePercentage = 0.0f;

                        temp.AddChild(root); //temp will become the child, root the parent
                        root = temp; //So now we can connect it to the other temp
                    }
                    //Relevel
                    root.ReLevel(0);


                    // The inverted chain is wrapped in a copy of the root so that Fold can merge
                    // it into the existing result from the top.
                    CallTreeEntry parentRoot = this.root.CloneNoChildren();
                    parentRoot.AddChild(root);
                    this.root.Fold(parentRoot);


                    // A match stops the descent: nested matches below it are not searched, and the
                    // path must still be popped before returning.
                    roots.Pop();
                    return;
                }

                //Otherwise we didn't match, look at child routes...
                foreach (CallTreeEntry c in node.Children)
                {
                    FindCallee(roots, c, functionName, type, depth);
                }

                //Remove from roots...
                roots.Pop();
            }

            /// <summary>
            /// internal helper for trimming a tree
            /// </summary>
            /// <param name="parent">The parent node that we're building the new tree at.</param>
            /// <param name="currentEntry">The node we're thinking about now</param>
            /// <param name="field">The profile field to test on</param>
            /// <param name="cutoff">The way to test on the field</param>
            /// <param name="amount">The expected value of the field to use in comparison.</param>
            /// <param name="type">Type match</param>
            /// <param name="functionName">the function name</param>
            private void Trim2(CallTreeEntry parent, CallTreeEntry currentEntry, TrimField field, TrimCutoff cutoff, float amount, SearchType type, string functionName)
            {
                // A matching name is copied with its full subtree and stops the cutoff test for
                // that branch.
                if(currentEntry.IsMatch(functionName, SearchField.Name, type))
                {
                    parent.AddChild((CallTreeEntry)currentEntry.Clone());
                    return;
                }

                bool cutTest = false;
                float test = 0.0f;

                switch (field)
                {
                    case TrimField.ExclusivePercentage:
                        // Only inclusive percentage paired with a GreaterThan cutoff is accepted;
                        // the other supported field and cutoff throw. Any enum value not listed
                        // leaves cutTest false, and the node is dropped.
                        throw new ArgumentException("CallTreeMap doesn't support trimming by exclusive time");
                    case TrimField.InclusivePercentage:
                        test = currentEntry.InclusivePercentage;
                        break;
                }

                switch (cutoff)
                {
                    case TrimCutoff.LessThan:
                        throw new ArgumentException("CallTreeMap doesn't support trimming by LessThan cutoff");
                    case TrimCutoff.GreaterThan:
                        // The threshold is inclusive: an amount of 5 keeps a node at exactly 5%.
                        if (test >= amount)
                        {
                            cutTest = true;
                        }
                        break;
                }

                if (cutTest)
                {

                    CallTreeEntry n = currentEntry.CloneNoChildren();
                    parent.AddChild(n);

                    foreach (CallTreeEntry c in currentEntry.Children)
                    {
                        Trim2(n, c, field, cutoff, amount, type, functionName);
                    }
                }
            }

            /// <summary>
            /// internal helper for trimming a tree
            /// </summary>
            /// <param name="parent">The parent node that we're building the new tree at.</param>
            /// <param name="currentEntry">The node we're thinking about now</param>
            /// <param name="field">The profile field to test on</param>
            /// <param name="cutoff">The way to test on the field</param>
            /// <param name="amount">The expected value of the field to use in comparison.</param>
            private void Trim(CallTreeEntry parent, CallTreeEntry currentEntry, TrimField field, TrimCutoff cutoff, float amount)
            {

                bool cutTest = false;
                float test = 0.0f;

                // The same field and cutoff rules apply as in Trim2, without the exception for
                // names.
                switch (field)
                {
                    case TrimField.ExclusivePercentage:
                        throw new ArgumentException("CallTreeMap doesn't support trimming by exclusive time");
                    case TrimField.InclusivePercentage:
                        test = currentEntry.InclusivePercentage;
                        break;
                }

                switch (cutoff)
                {
                    case TrimCutoff.LessThan:
                        throw new ArgumentException("CallTreeMap doesn't support trimming by LessThan cutoff");
                    case TrimCutoff.GreaterThan:
                        // A node at exactly the threshold is kept, the same as in Trim2.
                        if (test >= amount)
                        {
                            cutTest = true;
                        }
                        break;
                }

                if (cutTest)
                {

                    CallTreeEntry n = currentEntry.CloneNoChildren();
                    parent.AddChild(n);

                    foreach (CallTreeEntry c in currentEntry.Children)
                    {
                        Trim(n, c, field, cutoff, amount);
                    }
                }
            }

            /// <summary>
            /// internal helper for searching a tree
            /// </summary>
            /// <param name="map">recursively building us</param>
            /// <param name="currentEntry">temporary currEntry node</param>
            /// <param name="functionNameToMatch">func name to match</param>
            /// <param name="type">search type</param>
            private void Search(CallTreeMap map, CallTreeEntry currentEntry, string functionNameToMatch, SearchType type, SimpleStack<string> matchedParentFunctions)
            {
                //Pop myself off at the end :D
                bool iMatched = false;
                
                // When the same function is on the path as an already-matched ancestor, that inner
                // call is skipped, so recursion does not add a duplicate caller subtree. The
                // recursion still continues through it.
                if (currentEntry.IsMatch(functionNameToMatch, SearchField.Name, type))
                {
                    //Only add the child if it's not already there!

                    bool shouldBePushed = false;

                    #region reallyBad
                    //Loop through our parents that we've matched
                    for (int i = 0; i < matchedParentFunctions.Count; i++)
                    {
                        string parentFunctionName = matchedParentFunctions.Peek(i);
                        
                        //If we're already in the tree... don't do anything.
                        if (parentFunctionName.Equals(currentEntry.Name))
                        {
                            shouldBePushed = true;
                            break;
                        }
                    }
                    #endregion

                    if (shouldBePushed == false)
                    {
                        // AddChildFold merges this match into an existing child entry instead of
                        // adding a duplicate.
                        map.root.AddChildFold((CallTreeEntry)currentEntry.Clone());
                        matchedParentFunctions.Push(currentEntry.Name);
                        iMatched = true;
                    }
                }

                foreach (CallTreeEntry c in currentEntry.Children)
                {
                    Search(map, c, functionNameToMatch, type, matchedParentFunctions);
                }

                //If I've matched, get me off of parent functions.
                if (iMatched)
                {
                    // The name is popped only if this call pushed it, so the stack stays matched
                    // to the current path.
                    matchedParentFunctions.Pop();
                }
            }

            //Uses Pre-Order Traversal
            private void PrintEntry(CallTreeEntry entry, CallTreeTablePrinter ctp)
            {
                ctp.Add(entry);
                foreach (CallTreeEntry c in entry.Children)
                {
                    PrintEntry(c,ctp);
                }
            }

            private void PrintEntry(CallTreeEntry entry, CallTreeTablePrinterHtml ctph)
            {
                ctph.Add(entry);
                foreach (CallTreeEntry c in entry.Children)
                {
                    PrintEntry(c, ctph);
                }
            }


            private CallTreeTablePrinterHtml RenderToHtml(PerfData data, FormCommandCollection commands)
            {

                // The synthetic root itself is never printed; only its descendants are printed, in
                // pre-order.
                CallTreeTablePrinterHtml ctph = new CallTreeTablePrinterHtml(data, commands, PublicSettings.ShowCounts, 10002);
                foreach (CallTreeEntry c in root.Children)
                {
                    PrintEntry(c, ctph);
                }

                ctph.EndTable();

                return ctph;
            }
            internal StringList PrintHtml(CallTreeData data, FormCommandCollection commands)
            {
                return RenderToHtml(data, commands).PrintTable();
            }

            internal ColoredStringList PrintMap()
            {
                // As with HTML output, printing starts at the root's children, leaving the
                // synthetic root out.
                CallTreeTablePrinter tPrinter = new CallTreeTablePrinter("Call Tree", 10002);
                

                foreach (CallTreeEntry c in root.Children)
                {
                    PrintEntry(c, tPrinter);
                }

                //Convert the tree to the print format
                return (ColoredStringList)tPrinter.PrintTable(); 
            }


        }

        /// <summary>
        /// The CallTreeMap of this Profile
        /// </summary>
        private CallTreeMap map;

        /// <summary>
        /// The root entry of the call tree. The root is a fake entry. It's conceptually where fork or
        /// OS calls to start are made from.
        /// </summary>
        public CallTreeEntry Root { get { return map.root; } }

        /// <summary>
        /// Maximum depth of all entries.
        /// </summary>
        public int MaxDepth { get { return map.maxDepth; } }

        /// <summary>
        /// This is a pre-order walk that includes the synthetic root. Each level adds a nested
        /// iterator, so very deep trees cost time in proportion to their depth for each item.
        /// </summary>
        private IEnumerable<CallTreeEntry> ScanInOrder(CallTreeEntry root)
        {
            yield return root;

            foreach (CallTreeEntry c in root.Children)
            {
                foreach (CallTreeEntry child in this.ScanInOrder(c))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Gets all the CallTreeEntries in the data structure in Pre-Order.
        /// </summary>
        public IEnumerable<CallTreeEntry> InOrder { get { return ScanInOrder(map.root); } }

        #region Constructors
        
        public override PerfData Clone()
        {
            CallTreeData newData = new CallTreeData(name);
            newData.CloneInternal(this);
            // CloneInternal runs first and copies the PerfData state; the map is then deep-copied,
            // so the clone is a full copy.
            newData.map.InitCopy(this.map);
            return newData;
        }

        public override PerfData CloneEmpty()
        {
            // The result has a fresh, uninitialised map, ready for exactly one Init* call.
            CallTreeData newData = new CallTreeData(name);
            newData.CloneInternal(this);
            return newData;
        }

        public override StringList Print()
        {
            ColoredStringList ret = new ColoredStringList();

            ret.Add(map.PrintMap());

            return ret;
        }

        /// <summary>
        /// Creates an empty profiler database
        /// </summary>
        /// <param name="name"></param>
        public CallTreeData(string name)
        {
            this.name = name;
            map = new CallTreeMap();
        }

        public CallTreeData(string name, List<CallTreeEntry> list)
        {
            this.name = name;
            map = new CallTreeMap();
            map.Init(list);
        }

        public CallTreeData TrimDepth(int depth)
        {
            CallTreeData newData = (CallTreeData)CloneEmpty();
            // TrimDepth, Trim, TrimException, Search and GetCalleeMap each build a new object and
            // leave this instance's tree unchanged.
            newData.map.InitDepth(this.map, depth);
            return newData;
        }

        #endregion

        #region Custom Interface Implementations

        #region ITrimable
        public ITrimable Trim(TrimField field, TrimCutoff cutoff, float amount)
        {
            CallTreeData newData = (CallTreeData)CloneEmpty();
            newData.map.InitTrim(this.map, field, cutoff, amount);
            return newData;
        }

        public CallTreeData TrimException(TrimField field, TrimCutoff cutoff, float amount, SearchType type, string functionName)
        {
            CallTreeData newData = (CallTreeData)CloneEmpty();
            newData.map.InitTrim2(this.map, field, cutoff, amount, type, functionName);
            return newData;
        }
        #endregion ITrimable

        #region ISearchable

        // Convenience MACROS!
        public ISearchable Search(string matchString)
        {
            return Search(matchString, SearchField.Name, SearchType.Contains);
        }

        public ISearchable Search(string matchString, SearchField field)
        {
            return Search(matchString, field, SearchType.Contains);
        }

        public ISearchable Search(string matchString, SearchType type)
        {
            return Search(matchString, SearchField.Name, type);
        }

        /// <summary>
        /// Finds the callers of a given function.
        ///     Root is "tangential" to the tree, and really doesn't assume particular children
        ///     Each "match" (f is the match)
        ///     
        ///         Child         f             f2
        ///       _______       ____         Call Tree       
        ///         |f1|         |f1| -___      |f1|        |
        ///          |             |    /___   /__dov     |f2|
        ///         |f|           |        \      \___     | 
        ///          |           |         \             |f|
        ///        |f3|          |f2|        \__          |f3|
        ///       
        /// </summary>
        public ISearchable Search(string matchString, SearchField field, SearchType type)
        {
            // Caller search is defined only by function name.
            if (field != SearchField.Name)
            {
                throw new ArgumentException("CallTree requires MatchField to be Name");
            }

            CallTreeData newData = (CallTreeData)CloneEmpty();
            newData.map.InitCaller(this.map, matchString, type);
            return newData;
        }

        /// <summary>
        /// Finds the callees of a given function.
        ///     Root is "tangential" to the tree, and really doesn't assume particular children
        ///     Each "leaf" (cs is the callee)
        ///     
        ///         Child        cs           cs             f2
        ///       _______       ____          ____         Call Tree
        ///         |f1|         |f1| ___\      |f1|        |
        ///          |             |         /___          |f2|
        ///         |f2|           |             \     <--- |cs|
        ///          |           |f2|               \
        ///        |cs|          |cs|
        ///       
        /// </summary>
        public CallTreeData GetCalleeMap(string functionName, SearchType type, int depth)
        {
            CallTreeData newData = (CallTreeData)CloneEmpty();
            newData.map.InitCallee(((CallTreeData)Clone()).map, functionName, type, depth);
            return newData;
        }
        #endregion ISearchable

        #region IHtmlPrintable
        public StringList GetHtml()
        {
            return map.PrintHtml(this,null);
        }

        public StringList GetHtmlWithCommands(FormCommandCollection commands)
        {
            return map.PrintHtml(this, commands);
        }
        #endregion IHtmlPrintable

        #endregion Custom Interface Implementations
    }
}
