using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using PerfConsole.Settings;

namespace PerfConsole.Tests
{
    /// <summary>
    /// Joins the program's parts inside the test process in the order CmdStart.Main does, for
    /// the tests that reach into it: windows, a plug-in loaded by Load, and the editor. Its
    /// pc.config names a source path and an editor script that records its arguments.
    /// </summary>
    static class Session
    {
        public static readonly string Folder = ProgramRun.NewFolder();
        public static readonly string EditorLog = Path.Combine(Folder, "editor.log");
        static readonly StringWriter output = new StringWriter();
        static readonly object gate = new object();
        static bool started;

        public static void Start()
        {
            lock (gate)
            {
                if (started)
                    return;
                started = true;

                TestProfile.Write(Folder, "run");
                File.WriteAllText(Path.Combine(Folder, "Worker.cs"), "class Worker {}");
                string editor = Path.Combine(Folder, "editor.sh");
                File.WriteAllText(editor, "#!/bin/sh\necho \"$@\" > " + EditorLog + "\n");
                Process.Start("chmod", "+x " + editor).WaitForExit();
                File.WriteAllText(Path.Combine(Folder, "pc.config"),
                    "<PerfConsole><Paths><SourcePath>" + Folder + "/</SourcePath></Paths>" +
                    "<External><Editor>" + editor + "</Editor><EditorArgs>+%line %file</EditorArgs></External></PerfConsole>");

                CmdStart.Configuration.InitConfiguration();
                Output.InitOutputStream(TextWriter.Synchronized(output));
                CmdStart.Configuration.LoadConfiguration(Folder + "/");
                PublicSettings.WinFormOutput = false;
                PrivateSettings.ConsoleMode = true;
                CoreData.DataSetup();
                CoreData.LoadProviders(null, true);
                CoreCommands.LoadCommands(null);
                CoreData.LoadProfile(Path.Combine(Folder, "run.vsp"), CoreData.defaultProviders);
            }
        }

        /// <summary>Runs a command line as the prompt does and returns what it printed.</summary>
        public static string Run(string line)
        {
            lock (gate)
            {
                output.GetStringBuilder().Clear();
                CoreCommands.ParseCommand_CmdLine(line);
                return Printed();
            }
        }

        public static string Printed()
        {
            lock (output)
                return output.ToString();
        }

        /// <summary>Waits up to ten seconds for the condition.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }
    }
}
