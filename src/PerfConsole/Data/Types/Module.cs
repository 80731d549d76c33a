/*
 * Represents a module with exclusive and inclusive percentages and sample counts. It prints as its
 * bare name and supports case-insensitive name searches.
 */
using System;

namespace PerfConsole.Data.Types
{
    [Serializable()]
    public sealed class Module : Base<Module>
    {
        public override PerfData Clone()
        {
            Module m = new Module(name, perExclusive, perInclusive, sampleExclusive, sampleInclusive);

            m.CloneInternal(this);
            return m;
        }

        public override PerfData CloneEmpty()
        {
            return new Module(name, 0, 0, 0, 0);
        }

        public Module(string name, float perExclusive, float perInclusive, long sampleExclusive, long sampleInclusive) : 
            base(name, perExclusive, perInclusive, sampleExclusive, sampleInclusive, false)
        {

        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Determines whether [is match] [the specified match].
        /// </summary>
        /// <param name="match">The match.</param>
        /// <param name="field">The field.</param>
        /// <param name="type">The type.</param>
        /// <returns>
        /// 	<c>true</c> if [is match] [the specified match]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsMatch(string match, PerfData.SearchField field, PerfData.SearchType type)
        {
            // Only Name and Module searches are accepted; both compare against the module name.
            if (field != PerfData.SearchField.Name && field != PerfData.SearchField.Module)
                throw new ArgumentException("only name or module matching is supported on this type");

            string b = Name;
            // When the search text has no parenthesis, the name is cut at its first '('. For
            // example, Name "Parse(int)" becomes "parse", so BeginsWith "par" matches.
            if (match.IndexOf('(') == -1)
            {
                int pos = b.IndexOf('(');
                if (pos == -1)
                    pos = b.Length;

                b = b.Substring(0, pos);
            }

            b = b.ToLower();
            match = match.ToLower();

            switch (type)
            {
                case PerfData.SearchType.ExactlyMatches:
                    // This case uses the full lowercased Name, not the trimmed one. So "parse"
                    // does not exactly match "Parse(int)".
                    return Name.ToLower() == match;

                case PerfData.SearchType.Contains:
                    return (b.IndexOf(match) == -1) ? false : true;

                case PerfData.SearchType.BeginsWith:
                    return b.StartsWith(match);

                case PerfData.SearchType.EndsWith:
                    return b.EndsWith(match);
            }

            // Any search type not handled above yields false.
            return false;
        }
    }
}
