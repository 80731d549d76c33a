/*
 * Pulls one field out of a CSV line held as a string. Commas inside double quotes count as text,
 * and the quotes around a quoted field are stripped. A static cache of the last line, column and
 * comma position lets a later call on the same line, for a higher column, resume from there
 * instead of rescanning.
 */
namespace PerfConsole.IO
{
    using PerfConsole;

    public class GenericCSVLineReader
    {
        private static readonly char[] chars = new char[] { '"', ',' };
        /// <summary>
        /// When true, each delimiter found is traced through Output.WriteLine.
        /// </summary>
        public static bool diag = false;
        /// <summary>
        /// Static, so this cache is shared by every caller.
        /// </summary>
        private static string lastString;
        private static int lastCol;
        private static int lastPos;

        /// <summary>
        /// colNum is zero-based and becomes one-based here. Example: for a,"b,c",d, column 1
        /// returns b,c and caches the comma at 7. Asking next for column 2 resumes at 7 and returns
        /// d.
        /// </summary>
        public static string GetColumnValue(string line, int colNum)
        {
            colNum++;
            int currentCol;
            int currentPos, cP;
            if (line == lastString && colNum > lastCol)
            {
                currentCol = lastCol;
                currentPos = lastPos;
                cP = lastPos;
            }
            else
            {
                currentCol = 1;
                currentPos = 0;
                cP = 0;
            }
            string m = "";
            // Toggled by each quote; a comma seen while it is true belongs to the field.
            bool ic = false;
            while ((currentPos = line.IndexOfAny(chars, currentPos)) != -1)
            {
                char c = line[currentPos];
                if (diag)
                {
                    Output.WriteLine("c = " + c + "; currentPos = " + currentPos + "; currentCol = " + currentCol + "; ignoreComma = " + ic);
                }
                if (c == '"')
                {
                    ic = !ic;
                }
                if (c == ',' && !ic)
                {
                    if (currentCol == colNum)
                    {
                        if (line[cP] == '"')
                        {
                            m = line.Substring(cP + 1, currentPos - cP - 2);
                        }
                        else
                        {
                            m = line.Substring(cP, currentPos - cP);
                        }
                        lastString = line;
                        lastCol = currentCol;
                        lastPos = currentPos;
                        return m;
                    }
                    currentCol++;
                    currentPos++;
                    cP = currentPos;
                }
                else
                {
                    currentPos++;
                }
            }
            // The last column has no trailing comma: it runs to the end of the line. A column
            // beyond the end returns an empty string.
            if (currentCol == colNum)
            {
                if (cP < line.Length && line[cP] == '"')
                {
                    return line.Substring(cP + 1, line.Length - cP - 2);
                }
                return line.Substring(cP);
            }
            return "";
        }
    }
}
