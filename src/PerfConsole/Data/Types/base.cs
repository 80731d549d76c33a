/*
 * Base for profile entries: stores a name with exclusive and inclusive percentages, sample counts
 * and a mark flag, prints them, and matches the name against a search pattern. The constraint T :
 * Base<T> lets the nested comparers take the concrete entry type and still read the protected
 * counters directly, so derived types can hand NameSort, ExclusiveSort or InclusiveSort straight
 * to List<T>.Sort.
 */
using System;
using System.Collections.Generic;

namespace PerfConsole.Data.Types 
{
    public abstract class Base<T> : PerfData, IBaseEntry, IMatchableEntry
        where T:Base<T>
    {
        protected float perInclusive;
        protected float perExclusive;
        protected long sampleInclusive;
        protected long sampleExclusive;
        protected bool marked;

        public override StringList Print()
        {
            return new StringList(name + " [e:" + perExclusive + "; i:" + perInclusive + "]");
        }

        /// <summary>
        /// Sets name, declared in PerfData, along with the counters; no value is checked, so
        /// negative or inconsistent figures are stored as given.
        /// </summary>
        public Base(string name, float perExclusive, float perInclusive, long sampleExclusive, long sampleInclusive, bool marked)
        {
            this.name = name;
            this.perInclusive = perInclusive;
            this.perExclusive = perExclusive;
            this.sampleExclusive = sampleExclusive;
            this.sampleInclusive = sampleInclusive;
            this.marked = marked;
        }

        public float InclusivePercentage
        {
            get { return perInclusive; }
            set { perInclusive = value; }
        }

        public float ExclusivePercentage
        {
            get { return perExclusive; }
            set { perExclusive = value; }
        }

        public long InclusiveSamples
        {
            get { return sampleInclusive; }
            set { sampleInclusive = value; }
        }

        public long ExclusiveSamples
        {
            get { return sampleExclusive; }
            set { sampleExclusive = value; }
        }

        public bool Marked
        {
            get { return marked; }
            set { marked = value; }
        }

        /// <summary>
        /// Only SearchField.Name is accepted; other fields throw ArgumentException unless a derived
        /// type overrides this. Both sides are lowered with the current culture's ToLower before
        /// testing.
        /// </summary>
        public virtual bool IsMatch(string match, SearchField field, SearchType type)
        {
            if (field != SearchField.Name)
                throw new ArgumentException("only name matching is supported on this type");

            //  Read the name up to the first '(' -- this doesn't exist in VS, and
            //  doesn't make sense in straight name matching in the PerfConsole
            string consider = Name;
            if (match.IndexOf('(') == -1) {
                int openParen = consider.IndexOf('(');
                openParen = (openParen != -1) ? openParen : (consider.Length);
                consider = consider.Substring(0, openParen);
            }

            consider = consider.ToLower();
            match = match.ToLower();

            switch (type)
            {
                case SearchType.ExactlyMatches:
                    // ExactlyMatches tests the whole Name, parameter list included, not the
                    // trimmed candidate; with Name "Foo(int)" the pattern "foo" matches for
                    // Contains and BeginsWith but not here, while "foo(int)" matches here.
                    return (Name.ToLower() == match);
                case SearchType.Contains:
                    return (consider.IndexOf(match) != -1);
                case SearchType.BeginsWith:
                    return consider.StartsWith(match);
                case SearchType.EndsWith:
                    return consider.EndsWith(match);
                // A SearchType not listed above never matches.
                default:
                    return false;
            }
        }

        //  These sort functions are convenient for derived types to use, although
        //  they do work on the Type<T> level -- the comparisons are at most a
        //  min effort check until a cast due to managed type constraints.
        public class NameSort : System.Collections.Generic.IComparer<T>
        {
            /// <summary>
            /// Defaults to false, so the parameterless constructor gives a descending order.
            /// </summary>
            bool backwards;
            public NameSort() { }
            /// <summary>
            /// Descending keeps backwards false; any other direction sets it, which makes Compare
            /// test x against y and so sort ascending.
            /// </summary>
            public NameSort(SortDirection direction)
            {
                if (direction == SortDirection.Descending)
                    backwards = false;
                else
                    backwards = true;
            }
            int System.Collections.Generic.IComparer<T>.Compare(T x, T y)
            {
                // string.Compare here is culture-sensitive and places a null name before any
                // other.
                if (backwards)
                    return string.Compare(x.Name, y.Name);
                else return string.Compare(y.Name, x.Name);
            }
        }

        public class ExclusiveSort : System.Collections.Generic.IComparer<T>
        {
            bool backwards;
            public ExclusiveSort() { }
            public ExclusiveSort(SortDirection direction)
            {
                if (direction == SortDirection.Descending)
                    backwards = false;
                else
                    backwards = true;
            }
            int System.Collections.Generic.IComparer<T>.Compare(T x, T y)
            {

                // Example with 5 and 10: descending compares 10 with 5, gets a positive result and
                // so puts the 10 entry first; ascending reverses that.
                if (backwards)
                    return x.perExclusive.CompareTo(y.perExclusive);
                else return y.perExclusive.CompareTo(x.perExclusive);
            }
        }

        public class InclusiveSort : System.Collections.Generic.IComparer<T>
        {
            bool backwards;
            public InclusiveSort() { }
            public InclusiveSort(SortDirection direction)
            {
                if (direction == SortDirection.Descending)
                    backwards = false;
                else
                    backwards = true;
            }
            int System.Collections.Generic.IComparer<T>.Compare(T x, T y)
            {
                // Same direction rule as ExclusiveSort, applied to the inclusive percentage.
                if (backwards) 
                    return x.perInclusive.CompareTo(y.perInclusive);
                else return y.perInclusive.CompareTo(x.perInclusive);
            }
        }

    }
}
