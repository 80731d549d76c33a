/*
 * Describes one CSV column to read: its file position, its value type and its typed-array slot.
 */
namespace PerfConsole.IO
{
    public sealed class Column
    {
        internal uint _colNum;
        internal ColumnType _type;
        internal int _arrPos;

        public Column(uint pos, ColumnType type)
        {
            _colNum = pos;
            _type = type;
            _arrPos = -1;
        }
    }
}
