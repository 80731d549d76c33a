/*
 * Drives the command language through a child process on the test profile: a result saved and
 * reused, a count, tuples in braces, and a tuple given as a command's input. A second test checks
 * that unknown commands and unknown saved names are reported as messages and that later lines
 * still run.
 */
using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>'|' pipelines, ';' sequences, @saved results, {a, b} tuples and their errors.</summary>
    public class CommandLanguageTests
    {
        [Fact]
        public void PipelinesSequencesSavedResultsAndTuples()
        {
            string output = ProgramRun.RunOnProfile(
                "set ShowCounts false; functions @run | find Module lib | save libs; @libs | count; " +
                "{@libs, @nope, modules @run | bottom 1}; label TUPLE-ARGUMENT; print {modules @run, @libs}");

            Assert.Contains("Saved FunctionSummaryData to '@libs'", output);
            // find Module lib keeps two functions, so count prints a line holding only 2.
            Assert.Matches(@"(?m)^2\r?$", output);
            Assert.Contains("This is a PerfDataList:", output);
            // The tuple prints its members in order: the @libs functions first, then the module
            // from bottom 1. @nope only adds its missing-name message, and no Worker.Run may
            // appear after the tuple starts.
            int tuple = output.IndexOf("This is a PerfDataList:");
            int function = output.IndexOf("Util.Helper.Log", tuple);
            int module = output.IndexOf("app.exe", function);
            Assert.True(function > tuple && module > function, output);
            Assert.Contains("Temp doesn't currently exist", output);
            Assert.DoesNotContain("Main.Worker.Run()", output.Substring(tuple));

            // A tuple as a command's argument is its input, not also its argument text.
            string argument = output.Substring(output.IndexOf("TUPLE-ARGUMENT"));
            Assert.Contains("This is a PerfDataList:", argument);
            Assert.Matches(@"app\.exe[\s\S]*Util\.Helper\.Log", argument);
        }

        [Fact]
        public void UnknownCommandsAndSavedNamesAreReportedAndTheProgramGoesOn()
        {
            string vsp = TestProfile.Write(ProgramRun.NewFolder(), "run");

            // Three failing lines come before the label, and each one must be reported without
            // ending the program.
            string output = ProgramRun.RunIn("bogus @run\n@nope\nfunctions @nope | top 1\nlabel still-here\nquit\n", null, null, "/console", vsp);

            Assert.Contains("Unsupported command: bogus", output);
            Assert.Contains("Temp doesn't currently exist", output);
            Assert.Contains("Aborting command execution early", output);
            Assert.Contains("still-here", output);
            // No exception text in the output means every failure came out as a plain message.
            Assert.DoesNotContain("Exception", output);
        }
    }
}
