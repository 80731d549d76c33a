/*
 * Starts the console: sets up output, input and configuration, reads the command line, loads
 * pc.config files, providers, command DLLs and any named profiles, then runs commands on a
 * separate console thread. Outside console mode the main thread creates a hidden form and runs the
 * Windows Forms message loop; in console mode it waits for that thread. Ctrl+C aborts the console
 * thread with the ConsoleCancelEventArgs as abort state, which the loop uses to drop the current
 * command or prompt and carry on, while an abort without that state or a CmdStartExitException
 * ends the session and calls Application.Exit.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using PerfConsole;
using PerfConsole.Data;
using PerfConsole.Data.Types;
using PerfConsole.Commands;
using PerfConsole.Shared;
using PerfConsole.Settings;

namespace PerfConsole
{
    public class CmdStart
    {
        public readonly static string startupMessage = "Welcome to PerfConsole 1.0 (for bugs please email: bugs@perfconsole.example), for help type: ?, for a quickstart type: ??";
        public readonly static string exitMessage    = "Exiting PerfConsole... Have a more performant day...";

        /// <summary>
        /// Created only outside console mode, so it stays null when /console is given.
        /// </summary>
        public static InvisibleForm mainForm;
        /// <summary>
        /// A string of HTML table attributes with a space on each side, so it can be placed
        /// straight inside an opening tag.
        /// </summary>
        public static string Style
        {
            get { return " cellpadding='0' border='0' style='font-family: verdana, arial, helvetia, sans-serif; font-size: 10pt;' "; }
        }

        /// <summary>
        /// Static configuration shared by the whole program. InitConfiguration must run first,
        /// since it creates the lists that the Add methods and LoadConfiguration fill, and it
        /// throws once LoadConfiguration has completed; LoadConfiguration can complete only once.
        /// </summary>
        public abstract class Configuration
        {
            private static string editor;
            private static string editorArguments;
            private static List<string> sourcePaths;
            private static List<string> commandPaths;
            private static List<string> profilePaths;
            private static List<string> configurationPaths;
            private static bool inited;

            public static string Editor
            {
                get { return editor; }
            }
            public static string EditorArguments
            {
                get { return editorArguments; }
            }

            /// <summary>
            /// SourcePaths and CommandPaths hand out array copies that cannot grow, while
            /// ProfilePaths and ConfiguartionPaths return the live lists.
            /// </summary>
            public static IList<string> SourcePaths
            {
                get { return sourcePaths.ToArray(); }
            }
            public static IList<string> CommandPaths
            {
                get { return commandPaths.ToArray(); }
            }
            public static IList<string> ProfilePaths
            {
                get { return profilePaths; }
            }
            public static IList<string> ConfiguartionPaths
            {
                get { return configurationPaths; }
            }
            /// <summary>
            /// Each Add method appends a trailing backslash when missing, e.g. C:\prof becomes
            /// C:\prof\; an empty path throws at the index check.
            /// </summary>
            public static void AddProfilePath(string path)
            {
                if (path[path.Length - 1] != '\\')
                    path += "\\";

                profilePaths.Add(path);
            }
            public static void AddCommandPath(string path)
            {
                if (path[path.Length - 1] != '\\')
                    path += "\\";

                commandPaths.Add(path);
            }
            public static void AddSourcePath(string path)
            {
                if (path[path.Length - 1] != '\\')
                    path += "\\";

                sourcePaths.Add(path);
            }
            /// <summary>
            /// Editor defaults to notepad.exe in the system directory with "%file" as its argument
            /// string; an External section in pc.config can replace both.
            /// </summary>
            internal static void InitConfiguration()
            {
                if (inited)
                    throw new Exception("Cannot be called after LoadConfiguration");

                sourcePaths = new List<string>();
                commandPaths = new List<string>();
                profilePaths = new List<string>();

                editor = Environment.SystemDirectory + @"\notepad.exe";
                editorArguments = "%file";
            }
            internal static void LoadConfiguration(string exePath)
            {
                string[] commandDlls;
                string[] providerDlls;
                bool useDefaults;
                LoadConfiguration(exePath, out commandDlls, out providerDlls, out useDefaults);
            }
            /// <summary>
            /// Reads every pc.config found in the configuration paths and merges them into the
            /// static state, so later files add paths and settings and can replace the editor
            /// chosen by earlier ones. Only the command DLL list is built from the files;
            /// externalProviderDlls stays null and useDefaultProviders stays true.
            /// </summary>
            internal static void LoadConfiguration
            (
                string exePath,
                out string[] externalCommandDlls,
                out string[] externalProviderDlls,
                out bool useDefaultProviders
            )
            {
                if (inited)
                    throw new Exception("Cannot read configuration more than once");

                externalCommandDlls = null;
                externalProviderDlls = null;
                useDefaultProviders = true;

                List<string> prelimDlls = new List<string>();
                XmlTextReader reader = null;
                try
                {
                    // Without exePath the directory of the executable is used, keeping its
                    // trailing separator: C:\tools\pc.exe gives C:\tools\.
                    string readPath = exePath ?? Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

                    // Built on the first call only: the executable directory, then the current
                    // directory and the PERFCONSOLE_CONFIG directory when not already present,
                    // each with a backslash added. With PERFCONSOLE_CONFIG unset, null plus "\"
                    // yields a lone backslash, which is added as a path.
                    if (configurationPaths == null)
                    {
                        configurationPaths = new List<string>();
                        configurationPaths.Add(readPath);
                        if (!configurationPaths.Exists(delegate(string item) { return item.Equals(Environment.CurrentDirectory + "\\"); }))
                            configurationPaths.Add(Environment.CurrentDirectory + "\\");
                        if (!configurationPaths.Exists(delegate(string item) { return item.Equals(Environment.GetEnvironmentVariable("PERFCONSOLE_CONFIG") + "\\"); }))
                            configurationPaths.Add(Environment.GetEnvironmentVariable("PERFCONSOLE_CONFIG") + "\\");
                    }

                    for (int i = 0; i < configurationPaths.Count; i++)
                    {
                        // An empty string from FindFile means no pc.config there, and that path is
                        // skipped.
                        string config = FileFinder.FindFile(configurationPaths[i] + "pc.config", null);
                        if (config == "")
                            continue;

                        reader = new XmlTextReader(config);
                        // With no resolver, external DTDs and entities referenced by the file are
                        // not fetched.
                        reader.XmlResolver = null;
                        XmlDocument doc = new XmlDocument();
                        doc.Load(reader);
                        // Closed here, as the next file found takes this variable.
                        reader.Close();
                        XmlElement docElem = doc.DocumentElement;

                        // Each XPath starts with //, so these elements are found anywhere in the
                        // document, not only directly under the root.
                        XmlNode nodeDlls = docElem.SelectSingleNode("//Providers");
                        XmlNode nodeExternalCommands = docElem.SelectSingleNode("//ExternalCommands");
                        XmlNode nodePublicSettings = docElem.SelectSingleNode("//PublicSettings");
                        XmlNode nodePaths = docElem.SelectSingleNode("//Paths");
                        XmlNode nodeExternal = docElem.SelectSingleNode("//External");

                        // Split on ';', with empty entries skipped, each given a trailing
                        // backslash and added only if not already listed; e.g. C:\src;;D:\lib adds
                        // C:\src\ and D:\lib\.
                        string envSourcePaths = Environment.GetEnvironmentVariable("_NT_SOURCE_PATH");
                        if (envSourcePaths != null && envSourcePaths != "")
                        {
                            string[] paths = envSourcePaths.Split(';');
                            for (int j = 0; j < paths.Length; j++)
                            {
                                string path = paths[j];
                                if (path.Length == 0)
                                    continue;
                                if (path[path.Length - 1] != '\\')
                                    path += "\\";
                                if (!sourcePaths.Exists(delegate(string item) { return item.Equals(path); }))
                                    sourcePaths.Add(path);
                            }
                        }

                        // The commands folder beside the executable is added once for each
                        // pc.config found, before the paths from that file.
                        commandPaths.Add(readPath + "commands\\");
                        if (nodePaths != null)
                        {
                            XmlNodeList paths = nodePaths.ChildNodes;
                            foreach (XmlNode node in paths)
                            {
                                switch (node.Name)
                                {
                                    // Paths from the file are stored as written, without the
                                    // trailing backslash the Add methods supply; only SourcePath
                                    // is checked for an exact duplicate.
                                    case "CommandPath":
                                        commandPaths.Add(node.InnerText);
                                        break;

                                    case "SourcePath":
                                        if(!sourcePaths.Exists(delegate(string item) { return item.Equals(node.InnerText); }))
                                            sourcePaths.Add(node.InnerText);
                                        break;

                                    case "ProfilePath":
                                        profilePaths.Add(node.InnerText);
                                        break;
                                }
                            }
                        }

                        if (nodeExternalCommands != null)
                        {
                            // //Command also searches the whole document, so Command elements
                            // outside ExternalCommands are picked up too; their text goes to the
                            // DLL list.
                            XmlNodeList commands = nodeExternalCommands.SelectNodes("//Command");
                            if (commands != null && commands.Count > 0)
                                for (int j = 0; j < commands.Count; j++)
                                {
                                    prelimDlls.Add(commands[j].InnerText);
                                }
                        }

                        if (nodePublicSettings != null)
                        {
                            XmlNodeList settings = nodePublicSettings.ChildNodes;
                            foreach (XmlNode node in settings)
                            {
                                // Comment nodes are skipped; every other child is handed to the
                                // settings manager under its element name.
                                if (node.Name.ToLower() == "#comment")
                                    continue;

                                try
                                {
                                    // Only a FormatException is caught, so a bad value is reported
                                    // and the remaining settings still load.
                                    Settings.ReflectionSettingsManager.SetGeneric(node.Name, node.InnerText);
                                }
                                catch (FormatException)
                                {
                                    ERROR.WRITE("Failed to parse value for setting '" + node.Name + "'");
                                }
                            }
                        }

                        if (nodeExternal != null)
                        {
                            // These lookups search the whole document as well, not only within
                            // External; the last file that has the element wins.
                            XmlNode editorNode = nodeExternal.SelectSingleNode("//Editor");
                            XmlNode editorArgs = nodeExternal.SelectSingleNode("//EditorArgs");
                            if (editorNode != null)
                            {
                                editor = editorNode.InnerText;
                            }
                            if (editorArgs != null)
                            {
                                editorArguments = editorArgs.InnerText;
                            }
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    // Only FileNotFoundException is handled: the loop stops, the DLL names
                    // gathered so far are still returned and the configuration is marked loaded.
                    // Any other exception leaves inited false.
                    ERROR.WRITE("Failed to read config file, it might not exist.");
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
                externalCommandDlls = prelimDlls.ToArray();
                inited = true;
            }
        }

        /// <summary>
        /// Adds the full path of each file matching "*" plus the extension; subfolders are not
        /// searched.
        /// </summary>
        private static void FindProfilesInDirectory(string directoryPath, string extensionName, List<string> filenames)
        {
            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            
            FileInfo[] profileList = directory.GetFiles("*" + extensionName);
            foreach (FileInfo profile in profileList)
                filenames.Add(profile.FullName);
        }

        /// <summary>
        /// Prints the usage text and then throws CmdStartExitException, which Main catches to skip
        /// the rest of startup and exit.
        /// </summary>
        private static void DisplayHelp()
        {
            string message = "PerfConsole command line help:"                                                                           + Environment.NewLine + Environment.NewLine +
                             "  Usage: PerfConsole {/?} {/console} {profile} {directory} {/cmd commands}"                               + Environment.NewLine + Environment.NewLine + 
                             "         /?            Shows Help"                                                                        + Environment.NewLine +
                             "         /console      Runs the PerfConsole in console mode (no winforms)"                                + Environment.NewLine +
                             "         {profile}     VS (.vsp/.csv) profile(s) to load. Multiple profiles can be loaded"                + Environment.NewLine +
                             "                       from the command line using this mechanism."                                       + Environment.NewLine +
                             "         {directory}   Directory containing VS (.vsp/.csv) profiles. All profiles found in"                + Environment.NewLine +
                             "                       that directory will be loaded."                                                    + Environment.NewLine +
                             "         /cmd \"...\"    Passes commands through to the engine, multiple commands sequences"               + Environment.NewLine +
                             "                       can be passed using a semicolon (';') as a separator. The quoted"                 + Environment.NewLine +
                             "                       sequence following /cmd is interpreted as a command."                              + Environment.NewLine;

            Output.WriteLine(message);
            throw new CmdStartExitException();
        }

        /// <summary>
        /// Returns the text after the first /cmd, or null when there is none or no arguments were
        /// given; later /cmd values are skipped with their text. Every other argument is handled in
        /// order and may add profile paths to filenames.
        /// </summary>
        private static string ReadArgs(string[] args, out List<string> filenames)
        {
            filenames = new List<string>();

            string execute = null;

            if (args.Length == 0)
                return null;

            for (int i = 0; i < args.Length; i++)
            {
                // Matched anywhere in the argument regardless of case; the old syntax prints an
                // error and then the help, which ends the program.
                if (args[i].ToLower().Contains("/prof=") || args[i].ToLower().Contains("/profdir="))
                {

                    ERROR.WRITE("/prof= and /profdir= are no longer supported command line syntax for PerfConsole, use /? to see what the replacements are...");
                    DisplayHelp();
                }
                // Lowered first, so /CMD and /Console are accepted too.
                switch (args[i].ToLower())
                {
                    case "/cmd":
                        // ++i consumes the next argument as the command text, so it is not also
                        // taken as a profile or folder.
                        if (execute == null)
                            execute = args[++i];
                        else
                            i++;
                        break;

                    case "/console":
                        // Winforms output is turned off and Main will skip the hidden form and
                        // message loop.
                        Settings.PublicSettings.WinFormOutput = false;
                        Settings.PrivateSettings.ConsoleMode = true;
                        break;

                    case "/?":
                        DisplayHelp();
                        break;

                    default:
                        // Any argument containing ".vsp" or ".csv" is taken as a profile file;
                        // any other argument is treated as a folder and searched for .vsp files.
                        if (args[i].ToLower().Contains(".vsp") || args[i].ToLower().Contains(".csv"))
                            filenames.Add(args[i]);
                        else
                            FindProfilesInDirectory(args[i], ".vsp", filenames);
                        break;
                }
            }

            return execute;
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that creates its forms,
        /// which here is the main thread.
        /// </summary>
        [STAThreadAttribute]
        public static void Main(string[] args)
        {
            using (ColorHolder ch = new ColorHolder(ColorHolder.Color.Yellow, ColorHolder.Color.Black))
            {
                Console.Clear();

                try
                {
                    // Order matters: the path lists must exist before LoadConfiguration fills
                    // them, and output must be ready before ReadArgs, whose help text prints
                    // through it.
                    Configuration.InitConfiguration();
                    Output.InitOutputStream(Console.Out);
                    Input.InitInputStream(Console.In);

                    List<string> filenames;
                    string execute = ReadArgs(args, out filenames);

                    string[] commandDlls;
                    string[] providerDlls;
                    bool useDefaultProviders;
                    // Settings from a config file's PublicSettings are applied here, after
                    // ReadArgs has handled /console.
                    Configuration.LoadConfiguration(null, out commandDlls, out providerDlls, out useDefaultProviders);

                    // Data structures are set up before providers load, and commands load after
                    // them using the DLL names from pc.config.
                    CoreData.DataSetup();
                    CoreData.LoadProviders(providerDlls, useDefaultProviders);

                    CoreCommands.LoadCommands(commandDlls);
                    if (filenames.Count > 0)
                    {
                        for (int i = 0; i < filenames.Count; i++)
                        {
                            try
                            {
                                // Each profile loads with the default providers; an IOException is
                                // reported and the next file is still tried, while other
                                // exceptions end startup.
                                CoreData.LoadProfile(filenames[i], CoreData.defaultProviders);
                            }
                            catch (IOException)
                            {
                                ERROR.WRITE("Could not find profile: " + filenames[i]);
                            }
                        }
                    }

                    if (!PrivateSettings.ConsoleMode)
                    {
                        Application.EnableVisualStyles();

                        // Showing and at once hiding the form creates its window on the main
                        // thread, the one that then runs the message loop, without leaving it on
                        // screen.
                        mainForm = new InvisibleForm();
                        mainForm.SuspendLayout();
                        mainForm.Show();
                        mainForm.Hide();
                        mainForm.ResumeLayout();
                    }

                    // The command loop runs on its own thread so the main thread stays free for
                    // the message loop; the /cmd text goes in as the start argument.
                    Thread consoleThrd = new Thread(ConsoleThreadProc);
                    consoleThrd.Start(execute);

                    // Cancel keeps the process alive, and the event args passed to Abort become
                    // the abort state that tells ConsoleThreadProc this is a Ctrl+C rather than an
                    // exit. Ctrl+Break is not cancelled.
                    Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs ctrlcArgs)
                    {
                        if (ctrlcArgs.SpecialKey == ConsoleSpecialKey.ControlC)
                        {
                            ctrlcArgs.Cancel = true;
                            consoleThrd.Abort(ctrlcArgs);
                        }
                    };

                    if (!PrivateSettings.ConsoleMode)
                    {
                        // The starter window opens only when at least one profile loaded.
                        if(CoreData.NumLoadedProfiles > 0)
                            Commands.BuiltIn.DefaultStarterWindow.Invoke();

                        // Runs with no main form, so it returns only when Application.Exit is
                        // called, as the console thread does when it ends.
                        Application.Run();
                    }
                    else
                    {
                        // In console mode no message loop runs, so the main thread just waits for
                        // the command loop to finish.
                        consoleThrd.Join();
                    }
                }
                catch (CmdStartExitException)
                {
                }

                Application.Exit();
            }
        }
        public static void ConsoleThreadProc(object obj)
        {
            // The /cmd text that Main passed to Thread.Start; it may be null.
            string execute = (string)obj;

            try
            {
                #region Execute the main loop
                //Execute the main loop
                Output.WriteLine(Environment.NewLine + startupMessage + Environment.NewLine);

                // Startup commands run once before the first prompt; a Ctrl+C during them drops
                // the rest and falls through to the prompt.
                if (execute != null && execute.Length > 0)
                {
                    try
                    {
                        CoreCommands.ParseCommand_CmdLine(execute);
                    }
                    catch (ThreadAbortException e)
                    {
                        //If its a ConsoleCancelEvent, pop back into the regular execution from where it faulted during the
                        //startup command execution
                        ConsoleCancelEventArgs boxedArgs = e.ExceptionState as ConsoleCancelEventArgs;
                        // Without ResetAbort the ThreadAbortException would be raised again at the
                        // end of this catch block and end the thread.
                        Thread.ResetAbort();

                        //if its not boxed args, we're aborting because we're exiting
                        if (boxedArgs == null)
                            throw new CmdStartExitException();
                    }
                }

                // Left only by an exception: CmdStartExitException, thrown directly or after an
                // abort without Ctrl+C state, ends the session.
                while (true)
                {
                    // Set fresh each pass, so after a Ctrl+C at the prompt an empty line is parsed
                    // rather than stale text.
                    string input = "";

                    try
                    {
                        using (ColorHolder ch = new ColorHolder(ColorHolder.Color.White))
                        {
                            Output.Write("> ");
                            input = Input.ReadLine();
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                        //If this is a ControlC, go back to the beginning of the loop and start out
                        Output.WriteLine();

                        // A Ctrl+C at the prompt carries the event args as abort state; after the
                        // reset the loop goes on and parses the empty input.
                        ConsoleCancelEventArgs boxedArgs = e.ExceptionState as ConsoleCancelEventArgs;
                        Thread.ResetAbort();

                        //if its not boxed args, we're aborting because we're exiting
                        if (boxedArgs == null)
                            throw new CmdStartExitException();
                    }

                    try
                    {
                        CoreCommands.ParseCommand_CmdLine(input);
                    }
                    catch (CmdStartExitException)
                    {
                        // Rethrown so the general handler below does not swallow it; a command
                        // that throws it ends the session.
                        throw;
                    }
                    catch (ThreadAbortException e)
                    {
                        Output.WriteLine();

                        // A Ctrl+C while a command runs abandons that command and returns to the
                        // prompt.
                        ConsoleCancelEventArgs boxedArgs = e.ExceptionState as ConsoleCancelEventArgs;
                        Thread.ResetAbort();

                        //if its not boxed args, we're aborting because we're exiting
                        if (boxedArgs == null)
                            throw new CmdStartExitException();
                    }
                    catch (Exception e)
                    {
                        // Any other exception is reported with its full text and the prompt comes
                        // back.
                        ERROR.WRITE("Exception thrown while executing command: " + e);
                    }
                }
                #endregion
            }
            catch (CmdStartExitException)
            {
            }
            finally
            {
                // Runs on every way out of the loop, including exceptions not caught here.
                Output.WriteLine(Environment.NewLine + exitMessage);
            }

            // Ends the message loop Main runs outside console mode; in console mode Main's Join
            // returns once this thread ends.
            Application.Exit();
        }

        /// <summary>
        /// Thrown to leave startup or the command loop; Main and ConsoleThreadProc catch it and end
        /// quietly.
        /// </summary>
        public class CmdStartExitException : Exception
        {
            public CmdStartExitException() { }
            public CmdStartExitException(string msg) : base(msg) { }
            public CmdStartExitException(string msg, Exception inner) : base(msg, inner) { }
        }
    }
}
