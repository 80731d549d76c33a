/*
 * Represents one node of a call tree built from Function data. Each entry holds a function's
 * identity and sample figures, plus a depth, an id and a list of child entries. Trees are grown
 * with AddChild or AddChildFold. Folding merges an entry into one with the same module and
 * function name: it sums percentages and sample counts, merges children recursively, then re-sorts
 * the child list with Base<CallTreeEntry>.InclusiveSort. The private copy constructors make deep
 * copies, copies without children, or copies cut off at a stored depth, and ReLevel resets depths
 * through a subtree.
 */
namespace PerfConsole.Data.Types
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime;
    using PerfConsole.Data;

    public sealed class CallTreeEntry : 
        FunctionBase<CallTreeEntry>, 
        IComparable<CallTreeEntry>, 
        IEnumerable<CallTreeEntry>,
        IEnumerable
    {
        /// <summary>
        /// Depth defaults to -1 and id to 0, and the entry starts with no child list.
        /// </summary>
        public CallTreeEntry(Function main) : this(main, -1) { }
        public CallTreeEntry(Function main, int depth) : this(main, depth, 0) { }
        /// <summary>
        /// Copies every figure of the Function, including Marked, into the base type.
        /// </summary>
        public CallTreeEntry(Function main, int depth, long id) : 
            base (main.Name, main.ModuleName, main.FunctionAddress, 
            main.ExclusivePercentage, main.InclusivePercentage,
            main.ExclusiveSamples, main.InclusiveSamples,
            main.Filename, main.LineNumber, main.Marked)
        {
            this.depth = depth;
            this.id = id;
        }

        private CallTreeEntry(CallTreeEntry other) : this(other, true) { }
        /// <summary>
        /// When includeChildren is true, each child is copied through the one-argument constructor,
        /// so the copy covers the whole subtree. When it is false, the new entry has no child list.
        /// </summary>
        private CallTreeEntry(CallTreeEntry other, bool includeChildren) :
            base(other.Name, other.ModuleName, other.FunctionAddress,
                other.ExclusivePercentage, other.InclusivePercentage,
                other.ExclusiveSamples, other.InclusiveSamples,
                other.Filename, other.LineNumber, other.Marked)
        {
            this.depth = other.depth;
            this.id = other.id;
            CloneInternal(other);

            if (includeChildren && other.children != null)
            {
                this.children = new List<CallTreeEntry>(other.children.Count);
                foreach (CallTreeEntry child in other.children)
                {
                    children.Add(new CallTreeEntry(child));
                }
            }
        }

        /// <summary>
        /// The cut-off compares each entry's own stored depth with maxDepth, not its distance from
        /// the entry being copied. For example, with a root at depth 0 and maxDepth 2, the root and
        /// its depth-1 children keep copied children, and the depth-2 entries come out childless.
        /// Stored depths therefore need to be consistent, for instance after ReLevel.
        /// </summary>
        private CallTreeEntry(CallTreeEntry other, int maxDepth) :
            base(other.Name, other.ModuleName, other.FunctionAddress,
                other.ExclusivePercentage, other.InclusivePercentage,
                other.ExclusiveSamples, other.InclusiveSamples,
                other.Filename, other.LineNumber, other.Marked)
        {
            this.depth = other.depth;
            this.id = other.id;
            CloneInternal(other);

            if (depth < maxDepth && other.children != null)
            {
                this.children = new List<CallTreeEntry>(other.children.Count);
                foreach (CallTreeEntry child in other.children)
                {
                    children.Add(new CallTreeEntry(child, maxDepth));
                }
            }
        }

        public override PerfData Clone() { return new CallTreeEntry(this); }
        public override PerfData CloneEmpty() { return null; }
        public CallTreeEntry CloneNoChildren() 
        { 
            return new CallTreeEntry(this, false); 
        }
        public CallTreeEntry CloneDepth(int depth)
        {
            return new CallTreeEntry(this, depth);
        }

        /// <summary>
        /// Builds a new Function from the current figures. The Marked flag is not passed to it.
        /// </summary>
        public Function AsFunction
        {
            get
            {
                return new Function(Name, ModuleName, FunctionAddress,
                    ExclusivePercentage, InclusivePercentage,
                    ExclusiveSamples, InclusiveSamples,
                    Filename, LineNumber);
            }
        }

        /// <summary>
        /// The list is created only when HasChildren is false. A list that exists but is empty is
        /// replaced by a new one.
        /// </summary>
        public void AddChild(CallTreeEntry child)
        {
            if (!HasChildren)
            {
                this.children = new List<CallTreeEntry>();
            }
            children.Add(child);
        }

        /// <summary>
        /// The new child is folded into each existing child with the same module and name. It is
        /// attached as it is, not copied, only when none matches.
        /// </summary>
        public void AddChildFold(CallTreeEntry newChild)
        {
            bool match = false;
            if (HasChildren)
            {
                foreach (CallTreeEntry child in children)
                {
                    if (child.Equals(newChild))
                    {
                        child.Fold(newChild);
                        match = true;
                    }
                }
            }
            if (!match)
            {
                AddChild(newChild);
            }
        }

        /// <summary>
        /// Matching uses Equals, so only module and function name count. For example, inclusive
        /// samples of 10 here and 5 in other give 15. The same summing recurses into matched
        /// children.
        /// </summary>
        public void Fold(CallTreeEntry other)
        {
            // The percentages and the sample counts are summed.
            this.perInclusive += other.InclusivePercentage;
            this.perExclusive += other.ExclusivePercentage;
            this.sampleInclusive += other.InclusiveSamples;
            this.sampleExclusive += other.ExclusiveSamples;

            if (other.HasChildren)
            {
                if (HasChildren)
                {
                    bool childrenMatched = false;
                    // Each of other's children folds into the first equal child here or is
                    // appended. Appended entries are copies, so later folds into this tree leave
                    // other's entries unchanged.
                    foreach (CallTreeEntry oc in other.children)
                    {
                        childrenMatched = false;
                        foreach (CallTreeEntry c in children)
                        {
                            if (c.Equals(oc))
                            {
                                c.Fold(oc);
                                childrenMatched = true;
                                break;
                            }
                        }
                        if (!childrenMatched)
                        {
                            this.AddChild((CallTreeEntry)oc.Clone());
                        }
                    }
                }
                else // just copy them over
                {
                    // These children are attached as copies, as above.
                    foreach (CallTreeEntry otherChildren in other.children)
                    {
                        AddChild((CallTreeEntry)otherChildren.Clone());
                    }
                }
            }

            SortInternal(); // re-sort based on changes
        }

        /// <summary>
        /// False both when no list was ever created and when the list is empty.
        /// </summary>
        public bool HasChildren
        {
            get 
            {
                return children != null && children.Count > 0; 
            }
        }
        public long Id { get { return id; } }
        public int Depth
        {
            get { return depth; }
            set { depth = value; }
        }
        /// <summary>
        /// Never returns null. An entry without a list returns a single static empty list that all
        /// such entries share, so children are attached through AddChild.
        /// </summary>
        public IList<CallTreeEntry> Children
        {
            get
            {
                if (children == null)
                {
                    return CallTreeEntry.emptyChildren;
                }
                return children;
            }
        }

        /// <summary>
        /// Sets this entry to level and each descendant one level deeper. For example, ReLevel(0)
        /// gives children depth 1 and grandchildren depth 2.
        /// </summary>
        public void ReLevel(int level)
        {
            this.depth = level;
            if (HasChildren)
            {
                foreach (CallTreeEntry child in children)
                {
                    child.ReLevel(level + 1);
                }
            }
        }

        /// <summary>
        /// Lists with fewer than two entries are left as they are.
        /// </summary>
        public void SortInternal()
        {
            if (children != null && children.Count > 1)
            {
                IComparer<CallTreeEntry> compare = new Base<CallTreeEntry>.InclusiveSort();
                children.Sort(compare);
            }
        }

        /// <summary>
        /// Returns 0 whenever Equals holds. Otherwise entries are ordered by module name, and by
        /// function name within the same module.
        /// </summary>
        public int CompareTo(CallTreeEntry other)
        {
            if (Equals(other))
            {
                return 0;
            }

            int result = ModuleName.CompareTo(other.ModuleName);
            if (result == 0)
            {
                result = this.Name.CompareTo(other.Name);
            }
            return result;
        }

        /// <summary>
        /// Identity is the function and module name alone. Address, file, line and sample figures
        /// are ignored, which lets folding merge calls to the same function.
        /// </summary>
        public bool Equals(CallTreeEntry other)
        {
            if (Name.Equals(other.Name) && ModuleName.Equals(other.ModuleName))
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return ToString(true);
        }

        public string ToString(bool usePadding)
        {
            string indent = "";
            if (usePadding)
            {
                // Padding is two spaces per level, so depth 3 gives six. The default depth of -1
                // gives none.
                indent = new string(' ', Math.Max(depth, 0) * 2);
            }
            // Produces text such as "mod!func [e,i]", using the percentage properties.
            return indent + ModuleName + "!" + Name
                + " [" + ExclusivePercentage + "," + InclusivePercentage + "]";
        }

        /// <summary>
        /// Reads the fields directly and adds the depth and the number of direct children.
        /// </summary>
        public override StringList Print()
        {
            return new StringList(
                moduleName + "!" + name
                + " [e:" + perExclusive + "; i:" + perInclusive + "]"
                + ", depth=" + depth + ", children="
                + (HasChildren ? children.Count : 0)
                );
        }

        //
        // collection support requirements
        // 

        public IEnumerator<CallTreeEntry> GetEnumerator()
        {
            // Yields direct children only, not deeper descendants. It yields nothing when there is
            // no list or the list is empty.
            if (HasChildren)
            {
                foreach (CallTreeEntry child in children)
                {
                    yield return child;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (HasChildren)
            {
                foreach (CallTreeEntry child in children)
                {
                    yield return child;
                }
            }
        }

        #region Data members
        private long id;
        /// <summary>
        /// Set by the constructors, by the Depth setter and by ReLevel. It drives both padding and
        /// the CloneDepth cut-off.
        /// </summary>
        private int depth;
        /// <summary>
        /// Stays null until the first AddChild, or until a copy brings children over.
        /// </summary>
        private List<CallTreeEntry> children;
        private static List<CallTreeEntry> emptyChildren = new List<CallTreeEntry>(0);
        #endregion
    }
}
