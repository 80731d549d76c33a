/*
 * Specializes FormCommand for item types implementing IBaseEntry without adding behaviour: both
 * constructors and both ExecuteCommand overloads hand straight to the base class.
 */
using PerfConsole.Data.Types;

using System.Windows.Forms;

namespace PerfConsole.Data.Output {
    public class EntryCommand<T> : FormCommand<T> where T : IBaseEntry {
        public EntryCommand(string name, string commandText)
            : base(name, commandText) {

        }

        public EntryCommand(string name, string commandText, Keys key, bool alt)
            : base(name, commandText, key, alt) {
        }

        /// <summary>
        /// Each override only calls base, so untyped and typed items follow the base logic
        /// unchanged.
        /// </summary>
        public override void ExecuteCommand(object form, PerfData data, object item) {
            base.ExecuteCommand(form, data, item);
        }

        public override void ExecuteCommand(object form, PerfData data, T item) {
            base.ExecuteCommand(form, data, item);
        }
    }
}
