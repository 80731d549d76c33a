/*
 * Defines the built-in console commands set, exit, ??, help, null and form, each a
 * ReflectionCommand whose public static Invoke overloads are found by reflection and picked by
 * argument count and by whether data was piped in. Set reads and writes boolean settings through
 * ReflectionSettingsManager, exit leaves by throwing, ?? opens the usage document through the
 * shell, and null hands back an empty data object. Help builds a cached command list grouped by
 * module, word-wraps one command's help text, or lists the commands whose piped overload accepts a
 * given data type. Form passes data to the main form's thread as HTML, or prints it when it is
 * plain text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using PerfConsole.Data;
using PerfConsole.Settings;

namespace PerfConsole.Commands.BuiltIn
{
    /// <summary>
    /// Overloads by shape: no arguments lists every setting, one argument reads a setting or splits
    /// 'name=value', and two arguments write one; none takes piped data.
    /// </summary>
    public class Set : ReflectionCommand
    {
        public override string Name
        {
            get { return name; }
        }
        private static readonly string name = "set";

        public override string Help
        {
            get { return help; }
        }
        private static readonly string help = "Manage PerfConsole settings, all values are typed boolean ('true' or 'false').";

        /// <summary>
        /// Each setting becomes one 'name = value' line, in the order GetSettingsSorted returns
        /// them.
        /// </summary>
        public static StringList Invoke()
        {
            StringList list = new StringList();
            System.Collections.Generic.List<PerfConsole.Settings.ReflectionSettingsManager.SettingState> settings = ReflectionSettingsManager.GetSettingsSorted();
            foreach (ReflectionSettingsManager.SettingState setting in settings)
            {
                list.Add(setting.name + " = " + setting.value.ToString());
            }
            return list;
        }

        public static StringList Invoke(string settingName)
        {
            // Only the first '=' splits, so 'trace=true' becomes Invoke("trace", "true") and any
            // text after that first '=' goes to the value unchanged.
            int space = settingName.IndexOf('=');
            if (space != -1)
            {
                return Invoke(settingName.Substring(0, space), settingName.Substring(space+1));
            }

            object settingsState;
            // A false return from GetGeneric is reported as a missing setting rather than thrown,
            // so the command still yields a one-line StringList.
            if (!ReflectionSettingsManager.GetGeneric(settingName, out settingsState))
            {
                return new StringList("Setting '" + settingName + "' doesn't exist");
            }

            return new StringList(settingName + " = " + settingsState.ToString());
        }

        /// <summary>
        /// The value text goes to SetGeneric unparsed; any false result gets the same
        /// missing-setting message, and on success the echo repeats the value as typed.
        /// </summary>
        public static StringList Invoke(string settingName, string settingState)
        {
            if (!ReflectionSettingsManager.SetGeneric(settingName, settingState))
            {
                return new StringList("Setting '" + settingName + "' doesn't exist");
            }

            return new StringList(settingName + " = " + settingState);
        }
    }

    public class Exit : ReflectionCommand
    {
        public override string Name
        {
            get { return name; }
        }
        private static readonly string name = "exit";

        public override string Help
        {
            get { return help; }
        }
        private static readonly string help = "Exit the PerfConsole.";

        /// <summary>
        /// Exit leaves by throwing CmdStartExitException; InvokeCommand rebuilds an exception
        /// raised inside a command with its own type and rethrows it, so this type still reaches
        /// whoever catches it.
        /// </summary>
        public static void Invoke()
        {
            throw new CmdStart.CmdStartExitException();
        }
    }

    public class UsageDocument : ReflectionCommand
    {
        public override string Name
        {
            get { return name; }
        }
        private static readonly string name = "??";

        public override string Help
        {
            get { return help; }
        }
        private static readonly string help = "Display the 'PerfConsole Usage' document.";
        /// <summary>
        /// Located at run time by FileFinder in the configured paths; an empty string from FindFile
        /// means it was not found.
        /// </summary>
        private static readonly string document = "PerfConsole.mht";

        public static void Invoke()
        {
            System.Diagnostics.ProcessStartInfo objStart = new System.Diagnostics.ProcessStartInfo();
            // Shell execute lets the system open the document with its registered viewer instead
            // of running it as a program.
            objStart.UseShellExecute = true;
            objStart.FileName = PerfConsole.Shared.FileFinder.FindFile(document, CmdStart.Configuration.ConfiguartionPaths);
            if (objStart.FileName != "")
            {
                // Mono's shell execute refuses a document that is not executable, so on Unix the
                // document is handed to xdg-open, the desktop's opener, directly.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // Quoting keeps a path that contains spaces as a single argument to xdg-open.
                    objStart.Arguments = "\"" + objStart.FileName + "\"";
                    objStart.FileName = "xdg-open";
                }
                System.Diagnostics.Process objProcess = new System.Diagnostics.Process();
                objProcess.StartInfo = objStart;
                objProcess.Start();
            }
            else
            {
                // A missing document is only reported; no process is started.
                ERROR.WRITE("Could not find " + document + ". It should be next to the executable.");
                
            }
        }
    }

    public class HelpCmd : ReflectionCommand
    {
        /// <summary>
        /// Cached result of the parameterless help; once built, the same StringList instance is
        /// returned on later calls until ResetDefaultHelp clears it.
        /// </summary>
        private static StringList defaultHelp = null;
        public static void ResetDefaultHelp()
        {
            // Clearing the cache makes the next parameterless help rebuild the list from
            // CoreCommands.commands.
            defaultHelp = null;
        }

        public override string Name
        {
            get { return name; }
        }
        private static readonly string name = "help";

        public override string Help
        {
            get { return help; }
        }
        private static readonly string help = "PerfConsole help system. '??' will show the 'PerfConsole Usage' document. If you specify nothing then 'help' will show you the list of commands available in PerfConsole. If you include the name of a command (e.g. 'help find') you will get the usage help for that command including acceptable parameters and a blurb of sometimes witty (but usually not) text. If you pipe a PerfData object to 'help' then you will get a list of commands that are specifically composeable with data of that type.";
        
        /// <summary>
        /// Characters at which BreakString may wrap a line; the one chosen is dropped from the
        /// output.
        /// </summary>
        static char[] breakingChars = new char[] { ' ', '-' };
        /// <summary>
        /// Column width used to wrap a single command's help text.
        /// </summary>
        const int strBreakLen = 80;

        public static StringList Invoke()
        {
            if (defaultHelp != null)
            {
                return defaultHelp;
            }

            StringList result = new StringList();
            result.Add("Help: List of commands, use '??' to read the 'PerfConsole Usage' document.");
            result.Add("Usage: help <command name>" + Environment.NewLine);

            // Groups command names under their ModuleName; the name shown is the command's Name,
            // not its dictionary key.
            Dictionary<string, List<string>> modules = new Dictionary<string, List<string>>();
            ICollection<string> keys = CoreCommands.commands.Keys;
            foreach (string key in keys)
            {
                CommandWrapper command = CoreCommands.commands[key];
                if (modules.ContainsKey(command.ModuleName))
                {
                    modules[command.ModuleName].Add(command.Name);
                }
                else
                {
                    List<string> names = new List<string>();
                    names.Add(command.Name);
                    modules.Add(command.ModuleName, names);
                }
            }

            keys = modules.Keys;
            string[] moduleNames = new string[keys.Count];
            keys.CopyTo(moduleNames, 0);
            // Module names, and below them the command names within each module, are sorted with
            // the default string comparison so the listing does not depend on dictionary order.
            Array.Sort(moduleNames);
            foreach (string moduleName in moduleNames)
            {
                result.Add("Module: " + moduleName);
                string indent = new string(' ', 2);
                List<string> commandNames = modules[moduleName];
                commandNames.Sort();
                foreach (string commandName in commandNames)
                {
                    result.Add(indent + commandName);
                }
                // A blank line closes each module block.
                result.Add("");
            }

            defaultHelp = result;
            return result;
        }

 #region Ugly string breaker code

        /// <summary>
        /// Wraps input so no line exceeds lineLength, breaking at the last space or hyphen in the
        /// window and skipping that character. With lineLength 10 and 'alpha beta gamma', the
        /// window 'alpha beta' breaks at index 5, so 'alpha' plus a newline is emitted and 'beta
        /// gamma' remains; that now fits and is appended whole.
        /// </summary>
        private static string BreakString(string input, int lineLength)
        {
            String result = "";
            // Text shorter than the width is returned untouched.
            if (input.Length < lineLength)
            {
                return input;
            }

            do
            {
                if (lineLength >= input.Length)
                {
                    result += input;
                    break;
                }
                // A line break already inside the window is kept: text up to and including its
                // first character is copied, and wrapping resumes after it.
                int lineBreak = input.IndexOf(Environment.NewLine);
                if (lineBreak != -1 && lineBreak <= lineLength)
                {
                    result += input.Substring(0, lineBreak + 1);
                    input = input.Substring(lineBreak + 1);
                    continue;
                }

                String lineSegment = input.Substring(0, lineLength);

                // With no space or hyphen in the window, the segment stays at full width.
                int lastBreakIndex = lineSegment.LastIndexOfAny(breakingChars);
                if (lastBreakIndex != -1)
                {
                    lineSegment = input.Substring(0, lastBreakIndex);
                }
                // Skips one character past the segment, the space or hyphen it broke at.
                input = input.Substring(lineSegment.Length + 1);
                result += lineSegment + Environment.NewLine;

                if (input.Length == 0)
                {
                    break;
                }
            } while (true);


            return result;
        }

        /// <summary>
        /// Splits on Environment.NewLine and keeps empty lines; the remainder after the last
        /// separator is always added, so text ending in a newline gives a final empty entry and
        /// text with no newline gives one entry.
        /// </summary>
        private static string[] MakeLines(String str)
        {
            System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
            int index;
            while ((index = str.IndexOf(Environment.NewLine)) != -1)
            {
                if (index == 0)
                {
                    result.Add("");
                    str = str.Substring(Environment.NewLine.Length);
                }
                else
                {
                    result.Add(str.Substring(0, index));
                    str = str.Substring(index + Environment.NewLine.Length);
                }
            }

            result.Add(str);

            string[] convert = new string[result.Count];
            for (int i = 0; i < result.Count; i++)
            {
                convert[i] = result[i];
            }
            return convert;
        }

 #endregion


        /// <summary>
        /// The one-argument piped form: InvokeCommand routes 'data | help' here with the default
        /// filter.
        /// </summary>
        public static StringList Invoke(PerfData data)
        {
            return Invoke(data, ShowCommands.Default);
        }

        /// <summary>
        /// Chosen by name on the command line; InvokeCommand's enum matching accepts a
        /// case-insensitive name or a leading prefix, such as 'a' for All.
        /// </summary>
        public enum ShowCommands
        {
            Default = 0,
            All = 1,
        }

        /// <summary>
        /// Lists commands with a piped Invoke overload whose first parameter type is assignable
        /// from the runtime type of data. Only ReflectionCommand-based commands are checked, and in
        /// Default mode any that share a command instance with BuiltIn.baseCommands or
        /// BuiltIn.outputCommands are left out.
        /// </summary>
        public static StringList Invoke(PerfData data, ShowCommands commandsToShow)
        {
            StringList result = new StringList();
            result.Add("Data type is: " + data.GetType().ToString());
            result.Add("");
            result.Add("This data type can be input to the following commands:");
            result.Add("");

            foreach (CommandWrapper _com in CoreCommands.commands.Values)
            {
                if (_com.Cmd as ReflectionCommand != null)
                {
                    List<ReflectionCommand.CommandMethodInfoWrapper> objMethods = new List<ReflectionCommand.CommandMethodInfoWrapper>();
                    // Uses the same filter as InitReflectionCommandInvoke, so any error it writes
                    // about a non-conforming method can also appear during this scan.
                    _com.Cmd.GetType().FindMembers(
                        System.Reflection.MemberTypes.Method,
                        System.Reflection.BindingFlags.DeclaredOnly |
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                        ReflectionCommand.DelegateToSearchCommandMethodCriteria,
                        objMethods);

                    bool acceptsData = false;
                    foreach (ReflectionCommand.CommandMethodInfoWrapper objMethod in objMethods)
                    {
                        if (objMethod.hasPerfDataType)
                        {
                            // Piped data is always the first parameter, as the method filter
                            // enforces; IsAssignableFrom lets a base-type or interface parameter
                            // accept derived data.
                            Type objType = objMethod.mi.GetParameters()[0].ParameterType;
                            if (objType.IsAssignableFrom(data.GetType()))
                            {
                                acceptsData = true;
                                break;
                            }
                        }
                    }
                    if (!acceptsData)
                    {
                        continue;
                    }

                    // In All mode this filter is skipped, so base and output commands are listed
                    // as well.
                    if (commandsToShow == HelpCmd.ShowCommands.Default)
                    {
                        // remove "base" commands from "general" output
                        bool found = false;
                        foreach (BuiltIn baseCom in BuiltIn.baseCommands)
                        {
                            if (_com.Cmd == baseCom.Cmd)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            foreach (BuiltIn outCom in BuiltIn.outputCommands)
                            {
                                if (_com.Cmd == outCom.Cmd)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (found)
                        {
                            continue;
                        }
                    }

                    result.Add(_com.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Help for one command: its Help text wrapped at strBreakLen columns, followed by its
        /// Usage after a blank line when Usage is present.
        /// </summary>
        public static StringList Invoke(string commandName)
        {
            ColoredStringList objResult = new ColoredStringList();
            try
            {
                CommandWrapper objCommand = CoreCommands.commands[commandName];
                string[] lines = MakeLines(BreakString(objCommand.Help, strBreakLen));
                objResult.Add(lines);
                if (objCommand.Usage != null)
                {
                    objResult.Add("");
                    objResult.Add(objCommand.Usage);
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                // An unknown name writes an error and yields null, which InvokeCommand hands on as
                // null.
                ERROR.WRITE("No command found with this name: " + commandName);
                return null;
            }
            return objResult;
        }
    }

    public class Null : ReflectionCommand
    {

        public override string Name
        {
            get { return name; }
        }
        private static readonly string name = "null";

        public override string Help
        {
            get { return help; }
        }
        private static readonly string help = "Returns a null PerfData object, useful for clearing out a temporary.";

        /// <summary>
        /// Returns a new object on each call.
        /// </summary>
        public static PerfDataNull Invoke()
        {
            return new PerfDataNull();
        }
    }

    public class LaunchForm : ReflectionCommand
    {
        public override string Name
        {
            get { return name; }
        }
        private static readonly string name = "form";

        public override string Help
        {
            get { return help; }
        }
        private static readonly string help = "Launch winform browser with html output.";

        /// <summary>
        /// Console mode refuses form output. A StringList is printed to the console instead of
        /// opening a form, and any other data opens a new form asynchronously, followed by a
        /// console line break.
        /// </summary>
        public static void Invoke(PerfData data)
        {
            if (Settings.PrivateSettings.ConsoleMode)
            {
                ERROR.WRITE("Form output is not supported in console mode");
                return;
            }
            if (data as StringList != null)
            {
                Print.Invoke(data);
                return;
            }
            InvokeNewForm(data);
            Output.WriteLine();
        }

        /// <summary>
        /// Null data becomes a small failure page; data that is not already HTML-printable is
        /// converted through the result of its Print.
        /// </summary>
        private static PerfData.IHtmlPrintable GetHtmlPrintable(PerfData data)
        {
            if (data == null)
            {
                return new StringList("<h1>Command execution failed</h1>");
            }

            if (!(data is PerfData.IHtmlPrintable))
            {
                return data.Print();
            }
            return (PerfData.IHtmlPrintable)data;
        }

        public static void InvokeNewForm(PerfData data)
        {
            if (Settings.PrivateSettings.ConsoleMode)
            {
                ERROR.WRITE("Form output is not supported in console mode");
                return;
            }
            // BeginInvoke queues form creation on the main form's thread and returns without
            // waiting; the command sequence passed is empty when data is null.
            CmdStart.mainForm.BeginInvoke(new InvisibleForm.CreateHtmlFormDelegate(CmdStart.mainForm.CreateHtmlForm), new Object[] { data == null ? "" : data.Commands.ToString(), GetHtmlPrintable(data) });
        }

        /// <summary>
        /// Renders into an existing form and waits: EndInvoke blocks until RenderHtml has run on
        /// the form's thread, and FormUpdateLock is held throughout, so concurrent updates to the
        /// same form go one at a time.
        /// </summary>
        public static void InvokeToForm(
            SimpleWebForm f,
            PerfData data,
            string commandSequence,
            bool newCommand)
        {
            lock (f.FormUpdateLock)
            {
                f.EndInvoke(f.BeginInvoke(new SimpleWebForm.SetHtmlDelegate(f.RenderHtml), new Object[] { commandSequence, GetHtmlPrintable(data), newCommand }));
            }
        }
    }
}
