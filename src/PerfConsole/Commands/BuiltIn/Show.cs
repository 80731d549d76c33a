/*
 * Reports console state for the "show" command, mostly by reading the shared CoreData.temps
 * dictionary of named PerfData objects. The no-argument Invoke concatenates the temps listing and
 * the profiles listing. The DataType form returns one of them, or the current settings as produced
 * by Set.Invoke().
 */
using System;
using System.Collections;

using PerfConsole.Data;
using PerfConsole.Shared;

namespace PerfConsole.Commands.BuiltIn {

    public class Show : ReflectionCommand {
        private static string name = "show";
        private static string help = "Show state of PerfConsole interesting data structures, this includes displaying a list of all loaded profiles.";

        public override String Name { get { return name; } }
        public override string Help { get { return help; } }

        public enum DataType { Temps, Profiles, Settings };

        // Local function for showing state of Temps
        private static StringList ShowTemps() {
            StringList msgs = new StringList();
            // The keys are copied to an array and sorted, so temps are listed in sorted order
            // whatever order the dictionary keeps them in.
            ICollection temps = CoreData.temps.Keys;
            String[] tempKeys = new String[temps.Count];
            temps.CopyTo(tempKeys, 0);
            Array.Sort(tempKeys);
            // With no temps, the header is left out and an empty StringList is returned.
            if ((tempKeys != null) && tempKeys.Length > 0) {
                msgs.Add("List of all temporary objects:" + System.Environment.NewLine);
                for (int j = 0; j < tempKeys.Length; j++) {
                    String k = tempKeys[j];
                    String type = "";
                    PerfData data = CoreData.temps[k];
                    // A key may map to null. It is listed as "null" instead of calling GetType on
                    // it.
                    if (data == null) {
                        type = "null";
                    } else {
                        type = Helpers.TypeToString(data.GetType());
                    }
                    msgs.Add("  @" + k + "=" + type);
                }
            }
            return msgs;
        }

        // Local function for showing state of Profiles
        private static StringList ShowProfiles() {
            StringList msgs = new StringList();

            // Show loaded profiles in pretty format
            msgs.Add("Loaded Profiles:" + System.Environment.NewLine);
            // Unlike ShowTemps, this walks the keys unsorted, in dictionary order, and prints only
            // entries that are Profile objects. The header is added even when no profile is
            // loaded.
            foreach (string key in CoreData.temps.Keys) {
                Profile prof = CoreData.temps[key] as Profile;
                if (prof != null) {
                    msgs.Add(prof.Print("@" + key));
                }
                // The blank line is added for every key, including entries that are not profiles,
                // so each temp contributes at least one empty line.
                msgs.Add("");
            }

            return msgs;
        }

        private static StringList ShowSettings() {
            return Set.Invoke();
        }

        public static StringList Invoke() {
            StringList messages = new StringList();
            messages.Add(ShowTemps());

            // If there was at least one message, then add a blank line before this second item
            if (messages.Count > 0) {
                messages.Add("");
            }

            // Now add more
            messages.Add(ShowProfiles());

            return messages;
        }

        public static StringList Invoke(DataType type) {
            switch (type) {
                case DataType.Temps:
                    return ShowTemps();
                case DataType.Profiles:
                    return ShowProfiles();
                case DataType.Settings:
                    return ShowSettings();
                // A DataType value outside the three named ones yields null rather than an empty
                // list.
                default:
                    return null;
            }
        }
    }
}
