/*
 * Extends the shared name, percentage and sample data of Base<T> with a function's module,
 * address, source file and line, and gives functions their module!name form. Print and ToString
 * build that form, IsMatch picks the text to test from the requested SearchField and compares it
 * without regard to case, and the nested AddressSort orders entries by address. The
 * self-referencing T lets the copy constructor and the comparer read these fields from the
 * concrete type.
 */
using System;
using System.Collections.Generic;

namespace PerfConsole.Data.Types
{
    public abstract class FunctionBase<T> : Base<T>, IFunctionEntry, IBaseEntry
        where T : FunctionBase<T>
    {
       #region Members
        protected string moduleName;
        protected long address;
        protected string filename = "";
        protected int lineNumber = -1;
        #endregion

       #region Initializers
        /// <summary>
        /// Copy constructor: passes every field of an existing entry of the same concrete type, the
        /// mark included, through the main constructor.
        /// </summary>
        public FunctionBase(T copy)
            : this(copy.Name, copy.ModuleName, copy.FunctionAddress, copy.ExclusivePercentage, copy.InclusivePercentage, copy.ExclusiveSamples, copy.InclusiveSamples, copy.Filename, copy.LineNumber, copy.marked) { }

        public FunctionBase(string name, string mName, long address, float perExclusive, float perInclusive, long sampleExclusive, long sampleInclusive, string filename, int lineNumber, bool marked)
            : base(name, perExclusive, perInclusive, sampleExclusive, sampleInclusive, marked)
        {
            this.moduleName = mName;
            this.address    = address;
            this.filename   = filename;
            this.lineNumber = lineNumber;
        } 
        #endregion

       #region Properties
        public string Filename
        {
            get { return filename; }
        }

        public int LineNumber
        {
            get { return lineNumber; }
        }

        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        public long FunctionAddress
        {
            get { return address; }
        }
        #endregion

       #region Public methods
        public override StringList Print()
        {
            // Example: module m.dll, name Foo, 1.5 exclusive and 3 inclusive give "m.dll!Foo
            // [e:1.5; i:3]"; the floats become text in the current culture.
            return new StringList(moduleName + "!" + name + " [e:" + perExclusive + "; i:" + perInclusive + "]");
        }

        public override string ToString()
        {
            return moduleName + "!" + name;
        }

        /// <summary>
        /// Throws ArgumentException for any field other than Name, Module or ModuleAndName; the
        /// module part is joined to the name with '!' just as ToString does.
        /// </summary>
        public override bool IsMatch(string match, SearchField field, SearchType type)
        {
            string consider;
            switch (field)
            {
                case SearchField.Name:
                    consider = Name;
                    break;
                case SearchField.Module:
                    consider = ModuleName;
                    break;
                case SearchField.ModuleAndName:
                    consider = ModuleName + "!" + Name;
                    break;
                default:
                    throw new ArgumentException("field isn't supported on this type");
            }
            //  Read the name up to the first '(' -- this doesn't exist in VS, and
            //  doesn't make sense in straight name matching in the PerfConsole
            if (match.IndexOf('(') == -1)
            {
                // When the pattern has no '(', the candidate is cut at its first '(' so only the
                // bare name is tested; e.g. "Foo(int)" becomes "Foo", and a name without '(' is
                // kept whole.
                int openParen = consider.IndexOf('(');
                openParen = (openParen != -1) ? openParen : (consider.Length);
                consider = consider.Substring(0, openParen);
            }

            // For an exact match on anything except Module, the whole field is used, so the
            // parameter list counts and ModuleAndName keeps its module part.
            if (type == SearchType.ExactlyMatches && field != SearchField.Module)
                consider = field == SearchField.Name ? Name : ModuleName + "!" + Name;

            // An unrecognised SearchType leaves this false. Example of the reset above: Name
            // "Foo(int)" with pattern "foo" is true for Contains but false for ExactlyMatches.
            bool val = false;
            switch (type)
            {
                case SearchType.ExactlyMatches:
                    val = consider.Equals(match, StringComparison.OrdinalIgnoreCase);
                    break;
                case SearchType.Contains:
                    val = (consider.IndexOf(match, StringComparison.OrdinalIgnoreCase) != -1);
                    break;
                case SearchType.BeginsWith:
                    val = consider.StartsWith(match, StringComparison.OrdinalIgnoreCase);
                    break;
                case SearchType.EndsWith:
                    val = consider.EndsWith(match, StringComparison.OrdinalIgnoreCase);
                    break;
            }

            return val;
        } 
        #endregion

        #region Additional sorts
        /// <summary>
        /// Orders by address from high to low because y is compared with x; e.g. address 200 sorts
        /// before address 100.
        /// </summary>
        public class AddressSort : IComparer<T>
        {
            int IComparer<T>.Compare(T x, T y)
            {
                return y.address.CompareTo(x.address);
            }
        }
        #endregion
    }
}
