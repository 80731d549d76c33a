using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>The prompt reads plain lines when its input is redirected.</summary>
    public class PromptTests
    {
        [Fact]
        public void PipedLinesRunInTurnUntilQ()
        {
            string vsp = TestProfile.Write(ProgramRun.NewFolder(), "run");

            string output = ProgramRun.RunIn("label first\n\nfunctions @run | count\nq\nlabel never\n", null, null, "/console", vsp);

            int first = output.IndexOf("first");
            Assert.True(first > output.IndexOf("> "), output);
            // The empty line only prompts again.
            Assert.Matches(@"(?m)^> > 4\r?$", output.Substring(first));
            Assert.Contains("Exiting PerfConsole", output);
            Assert.DoesNotContain("never", output);
        }
    }
}
