using System;
using System.Collections.Generic;
using System.Text;

using PerfConsole.Settings;

namespace PerfConsole
{
    /// <summary>
    /// The line reader behind the "> " prompt. It edits the line in place (Backspace, Left, Right,
    /// Home, End), steps through the lines entered earlier with Up and Down, and completes a command
    /// name with Tab at the start of the line or after a '|'. When input or output is redirected,
    /// it reads plain lines.
    /// </summary>
    public class SuperConsole : IHostedConsole
    {
        private List<string> history = new List<string>();

        private StringBuilder line;
        private int pos;
        private int startLeft;
        private int startTop;
        private int shownLength;

        public string ReadLine()
        {
            // The end of redirected input ends the program, as exit does.
            if (Console.IsInputRedirected || Console.IsOutputRedirected)
                return Console.In.ReadLine() ?? throw new CmdStart.CmdStartExitException();

            line = new StringBuilder();
            pos = 0;
            shownLength = 0;
            startLeft = Console.CursorLeft;
            startTop = Console.CursorTop;
            int historyPos = history.Count;

            while (true)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);
                switch (key.Key)
                {
                    case ConsoleKey.Enter:
                        MoveCursor(line.Length);
                        Console.WriteLine();
                        string result = line.ToString();
                        if (result.Trim().Length > 0)
                            history.Add(result);
                        return result;

                    case ConsoleKey.Backspace:
                        if (pos > 0)
                        {
                            line.Remove(--pos, 1);
                            Render();
                        }
                        break;

                    case ConsoleKey.LeftArrow:
                        if (pos > 0)
                            MoveCursor(--pos);
                        break;

                    case ConsoleKey.RightArrow:
                        if (pos < line.Length)
                            MoveCursor(++pos);
                        break;

                    case ConsoleKey.Home:
                        MoveCursor(pos = 0);
                        break;

                    case ConsoleKey.End:
                        MoveCursor(pos = line.Length);
                        break;

                    case ConsoleKey.UpArrow:
                        if (historyPos > 0)
                            Replace(history[--historyPos]);
                        break;

                    case ConsoleKey.DownArrow:
                        if (historyPos < history.Count - 1)
                            Replace(history[++historyPos]);
                        else if (historyPos == history.Count - 1)
                        {
                            historyPos++;
                            Replace("");
                        }
                        break;

                    case ConsoleKey.Tab:
                        Complete();
                        break;

                    default:
                        if (!char.IsControl(key.KeyChar))
                        {
                            line.Insert(pos++, key.KeyChar);
                            Render();
                        }
                        break;
                }
            }
        }

        public void Write(string text, ConsoleStyle style)
        {
            using (ColorHolder ch = new ColorHolder(StyleColor(style)))
                Output.Write(text);
        }

        public void WriteLine(string text, ConsoleStyle style)
        {
            using (ColorHolder ch = new ColorHolder(StyleColor(style)))
                Output.WriteLine(text);
        }

        private static ColorHolder.Color StyleColor(ConsoleStyle style)
        {
            switch (style)
            {
                case ConsoleStyle.Prompt:
                    return PrivateSettings.COLOR_COMMAND;
                case ConsoleStyle.Error:
                    return PrivateSettings.COLOR_ERROR;
                default:
                    return PrivateSettings.COLOR_DEFAULT_FG;
            }
        }

        /// <summary>
        /// Completes the command name that ends at the cursor, from the start of the line or from
        /// the last '|' before it, to the longest prefix that all matching command names share.
        /// </summary>
        private void Complete()
        {
            string before = line.ToString(0, pos);
            int start = before.LastIndexOf('|') + 1;
            while (start < pos && before[start] == ' ')
                start++;
            string word = before.Substring(start).ToLower();
            if (word.Length == 0 || word.Contains(" "))
                return;

            string common = null;
            foreach (string name in CoreCommands.commands.Keys)
            {
                if (!name.StartsWith(word))
                    continue;
                if (common == null)
                    common = name;
                int i = 0;
                while (i < common.Length && i < name.Length && common[i] == name[i])
                    i++;
                common = common.Substring(0, i);
            }
            if (common == null || common.Length == word.Length)
                return;

            line.Insert(pos, common.Substring(word.Length));
            pos += common.Length - word.Length;
            Render();
        }

        private void Replace(string text)
        {
            line = new StringBuilder(text);
            pos = line.Length;
            Render();
        }

        /// <summary>
        /// Writes the whole line again from where the prompt ended, blanks what is left of a longer
        /// line shown before, and puts the cursor back at pos.
        /// </summary>
        private void Render()
        {
            MoveCursor(0);
            string text = line.ToString();
            Console.Write(text.PadRight(shownLength));
            // Writing past the last row scrolls the window, which moves where the line starts.
            int endTop = startTop + (startLeft + Math.Max(text.Length, shownLength)) / Console.BufferWidth;
            if (Console.CursorTop < endTop)
                startTop -= endTop - Console.CursorTop;
            shownLength = text.Length;
            MoveCursor(pos);
        }

        private void MoveCursor(int offset)
        {
            int width = Console.BufferWidth;
            Console.SetCursorPosition((startLeft + offset) % width, startTop + (startLeft + offset) / width);
        }
    }
}
