/*
 * Holds process-wide switches and fixed console colours. Only PublicSettings is scanned by the
 * reflection-based settings access, so these values are never reachable by setting name.
 * ConsoleMode is read by PublicSettings.WinFormOutput to refuse changes to the output mode.
 */
namespace PerfConsole.Settings
{
    public abstract class PrivateSettings
    {
        private static bool titles = true;
        private static bool consoleMode = false;

        public const ColorHolder.Color COLOR_ERROR = ColorHolder.Color.Red;
        public const ColorHolder.Color COLOR_ALERT = ColorHolder.Color.Red;
        public const ColorHolder.Color COLOR_TRACE = ColorHolder.Color.Green;
        public const ColorHolder.Color COLOR_MESSAGE = ColorHolder.Color.Cyan;
        public const ColorHolder.Color COLOR_COMMAND = ColorHolder.Color.White;
        public const ColorHolder.Color COLOR_DEFAULT_FG = ColorHolder.Color.Yellow;
        public const ColorHolder.Color COLOR_DEFAULT_BG = ColorHolder.Color.Black;

        public static bool TableTitles
        {
            get
            {
                return titles;
            }
            set
            {
                titles = value;
            }
        }

        /// <summary>
        /// Once true, assignments to PublicSettings.WinFormOutput are ignored and a message is
        /// printed instead.
        /// </summary>
        public static bool ConsoleMode
        {
            get
            {
                return consoleMode;
            }
            set
            {
                consoleMode = value;
            }
        }
    }
}
