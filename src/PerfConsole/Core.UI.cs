/*
 * ColorHolder changes the console colors for a scope and puts the saved ones back on Dispose, for
 * use in a using block. Color uses the same numbers as ConsoleColor, so the cast maps directly,
 * e.g. Red = 12 becomes ConsoleColor.Red.
 */
using System;

namespace PerfConsole
{
    #region the color holder struct
    public struct ColorHolder : IDisposable
    {
        public enum Color
        {
            Black = 0,
            DarkBlue = 1,
            DarkGreen = 2,
            DarkCyan = 3,
            DarkRed = 4,
            DarkMagenta = 5,
            DarkYellow = 6,
            Gray = 7,
            DarkGray = 8,
            Blue = 9,
            Green = 10,
            Cyan = 11,
            Red = 12,
            Magenta = 13,
            Yellow = 14,
            White = 15
        }


        ConsoleColor fCol;

        ConsoleColor bCol;

        bool both;

        public ColorHolder ( Color newFgColor )
        {
            this.both = false;

            // don't ever recreate this thing without grabbing
            // the current value of the color we're overriding
            this.fCol = Console.ForegroundColor;
            // Background is left alone in this form. both is false, so Dispose restores only the
            // foreground.
            this.bCol = ConsoleColor.Black;

            Console.ForegroundColor = (ConsoleColor) newFgColor;
        }

        public ColorHolder ( Color newFgColor, Color newBgColor )
        {
            this.both = true;

            // don't ever recreate this thing without grabbing
            // the current value of the color we're overriding
            this.fCol = Console.ForegroundColor;
            this.bCol = Console.BackgroundColor;

            Console.ForegroundColor = (ConsoleColor) newFgColor;
            Console.BackgroundColor = (ConsoleColor) newBgColor;
        }

        /// <summary>
        /// A default-constructed ColorHolder has both false and fCol Black (0), so disposing it
        /// sets the foreground to black.
        /// </summary>
        public void Dispose ()
        {
            Console.ForegroundColor = fCol;

            if (this.both)
                Console.BackgroundColor = bCol;
        }
    }
    #endregion
}
