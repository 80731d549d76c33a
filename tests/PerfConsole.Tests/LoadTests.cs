/*
 * Starts the program with stdin commands and with report files written by TestProfile or edited on
 * disk. It checks load of a single profile, of a folder holding two, of a missing file, and of a
 * bare name found through addpath. It also checks that reports with LF line ends, no final line
 * end or a row with too few fields are read row by row. A profile with no reports must be reported
 * and not saved.
 */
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

            // The folder is given with a trailing backslash. The missing file must be reported and
            // the run must go on, and four.vsp is found only through the path added just before.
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
            // show profiles must list the profile loaded through addpath.
            Assert.Contains("Profile (@four)", output);
            Assert.Contains("Exiting PerfConsole", output);
        }

        [Fact]
        public void ReportsWithLfLinesNoFinalLineEndOrAShortRowAreReadRowByRow()
        {
            string folder = ProgramRun.NewFolder();
            string vsp = TestProfile.Write(folder, "run");
            // LF lines, none after the last row, and module names that differ only in their last
            // four bytes.
            string functions = Path.Combine(folder, "run_FunctionSummary.CSV");
            // The expected rows must each keep their own module name after this rewrite, and the
            // last row must still be read without a line end.
            File.WriteAllText(functions, File.ReadAllText(functions).Replace("\r\n", "\n").TrimEnd('\n')
                .Replace("app.exe", "core.exe").Replace("lib.dll", "core.dll"));
            // A row that ends before the columns read, ahead of another row.
            string modules = Path.Combine(folder, "run_ModuleSummary.CSV");
            // This assumes CRLF lines in the module report. The short row goes just before
            // app.exe, and it must not be shown while the lib.dll row still is.
            File.WriteAllText(modules, File.ReadAllText(modules).Replace("\r\napp.exe", "\r\nshort.dll,1,1,,\r\napp.exe"));

            string output = ProgramRun.Run("/console", vsp, "/cmd", "set ShowCounts false; functions @run; modules @run; exit");

            Assert.Matches(@"30\.00 % +90\.00 % +Main\.Worker\.Run\(\) +core\.exe", output);
            Assert.Matches(@"60\.00 % +60\.00 % +System\.Text\.Parse\(int,int\) +core\.dll", output);
            Assert.Matches(@"5\.00 % +5\.00 % +Util\.Helper\.Log +core\.dll", output);
            Assert.Matches(@"65\.00 % +65\.00 % +lib\.dll", output);
            Assert.DoesNotContain("short.dll", output);
        }

        [Fact]
        public void ProfileWithoutReportsIsReportedAndNotSaved()
        {
            // An empty .vsp with no CSV reports beside it must give the failure message, and show
            // temps must not list @bare.
            string folder = ProgramRun.NewFolder();
            File.WriteAllText(Path.Combine(folder, "bare.vsp"), "");

            string output = ProgramRun.Run("/console", Path.Combine(folder, "bare.vsp"), "/cmd", "show temps; exit");

            Assert.Contains("Failure opening profile at:", output);
            Assert.Contains("do not have .CSV output files", output);
            Assert.DoesNotContain("@bare", output);
        }
    }
}
