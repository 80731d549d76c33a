using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PerfConsole.Tests
{
    /// <summary>
    /// Starts the built program the way the README does, mono PerfConsole.exe from its own bin
    /// folder, with the commands folder and pc.config the build put beside it.
    /// </summary>
    static class ProgramRun
    {
        public static readonly string ExeFolder = FindExeFolder();
        public static readonly string Exe = Path.Combine(ExeFolder, "PerfConsole.exe");

        static string FindExeFolder()
        {
            string testFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string configuration = Path.GetFileName(Path.GetDirectoryName(testFolder));
            string dir = testFolder;
            while (!Directory.Exists(Path.Combine(dir, "src", "PerfConsole")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "src", "PerfConsole", "bin", configuration, "net48");
        }

        /// <summary>A new empty folder for one test's files.</summary>
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pctest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs the program with the arguments, typing stdin at its prompt, and returns all it
        /// printed. The working folder is the given one, or a new one.
        /// </summary>
        public static string RunIn(string stdin, string workingFolder, IDictionary<string, string> environment, params string[] args)
        {
            return RunExe(Exe, stdin, workingFolder, environment, args);
        }

        /// <summary>As RunIn, with another copy of the executable.</summary>
        public static string RunExe(string exe, string stdin, string workingFolder, IDictionary<string, string> environment, params string[] args)
        {
            var start = new ProcessStartInfo("mono");
            start.Arguments = "\"" + exe + "\"";
            foreach (string arg in args)
                start.Arguments += " \"" + arg.Replace("\"", "\\\"") + "\"";
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.WorkingDirectory = workingFolder ?? NewFolder();
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (environment != null)
                foreach (var pair in environment)
                    start.EnvironmentVariables[pair.Key] = pair.Value;

            using (Process process = Process.Start(start))
            {
                var stderr = process.StandardError.ReadToEndAsync();
                var stdout = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.Write(stdin ?? "");
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(60000), "the program did not end");
                return stdout.Result + stderr.Result;
            }
        }

        public static string Run(params string[] args)
        {
            return RunIn(null, null, null, args);
        }

        /// <summary>Runs the commands with /console on a sampled profile named run.</summary>
        public static string RunOnProfile(string commands, bool instrumented = false)
        {
            string vsp = TestProfile.Write(NewFolder(), "run", instrumented);
            return Run("/console", vsp, "/cmd", commands + "; exit");
        }
    }
}
