/*
 * Reads chosen columns of a CSV file row by row, straight from a byte buffer, parsing each field
 * into a typed value without building a string for the whole line. The constructor checks that the
 * column spec is in ascending column order, because fields are found in one forward scan. It then
 * gives each Column a slot in per-type arrays and wires those arrays into a single Line.
 * ReadHeaderLine skips one line, and each ReadLine fills that same Line with the next row's
 * values, so a row must be used before the next call.
 */
namespace PerfConsole.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public sealed class GenericCSVStreamReader : IDisposable
    {
        /// <summary>
        /// Bytes held per refill; a field that spans a refill is moved to the front first.
        /// </summary>
        private const int BUFFER_SIZE = 16384;
        private FileStream _file;
        /// <summary>
        /// Set once a file read returns no bytes.
        /// </summary>
        private bool _EOF;
        private byte[] _buffer;
        /// <summary>
        /// _bufferPos is the next byte to read and _bufferEndPos is one past the last valid byte.
        /// </summary>
        private int _bufferPos;
        private int _bufferSize;
        private int _bufferEndPos;
        private Column[] _columnSpec;
        /// <summary>
        /// Zero-based column the scan is in on the current row; MoveToNextLine resets it to 0.
        /// </summary>
        private int _currentColumnNumber;
        /// <summary>
        /// The one Line handed out by every ReadLine; it holds the arrays below, so each row
        /// overwrites the last.
        /// </summary>
        private Line _line;
        private string[] _strings;
        private int[] _ints;
        private long[] _longs;
        private float[] _floats;
        /// <summary>
        /// Reusable lookup key that points into _buffer. Once it is stored in a pool it is let go,
        /// so a stored key is never changed.
        /// </summary>
        private ByteArrayRange _currentRange;
        /// <summary>
        /// One pool per string column, mapping byte content to the string already built for it, so
        /// repeated text shares one string.
        /// </summary>
        private Dictionary<ByteArrayRange, string>[] _stringSeenLists;

        private enum CharAsByte : byte
        {
            CR = (byte)'\r',
            LF = (byte)'\n',
            Quote = (byte)'"',
            Comma = (byte)',',
            Period = (byte)'.',
            Zero = (byte)'0',
        }

        /// <summary>
        /// The Column objects passed in get their _arrPos set here, so their slots follow this
        /// reader's layout.
        /// </summary>
        public GenericCSVStreamReader(string file, Column[] colSpec)
        {
            _buffer = new byte[BUFFER_SIZE];
            _bufferPos = 0;
            _bufferSize = BUFFER_SIZE;
            _bufferEndPos = 0;
            _EOF = false;

            _columnSpec = colSpec;
            ValidateColumnSpec();
            // Opened once the spec is known to be good, so a refused spec leaves no file open.
            _file = new FileStream(file, FileMode.Open, FileAccess.Read);
            CreateColumnSpecArrays(out _strings, out _ints, out _longs, out _floats);
            _currentColumnNumber = 0;
            _stringSeenLists = new Dictionary<ByteArrayRange, string>[_strings.Length];

            for (int i = 0; i < _stringSeenLists.Length; ++i)
            {
                _stringSeenLists[i] = new Dictionary<ByteArrayRange, string>();
            }
            _line = new Line();
            _line._columnSpec = _columnSpec;
            _line._strings = _strings;
            _line._ints = _ints;
            _line._longs = _longs;
            _line._floats = _floats;
            _currentRange = null;
        }

        public FileStream BaseStream
        {
            get
            {
                return _file;
            }
        }

        void IDisposable.Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Drops the buffers and closes the file; the reader can't be used afterwards.
        /// </summary>
        public void Close()
        {
            _buffer = null;
            _stringSeenLists = null;
            _line = null;
            _strings = null;
            _ints = null;
            _longs = null;
            _floats = null;
            _file.Close();
        }

        public void ReadHeaderLine()
        {
            MoveToNextLine();
        }


        /// <summary>
        /// Returns false, with the row skipped, when a requested column is missing, lies past a
        /// line end, is cut off by end of file, or an IndexOutOfRangeException arises while
        /// parsing. line is the shared Line in every case. Strings use the exclusive end position,
        /// while the number parsers take end - 1 as the last digit.
        /// </summary>
        public bool ReadLine(out Line line)
        {
            line = _line;
            int start = 0;
            int end = 0;
            bool eof = _EOF;
            try
            {
                foreach (Column column in _columnSpec)
                {
                    // eof here holds the line-end flag of the previous column: a row that has
                    // already ended can't hold the next requested column.
                    if (eof || !GetPosOfColumn(column._colNum, ref start, ref end, ref eof))
                    {
                        MoveToNextLine();
                        return false;
                    }

                    switch (column._type)
                    {
                        case ColumnType.STRING:
                            _strings[column._arrPos] = GetString(start, end, column._arrPos);
                            break;
                        case ColumnType.FLOAT:
                            _floats[column._arrPos] = GetFloat(start, end - 1);
                            break;
                        case ColumnType.INT32:
                            _ints[column._arrPos] = GetInt32(start, end - 1);
                            break;
                        case ColumnType.INT64:
                            _longs[column._arrPos] = GetInt64(start, end - 1);
                            break;
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
                MoveToNextLine();
                return false;
            }
            // Consumes the rest of the row, including its line feed, so the next call starts at
            // column 0.
            MoveToNextLine();
            return true;
        }

        /// <summary>
        /// Requires non-decreasing column numbers, checking each entry against its neighbours. The
        /// reader only scans forward and can't go back for an earlier column.
        /// </summary>
        private void ValidateColumnSpec()
        {
            if (_columnSpec.Length == 1)
            {
                return;
            }
            if (_columnSpec.Length == 2)
            {
                if (_columnSpec[1]._colNum < _columnSpec[0]._colNum)
                {
                    throw new ArgumentException("colSpec columns need to be ordered");
                }
            }
            else
            {
                for (int i = 1; i < _columnSpec.Length - 1; ++i)
                {
                    if ((_columnSpec[i]._colNum < _columnSpec[i - 1]._colNum) || (_columnSpec[i]._colNum > _columnSpec[i + 1]._colNum))
                    {
                        throw new ArgumentException("colSpec columns need to be ordered");
                    }
                }
            }
        }

        /// <summary>
        /// Numbers each type's columns separately, in spec order. Example: STRING, INT32, STRING,
        /// FLOAT gives slots 0, 0, 1, 0, and arrays of 2 strings, 1 int, 0 longs and 1 float.
        /// </summary>
        private void CreateColumnSpecArrays(out string[] s, out int[] i, out long[] l, out float[] f)
        {
            int stringCount = 0;
            int intCount = 0;
            int longCount = 0;
            int floatCount = 0;
            foreach (Column column in _columnSpec)
            {
                switch (column._type)
                {
                    case ColumnType.STRING:
                        column._arrPos = stringCount;
                        ++stringCount;
                        break;
                    case ColumnType.INT32:
                        column._arrPos = intCount;
                        ++intCount;
                        break;
                    case ColumnType.INT64:
                        column._arrPos = longCount;
                        ++longCount;
                        break;
                    case ColumnType.FLOAT:
                        column._arrPos = floatCount;
                        ++floatCount;
                        break;
                }
            }
            s = new string[stringCount];
            i = new int[intCount];
            l = new long[longCount];
            f = new float[floatCount];
        }

        /// <summary>
        /// An empty field returns an empty string without touching the pool.
        /// </summary>
        private unsafe string GetString(int colStart, int colEnd, int stringPos)
        {
            int len = colEnd - colStart;
            if (len == 0)
            {
                return "";
            }

            // The probe key points at the live buffer, so a pool hit costs no allocation.
            if (_currentRange == null)
            {
                _currentRange = new ByteArrayRange();
            }
            _currentRange._buffer = _buffer;
            _currentRange._startPos = colStart;
            _currentRange._length = len;
            string str;
            if (_stringSeenLists[stringPos].TryGetValue(_currentRange, out str))
            {
                return str;
            }

            // On a miss, the bytes are copied into their own array so the stored key stays valid
            // after the buffer is refilled.
            byte[] arr = new byte[_currentRange._length];
            Array.Copy(_buffer, colStart, arr, 0, _currentRange._length);
            _currentRange._startPos = 0;
            _currentRange._buffer = arr;
            fixed (byte* buffer = arr)
            {
                str = new string((sbyte*)buffer, _currentRange._startPos, _currentRange._length);
                _stringSeenLists[stringPos].Add(_currentRange, str);
            }
            // The stored key now belongs to the pool, so the next lookup builds a fresh probe.
            _currentRange = null;
            return str;
        }

        /// <summary>
        /// Handles ASCII digits with an optional period, but no sign or exponent. Example: for 12.5
        /// the period is at offset 2, the integer part builds 2 + 1*10 = 12, and the fraction adds
        /// 5*0.1. With no period, dotPos ends one past endPos, so every byte counts as an integer
        /// digit and the fraction loop doesn't run. A trailing period also skips the fraction.
        /// </summary>
        private float GetFloat(int startPos, int endPos)
        {
            int dotPos = startPos;
            while (dotPos <= endPos)
            {
                if (_buffer[dotPos] == (byte)CharAsByte.Period)
                {
                    break;
                }
                ++dotPos;
            }
            float f = 0;
            float tens = 1;
            for (int i = dotPos - 1; i >= startPos; --i)
            {
                f = f + ((_buffer[i] - (byte)CharAsByte.Zero) * tens);
                tens *= 10F;
            }

            if (dotPos != endPos)
            {
                tens = 0.1F;
                for (int i = dotPos + 1; i <= endPos; ++i)
                {
                    f = f + ((_buffer[i] - (byte)CharAsByte.Zero) * tens);
                    tens /= 10F;
                }
            }

            return f;
        }

        /// <summary>
        /// Reads digits right to left: 305 becomes 5 + 0*10 + 3*100. Only ASCII digits are
        /// expected.
        /// </summary>
        private int GetInt32(int startPos, int endPos)
        {
            int x = 0;
            int tens = 1;
            for (int i = endPos; i >= startPos; --i)
            {
                x = x + ((_buffer[i] - (byte)CharAsByte.Zero) * tens);
                tens *= 10;
            }
            return x;
        }

        /// <summary>
        /// Same method as GetInt32, with 64-bit values.
        /// </summary>
        private long GetInt64(int startPos, int endPos)
        {
            long x = 0;
            long tens = 1;
            for (int i = endPos; i >= startPos; --i)
            {
                x = x + ((_buffer[i] - (byte)CharAsByte.Zero) * tens);
                tens *= 10;
            }
            return x;
        }

        

        /// <summary>
        /// Refills only when the buffer is used up. If posToSaveFrom is 0, or the position has run
        /// past the data, a plain refill is done and posToSaveFrom becomes 0. Otherwise the bytes
        /// from posToSaveFrom onward are kept for a field still being read.
        /// </summary>
        private void EnsureHaveBuffer(ref int posToSaveFrom)
        {
            if (!_EOF && _bufferPos >= _bufferEndPos)
            {
                if (posToSaveFrom == 0 || (_bufferPos > _bufferEndPos))
                {
                    EnsureHaveBufferWorker();
                    posToSaveFrom = 0;
                }
                else
                {
                    EnsureHaveBufferWorker(ref posToSaveFrom);
                }
            }
        }

        /// <summary>
        /// Example: with 16384 bytes held and a field starting at 16380, the 4 field bytes go to
        /// 0-3 and reading resumes at 4 into the other 16380 bytes. posToSaveFrom becomes 0, the
        /// field's new start. A read of 0 bytes sets _EOF, while the kept bytes stay counted.
        /// </summary>
        private void EnsureHaveBufferWorker(ref int posToSaveFrom)
        {
            int partial = _bufferEndPos - posToSaveFrom;
            // The partial field is moved to the front, and Array.Copy keeps it intact when it
            // overlaps its destination.
            Array.Copy(_buffer, posToSaveFrom, _buffer, 0, partial);
            _bufferPos = partial;
            posToSaveFrom = 0;
            _bufferEndPos = _file.Read(_buffer, _bufferPos, _bufferSize - _bufferPos);
            if (_bufferEndPos == 0)
            {
                _EOF = true;
            }
            _bufferEndPos += partial;
        }

        private void EnsureHaveBuffer()
        {
            if (!_EOF && _bufferPos >= _bufferEndPos)
            {
                EnsureHaveBufferWorker();
            }
        }

        /// <summary>
        /// When the position has overshot the data, the overshoot is read off the file and thrown
        /// away one byte at a time, before the buffer is refilled from offset 0.
        /// </summary>
        private void EnsureHaveBufferWorker()
        {
            while (_bufferPos > _bufferEndPos)
            {
                _file.ReadByte();
                _bufferPos--;
            }

            _bufferPos = 0;
            _bufferEndPos = _file.Read(_buffer, 0, _bufferSize);
            if (_bufferEndPos == 0)
            {
                _EOF = true;
            }
        }

        /// <summary>
        /// Scans forward on the current row to zero-based column colNum and gives its bytes as
        /// colStart up to, but not including, colEnd. eol is set when the field ended the line or
        /// the file. Unquoted commas are counted to reach the column, and a quote toggles
        /// ignoreComma so quoted commas don't count. An unquoted field ends at a comma, CR or LF; a
        /// quoted one ends at its closing quote, and the byte after that is skipped as the
        /// separator. Returns false when a line feed comes first or the file ends before the field.
        /// </summary>
        private bool GetPosOfColumn(uint colNum, ref int colStart, ref int colEnd, ref bool eol)
        {
            int start = 0;
            int end = 0;
            byte b;
            bool quotedCol = false;
            bool lastCharIsEOL = false;
            bool movingToColumn = false;
            bool snapColumn = false;
            bool ignoreComma = false;
            // The scan already stands at this column, as it does after the previous field's
            // separator, so the field starts here.
            if (_currentColumnNumber == colNum)
            {
                EnsureHaveBuffer();
                start = _bufferPos;
                movingToColumn = true;
                if (_buffer[_bufferPos] == (byte)CharAsByte.Quote)
                {
                    quotedCol = true;
                    start++;
                    _bufferPos++;
                }
            }
            // the most common char (its a comma) should be first in the or chain.
            while (!_EOF)
            {
                if (_bufferPos >= _bufferEndPos)
                {
                    // The count of bytes already scanned is kept because the refill moves start to
                    // 0; at end of file the field ends that many bytes after its new start.
                    int read = _bufferPos - start;
                    EnsureHaveBuffer(ref start);
                    // A file that ends without a line end ends its last field with the data.
                    if (_EOF)
                    {
                        snapColumn = movingToColumn;
                        end = start + read;
                        lastCharIsEOL = true;
                        break;
                    }
                }
                b = _buffer[_bufferPos++];
                if (movingToColumn)
                {
                    if (!quotedCol && ((b == (byte)CharAsByte.Comma) || (b == (byte)CharAsByte.LF || b == (byte)CharAsByte.CR))
                        || (quotedCol && b == (byte)CharAsByte.Quote)
                        )
                    {
                        snapColumn = true;
                        // end is the separator's index, so it is exclusive.
                        end = _bufferPos - 1;
                        if (quotedCol)
                        {
                            _bufferPos++;
                        }
                        // The separator has been consumed, so the scan now stands at the next
                        // column.
                        _currentColumnNumber++;
                        if ((b == (byte)CharAsByte.LF) ||
                            (b == (byte)CharAsByte.CR))
                        {
                            lastCharIsEOL = true;
                            // The line feed is left for MoveToNextLine, which ends the row on it.
                            if (b == (byte)CharAsByte.LF)
                                _bufferPos--;
                        }
                        break;
                    }
                }
                else
                {
                    if (b == (byte)CharAsByte.Comma)
                    {
                        if (!ignoreComma)
                        {
                            _currentColumnNumber++;
                            if (_currentColumnNumber == colNum)
                            {
                                movingToColumn = true;
                                start = _bufferPos;
                                EnsureHaveBuffer(ref start);
                                if (_buffer[_bufferPos] == (byte)CharAsByte.Quote)
                                {
                                    quotedCol = true;
                                    start++;
                                    _bufferPos++;
                                }
                            }
                            continue;
                        }
                    }
                    else if (b == (byte)CharAsByte.Quote)
                    {
                        ignoreComma = !ignoreComma;
                        continue;
                    }
                    else if (b == (byte)CharAsByte.LF && !ignoreComma)
                    {
                        // The row ended before the column: it is short, and the line feed is
                        // left for MoveToNextLine.
                        _bufferPos--;
                        return false;
                    }
                }
            }
            if (_EOF && !snapColumn)
            {
                return false;
            }
            colStart = start;
            colEnd = end;
            eol = lastCharIsEOL;
            return true;
        }

        /// <summary>
        /// Consumes bytes through the next line feed and resets the column count; at end of file it
        /// just stops.
        /// </summary>
        private void MoveToNextLine()
        {
            while (!_EOF)
            {
                EnsureHaveBuffer();
                byte b = _buffer[_bufferPos++];
                if (b == (byte)CharAsByte.LF)
                {
                    _currentColumnNumber = 0;
                    break;
                }
            }
        }
    }
}
