/*
 * Builds the standard right-click command sets that the output forms attach to function, module,
 * call-tree and butterfly entries. Each command is a text template for the command pipeline, with
 * %%placeholders%% paired with delegates that compute the replacement from the current PerfData
 * and the selected item. Shared command instances are created once in the static constructor and
 * reused across the list getters. The getters build their lists on first call and cache them,
 * while GetSortingCommands builds a fresh list every call because its template depends on the
 * current command stack.
 */
using System;

using System.Windows.Forms;

using PerfConsole.Data.Types;
using PerfConsole.Shared;


namespace PerfConsole.Data.Output {
    /// <summary>
    /// Abstract and purely static, so it is only used through its static members and is never
    /// instantiated.
    /// </summary>
    public abstract class StandardCommands {
        /// <summary>
        /// Cached lists: null means not built yet; once built, every later call returns the same
        /// instance.
        /// </summary>
        private static FormCommandCollection.CommandList functionCommands =
                null;
        /// <summary>
        /// Created in the static constructor and shared by several lists, so a change to one of
        /// these objects appears in every list that holds it.
        /// </summary>
        private static IBaseCommand butterfly = null;
        private static IBaseCommand callees = null;
        private static IBaseCommand calleesCurrentTrim = null;
        private static IBaseCommand callers = null;
        private static IBaseCommand source = null;
        private static FormCommandCollection.CommandList moduleCommands =
                null;
        /// <summary>
        /// Unlike the others, this command is created lazily inside GetModuleCommands.
        /// </summary>
        private static IBaseCommand functionsInModule = null;
        private static FormCommandCollection.CommandList calltreeCommands =
                null;
        private static FormCommandCollection.CommandList butterflyCommands =
                null;

        /// <summary>
        /// Returns two string-typed commands whose template is the current pipeline ending in a
        /// sort step; the item string becomes the sort field.
        /// </summary>
        public static FormCommandCollection.CommandList GetSortingCommands(
                PerfData data) {
            FormCommandCollection.CommandList retval =
                new FormCommandCollection.CommandList();
            // Edits below go to the object Clone returns, not to data.Commands directly.
            CommandStack stack = (CommandStack)data.Commands.Clone();
            // If the last step is already a sort, its arguments are replaced rather than stacking
            // a second sort after it.
            if (stack.Peek().Name.Equals("sort")) {
                stack.ReplaceArguments(0, "%%field%%", "%%order%%");
            } else {
                stack.Push("sort", "%%field%%", "%%order%%");
            }
            // Both commands share the same template text and differ only in what %%order%%
            // resolves to.
            FormCommand<string> ascending = 
                new FormCommand<string>("Sort Ascending", stack.ToString());
            ascending.AddReplacement("%%field%%",
                new FormCommand<string>.GetReplacementText(delegate (
                    PerfData dataObject, string item) {
                    // The selected string item itself is used verbatim as the field name.
                    return item;
                }));
            ascending.AddReplacement("%%order%%",
                new FormCommand<string>.GetReplacementText(delegate (
                    PerfData dataObject, string item) {
                    return PerfData.SortDirection.Ascending.ToString();
                }));
            FormCommand<string> descending = 
                new FormCommand<string>("Sort Descending", stack.ToString());
            descending.AddReplacement("%%field%%",
                new FormCommand<string>.GetReplacementText(delegate (
                    PerfData dataObject, string item) {
                    return item;
                }));
            descending.AddReplacement("%%order%%",
                new FormCommand<string>.GetReplacementText(delegate (
                    PerfData dataObject, string item) {
                    return PerfData.SortDirection.Descending.ToString();
                }));
            retval.AddCommand(descending);
            retval.AddCommand(ascending);
            return retval;
        }

