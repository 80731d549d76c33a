/*
 * Implements the "find" command as three overloads that fill in defaults and chain into each
 * other. A bare match string searches the Name field, and a field given without a search type uses
 * Contains. Every call therefore ends at the data's own ISearchable.Search.
 */
using PerfConsole.Commands;
using PerfConsole.Data;
using static PerfConsole.Data.PerfData;

namespace PerfConsole.Commands.BuiltIn {
    public class Find : ReflectionCommand {
        private static string name = "find";
        private static string help = "Find a set of items which match the input. When used on function/module data this trims the list to those items which match. When used on butterfly data this trims the butterfly list to primary items which match and all of their caller and callee data (even if it doesn't match). When used with call tree data this will find functions that match and show a tree of their callees.";

        public override string Name { get { return name; } }
        public override string Help { get { return help; } }

        public static ISearchable Invoke(ISearchable data, string match) {
            SearchField field = SearchField.Name;
            return Invoke(data, field, match);
        }

        public static ISearchable Invoke(ISearchable data, SearchField field, string match) {
            SearchType type = SearchType.Contains;
            return Invoke(data, field, type, match);
        }

        /// <summary>
        /// How matching works for each kind of data is decided by the Search implementation. This
        /// overload only reorders its arguments into Search's (match, field, type) order.
        /// </summary>
        public static ISearchable Invoke(ISearchable data, SearchField field, SearchType type, string match) {
            return data.Search(match, field, type);
        }
    }
}
