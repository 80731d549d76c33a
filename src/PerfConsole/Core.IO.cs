/*
 * Static wrappers around the console for the rest of the program. Output writes through one
 * replaceable TextWriter that starts as Console.Out, and Input.ReadLine reads a line through a
 * shared SuperConsole instance.
 */
using System;
using System.IO;

using PerfConsole;

#pragma warning disable 1573

namespace PerfConsole
{
    #region output
    public abstract class Output
    {
        #region simple implementation for public consumption
        private static TextWriter outputStream = Console.Out;
        // don't need alternate outputs, just one, that we can reference so we don't have to reference Console

        public static void WriteLine ()
        {
            outputStream.WriteLine ();
        }

        public static void WriteLine ( string text )
        {
            outputStream.WriteLine ( text );
        }

        public static void Write ( string text )
        {
            outputStream.Write ( text );
        }

        /// <summary>
        /// Replaces the writer used by every later Output call, e.g. a StringWriter to capture
        /// text.
        /// </summary>
        public static void InitOutputStream(TextWriter outputStream)
        {
            Output.outputStream = outputStream;
        }
        #endregion
    }
    #endregion


    #region input
    public abstract class Input
    {
        #region simple implementation: internal function that gets exposed to readline wrapper class in perfconsole.cs in terms of overlaying commands onto the command prompt
        private static TextReader inputStream = Console.In;

        /// <summary>
        /// Created once, by the static initializer, and shared by all ReadLine calls.
        /// </summary>
        private static SuperConsole console = new SuperConsole();

        public static string ReadLine()
        {
            return console.ReadLine();
        }

        public static void InitInputStream(TextReader inputStream)
        {
            Input.inputStream = inputStream;
        }
        #endregion
    }
    #endregion
}
