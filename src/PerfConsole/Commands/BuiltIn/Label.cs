/*
 * Builds the output of the "label" command. The text is pushed into a ColoredText with a fixed red
 * foreground and dark red background, wrapped as the single entry of a ColoredStringList, and
 * returned as a StringList.
 */
using PerfConsole.Commands;
using PerfConsole.Data;

namespace PerfConsole.Commands.BuiltIn {
    public class Label : ReflectionCommand {
        private static string name = "label";
        private static string help = "Emit a label into the console.";

        public override string Name { get { return name; } }
        public override string Help { get { return help; } }

        private readonly static ColorHolder.Color COLOR_Label_FG = ColorHolder.Color.Red;
        private readonly static ColorHolder.Color COLOR_Label_BG = ColorHolder.Color.DarkRed;

        public static StringList Invoke(string label) {

            ColoredText ct = new ColoredText();
            ct.Push(label, COLOR_Label_FG, COLOR_Label_BG);

            ColoredStringList sl = new ColoredStringList();
            sl.Add(ct);

            return sl;
        }
    }
}
