using System;
using System.Collections.Generic;

namespace PerfConsole.Data.Types
{
    /// <summary>
    /// Used only at present for callers and callees. Is a detailed representation of a function.
    /// </summary>
    [Serializable()]
    public sealed class Butterfly : FunctionBase<Butterfly>, IComparable<Butterfly>
    {
        private int id;
        private List<Function> callers;
        private List<Function> callees;

        #region public props

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id
        {
            get { return id; }
        }
        #endregion

        /// <summary>
        /// Clone shares the callers and callees lists with the original rather than copying them,
        /// so AddCaller or SortInternal on either object changes both.
        /// </summary>
        public override PerfData Clone()
        {
            Butterfly f = new Butterfly(new Function(name, moduleName, address, perExclusive, perInclusive, sampleExclusive,
                sampleInclusive, filename, lineNumber), callers, callees, id);

            f.CloneInternal(this);
            return f;
        }

        /// <summary>
        /// The empty copy zeroes all percentages and sample counts and has no callers, callees or
        /// id. Name, module, address, file and line are kept.
        /// </summary>
        public override PerfData CloneEmpty()
        {
            return new Butterfly(new Function(Name, ModuleName, FunctionAddress, 0, 0, 0, 0, Filename, LineNumber));
        }

        #region public props

        /// <summary>
        /// One shared empty list is returned for every Butterfly that has no callers or callees.
        /// Adding to it through the Callers or Callees property would change what every such
        /// instance reports.
        /// </summary>
        private static List<Function> emptyFunctions = new List<Function>(0);

        /// <summary>
        /// Gets the callers.
        /// </summary>
        /// <value>The callers.</value>
        public IList<Function> Callers
        {
            get
            {
                if (callers == null)
                    return emptyFunctions;

                return callers;
            }
        }
        /// <summary>
        /// Gets the callees.
        /// </summary>
        /// <value>The callees.</value>
        public IList<Function> Callees
        {
            get
            {
                if (callees == null)
                    return emptyFunctions;

                return callees;
            }
        }
        #endregion

        /// <summary>
        /// Callers and callees start as null and are created on the first add. Callers that read
        /// them should go through the properties, which never return null.
        /// </summary>
        public Butterfly(Function main) : base(main.Name, main.ModuleName, main.FunctionAddress, main.ExclusivePercentage,
            main.InclusivePercentage, main.ExclusiveSamples, main.InclusiveSamples, main.Filename, main.LineNumber,
                main.Marked)
        {
            callers = null;
            callees = null;
        }

        public Butterfly(Function main, int id) : this(main)
        {
            this.id = id;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Butterfly"/> class.
        /// </summary>
        /// <param name="main">The main function.</param>
        /// <param name="callers">The callers.</param>
        /// <param name="callees">The callees.</param>
        /// <param name="id">The id.</param>
        private Butterfly(Function main, List<Function> callers, List<Function> callees, int id)
            : base(main.Name, main.ModuleName, main.FunctionAddress, main.ExclusivePercentage, main.InclusivePercentage,
                main.ExclusiveSamples, main.InclusiveSamples, main.Filename, main.LineNumber, main.Marked)
        {
            this.callers = callers;
            this.callees = callees;
            this.id = id;
        }

        /// <summary>
        /// Adds the caller.
        /// </summary>
        /// <param name="f">The f.</param>
        public void AddCaller(Function f)
        {
            if (callers == null)
                callers = new List<Function>();

            callers.Add(f);
        }

        /// <summary>
        /// Adds the callee.
        /// </summary>
        /// <param name="f">The f.</param>
        public void AddCallee(Function f)
        {
            if (callees == null)
                callees = new List<Function>();

            callees.Add(f);
        }

        public void SortInternal()
        {
            // Callers and callees are ordered with the inclusive sort from Base. Lists of zero or
            // one entry are skipped because there is nothing to order.
            IComparer<Function> sorter = new Base<Function>.InclusiveSort();
            if (callers != null && callers.Count > 1)
                callers.Sort(sorter);

            if (callees != null && callees.Count > 1)
                callees.Sort(sorter);
        }

        /// <summary>
        /// Orders by module name, then by function name. Equals matches on the same two fields, so
        /// a result of 0 is consistent with Equals. The comparison is culture-sensitive string
        /// comparison, and a null other throws.
        /// </summary>
        public int CompareTo(Butterfly other)
        {
            if (this.Equals(other))
                return 0;

            int i = this.ModuleName.CompareTo(other.ModuleName);
            if (i == 0) i = this.Name.CompareTo(other.Name);
            return i;
        }

        /// <summary>
        /// Identity is the module plus the name only. Id, address and the sample counts are
        /// ignored, so two butterflies with different ids can be equal.
        /// </summary>
        public bool Equals(Butterfly other)
        {
            if (this.Name.Equals(other.Name) && this.ModuleName.Equals(other.ModuleName))
                return true;
            return false;
        }

        public override StringList Print()
        {
            return new StringList(moduleName + "!" + name + " [e:" + perExclusive + "; i:" + perInclusive + "], callers=" +
                Callers.Count + ", callees=" + Callees.Count);
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            return ModuleName + "!" + Name + " [" + ExclusivePercentage + "," +
                InclusivePercentage + "]";
        }
    }
}
