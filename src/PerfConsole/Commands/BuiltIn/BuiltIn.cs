/*
 * Registers the console's built-in commands in six named groups. Each group is a static array of
 * BuiltIn entries, and each entry pairs one Command instance with optional alias names.
 * AddBuiltInCommands passes the groups in a fixed order to AddCommands. AddCommands hands each
 * command, then each of its aliases, to CommandWrapper.LoadCommand under the group's module name.
 * The constructors are private, so entries exist only in these arrays.
 */
namespace PerfConsole.Commands.BuiltIn
{
    public class BuiltIn
    {
        private Command cmd;
        /// <summary>
        /// Extra names the same command is also loaded under; null when the entry has none.
        /// </summary>
        private string[] aliases;

        public Command Cmd
        {
            get
            {
                return cmd;
            }
        }

        private BuiltIn(Command cmd)
        {
            this.cmd = cmd;
            this.aliases = null;
        }

        private BuiltIn(Command cmd, string[] aliases)
        {
            this.cmd = cmd;
            this.aliases = aliases;
        }

        /// <summary>
        /// A failure on one command writes the error and the loop goes on with the next. If
        /// LoadCommand throws partway through a command's aliases, the rest of that command's
        /// aliases are skipped, because the throw leaves the alias loop.
        /// </summary>
        private static void AddCommands(BuiltIn[] commandsToAdd, string moduleName)
        {
            foreach (BuiltIn c in commandsToAdd)
            {
                try
                {
                    CommandWrapper.LoadCommand(c.cmd, moduleName);

                    if (c.aliases != null)
                    {
                        foreach (string alias in c.aliases)
                        {
                            CommandWrapper.LoadCommand(c.cmd, alias, moduleName);
                        }
                    }
                }
                catch (System.ArgumentException)
                {
                    ERROR.WRITE("Failure importing command, a command with the same name already already exists.");
                }
            }
        }

        /// <summary>
        /// This order decides which command is already loaded when a later one with the same name
        /// causes an ArgumentException. The helper group is loaded under the module name State
        /// Commands.
        /// </summary>
        public static void AddBuiltInCommands()
        {
            AddCommands(baseCommands, "Base Commands");
            AddCommands(outputCommands, "Output Commands");
            AddCommands(helperCommands, "State Commands");
            AddCommands(profileCommands, "Profile Commands");
            AddCommands(dataCommands, "Data Manipulation Commands");
            AddCommands(debugCommands, "Debugging Commands");
        }

        /// <summary>
        /// Exit is also loaded as q and quit, and HelpCmd as ?.
        /// </summary>
        internal static BuiltIn[] baseCommands = new BuiltIn[] { 
            new BuiltIn(new AddLookupPath()),
            new BuiltIn(new ClearScreen()),
            new BuiltIn(new Exit(), new string[]{"q", "quit"}),
            new BuiltIn(new HelpCmd(), new string[]{"?"}),
            new BuiltIn(new Load()),
            new BuiltIn(new Null()),
            new BuiltIn(new Save()),
            new BuiltIn(new Set()),
            new BuiltIn(new UsageDocument()),
            new BuiltIn(new DefaultStarterWindow())
            
        };

        internal static BuiltIn[] outputCommands = new BuiltIn[] { 
            new BuiltIn(new LaunchForm()),
            new BuiltIn(new Print())
        };

        internal static BuiltIn[] helperCommands = new BuiltIn[] { 
            new BuiltIn(new ClearTemps()),
            new BuiltIn(new Label()),
            new BuiltIn(new Show())
        };

        /// <summary>
        /// Empty, so the Debugging Commands group loads nothing.
        /// </summary>
        internal static BuiltIn[] debugCommands = new BuiltIn[] { 
        };

        internal static BuiltIn[] profileCommands = new BuiltIn[] { 
            new BuiltIn(new Butterfly()),
            new BuiltIn(new CallTree()),
            new BuiltIn(new Functions()),
            new BuiltIn(new Info()),
            new BuiltIn(new Modules())
        };

        internal static BuiltIn[] dataCommands = new BuiltIn[] { 
            new BuiltIn(new Bottom()),
            new BuiltIn(new Callee()),
            new BuiltIn(new Count()),
            new BuiltIn(new Depth()),
            new BuiltIn(new Find()),
            new BuiltIn(new GetItem()),
            new BuiltIn(new GetProperty()),
            new BuiltIn(new Sort()),
            new BuiltIn(new Top()),
            new BuiltIn(new Trim()),
            new BuiltIn(new CompactTree())
        };
    }
}
