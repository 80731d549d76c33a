/*
 * Runs the profile views on the profile TestProfile writes, once with the sampled report layout
 * and once with the instrumented one. The same expected lines must hold for both. ShowCounts is
 * switched off first, so each row begins at the percentages.
 */
using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>The profile views, on a sampled and on an instrumented report set.</summary>
    public class ViewTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ProfileViewsShowTheReports(bool instrumented)
        {
            // The views run in one line after the setting: functions, calltree, butterfly, then
            // profileinfo.
            string output = ProgramRun.RunOnProfile(
                "set ShowCounts false; functions @run; calltree @run; butterfly @run; profileinfo @run", instrumented);

            Assert.Matches(@"30\.00 % +90\.00 % +Main\.Worker\.Run\(\) +app\.exe", output);
            Assert.Matches(@"60\.00 % +60\.00 % +System\.Text\.Parse\(int,int\) +lib\.dll", output);

            // The call tree indents each level under its caller.
            Assert.Contains(">>>>> Call Tree", output);
            // Main is at the top of the tree with 5.00 % exclusive and 100.00 % inclusive.
            Assert.Matches(@"5\.00 % +100\.00 % +Main\.Program\.Main\(string\[\]\)", output);
            Assert.Matches(@"30\.00 % +90\.00 % +  Main\.Worker\.Run\(\)", output);
            // Log is one level deeper than Worker, so its indentation carries the "| " line of the
            // tree.
            Assert.Matches(@"5\.00 % +5\.00 % +  \| Util\.Helper\.Log", output);

            // One butterfly per function row, with its callers and callees.
            Assert.Contains(">>>>> Butterfly for: Main.Worker.Run()", output);
            // Parse has its own butterfly because the CallerCallee report has a type-0 row for it.
            Assert.Contains(">>>>> Butterfly for: System.Text.Parse(int,int)", output);

            // Both values come from the _Header.CSV file.
            Assert.Contains("Samples (Broken) = 2", output);
            Assert.Contains("Target = run.exe", output);
        }

        [Fact]
        public void ModulesListsTheModuleReportWithAndWithoutCounts()
        {
            string output = ProgramRun.RunOnProfile(
                "modules @run; set ShowCounts false; modules @run; {functions @run | top 1, modules @run}");

            // With counts on, the two count columns (65 65) come before the percentages of
            // lib.dll.
            Assert.Matches(@"65 +65 +65\.00 % +65\.00 % +lib\.dll", output);
            Assert.Matches(@"35 +100 +35\.00 % +100\.00 % +app\.exe", output);
            // After set ShowCounts false, the same rows start at the line start with the
            // percentages.
            Assert.Matches(@"(?m)^65\.00 % +65\.00 % +lib\.dll", output);
            Assert.Matches(@"(?m)^35\.00 % +100\.00 % +app\.exe", output);
            // The braces put the two results into one PerfDataList, which prints both tables after
            // this heading.
            int tuple = output.IndexOf("This is a PerfDataList:");
            Assert.True(tuple > 0, output);
            Assert.Contains(">>>>> Function Name", output.Substring(tuple));
            Assert.Contains(">>>>> Module Name", output.Substring(tuple));
            Assert.DoesNotContain("Exception", output);
        }
    }
}
