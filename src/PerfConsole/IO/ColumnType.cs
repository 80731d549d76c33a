/*
 * Value kinds a column holds: string, float, 32-bit or 64-bit integer.
 */
namespace PerfConsole.IO
{
	public enum ColumnType
	{
        STRING, FLOAT, INT32, INT64 
	}
}
