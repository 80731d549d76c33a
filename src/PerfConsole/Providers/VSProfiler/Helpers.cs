/*
 * Shared helpers for the VS profiler providers. CorrectName turns a profile or report name into
 * the name of the specific CSV report a provider wants. FigureOutProfileType tells a sampled
 * report from an instrumented one by counting the fields in its first line.
 */
using System;
using System.IO;

using PerfConsole;
using PerfConsole.Data;
using PerfConsole.Data.Types;

using PerfConsole.IO;

using Shared_PC = PerfConsole.Shared;

using Function = PerfConsole.Data.Types.Function;
using Module = PerfConsole.Data.Types.Module;

namespace PerfConsole.Providers.VSProfiler
{
    class Helpers
    {
        /// <summary>
        /// Suffixes are compared without regard to case. With expectedEnding _Header.CSV, "run.vsp"
        /// becomes "run_Header.CSV", and "run_CallerCallee.csv" is cut at its last underscore to
        /// give the same result. A .csv name with no underscore throws FileNotFoundException, and a
        /// name ending in neither suffix is returned unchanged.
        /// </summary>
        public static String CorrectName(String filename, String expectedEnding)
        {
            // If the suffix isn't expected, replace it
            String fileL = filename.ToLower();
            if (!fileL.EndsWith(expectedEnding.ToLower()))
            {
                if (fileL.EndsWith(".vsp"))
                {
                    filename = filename.Substring(0, filename.Length - 4) + expectedEnding;
                }
                else if (fileL.EndsWith(".csv"))
                {
                    int pos = filename.LastIndexOf('_');
                    if (pos == -1)
                    {
                        throw new FileNotFoundException();
                    }
                    filename = filename.Substring(0, pos) + expectedEnding;
                }
            }
            return filename;
        }

        /// <summary>
        /// Only the first line is read. len is the index of the last field, less one if a trailing
        /// comma leaves that field empty. A 21-field header gives 20 and matches the sampled count,
        /// as does a 22-field header whose last field is empty. Any other count falls back to
        /// Sampled after a message.
        /// </summary>
        public static ProfileType FigureOutProfileType(String filename, uint numColsInSampled, uint numColsInInstrumented)
        {
            int sampledColsPer = (int)numColsInSampled;
            int instrColsPer = (int)numColsInInstrumented;

            using (StreamReader reader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                String firstLine = reader.ReadLine();
                String[] data = firstLine.Split(',');

                int len = data.Length - 1;
                if (data[len] == "") len -= 1;

                if (len == sampledColsPer) return ProfileType.Sampled;
                else if (len == instrColsPer) return ProfileType.Instrumented;
                else
                {
                    MESSAGE.WRITE("Couldn't match to either expected sampled or instrumented profile schema, defaulting to sampled");
                    return ProfileType.Sampled;
                }
            }
        }
    }



}
