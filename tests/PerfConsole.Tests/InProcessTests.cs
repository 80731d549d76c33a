/*
 * Calls program parts inside the test process after Session.Start, with no child process. It runs
 * a source command on a loaded function and checks which editor command line it logs, builds the
 * starter page's html through reflection, and uses a small ConsoleTablePrinter subclass to pin
 * down how one row is laid out.
 */
using System.IO;
using System.Reflection;

using PerfConsole.Data;
using PerfConsole.Data.Output;
using PerfConsole.Data.Types;

using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>Parts reached inside the process: the editor from pc.config, and plain text tables.</summary>
    public class InProcessTests
    {
        [Fact]
        public void OpenSourceStartsTheConfiguredEditorOnTheFoundFile()
        {
            Session.Start();
            Function worker = null;
            // Takes the function from the profile saved as @run by its exact name, leaving worker
            // null if none matches.
            foreach (Function f in ((Profile)CoreData.temps["run"]).Functions)
                if (f.Name == "Main.Worker.Run()")
                    worker = f;

            new SourceCommand<IFunctionEntry>("Open Source").ExecuteCommand(null, null, worker);

            // The editor starts apart from the test, so the test polls for its log file. The log
            // must hold the line argument +12 and the path of Worker.cs in the session folder.
            Assert.True(Session.WaitFor(() => File.Exists(Session.EditorLog)));
            Assert.Equal("+12 " + Session.Folder + "/Worker.cs", File.ReadAllText(Session.EditorLog).Trim());
        }

        [Fact]
        public void DefaultWindowPageListsTheLoadedProfiles()
        {
            Session.Start();
            // The page "default" opens, as its Save Html button writes it.
            var page = (PerfData.IHtmlPrintable)System.Activator.CreateInstance(
                typeof(Commands.BuiltIn.DefaultStarterWindow).GetNestedType("DefaultWindow", BindingFlags.NonPublic), true);

            string html = page.GetHtml().ToString();

            Assert.Contains("Starting a Top Down Analysis", html);
            Assert.Contains("<td>run </td>", html);
        }

        /// <summary>
        /// Three columns: a long count 6 wide, a float share 8 wide with the extra flag set, and a
        /// string name 5 wide.
        /// </summary>
        class PlainTable : ConsoleTablePrinter<string>
        {
            public PlainTable()
                : base("plain", new[] { new Column(typeof(long), "Count", 6), new Column(typeof(float), "Share", 8, true), new Column(typeof(string), "Name", 5) }, true, true)
            {
            }

            public override void Add(string item)
            {
                AddInternal(7L, 0.25F, item);
            }
        }

        [Fact]
        public void PlainTableRowsPutEachValueInItsOwnColumn()
        {
            var table = new PlainTable();
            table.Add("LongName");

            // Worked row: 7 padded to 6 plus a space gives '7' and six spaces. 0.25 prints as
            // '25.00 %' padded to 8 plus a space. LongName is cut to 'LongN' plus a space, then a
            // line end.
            Assert.Equal("7      25.00 %  LongN " + System.Environment.NewLine, table.PrintTable().ToString());
        }
    }
}
