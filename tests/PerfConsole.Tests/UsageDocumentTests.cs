/*
 * Tests the ?? command. The first test puts an xdg-open script first on PATH and checks that it
 * was asked to open PerfConsole.mht from the program's folder, and that this file is MHTML. The
 * second test runs a copy of the program without the .mht and expects an error that names the
 * file.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>?? hands the usage document next to the executable to the desktop's opener.</summary>
    public class UsageDocumentTests
    {
        [Fact]
        public void UsageDocumentIsFoundNextToTheExecutableAndOpened()
        {
            // A stand-in opener on the PATH records what it was asked to open.
            string bin = ProgramRun.NewFolder();
            string opened = Path.Combine(bin, "opened.txt");
            // The script writes its arguments into opened.txt.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" > " + opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            // Putting bin first on PATH makes the program find this script before any other
            // xdg-open.
            var path = new Dictionary<string, string> { { "PATH", bin + ":" + System.Environment.GetEnvironmentVariable("PATH") } };

            string output = ProgramRun.RunIn(null, null, path, "/console", "/cmd", "??; exit");

            Assert.DoesNotContain("ERROR", output);
            // The script's file is polled for up to ten seconds, since it may be written only
            // after the output was collected.
            Assert.True(Session.WaitFor(() => File.Exists(opened)), output);
            // Trim removes the newline that echo appends to the recorded path.
            Assert.Equal(Path.Combine(ProgramRun.ExeFolder, "PerfConsole.mht"), File.ReadAllText(opened).Trim());
            Assert.Contains("Content-Type: multipart/related", File.ReadAllText(Path.Combine(ProgramRun.ExeFolder, "PerfConsole.mht")));
        }

        [Fact]
        public void MissingUsageDocumentIsReportedByName()
        {
            // A copy of the built program without the document.
            string copy = ProgramRun.NewFolder();
            // Only the top-level files of the build folder are copied, and every .mht file is
            // skipped.
            foreach (string file in Directory.GetFiles(ProgramRun.ExeFolder))
                if (!file.EndsWith(".mht"))
                    File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));

            // The copy runs from its own folder, so no usage document lies next to its executable.
            string output = ProgramRun.RunExe(Path.Combine(copy, "PerfConsole.exe"), null, copy, null, "/console", "/cmd", "??; exit");

            Assert.Contains("ERROR: Could not find PerfConsole.mht. It should be next to the executable.", output);
        }
    }
}
