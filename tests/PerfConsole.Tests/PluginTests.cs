/*
 * Checks the command plug-in in two ways. A child process loads it at start from the commands
 * folder beside the executable, and the test runs timebytype to the console and to an html file.
 * Inside the test process, load CommandDll adds timebytype to a session that lacked it, and the
 * html for a window must link the Type name header to the sorting commands.
 */
using System.IO;

using System.Text.RegularExpressions;

using PerfConsole.Commands.BuiltIn;
using PerfConsole.Data;
using PerfConsole.Data.Output;

using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>The command plug-in: loaded at start through pc.config, or by load CommandDll.</summary>
    public class PluginTests
    {
        [Fact]
        public void PluginLoadsAtStartAndGroupsFunctionsByType()
        {
            string vsp = TestProfile.Write(ProgramRun.NewFolder(), "run");
            string html = Path.Combine(ProgramRun.NewFolder(), "types.html");

            // After the timebytype runs, a load of a missing dll must be reported, and still-here
            // shows the program went on.
            string output = ProgramRun.RunIn(
                "help\nfunctions @run | timebytype\nfunctions @run | timebytype | print html " + html + "\n" +
                "load CommandDll missing.dll\nlabel still-here\nquit\n", null, null, "/console", vsp);

            Assert.Contains("Loading commands from: " + ProgramRun.ExeFolder + "/commands", output);
            Assert.Contains("Adding command: timebytype", output);
            Assert.Matches(@"Module: External Commands\s+timebytype", output);
            Assert.Contains(">>>>> Types", output);
            // Each types row shows a count, a share, the type name and its module. Main.Worker
            // shows 30 and 30.00 %.
            Assert.Matches(@"30 +30\.00 % +Main\.Worker +app\.exe", output);
            Assert.Matches(@"60 +60\.00 % +System\.Text +lib\.dll", output);
            Assert.Contains("<td>Util.Helper </td>", File.ReadAllText(html));
            Assert.Contains("dll could not be located", output);
            Assert.Contains("still-here", output);
        }

        [Fact]
        public void LoadCommandDllAddsTheBuiltPlugin()
        {
            Session.Start();
            // Before the load, this session's timebytype must give no Types table.
            Assert.DoesNotContain("Types", Session.Run("functions @run | timebytype"));

            Load.Invoke(Load.LoadType.CommandDll, Path.Combine(ProgramRun.ExeFolder, "commands", "PerfConsoleCommandsCustom.dll"));
            string output = Session.Run("functions @run | timebytype | sort Name Ascending");

            Assert.Contains(">>>>> Types", output);
            Assert.Matches(@"Main\.Program[^\n]*\n[^\n]*Main\.Worker[^\n]*\n[^\n]*System\.Text[^\n]*\n[^\n]*Util\.Helper", output);

            // In a window, the Type name header links to the sorting commands.
            var commands = new FormCommandCollection();
            // The last result is kept in temps under 'last'. The html with commands numbers each
            // link as command:N, and the number on the Type name link is looked up to find a Sort
            // command first.
            string page = ((PerfData.IHtmlPrintable)CoreData.temps["last"]).GetHtmlWithCommands(commands).ToString();
            string anchor = Regex.Match(page, @"command:(\d+)'>Type name<").Groups[1].Value;
            Assert.StartsWith("Sort ", commands[anchor].commands[0].Name);
        }
    }
}
