/*
 * Checks that a pc.config in the working folder supplies the profile search path and the public
 * settings. The profile is named only as run.vsp and must be found through ProfilePath.
 */
using System.IO;

using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>pc.config in the current folder, read beside the one next to the executable.</summary>
    public class ConfigTests
    {
        [Fact]
        public void ProfilePathsAndSettingsComeFromTheConfigFile()
        {
            string profiles = ProgramRun.NewFolder();
            TestProfile.Write(profiles, "run");
            string work = ProgramRun.NewFolder();
            File.WriteAllText(Path.Combine(work, "pc.config"),
                "<PerfConsole>" +
                "<Paths><ProfilePath>" + profiles + "/</ProfilePath></Paths>" +
                "<PublicSettings><!-- comment --><CallTreeWidth>wide</CallTreeWidth><ShowCounts>false</ShowCounts></PublicSettings>" +
                "</PerfConsole>");

            // set with only a name prints the current value. The unparsable CallTreeWidth leaves
            // 1250 after its parse message, ShowCounts takes false from the file, and the XML
            // comment node must not surface as a setting.
            string output = ProgramRun.RunIn(null, work, null, "/console", "run.vsp", "/cmd", "set ShowCounts; set CallTreeWidth; exit");

            Assert.Contains("into @run", output);
            Assert.Contains("Value='wide' could not be parsed", output);
            Assert.Contains("ShowCounts = False", output);
            Assert.Contains("CallTreeWidth = 1250", output);
            Assert.DoesNotContain("#comment", output);
        }
    }
}
