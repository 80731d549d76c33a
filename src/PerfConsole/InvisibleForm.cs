using System.Windows.Forms;

using PerfConsole.Data;

namespace PerfConsole
{
    /// <summary>
    /// The main form of window mode. It is kept hidden on the main thread, and the console thread
    /// posts new result windows to it through BeginInvoke, so every window is created on the UI
    /// thread.
    /// </summary>
    public class InvisibleForm : Form
    {
        public delegate void CreateHtmlFormDelegate(string name, PerfData.IHtmlPrintable data);

        public void CreateHtmlForm(string name, PerfData.IHtmlPrintable data)
        {
            new SimpleWebForm(name, data).Show();
        }
    }
}
