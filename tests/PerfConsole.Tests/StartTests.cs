/*
 * Each test starts the built program through ProgramRun with a set of arguments and checks what it
 * printed. With /console and /cmd the commands come from the argument. Without /console the
 * program reads the prompt from standard input, where the test supplies exit.
 */
using System.IO;

using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>The command line: modes, profile and folder arguments, /cmd, /? and the old syntax.</summary>
    public class StartTests
    {
        [Fact]
        public void ConsoleStartLoadsTheProfileAndRunsTheCommands()
        {
            string output = ProgramRun.RunOnProfile("functions @run");

            Assert.Contains("Profile loaded from", output);
            Assert.Contains("into @run", output);
            Assert.Contains("Welcome to PerfConsole", output);
            Assert.Contains(">>>>> Function Name", output);
            // With counts shown, the exclusive (30) and inclusive (90) samples come before the
            // percentages. The samples in TestProfile add up to 100, so 30 samples show as 30.00
            // %.
            Assert.Matches(@"30 +90 +30\.00 % +90\.00 % +Main\.Worker\.Run\(\) +app\.exe", output);
            Assert.Contains("Exiting PerfConsole", output);
        }

        [Fact]
        public void WindowStartShowsThePromptAndEndsOnExit()
        {
            string vsp = TestProfile.Write(ProgramRun.NewFolder(), "run");

            // The only argument is a .vsp path, with no /console, and the exit on standard input
            // ends the prompt.
            string output = ProgramRun.RunIn("exit\n", null, null, vsp);

            Assert.Contains("into @run", output);
            Assert.Contains("Welcome to PerfConsole", output);
            Assert.Contains("> ", output);
            Assert.Contains("Exiting PerfConsole", output);
        }

        [Fact]
        public void UsageOptionPrintsTheHelpAndEnds()
        {
            string output = ProgramRun.Run("/?");

            Assert.Contains("Usage: PerfConsole {/?} {/console} {profile} {directory} {/cmd commands}", output);
            // /? prints the usage and stops before the welcome banner.
            Assert.DoesNotContain("Welcome", output);
        }

        [Fact]
        public void OldProfileOptionIsRefusedWithTheHelp()
        {
            // The old /prof= form is refused with the usage text, and no session starts.
            string output = ProgramRun.Run("/console", "/prof=run.vsp");

            Assert.Contains("/prof= and /profdir= are no longer supported", output);
            Assert.Contains("Usage: PerfConsole", output);
            Assert.DoesNotContain("Welcome", output);
        }

        [Fact]
        public void FolderAndReportArgumentsLoadTheirProfiles()
        {
            string folder = ProgramRun.NewFolder();
            TestProfile.Write(folder, "first");
            TestProfile.Write(folder, "second", instrumented: true);
            // This passes the path of the third profile's ModuleSummary CSV instead of its .vsp.
            // The profile is then named after that file, @third_ModuleSummary.CSV.
            string report = TestProfile.Write(ProgramRun.NewFolder(), "third").Replace(".vsp", "_ModuleSummary.CSV");

            // The folder argument loads both profiles in it, first and second, and the report
            // argument adds the third.
            string output = ProgramRun.Run("/console", folder, report, "/cmd", "modules @second | count; exit");

            Assert.Contains("into @first", output);
            Assert.Contains("into @second", output);
            Assert.Contains("into @third_ModuleSummary.CSV", output);
            // @second is written with the instrumented layout, yet its module report still yields
            // 2 rows: lib.dll and app.exe.
            Assert.Matches(@"(?m)^2\r?$", output);
        }

        [Fact]
        public void CmdRunsTheCommandsOfTheSequenceInTurn()
        {
            string output = ProgramRun.Run("/console", "/cmd", "label one; label two; exit");

            // "two" is searched only after the place of "one", so the match proves the labels
            // printed in order.
            int one = output.IndexOf("one");
            Assert.True(one > 0, output);
            Assert.True(output.IndexOf("two", one) > one, output);
        }
    }
}
