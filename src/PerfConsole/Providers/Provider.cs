/*
 * Source contract: builds PerfData from a file and reports its data type.
 */
namespace PerfConsole.Providers
{
	#region Using Directives

	using PerfConsole.Data;
	#endregion

	public interface Provider
	{
		PerfData GetData(string filename);
		PerfDataType GetDataType();
	}
}
