/*
 * Loads profiles or extension command DLLs for the "load" command. For a profile, a name ending in
 * a backslash is treated as a directory, and each .vsp file in it is loaded through
 * CoreData.LoadProfile with the default providers; any other name is loaded as one file. For a
 * command DLL, the name is resolved against the configured command paths. The commands the DLL
 * yields are then registered one by one under the "External Commands" source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PerfConsole.Commands;
using PerfConsole.Data;
using PerfConsole.Shared;

namespace PerfConsole.Commands.BuiltIn {
    public class Load : ReflectionCommand {
        private static string name = "load";
        private static string help = "Load a Profile from disk, or an Extension DLL (default is loading Profile).";

        public override String Name { get { return name; } }
        public override string Help { get { return help; } }

        public enum LoadType { Profile, CommandDll };

        /// <summary>
        /// Appends the full path of each file directly inside the directory whose name ends with
        /// the extension; GetFiles is called without a SearchOption, so subdirectories are not
        /// searched.
        /// </summary>
        private static void FindProfilesInDirectory(string directoryPath, string extensionName, List<string> filenames) {
            DirectoryInfo di = new DirectoryInfo(directoryPath);
            FileInfo[] files = di.GetFiles("*" + extensionName);
            foreach (FileInfo file in files) {
                filenames.Add(file.FullName);
            }
        }

        public static void Invoke(string filename) {
            IList<string> filenames;
            // Only a trailing backslash marks a directory. A name ending in a forward slash, or a
            // directory name with no trailing separator, goes to LoadProfile as a single file.
            if (filename.EndsWith("\\")) {
                filenames = new List<string>();
                FindProfilesInDirectory(filename, ".vsp", filenames as List<string>);
            } else {
                // A one-element array serves as the IList, so both branches share the loading loop
                // below.
                filenames = new string[] { filename };
            }

            foreach (string f in filenames) {
                CoreData.LoadProfile(f, CoreData.defaultProviders);
            }
        }

        public static void Invoke(LoadType type, string filename) {
            if (type == LoadType.Profile) {
                Invoke(filename);
                return;
            }

            if (filename == null || filename.Length == 0) { 
                ERROR.WRITE("No extension dll given."); 
                return; 
            }
            HelpCmd.ResetDefaultHelp();
            // find dll
            filename = FileFinder.FindFile(filename, CmdStart.Configuration.CommandPaths);
            // An empty result from FindFile becomes a FileNotFoundException. It is thrown outside
            // the try below, so it reaches the caller rather than being printed through
            // ERROR.WRITE.
            if (filename == "") {
                throw new FileNotFoundException("dll could not be located");
            }
            try {
                List<Command> commands = Extensions.LoadExtensionDll(filename);
                if (commands.Count > 0) {
                    MESSAGE.WRITE("Loading commands from: " + filename);
                    String source;
                    foreach (Command command in commands) {
                        // Each command is registered separately. An ArgumentException, reported as
                        // a name clash, drops only that command, and the remaining commands still
                        // load.
                        try {
                            source = "External Commands";
                            CommandWrapper.LoadCommand(command, source);
                            MESSAGE.WRITE("  Adding command: " + command.Name);
                        } catch(ArgumentException) {
                            ERROR.WRITE("Failure importing command, a command with this name already exists");
                        }
                    }
                }
            } catch (FileNotFoundException fnfe) {
                // These handlers print the error and do not rethrow, so a failing DLL load ends
                // the command normally after the message.
                ERROR.WRITE("Failure loading command. Command dll not found: " + fnfe.Message);
            } catch (Exception e) {
                ERROR.WRITE("Failure loading command. Exception loading command dll (" + filename + ") : " + e.Message);
            }
        }
    }
}
