/*
 * Runs list commands on the function and module lists of the test profile. It reduces each printed
 * table to the order of the four function class prefixes it shows, so whole sequences of sort,
 * top, bottom and find results can be compared as strings. Trim, count, getitem and getproperty
 * are checked on the raw output.
 */
using System.Text.RegularExpressions;

using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>sort, top, bottom, find, trim, count, getitem and getproperty on function and module lists.</summary>
    public class ListOperationTests
    {
        // The function names of each table in the output, in order, one table a line.
        static string[] Tables(string output)
        {
            // The output is split at each '>>>>> ' table header. The piece before the first header
            // is dropped by RemoveAt(0), and a table with no matching rows becomes an empty
            // string.
            var tables = new System.Collections.Generic.List<string>();
            foreach (string table in output.Split(new[] { ">>>>> " }, System.StringSplitOptions.None))
            {
                string names = "";
                foreach (Match m in Regex.Matches(table, @"(Main\.Program|Main\.Worker|System\.Text|Util\.Helper)"))
                    names += m.Value + " ";
                tables.Add(names.Trim());
            }
            tables.RemoveAt(0);
            return tables.ToArray();
        }

        [Fact]
        public void SortTopAndBottomOrderTheList()
        {
            string[] tables = Tables(ProgramRun.RunOnProfile(
                "functions @run; functions @run | sort Name Ascending; functions @run | sort Name; " +
                "functions @run | sort ExclusivePercentage Ascending; functions @run | sort Address Ascending; " +
                "functions @run | top; functions @run | top 2; functions @run | bottom; functions @run | bottom 9"));

            // Unsorted and Name Ascending match. sort Name with no direction and Address Ascending
            // both reverse that order. Exclusive ascending puts Main.Program first and System.Text
            // last. top and bottom with no count give one row. bottom 9 on four functions gives
            // all four.
            Assert.Equal(new[]
            {
                "Main.Program Main.Worker System.Text Util.Helper",
                "Main.Program Main.Worker System.Text Util.Helper",
                "Util.Helper System.Text Main.Worker Main.Program",
                "Main.Program Util.Helper Main.Worker System.Text",
                "Util.Helper System.Text Main.Worker Main.Program",
                "Main.Program",
                "Main.Program Main.Worker",
                "Util.Helper",
                "Util.Helper System.Text Main.Worker Main.Program",
            }, tables);
        }

        [Fact]
        public void FindMatchesEachFieldAndKindOfMatch()
        {
            string[] tables = Tables(ProgramRun.RunOnProfile(
                "functions @run | find Worker; functions @run | find Module lib; " +
                "functions @run | find ModuleAndName app.exe!Main.Worker; functions @run | find Name BeginsWith Main; " +
                "functions @run | find Name EndsWith Log; functions @run | find Name ExactlyMatches Main.Worker; " +
                "functions @run | find Name ExactlyMatches \"Main.Worker.Run()\"; " +
                "functions @run | find ModuleAndName ExactlyMatches \"app.exe!Main.Worker.Run()\""));

            // With no field, find matches names that contain the word. Module lib gives two
            // functions. ModuleAndName joins module and name with '!'. ExactlyMatches Main.Worker
            // finds nothing, because the full name ends in Run(). The quoted full names match
            // exactly.
            Assert.Equal(new[]
            {
                "Main.Worker",
                "System.Text Util.Helper",
                "Main.Worker",
                "Main.Program Main.Worker",
                "Util.Helper",
                "",
                "Main.Worker",
                "Main.Worker",
            }, tables);
        }

        [Fact]
        public void TrimCountGetItemAndGetProperty()
        {
            // Exclusive above 10 keeps Worker (30) and Parse (60). Inclusive below 80 keeps Parse
            // and Log. A bare 80 with no operator is checked only for its first two rows. Index 1
            // of the function list is Worker.Run, and index 2 is Parse, whose module is lib.dll.
            string output = ProgramRun.RunOnProfile(
                "functions @run | trim ExclusivePercentage > 10; functions @run | trim InclusivePercentage < 80; " +
                "functions @run | trim InclusivePercentage 80; modules @run | count; " +
                "functions @run | getitem 1; functions @run | getitem 2 | getproperty ModuleName");

            string[] tables = Tables(output);
            Assert.Equal("Main.Worker System.Text", tables[0]);
            Assert.Equal("System.Text Util.Helper", tables[1]);
            Assert.StartsWith("Main.Program Main.Worker", tables[2]);
            Assert.Matches(@"(?m)^2\r?$", output);
            Assert.Contains("app.exe!Main.Worker.Run() [e:30; i:90]", output);
            Assert.Matches(@"(?m)^lib\.dll\r?$", output);
        }
    }
}
