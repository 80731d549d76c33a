using System;
using PerfConsole.Data;
using PerfConsole.Data.Output;
using PerfConsole.Shared;
using PerfConsole.Commands.BuiltIn;

namespace PerfConsole.Commands
{
    /// <summary>
    /// Commands are all run through a runner, so that history information about the commands can be collected.
    /// Effort is made to ensure that an external user cannot construct their own CommandRunner, and that
    /// there will be exactly one for each command.
    /// </summary>
    public class CommandWrapper
    {
        protected Command command;
        protected string moduleName;

        string name; // Call stack name, when the stored name is different

        public string Help { get { return command.Help; } }
        public string Name { get { return name == null ? command.Name : name; } }
        public string ModuleName { get { return moduleName; } }
        public ColoredText Usage { get { return command.Usage; } }
        public Command Cmd { get { return command; } }

        private CommandWrapper(Command cmd, string name, string mName)
        {
            command = cmd;
            this.moduleName = mName;
            this.name = name;
        }

        public virtual PerfData InvokeCommand(string input, PerfData obj)
        {
            // The command may return a new object or null. A null result is returned as is, with
            // no history recorded.
            PerfData tmp = command.InvokeCommand(obj, input);

            if (tmp != null)
            {
                // If the new PerfData had no CallStack, clone it from the old one, when there is one
                bool inherited = tmp.Commands == null || tmp.Commands.Count == 0;
                if (inherited && obj != null)
                    tmp.Commands = (CommandStack)obj.Commands.Clone();

                // Then, check to make sure we are at the tail of the CallStack
                // If we aren't, the CallStack probably has an older run saved in it
                //  Make sure to record this run on top of it, even when the older run has the same name
                if (inherited || tmp.Commands.Peek().Name != this.Name)
                    if (input == "")
                        tmp.Commands.Push(this.Name, new object[] { });
                    else
                        tmp.Commands.Push(this.Name, new object[] { input });
            }


            return tmp;
        }

        public PerfData InvokeCommand()
        {
            return InvokeCommand("", null);
        }

        public PerfData InvokeCommand(string input)
        {
            return InvokeCommand(input, null);
        }

        public PerfData InvokeCommand(PerfData obj)
        {
            return InvokeCommand("", obj);
        }

        // as a helper function to keep back-compat
        public static void LoadCommand(Command c, string nameOverride, string moduleName)
        {
            // The default help has to be reset on every command change
            HelpCmd.ResetDefaultHelp();
            // Names are stored in lower case. Dictionary.Add throws when the same name is loaded
            // twice.
            CoreCommands.commands.Add(nameOverride.ToLower(), new CommandWrapper(c, nameOverride.ToLower(), moduleName));
        }

        public static void LoadCommand(Command c, string moduleName)
        {
            LoadCommand(c, c.Name.ToLower(), moduleName);
        }

    }
}
