/*
 * Extends the base entry with a function's source file, line, module and address.
 */
namespace PerfConsole.Data.Types
{
	#region Using Directives

	using PerfConsole.IO;
	#endregion

	public interface IFunctionEntry : IBaseEntry
	{
        string Filename { get; }
        int LineNumber { get; }
        string ModuleName { get; }
        long FunctionAddress { get; }
	}
}