        /// <summary>
        /// Runs once before any static member is first used, so every getter can rely on these
        /// fields being set.
        /// </summary>
        static StandardCommands() {
            // For an item named Foo and base data object P the template resolves to: butterfly P |
            // find Name ExactlyMatches "Foo" (enum ToString yields the member names).
            butterfly = new EntryCommand
                <IFunctionEntry>("Butterfly",
                "butterfly %%profile%% | find " +
                PerfData.SearchField.Name.ToString() + " " +
                PerfData.SearchType.ExactlyMatches.ToString() + " \"%%name%%\"",
                Keys.B, true);
            ((EntryCommand<IFunctionEntry>)butterfly).AddReplacement(
                "%%profile%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    // The profile placeholder always comes from the command stack's base data
                    // object, not from the item.
                    return data.Commands.BaseDataObject;
                }));
            ((EntryCommand<IFunctionEntry>)butterfly).AddReplacement(
                "%%name%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    return item.Name;
                }));

            // Shows the call tree filtered to this function and trimmed by inclusive percentage,
            // with the trim value computed per item below.
            callees = new EntryCommand<IFunctionEntry>(
                "CallTree: callees of this function",
                "calltree %%profile%% | find " +
                PerfData.SearchField.Name.ToString() + " " +
                PerfData.SearchType.ExactlyMatches.ToString() + " \"%%name%%\" " +
                "| trim " +
                PerfData.TrimField.InclusivePercentage.ToString() + " " +
                PerfData.TrimCutoff.GreaterThan.ToString() + " %%inclusive%%",
                Keys.T, true);
            ((EntryCommand<IFunctionEntry>)callees).AddReplacement(
                "%%profile%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    return data.Commands.BaseDataObject;
                }));
            ((EntryCommand<IFunctionEntry>)callees).AddReplacement(
                "%%name%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    return item.Name;
                }));
            ((EntryCommand<IFunctionEntry>)callees).AddReplacement(
                "%%inclusive%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    // Looks for an existing trim step; with none, the cutoff stays at 100 and
                    // never limits the value.
                    int idx = data.Commands.Find("trim");
                    float cutoff = 100;
                    if (idx != -1) {
                        object[] args = data.Commands.Peek(idx).Arguments;
                        // Uses the third trim argument when it is a float, otherwise the fourth.
                        cutoff = args[2] is float ? (float)args[2] :
                            (float)args[3];
                    }

                    // Items above 40 percent get 10; others get a quarter, so 20 percent gives 5
                    // and 60 percent gives 10.
                    float inclusive = item.InclusivePercentage > 40 ? 10 :
                        item.InclusivePercentage / 4;
                    // Caps at the current cutoff: with a trim of 3 and an item at 20 percent, 5
                    // becomes 3.
                    if (inclusive > cutoff) { inclusive = cutoff; }
                    return inclusive.ToString();
                }));

            // Same pipeline as callees, but created without a hotkey and reusing the current trim
            // value unchanged.
            calleesCurrentTrim = new EntryCommand<IFunctionEntry>(
                "CallTree: callees of this function, with current trim value",
                "calltree %%profile%% | find " +
                PerfData.SearchField.Name.ToString() + " " +
                PerfData.SearchType.ExactlyMatches.ToString() + " \"%%name%%\" " +
                "| trim " +
                PerfData.TrimField.InclusivePercentage.ToString() + " " +
                PerfData.TrimCutoff.GreaterThan.ToString() + " %%inclusive%%");
            ((EntryCommand<IFunctionEntry>)calleesCurrentTrim).AddReplacement(
                "%%profile%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    return data.Commands.BaseDataObject;
                }));
            ((EntryCommand<IFunctionEntry>)calleesCurrentTrim).AddReplacement(
                "%%name%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    return item.Name;
                }));
            ((EntryCommand<IFunctionEntry>)calleesCurrentTrim).AddReplacement(
                "%%inclusive%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    int idx = data.Commands.Find("trim");
                    if (idx != -1) {
                        object[] args = data.Commands.Peek(idx).Arguments;
                        return (args[2] is float ? (float)args[2] :
                            (float)args[3]).ToString();
                    }
                    // With no trim step the cutoff text is "0".
                    return 0.ToString();
                }));

            // Resolves to calltree P | callee "Foo" 5 for base data object P and item Foo.
            callers = new EntryCommand<IFunctionEntry>(
                "CallTree: callers of this function",
                "calltree %%profile%% | callee \"%%name%%\" 5", Keys.C, true);
            ((EntryCommand<IFunctionEntry>)callers).AddReplacement(
                "%%profile%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    return data.Commands.BaseDataObject;
                }));
            ((EntryCommand<IFunctionEntry>)callers).AddReplacement(
                "%%name%%",
                new FormCommand<IFunctionEntry>.GetReplacementText(delegate (
                    PerfData data, IFunctionEntry item) {
                    return item.Name;
                }));

            // Takes no template text, only a name and hotkey.
            source = new SourceCommand<IFunctionEntry>("Open Source",
                Keys.S, true);
        }

        public static FormCommandCollection.CommandList GetFunctionCommands() {
            // After the first call this returns the cached list, so any edit by a caller persists
            // for later callers.
            if (functionCommands != null) {
                return functionCommands;
            }

            FormCommandCollection.CommandList commands =
                new FormCommandCollection.CommandList();
            commands.AddCommand(butterfly);
            commands.AddCommand(callees);
            commands.AddCommand(callers);
            commands.AddCommand(source);
            functionCommands = commands;
            return functionCommands;
        }
        
        public static FormCommandCollection.CommandList GetModuleCommands() {
            if (moduleCommands != null) {
                return moduleCommands;
            }
            // Built here on first need; moduleCommands is still null at this point, so this block
            // runs at most until the cache is set.
            if (functionsInModule == null) {
                // For module M and base data object P: functions P | find Module ExactlyMatches
                // "M" | sort InclusivePercentage Descending.
                functionsInModule = new EntryCommand<Module>(
                    "Functions in Module",
                    "functions %%profile%% | find " + 
                    PerfData.SearchField.Module.ToString() +
                    " " + PerfData.SearchType.ExactlyMatches.ToString() + 
                    " \"%%module%%\" | sort " + 
                    PerfData.SortField.InclusivePercentage.ToString() + 
                    " " + 
                    PerfData.SortDirection.Descending.ToString(),
                    Keys.F, true);
                ((EntryCommand<Module>)functionsInModule).AddReplacement(
                    "%%profile%%", 
                    new FormCommand<Module>.GetReplacementText(delegate (
                        PerfData data, Module item) {
                        return data.Commands.BaseDataObject;
                    }));
                ((EntryCommand<Module>)functionsInModule).AddReplacement(
                    "%%module%%", 
                    new FormCommand<Module>.GetReplacementText(delegate (
                        PerfData data, Module item) {
                        return item.Name;
                    }));
            }

            FormCommandCollection.CommandList commands =
                new FormCommandCollection.CommandList();
            commands.AddCommand(functionsInModule);
            moduleCommands = commands;
            return moduleCommands;
        }

        public static FormCommandCollection.CommandList GetCallTreeCommands() {
            if (calltreeCommands != null) {
                return calltreeCommands;
            }
            FormCommandCollection.CommandList commands =
                new FormCommandCollection.CommandList();
            // Holds the same instances as the function list, added in a different order.
            commands.AddCommand(callees);
            commands.AddCommand(callers);
            commands.AddCommand(butterfly);
            commands.AddCommand(source);
            calltreeCommands = commands;
            return calltreeCommands;
        }

        public static FormCommandCollection.CommandList GetButterflyCommands() {
            if (butterflyCommands != null) {
                return butterflyCommands;
            }
            FormCommandCollection.CommandList commands =
                new FormCommandCollection.CommandList();
            // Omits the butterfly command itself, keeping only callees, callers and source.
            commands.AddCommand(callees);
            commands.AddCommand(callers);
            commands.AddCommand(source);
            butterflyCommands = commands;
            return butterflyCommands;
        }
    }
}
