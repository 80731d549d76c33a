/*
 * Runs the program on the test profile with one ';' sequence of calltree commands, each after a
 * label, and cuts the output into the pieces between consecutive labels, so each operation is
 * checked on its own. A second test sends commands through stdin, one per line, and checks that
 * two kinds of trim are refused with a message while the program keeps reading.
 */
using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>depth, callee, compacttree, find and trim on a call tree, and the trims it refuses.</summary>
    public class CallTreeTests
    {
        [Fact]
        public void CallTreeOperationsCutAndInvertTheTree()
        {
            string output = ProgramRun.RunOnProfile(
                "set ShowCounts false; label DEPTH; calltree @run | depth 1; " +
                "label CALLEE; calltree @run | callee Log Contains -1; " +
                "label FIND; calltree @run | find Worker; " +
                "label TRIM; calltree @run | trim InclusivePercentage > 50; " +
                "label EXCEPT; calltree @run | trim InclusivePercentage > 50 Except Contains Log; " +
                "label COMPACT; calltree @run | compacttree 10; label END");

            // The depth 1 section must hold the root and Main.Worker.Run() but not
            // Util.Helper.Log, which sits one level further down.
            string depth = Between(output, "DEPTH", "CALLEE");
            Assert.Contains("Main.Program.Main", depth);
            Assert.Contains("Main.Worker.Run()", depth);
            Assert.DoesNotContain("Util.Helper.Log", depth);

            // The callee's callers, from the top of the tree down to it.
            string callee = Between(output, "CALLEE", "FIND");
            // The regex needs three consecutive lines, each indented two more spaces than the line
            // before: Main, then Worker.Run, then Log.
            Assert.Matches(@"Main\.Program\.Main\(string\[\]\)[^\n]*\n[^\n]*  Main\.Worker\.Run\(\)[^\n]*\n[^\n]*    Util\.Helper\.Log", callee);
            Assert.DoesNotContain("System.Text.Parse", callee);

            string find = Between(output, "FIND", "TRIM");
            Assert.DoesNotContain("Main.Program.Main", find);
            // find makes the found node the root, so Main.Program.Main drops out. Worker.Run heads
            // the section with 30 % exclusive and 90 % inclusive, and Log is indented under it.
            Assert.Matches(@"(?m)^30\.00 % +90\.00 % +Main\.Worker\.Run\(\)", find);
            Assert.Contains("  Util.Helper.Log", find);

            // Keeping nodes above 50 % inclusive keeps Parse and drops Log. The Except Contains
            // Log section below expects Log to be kept.
            string trim = Between(output, "TRIM", "EXCEPT");
            Assert.Contains("System.Text.Parse", trim);
            Assert.DoesNotContain("Util.Helper.Log", trim);

            Assert.Contains("Util.Helper.Log", Between(output, "EXCEPT", "COMPACT"));

            string compact = Between(output, "COMPACT", "END");
            Assert.Contains("Main.Worker.Run()", compact);
            Assert.Contains("System.Text.Parse", compact);
        }

        [Fact]
        public void CallTreeRefusesTrimmingByLessThanOrExclusiveTime()
        {
            // Each stdin line is its own command, so still-here shows that both refused trims were
            // reported and that the lines after them still ran.
            string vsp = TestProfile.Write(ProgramRun.NewFolder(), "run");

            string output = ProgramRun.RunIn(
                "calltree @run | trim InclusivePercentage < 5\n" +
                "calltree @run | trim ExclusivePercentage > 5\n" +
                "label still-here\nquit\n", null, null, "/console", vsp);

            Assert.Contains("CallTreeMap doesn't support trimming by LessThan cutoff", output);
            Assert.Contains("CallTreeMap doesn't support trimming by exclusive time", output);
            Assert.Contains("still-here", output);
        }

        static string Between(string text, string from, string to)
        {
            // Matching the label only after a line break keeps the search off the same word in the
            // middle of a line. The end is searched for after start, and on failure the assert
            // message shows the whole output.
            int start = text.IndexOf("\n" + from);
            int end = text.IndexOf("\n" + to, start + 1);
            Assert.True(start >= 0 && end > start, text);
            return text.Substring(start, end - start);
        }
    }
}
