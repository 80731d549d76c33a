using System;
using System.Threading;
using System.Windows.Forms;

using PerfConsole.Settings;

using Xunit;

namespace PerfConsole.Tests
{
    /// <summary>
    /// Window mode under Xvfb: a result typed at the prompt opens in a SimpleWebForm through the
    /// hidden main form, and the window's command box, Execute, Back, Forward and Clone Window work.
    /// </summary>
    public class WindowTests
    {
        static T OnUi<T>(Func<T> read)
        {
            return (T)CmdStart.mainForm.Invoke(read);
        }

        static SimpleWebForm[] Windows()
        {
            return OnUi(() =>
            {
                var windows = new System.Collections.Generic.List<SimpleWebForm>();
                foreach (Form form in Application.OpenForms)
                    if (form is SimpleWebForm)
                        windows.Add((SimpleWebForm)form);
                return windows.ToArray();
            });
        }

        static ToolStripItem Item(SimpleWebForm window, string text)
        {
            return OnUi(() =>
            {
                foreach (Control control in window.Controls)
                    if (control is ToolStrip)
                        foreach (ToolStripItem item in ((ToolStrip)control).Items)
                            if (item.Text == text || (text == "" && item is ToolStripComboBox))
                                return item;
                return null;
            });
        }

        static string CommandBox(SimpleWebForm window)
        {
            // The command text ends with the space that separates recorded commands.
            return OnUi(() => Item(window, "").Text.Trim());
        }

        [Fact]
        public void ResultsOpenInWindowsWithAWorkingToolbar()
        {
            Session.Start();
            var ready = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                CmdStart.mainForm = new InvisibleForm();
                CmdStart.mainForm.Show();
                CmdStart.mainForm.Hide();
                ready.Set();
                Application.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();
            PrivateSettings.ConsoleMode = false;
            PublicSettings.WinFormOutput = true;
            try
            {
                Session.Run("functions @run | top 3");
                Assert.True(Session.WaitFor(() => Windows().Length == 1));
                SimpleWebForm window = Windows()[0];
                Assert.True(Session.WaitFor(() => CommandBox(window) == "functions @run | top 3"));
                ToolStripItem back = Item(window, "Back");
                ToolStripItem forward = Item(window, "Forward");
                Assert.False(OnUi(() => back.Enabled));

                // A command typed into the window's box renders into the same window.
                OnUi(() => { Item(window, "").Text = "modules @run"; Item(window, "Execute").PerformClick(); return 0; });
                Assert.True(Session.WaitFor(() => OnUi(() => back.Enabled)));
                Assert.Equal("modules @run", CommandBox(window));
                Assert.Single(Windows());

                OnUi(() => { back.PerformClick(); return 0; });
                Assert.Equal("functions @run | top 3", CommandBox(window));
                Assert.True(OnUi(() => forward.Enabled));
                OnUi(() => { forward.PerformClick(); return 0; });
                Assert.Equal("modules @run", CommandBox(window));

                // Picking the older entry from the drop-down moves the window back to it.
                OnUi(() => { var box = (ToolStripComboBox)Item(window, ""); box.DroppedDown = true; box.SelectedIndex = 1; box.DroppedDown = false; return 0; });
                Assert.Equal("functions @run | top 3", CommandBox(window));
                Assert.False(OnUi(() => back.Enabled));
                Assert.True(OnUi(() => forward.Enabled));

                OnUi(() => { Item(window, "Clone Window").PerformClick(); return 0; });
                Assert.True(Session.WaitFor(() => Windows().Length == 2));
                Assert.True(Session.WaitFor(() => CommandBox(Windows()[1]) == "functions @run | top 3"));

                // A command that fails still opens a window, with the failure page.
                CoreCommands.ExecuteCommandSequenceToForm(null, "functions @nope", true);
                Assert.True(Session.WaitFor(() => Windows().Length == 3));

                // In console mode the form command refuses and the program goes on.
                PublicSettings.WinFormOutput = false;
                PrivateSettings.ConsoleMode = true;
                Assert.Contains("Form output is not supported in console mode", Session.Run("modules @run | form"));
            }
            finally
            {
                PublicSettings.WinFormOutput = false;
                PrivateSettings.ConsoleMode = true;
                CmdStart.mainForm.Invoke(new MethodInvoker(Application.ExitThread));
                ui.Join();
            }
        }
    }
}
