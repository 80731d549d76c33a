using System.IO;

using Xunit;

namespace PerfConsole.Tests
{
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
            Assert.Matches(@"30 +90 +30\.00 % +90\.00 % +Main\.Worker\.Run\(\) +app\.exe", output);
            Assert.Contains("Exiting PerfConsole", output);
        }
    }
}
