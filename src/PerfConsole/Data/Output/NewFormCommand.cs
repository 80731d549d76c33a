/*
 * Variant of FormCommand whose two ExecuteCommand overloads call the base with null in place of
 * the calling form, so the base runs without the originating form.
 */
using System.Windows.Forms;

namespace PerfConsole.Data.Output
{
    public class NewFormCommand<T> : FormCommand<T>
    {
        public NewFormCommand(string name, string commandText)
            : base(name, commandText) {

        }

        public NewFormCommand(string name, string commandText, Keys hotKey, bool alt)
            : base(name, commandText, hotKey, alt)
        {
        }

        public override void ExecuteCommand(object form, PerfData data, object item)
        {
            // The incoming form is dropped; any base logic that uses the form sees null.
            base.ExecuteCommand(null, data, item);
        }

        public override void ExecuteCommand(object form, PerfData data,
            T item)
        {
            base.ExecuteCommand(null, data, item);
        }
    }
}
