using System;

namespace PerfConsole.Data
{
    /// <summary>
    /// Represents an empty/NULL value. Used to walk up past the top-level when navigating up the v.stack.
    /// </summary>
    [Serializable()]
    public class PerfDataNull : PerfData
    {
        /// <summary>
        /// Clone carries over only what CloneInternal copies, because this type has no data of its
        /// own.
        /// </summary>
        public override PerfData Clone()
        {
            PerfDataNull pdn = new PerfDataNull();
            pdn.CloneInternal(this);
            return pdn;
        }

        public override PerfData CloneEmpty()
        {
            return new PerfDataNull();
        }

        public override StringList Print()
        {
            return new StringList("This represents a NULL, can be used to clear saved temporaries.");
        }
    }
}
