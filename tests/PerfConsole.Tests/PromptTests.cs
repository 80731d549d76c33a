using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>The prompt reads plain lines when its input is redirected, and ends at q or at the end of input.</summary>
    public class PromptTests
    {
        [Fact]
        public void PipedLinesRunInTurnUntilQOrTheEndOfInput()
        {
            string vsp = TestProfile.Write(ProgramRun.NewFolder(), "run");

            string output = ProgramRun.RunIn("label first\n\nfunctions @run | count\nq\nlabel never\n", null, null, "/console", vsp);

            int first = output.IndexOf("first");
            Assert.True(first > output.IndexOf("> "), output);
            // The empty line only prompts again.
            Assert.Matches(@"(?m)^> > 4\r?$", output.Substring(first));
            Assert.Contains("Exiting PerfConsole", output);
            Assert.DoesNotContain("never", output);

            // Input that ends without q ends the program the same way.
            string unended = ProgramRun.RunIn("functions @run | count\n", null, null, "/console", vsp);
            Assert.Matches(@"(?m)^> 4\r?$", unended);
            Assert.Contains("Exiting PerfConsole", unended);
        }
    }
}
