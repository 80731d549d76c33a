/*
 * Returns the last items of a list as a new list of the same PerfData kind, ordered from the end
 * backwards. The input must be a PerfData, because CloneEmpty is reached through a cast. Each
 * result is closed before it is returned.
 */
using System;
using PerfConsole.Commands;
using PerfConsole.Data;
using static PerfConsole.Data.PerfData;

namespace PerfConsole.Commands.BuiltIn {
    public class Bottom : ReflectionCommand {
        private static string name = "bottom";
        private static string help = "Show bottom <num> items from an IList. <num> is optional, if empty the 1 bottom item is returned.";

        public override string Name { get { return name; } }
        public override string Help { get { return help; } }

        public static IList Invoke(IList list) {
            IList result = (IList)((PerfData)list).CloneEmpty();

            if (list.Count > 0) {
                result.Add(list.GetItem(list.Count - 1));
            }

            result.Close();
            return result;
        }

        /// <summary>
        /// The count is capped at list.Count. For 5 items and numToDisplay 3, the result holds
        /// items 4, 3 and 2, last first. Zero or a negative count gives an empty, closed list.
        /// </summary>
        public static IList Invoke(IList list, int numToDisplay) {

            int numItemsToShow = Math.Min(list.Count, numToDisplay);

            IList result = (IList)((PerfData)list).CloneEmpty();
            for (int i = 0; i < numItemsToShow; i++) {
                result.Add(list.GetItem(list.Count - 1 - i));
            }

            result.Close();

            return result;
        }
    }
}
