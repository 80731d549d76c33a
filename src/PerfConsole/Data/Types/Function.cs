/*
 * Represents one function: its name, module, address, exclusive and inclusive percentages and
 * sample counts, and source file and line. Its constructors pass false for the final FunctionBase
 * argument.
 */
using System;

namespace PerfConsole.Data.Types
{
    [Serializable()]
    public sealed class Function : FunctionBase<Function>
    {
        public override PerfData Clone()
        {
            Function f = new Function(name, moduleName, address, perExclusive, perInclusive, sampleExclusive,
                sampleInclusive, filename, lineNumber);

            f.CloneInternal(this);
            return f;
        }

        public override PerfData CloneEmpty()
        {
            // Keeps the identifying fields but zeroes both percentages and both sample counts.
            return new Function(Name, ModuleName, FunctionAddress, 0, 0, 0, 0, Filename, LineNumber);
        }

        /// <summary>
        /// The single name is used as both function and module name. The address, counts and line
        /// are zero and the file is empty.
        /// </summary>
        public Function(string name) : base(name, name, 0, 0, 0, 0, 0, "", 0, false)
        {
            
        }

        public Function(string name, string mName, long address, float perExclusive, float perInclusive, 
            long sampleExclusive, long sampleInclusive, string filename, int lineNumber) : 
            base(name, mName, address, perExclusive, perInclusive, sampleExclusive, sampleInclusive,
            filename, lineNumber, false)
        {
        }
    }
}
