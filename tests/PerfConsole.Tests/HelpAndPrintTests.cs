/*
 * Runs the program and checks the text of help and print. help with no argument lists the commands
 * by module, help with a name explains that command, and piped help names the data type and the
 * commands that accept it. print writes a table as text, as html or as a type description, to the
 * console or to a file.
 */
using System.IO;

using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>help in its three forms, and print as text, html and type, to the console and to files.</summary>
    public class HelpAndPrintTests
    {
        [Fact]
        public void HelpListsCommandsExplainsOneAndNamesThoseThatTakeTheData()
        {
            string vsp = TestProfile.Write(ProgramRun.NewFolder(), "run");

            // Four forms, one per line: the full list, one command, help on piped module data, and
            // an unknown name.
            string output = ProgramRun.RunIn("help\nhelp find\nmodules @run | help\nhelp nothing\nquit\n", null, null, "/console", vsp);

            Assert.Matches(@"Module: Base Commands\s+\?\s+\?\?\s+addpath", output);
            Assert.Matches(@"Module: Profile Commands\s+butterfly\s+calltree\s+functions\s+modules\s+profileinfo", output);
            Assert.Contains("Find a set of items which match the input.", output);
            Assert.Contains("ISearchable | find <field:SearchField> <type:SearchType> <match:String> | ISearchable", output);
            Assert.Contains("SearchType { Contains, BeginsWith, EndsWith, ExactlyMatches }", output);
            Assert.Contains("Data type is: PerfConsole.Data.ModuleSummaryData", output);
            // Only the text from this phrase up to the next '>' is searched for timebytype. Module
            // data must not be listed as input to that command.
            string accepts = output.Substring(output.IndexOf("can be input to the following commands"));
            Assert.Contains("sort", accepts);
            Assert.DoesNotContain("timebytype", accepts.Substring(0, accepts.IndexOf(">")));
            Assert.Contains("No command found with this name: nothing", output);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void PrintWritesTextHtmlAndTypeToTheConsoleAndToFiles()
        {
            string folder = ProgramRun.NewFolder();
            string text = Path.Combine(folder, "modules.txt");
            string html = Path.Combine(folder, "modules.html");

            // The first three prints go to the console. The text and html prints take a file path
            // after the format. print with a plain word and no input prints that word.
            string output = ProgramRun.RunOnProfile(
                "set ShowCounts false; modules @run | print; modules @run | print html; modules @run | print type; " +
                "modules @run | print text " + text + "; modules @run | print html " + html + "; print hello-print");

            // A text row starts with the two percentages. Html cells end with a space before
            // </td>. print type names what the type implements and lists its properties.
            Assert.Matches(@"(?m)^65\.00 % +65\.00 % +lib\.dll", output);
            Assert.Contains("<td>lib.dll </td>", output);
            Assert.Contains("ModuleSummaryData -- implements: ISortable", output);
            Assert.Matches(@"Properties:\s+Item\s+Count\s+Commands\s+Name", output);
            Assert.Contains("hello-print", output);

            // The text file opens with the '>>>>> ' header line, and the lib.dll row is the fifth
            // line, index 4.
            string[] lines = File.ReadAllLines(text);
            Assert.Equal(">>>>> Module Name", lines[0]);
            Assert.Matches(@"^65\.00 % +65\.00 % +lib\.dll", lines[4]);
            // The html file is a whole page whose heading is the command text that made it.
            string page = File.ReadAllText(html);
            Assert.StartsWith("<html><body", page);
            Assert.Contains("<h2>modules @run</h2>", page);
            Assert.Contains("app.exe", page);
            Assert.Contains("</body></html>", page);
        }
    }
}
