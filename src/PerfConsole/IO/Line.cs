/*
 * Gives typed access to the current row's values, held in arrays shared with the reader. colNum is
 * an index into the column spec, not a file column number; its Column's _arrPos then locates the
 * value in that type's array.
 */
namespace PerfConsole.IO
{
    public sealed class Line
    {
        internal string[] _strings;
        internal int[] _ints;
        internal long[] _longs;
        internal float[] _floats;
        internal Column[] _columnSpec;

        public string GetColAsString(uint colNum)
        {
            return _strings[_columnSpec[colNum]._arrPos];
        }

        public int GetColAsInt(uint colNum)
        {
            return _ints[_columnSpec[colNum]._arrPos];
        }

        public long GetColAsLong(uint colNum)
        {
            return _longs[_columnSpec[colNum]._arrPos];
        }

        public float GetColAsFloat(uint colNum)
        {
            return _floats[_columnSpec[colNum]._arrPos];
        }
    }
}
