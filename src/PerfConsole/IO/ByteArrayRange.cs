/*
 * Names a run of bytes inside a byte array so it can serve as a dictionary key without first being
 * copied or turned into a string. Hashing and equality read the bytes through pointers, and
 * ToString decodes them.
 */
namespace PerfConsole.IO
{
    internal sealed class ByteArrayRange
    {
        /// <summary>
        /// The range is _length bytes starting at _startPos in _buffer; the owner sets these fields
        /// directly.
        /// </summary>
        public int _startPos;
        public int _length;
        public byte[] _buffer;

        /// <summary>
        /// Mixes the bytes into a DJB-style hash, hash * 33 xor value. Ranges longer than 4 bytes
        /// are read as 32-bit ints, then the leftover bytes one at a time. For length 10, the int
        /// loop runs at x = 4 and 8, taking bytes 0 to 7 as two ints, and mod4 = 2 adds bytes 8 and
        /// 9. Ranges of 4 bytes or fewer are read byte by byte.
        /// </summary>
        public override unsafe int GetHashCode()
        {
            unchecked
            {
                int hash = 5381; // 5381 is the DJB magic number
                fixed (byte* buffer = _buffer)
                {
                    byte* p = buffer + _startPos;
                    int l = _length;
                    if (l > 4)
                    {
                        int* i = (int*)p;
                        for (int x = 4; x < l; x += 4)
                        {
                            hash = ((hash << 5) + hash) ^ *i++;
                        }
                        int mod4 = l % 4;
                        p = (byte*)i;
                        for (int x = 0; x < mod4; ++x)
                        {
                            hash = ((hash << 5) + hash) ^ *p++;
                        }

                        return hash;
                    }

                    for (int i = 0; i < l; ++i)
                    {
                        hash = ((hash << 5) + hash) ^ *p++;
                    }

                    return hash;
                }
            }
        }

        /// <summary>
        /// Two ranges are equal when they have the same length and the same bytes; the buffers and
        /// start positions may differ. For length 10, the int loop runs at x = 4 and 8 to compare
        /// bytes 0 to 7, then mod4 = 2 compares bytes 8 and 9. A non-ByteArrayRange argument is not
        /// equal.
        /// </summary>
        public override unsafe bool Equals(object o)
        {
            ByteArrayRange r = o as ByteArrayRange;
            if (r == null)
            {
                if (this == null)
                {
                    return true;
                }
                return false;
            }
            int l1 = r._length;

            if (l1 != this._length)
            {
                return false;
            }

            fixed (byte* buffer1 = this._buffer)
            {
                fixed (byte* buffer2 = r._buffer)
                {
                    byte* p1 = buffer1;
                    byte* p2 = buffer2;
                    p1 += this._startPos;
                    p2 += r._startPos;
                    if (l1 > 4)
                    {
                        int* i1 = (int*)p1;
                        int* i2 = (int*)p2;
                        for (int x = 4; x <= l1; x += 4)
                        {
                            if (*i1++ != *i2++)
                            {
                                return false;
                            }
                        }
                        int mod4 = l1 % 4;
                        p1 = (byte*)i1;
                        p2 = (byte*)i2;
                        for (int x = 0; x < mod4; ++x)
                        {
                            if (*p1++ != *p2++)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    for (int x = 0; x < l1; x++)
                    {
                        if (*p1++ != *p2++)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Decodes the bytes through the sbyte* string constructor, which uses the platform's
        /// default encoding.
        /// </summary>
        public override unsafe string ToString()
        {
            fixed (byte* buffer = _buffer)
            {
                string s = new string((sbyte*)buffer, _startPos, _length);
                return s;
            }

        }
    }
}
