/*
 * Error reporting: a red console line with an "ERROR: " prefix, a message box with the same
 * prefix, or throwing a given exception when a check fails.
 */
using System;
using System.Windows.Forms;


namespace PerfConsole
{
	public abstract class ERROR
	{
		public static void CONDITIONAL_THROW(bool test, Exception e)
		{
			// The exception object is built by the caller even when the test passes, and is thrown
			// only when it fails.
			if (!test)
				throw e;
		}

		public static void WRITE(string message)
		{
			using (ColorHolder ch = new ColorHolder(ColorHolder.Color.Red))
				Output.WriteLine("ERROR: " + message);
		}

		public static void FORM_WRITE(string message)
		{
			MessageBox.Show("ERROR: " + message);
		}
	}
}
