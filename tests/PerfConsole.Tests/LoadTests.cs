using System.IO;

using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>load of a profile, of a folder, of a missing file, and addpath.</summary>
    public class LoadTests
    {
        [Fact]
        public void LoadReadsProfilesFilesFoldersAndAddedPaths()
        {
            string first = ProgramRun.NewFolder();
            string vsp = TestProfile.Write(first, "one");
            string second = ProgramRun.NewFolder();
            TestProfile.Write(second, "two");
            TestProfile.Write(second, "three");
            string third = ProgramRun.NewFolder();
            TestProfile.Write(third, "four");

            string output = ProgramRun.RunIn(
                "load " + vsp + "\n" +
                "load " + second + "\\\n" +
                "load " + Path.Combine(first, "missing.vsp") + "\n" +
                "addpath " + third + "\n" +
                "load four.vsp\n" +
                "show profiles\n" +
                "quit\n", null, null, "/console");

            Assert.Contains("into @one", output);
            Assert.Contains("into @two", output);
            Assert.Contains("into @three", output);
            Assert.Contains("FileNotFoundException", output);
            Assert.Contains("into @four", output);
            Assert.Contains("Profile (@four)", output);
            Assert.Contains("Exiting PerfConsole", output);
        }

        [Fact]
        public void ProfileWithoutReportsIsReportedAndNotSaved()
        {
            string folder = ProgramRun.NewFolder();
            File.WriteAllText(Path.Combine(folder, "bare.vsp"), "");

            string output = ProgramRun.Run("/console", Path.Combine(folder, "bare.vsp"), "/cmd", "show temps; exit");

            Assert.Contains("Failure opening profile at:", output);
            Assert.Contains("do not have .CSV output files", output);
            Assert.DoesNotContain("@bare", output);
        }
    }
}
