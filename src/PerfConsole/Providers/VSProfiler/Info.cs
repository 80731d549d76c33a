/*
 * Reads a profile's _Header.CSV report into a ProfileInfo of name/value pairs. The name is first
 * mapped to that report with CorrectName, and each line is then split on commas.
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
    public class Info : Provider
    {
        public PerfData GetData(String filename)
        {
            filename = Helpers.CorrectName(filename, "_Header.CSV");

            ProfileInfo result = new ProfileInfo();
            using (StreamReader reader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
            {
                String curr;
                while ((curr = reader.ReadLine()) != null)
                {
                    String[] parameters = curr.Split(',');
                    // Splitting ignores quoting, so a line such as "Name,a,b" yields three parts
                    // and is not added at all.
                    if (parameters.Length == 2)
                    {
                        result.AddInfo(parameters[0], parameters[1]);
                    }
                    else if (parameters.Length == 1)
                    {
                        // A line without a comma, including an empty line, is added with an empty
                        // value; an empty line therefore adds an empty key.
                        result.AddInfo(parameters[0], "");
                    }
                }
            }

            return result;
        }

        public PerfDataType GetDataType()
        {
            return PerfDataType.Info;
        }
    }
}
