/*
 * Separates sampled profiles from instrumented ones.
 */
namespace PerfConsole.Providers.VSProfiler
{
	#region Using Directives

	#endregion

    public enum ProfileType
    {
        Sampled, 
        Instrumented
    }
}
