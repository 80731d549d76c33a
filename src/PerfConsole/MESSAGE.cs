/*
 * Informational output: a cyan console line prefixed "*** ", a message box, or a ColoredText
 * rendered as is.
 */
using System.Xml.Serialization;
using System.Windows.Forms;

namespace PerfConsole
{
	public abstract class MESSAGE
	{
		public static void WRITE(ColoredText message)
		{
			// The text's own colors are used, and Render ends the line.
			message.Render();
		}


		public static void WRITE(string message)
		{
			using (ColorHolder ch = new ColorHolder(ColorHolder.Color.Cyan))
				Output.WriteLine("*** " + message);
		}

		public static void FORM_WRITE(string message)
		{
			MessageBox.Show("*** " + message);
		}
	}
}
