/*
 * Contracts for profile entries: a name with inclusive and exclusive sample counts and
 * percentages, plus matching a string against a chosen search field and search type.
 */
namespace PerfConsole.Data.Types
{
	#region Using Directives

	using PerfConsole.IO;

	#endregion

	public interface IBaseEntry
	{
        string Name { get; }
        float InclusivePercentage { get; }
        float ExclusivePercentage { get; }
        long InclusiveSamples { get; }
        long ExclusiveSamples { get; }
	}

	public interface IMatchableEntry
	{
		bool IsMatch(string match, PerfConsole.Data.PerfData.SearchField field, PerfConsole.Data.PerfData.SearchType type);
	}
}
