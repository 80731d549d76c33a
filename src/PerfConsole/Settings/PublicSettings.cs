/*
 * Stores user-changeable options as static properties, with their defaults in the fields below.
 * ReflectionSettingsManager finds every public static property declared here that can be read and
 * written and has type bool, string, int or float. It exposes each by name, so a new property of
 * those types becomes a setting without further registration. All setters store the value
 * unchecked except WinFormOutput.
 */
namespace PerfConsole.Settings
{
    public abstract class PublicSettings
    {
        private static bool defaultFormOutput = true;
        private static bool showSig = true;
        private static bool trimNames = true;

        private static bool callTreeLines = true;
        private static bool callTreeSeparators = true;
        private static bool showCounts = true;

        private static int callTreeWidth = 1250;
        private static int callTreeIndentation = 2;

        private static bool showCommand = true;

        /// <summary>
        /// In console mode the assignment is dropped and only a message is written, so the setting
        /// keeps the value it had before console mode was turned on.
        /// </summary>
        public static bool WinFormOutput
        {
            get
            {
                return PublicSettings.defaultFormOutput;
            }
            set
            {
                if (PrivateSettings.ConsoleMode == false)
                {
                    PublicSettings.defaultFormOutput = value;
                }
                else
                {
                    MESSAGE.WRITE( "When console mode has been enabled from the command line (/console) you cannot change the WinFormOutput setting" );
                }
            }
        }

        /// <summary>
        /// Read by the HTML table printer's MakeAnchorSig to decide whether a signature is kept
        /// after a name or cut off.
        /// </summary>
        public static bool ShowSignatures
        {
            get
            {
                return showSig;
            }
            set
            {
                showSig = value;
            }
        }

        public static bool TrimNames
        {
            get
            {
                return trimNames;
            }
            set
            {
                trimNames = value;
            }
        }

        public static bool CallTreeLines
        {
            get
            {
                return callTreeLines;
            }
            set
            {
                callTreeLines = value;
            }
        }

        public static bool CallTreeSeparators
        {
            get
            {
                return callTreeSeparators;
            }
            set
            {
                callTreeSeparators = value;
            }
        }

        public static bool ShowCounts
        {
            get
            {
                return showCounts;
            }
            set
            {
                showCounts = value;
            }
        }

        /// <summary>
        /// Stored with no range check, so zero or negative values are accepted as given.
        /// </summary>
        public static int CallTreeWidth
        {
            get
            {
                return callTreeWidth;
            }
            set
            {
                callTreeWidth = value;
            }
        }

        public static int CallTreeIndentation
        {
            get
            {
                return callTreeIndentation;
            }
            set
            {
                callTreeIndentation = value;
            }
        }

        public static bool ShowCommand
        {
            get
            {
                return showCommand;
            }
            set
            {
                showCommand = value;
            }
        }
    }
}
