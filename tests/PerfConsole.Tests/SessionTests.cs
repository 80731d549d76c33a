/*
 * Each test hands one semicolon-separated command line to ProgramRun.RunOnProfile and checks the
 * printed text. The label commands print marker words, so a test cuts the output at a marker and
 * checks only what the later commands printed.
 */
using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>save, label, show, cleartemps and null, and set.</summary>
    public class SessionTests
    {
        [Fact]
        public void SaveShowNullAndClearTemps()
        {
            // "save Two" is confirmed as '@two', so the name is lowercased, and the later "null |
            // save two" writes to that same name. The checks after after-null expect @two to be
            // gone while @mods stays.
            string output = ProgramRun.RunOnProfile(
                "functions @run | top 2 | save Two; modules @run; save mods; label after-save; show temps; show profiles; " +
                "null | save two; label after-null; show temps; cleartemps; label after-clear; show; show settings");

            Assert.Contains("Saved FunctionSummaryData to '@two'", output);
            Assert.Contains("Saved ModuleSummaryData to '@mods'", output);
            string temps = output.Substring(output.IndexOf("after-save"));
            Assert.Contains("@two=FunctionSummaryData", temps);
            Assert.Contains("@mods=ModuleSummaryData", temps);
            Assert.Contains("@run=Profile", temps);
            Assert.Contains("Profile (@run):", temps);
            Assert.Contains("Has FunctionSummaryData (4 function entries)", temps);
            Assert.Contains("Has CallTree (maximum depth = 4)", temps);

            string afterNull = output.Substring(output.IndexOf("after-null"));
            // The slice stops at after-clear, so this check covers only the show temps run between
            // null and cleartemps.
            Assert.DoesNotContain("@two=", afterNull.Substring(0, afterNull.IndexOf("after-clear")));
            Assert.Contains("@mods=", afterNull);

            // cleartemps removes the loaded @run as well as the saved results, but the settings
            // are kept, so show settings still prints ShowCounts.
            string afterClear = output.Substring(output.IndexOf("after-clear"));
            Assert.DoesNotContain("@run", afterClear);
            Assert.DoesNotContain("@mods", afterClear);
            Assert.Contains("ShowCounts = True", afterClear);
        }

        [Fact]
        public void SetListsReadsAndChangesSettings()
        {
            string output = ProgramRun.RunOnProfile(
                "label LIST; set; label READ; set TrimNames; set CallTreeWidth=300; set showcounts false; set CallTreeWidth; " +
                "set Nothing; set Nothing true; set CallTreeWidth wide; modules @run");

            // The text between the LIST and READ markers holds only what the bare set printed. The
            // regex expects the CallTree settings in that order, with default values such as
            // CallTreeWidth 1250.
            string list = output.Substring(output.IndexOf("LIST"), output.IndexOf("READ") - output.IndexOf("LIST"));
            Assert.Matches(@"CallTreeIndentation = 2\s+CallTreeLines = True\s+CallTreeSeparators = True\s+CallTreeWidth = 1250", list);
            Assert.Contains("WinFormOutput = False", list);
            Assert.Contains("TrimNames = True", output);
            Assert.Contains("CallTreeWidth = 300", output);
            Assert.Contains("showcounts = false", output);
            // Reading an unknown setting reports the name in lower case, while assigning one ("set
            // Nothing true") reports it as typed.
            Assert.Contains("No setting named 'nothing'", output);
            Assert.Contains("Setting 'Nothing' doesn't exist", output);
            Assert.Contains("Value='wide' could not be parsed", output);
            // After "set showcounts false" the modules rows begin at the line start with
            // percentages and have no count columns. The (?m) anchor checks this, for example on
            // 65.00 % for lib.dll.
            Assert.Matches(@"(?m)^65\.00 % +65\.00 % +lib\.dll", output);
        }
    }
}
