/*
 * Implements the "trim" command as overloads that pass a field, cutoff and amount to the data's
 * own Trim. The shortest form defaults the cutoff to GreaterThan. The form that takes the Except
 * marker, a search type and a function name calls TrimException on a call tree instead.
 */
using System;
using PerfConsole.Commands;
using PerfConsole.Data;
using static PerfConsole.Data.PerfData;

namespace PerfConsole.Commands.BuiltIn {
    public class Trim : ReflectionCommand {
        private static String name = "trim";
        private static string help = "Trim a list by setting a specified minimum or maximum value for a field.";

        public override String Name { get { return name; } }
        public override string Help { get { return help; } }
        /// <summary>
        /// The single value acts as a keyword argument that tells the third Invoke overload apart
        /// from the other two.
        /// </summary>
        public enum Except { Except };

        public static ITrimable Invoke(ITrimable data, TrimField field, float amount) {
            return Invoke(data, field, TrimCutoff.GreaterThan, amount);
        }

        public static ITrimable Invoke(ITrimable data, TrimField field, TrimCutoff cutoff, float amount) {
            return data.Trim(field, cutoff, amount);
        }

        public static CallTreeData Invoke(CallTreeData data, TrimField field, TrimCutoff cutoff, float amount, Except except, SearchType type, string functionName) {
            return data.TrimException(field, cutoff, amount, type, functionName);
        }
    }
}
