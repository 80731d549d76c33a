/*
 * Debug-only console helpers. Because of Conditional("DEBUG"), calls to them and the evaluation of
 * their arguments are removed from builds without the DEBUG symbol. A failed ASSERT writes an
 * error line and does not throw; TRACE prints in green.
 */
using System.Windows.Forms;
using System.Diagnostics;

namespace PerfConsole
{
	public abstract class DEBUG
	{
		public const int TRACE_ALL		= 0;
		public const int TRACE_10		= 10;
		public const int TRACE_100		= 100;
		public const int TRACE_1000		= 1000;
		public const int TRACE_10000	= 10000;
		public const int TRACE_MAX		= int.MaxValue;

		/// <summary>
		/// A failed assertion is reported through ERROR.WRITE and execution continues.
		/// </summary>
		[Conditional("DEBUG")]
		public static void ASSERT(bool test, string message)
		{
			if (!test)
				ERROR.WRITE("ASSERT FAILURE: " + message);
		}

		[Conditional("DEBUG")]
		public static void TRACE(int level, string message)
		{
		}

		[Conditional("DEBUG")]
		public static void TRACE(string message)
		{
			using ( ColorHolder ch = new ColorHolder(ColorHolder.Color.Green) )
				Output.WriteLine(">>> " + message);
		}
	}
}
