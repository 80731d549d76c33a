/*
 * Registers extra lookup paths in the shared CmdStart.Configuration for the "addpath" command. The
 * one-argument Invoke always adds a profile path. The two-argument form sends the path, by
 * LoadType, to the profile, command-DLL or source path list.
 */
using System;
using PerfConsole.Commands;
using PerfConsole.Shared;
using PerfConsole.Data;

namespace PerfConsole.Commands.BuiltIn {
    public class AddLookupPath : ReflectionCommand {
        public enum LoadType { Profile, CommandDll, Source };

        private static String name = "addpath";
        private static string help = "Add a lookup path for profiles or extension command dlls.";

        public override String Name { get { return name; } }
        public override string Help { get { return help; } }

        public static void Invoke(string path) {
            CmdStart.Configuration.AddProfilePath(path);
        }

        /// <summary>
        /// A LoadType value outside the three named cases matches no branch of the switch, so
        /// nothing is added and no error is reported.
        /// </summary>
        public static void Invoke(LoadType type, string path) {
            switch (type) {
                case LoadType.Profile:
                    CmdStart.Configuration.AddProfilePath(path);
                    break;
                case LoadType.CommandDll:
                    CmdStart.Configuration.AddCommandPath(path);
                    break;
                case LoadType.Source:
                    CmdStart.Configuration.AddSourcePath(path);
                    break;
            }
        }
    }
}
