/*
 * Base class for the console tables. A subclass declares its columns once through AddColumns,
 * which precomputes composite format strings and the two header lines and picks a plain or colored
 * StringList. The subclass then calls AddTitle and AddHeader, and its Add formats each item into a
 * row through AddInternal. Rows are left-aligned in fixed-width fields, string cells wider than
 * their field are cut, and columns with a regex are pushed piece by piece in colors. PrintTable
 * returns the accumulated list.
 */
using System;
using System.Text.RegularExpressions;

namespace PerfConsole.Data.Output
{
    public abstract class ConsoleTablePrinter<T>
    {
        const ColorHolder.Color COLOR_Title = ColorHolder.Color.Cyan;
        const ColorHolder.Color COLOR_TitleBg = ColorHolder.Color.DarkBlue;
        const ColorHolder.Color COLOR_Header = ColorHolder.Color.Gray;
        const ColorHolder.Color COLOR_HeaderLine = ColorHolder.Color.DarkGray;

        string name;
        Column[] columns;

        /// <summary>
        /// Row format with one indexed placeholder per column, e.g. "{0,-10:p} {1,-10:p} {2,-100:g}
        /// {3,-15:g} " for the four-column function layout without counts.
        /// </summary>
        string formattingString;
        /// <summary>
        /// Same widths, but every field uses 'g', so filler rows can hold any values.
        /// </summary>
        string emptyLineFormattingString;
        string headerLine1;
        string headerLine2;

        /// <summary>
        /// AddColumns replaces this list, so anything added before that call is lost; subclasses
        /// that skip AddColumns must create it themselves.
        /// </summary>
        protected StringList sl;
        bool showCounts;
        bool trim = false;
        /// <summary>
        /// Indexes of fixed-width string columns; it is filled only when trimming is on.
        /// </summary>
        int[] columnsToTrim;
        /// <summary>
        /// AddColumns only ever sets this flag, never clears it; it decides the list type and
        /// whether rows go through AddColored.
        /// </summary>
        protected bool haveColoredString = false;

        /// <summary>
        /// Subclasses choose both their columns and the number of values Add passes from this flag
        /// at construction, so the two agree only while it keeps that value.
        /// </summary>
        public bool ShowCounts
        {
            get
            {
                return this.showCounts;
            }
            set
            {
                this.showCounts = value;
            }
        }

        /// <summary>
        /// Leaves the columns unset; the subclass must call AddColumns, or set up sl itself, before
        /// adding anything.
        /// </summary>
        protected ConsoleTablePrinter(string name, bool showCounts)
        {
            this.name = name;
            this.showCounts = showCounts;
        }

        public ConsoleTablePrinter(string name, Column[] columns, bool trimToColumn, bool showCounts)
        {
            this.name = name;
            this.showCounts = showCounts;
            AddColumns(columns, trimToColumn);
        }

        protected void AddColumns(Column[] columns, bool trimToColumn)
        {
            this.trim = trimToColumn;
            this.columns = columns;
            object[] h = new object[columns.Length];
            int j = 0;
            int[] cdtt = new int[columns.Length];

            formattingString = "";
            emptyLineFormattingString = "";
            string headerFormattingString = "";
            string line2 = "";
            for (int i = 0; i < columns.Length; i++)
            {
                // Type code for the standard .NET numeric format: 'g' general, 'd' integer, 'x'
                // hexadecimal, 'f' fixed-point, 'p' percent; 'p' multiplies by 100 and adds the
                // culture's percent sign, so 0.425 shows as 42.50 with a percent sign.
                char typeChar = 'g';
                Column c = columns[i];
                if (c.GetType() == typeof(ColorColumn))
                    haveColoredString = true;
                if (c.type == typeof(string))
                {
                    typeChar = 'g';
                }
                else if (c.type == typeof(int) || c.type == typeof(long))
                {
                    if (c.unusual)
                        typeChar = 'x';
                    else
                        typeChar = 'd';
                }
                else if (c.type == typeof(float) || c.type == typeof(double))
                {
                    if (c.unusual)
                        typeChar = 'p';
                    else
                        typeChar = 'f';
                }
                else
                {
                    // Other types keep 'g' once the error has been reported.
                    ERROR.WRITE("Unknown type for Column in ConsoleTablePrinter ctor.");
                }
                // A negative alignment left-justifies within c.size characters, and unlimited
                // columns get no width at all; when trimming, fixed-width string columns
                // (ColorColumns included) are recorded here for cutting in AddInternal.
                string sizeString = "," + "-" + c.size;
                if (c.unlimitedSize)
                    sizeString = "";
                else if (trim && c.type == typeof(string))
                    cdtt[j++] = i;
                // The per-column format always uses index 0, because AddColored formats one cell
                // at a time.
                c.formattingString = "{0" + sizeString + ":" + typeChar + "} ";
                headerFormattingString += "{" + i + sizeString + ":g} ";
                // Argument i of the row format string is column i, as AddInternal passes the values
                // from index 0.
                this.formattingString += "{" + i + sizeString + ":" + typeChar + "} ";
                this.emptyLineFormattingString += "{" + i + sizeString + ":g} ";
                string name = c.name;
                // Header names are cut to the column width too, e.g. "Exclusive Count" in a
                // 10-wide column becomes "Exclusive ".
                if ((trimToColumn) && (!c.unlimitedSize) && (c.name.Length > c.size))
                    name = Trim(name, c.size);
                h[i] = name;
                // The underline is dashes matching each width; an unlimited column has size 0 and
                // contributes only the separating space.
                line2 += new string('-', c.size) + " ";
            }
            // Copies just the j recorded indexes into an array of exact length.
            this.columnsToTrim = new int[j];
            for (int i = 0; i < j; i++)
            {
                this.columnsToTrim[i] = cdtt[i];
            }
            if (haveColoredString)
                sl = new ColoredStringList();
            else
                sl = new StringList();
            // Every header cell uses 'g', so names print as text whatever the column type.
            this.headerLine1 = String.Format(headerFormattingString, h);
            this.headerLine2 = line2;
        }

        /// <summary>
        /// Keeps the first size characters; callers check the length first.
        /// </summary>
        private string Trim(string str, int size)
        {
            return str.Substring(0, size);
        }

        /// <summary>
        /// Titles are prefixed with "&gt;&gt;&gt;&gt;&gt; "; when haveColoredString is set, sl must
        /// be a ColoredStringList, and the title gets its own foreground and background.
        /// </summary>
        protected void AddTitle(string name)
        {
            if (haveColoredString)
            {
                ColoredText ct = new ColoredText();
                ct.Push(">>>>> " + name, COLOR_Title, COLOR_TitleBg);
                ((ColoredStringList)sl).Add(ct);
                return;
            }
            sl.Add(">>>>> " + name);
        }

        /// <summary>
        /// Two lines: the column names, then the dash underline, each in its own color on a colored
        /// list.
        /// </summary>
        protected void AddHeader()
        {
            if (haveColoredString)
            {
                ColoredText ct = new ColoredText();
                ColoredText ct2 = new ColoredText();
                ct.Push(headerLine1, COLOR_Header);
                ct2.Push(headerLine2, COLOR_HeaderLine);
                ((ColoredStringList)sl).Add(ct);
                ((ColoredStringList)sl).Add(ct2);
                return;
            }
            sl.Add(headerLine1);
            sl.Add(headerLine2);
        }

        /// <summary>
        /// Builds one colored line: plain columns are formatted one at a time with their own
        /// format, while a ColorColumn's text is split by its regex and capture group j is pushed
        /// in colors[j - 1].
        /// </summary>
        private void AddColored(object[] columnValues)
        {
            ColoredText ct = new ColoredText();
            for (int i = 0; i < columns.Length; i++)
            {
                Column c = columns[i];
                if (c.GetType() != typeof(ColorColumn))
                {
                    ct.Push(String.Format(c.formattingString, columnValues[i]));
                }
                else
                {
                    // Padding is worked out from the captured lengths: "Foo.Bar(int)" gives
                    // "Foo.Bar" (7) and "(int)" (5), so 88 spaces fill a 100-wide column; only
                    // captured text is pushed, and an unlimited column (size 0) gets no padding.
                    int matchWidth = 0;
                    ColorColumn cc = (ColorColumn)c;
                    Match m = cc.regex.Match((string)columnValues[i]);
                    GroupCollection gc = m.Groups;
                    // colors needs one entry for each capture group.
                    for (int j = 1; j < gc.Count; j++)
                    {
                        matchWidth += gc[j].Value.Length;
                        ct.Push(gc[j].Value, cc.colors[j - 1]);
                    }
                    if (matchWidth < cc.size)
                    {
                        ct.Push(new string(' ', cc.size - matchWidth));
                    }
                    ct.Push(" ");
                }
            }
            ((ColoredStringList)sl).Add(ct);
        }

        /// <summary>
        /// Formats through the all-'g' string and skips both trimming and colors; values map to
        /// columns by position.
        /// </summary>
        public void AddEmptyLine(params object[] columnValues)
        {
            sl.Add(String.Format(emptyLineFormattingString, columnValues));
        }

        /// <summary>
        /// Values must match the columns in count and order; trimming writes the cut strings back
        /// into the params array.
        /// </summary>
        public void AddInternal(params object[] columnValues)
        {
            if (trim)
            {
                foreach (int i in columnsToTrim)
                {
                    // Each column listed for trimming must hold a string here.
                    int size = columns[i].size;
                    string str = (string)columnValues[i];
                    if (str.Length > size)
                        columnValues[i] = Trim(str, size);
                }
            }
            // Strings passed for numeric columns, such as separator dashes, print unchanged,
            // because String.Format applies a format specifier only to values that implement
            // IFormattable.
            if (haveColoredString)
            {
                AddColored(columnValues);
                return;
            }
            sl.Add(String.Format(formattingString, columnValues));
        }

        public abstract void Add(T item);

        /// <summary>
        /// Returns the live list, not a copy, so rows added later also appear in it.
        /// </summary>
        public StringList PrintTable()
        {
            return sl;
        }

        /// <summary>
        /// Describes one column: the CLR type that picks the format code, the header name, the
        /// width and whether it is unlimited, and the unusual flag that turns integers into hex and
        /// floats into percentages; AddColumns fills in formattingString.
        /// </summary>
        public class Column
        {
            public Type type;
            public string name;

            public bool unlimitedSize;
            public int size;
            public bool unusual;
            public string formattingString;

            /// <summary>
            /// Constructors without a size make the column unlimited, with size 0.
            /// </summary>
            public Column(Type type, string name)
            {
                this.type = type;
                this.name = name;
                this.size = 0;
                unlimitedSize = true;
                unusual = false;
            }

            public Column(Type type, string name, bool unusual)
            {
                this.type = type;
                this.name = name;
                this.size = 0;
                unlimitedSize = true;
                this.unusual = unusual;
            }

            public Column(Type type, string name, int size)
            {
                this.type = type;
                this.name = name;
                this.size = size;
                this.unlimitedSize = false;
                this.unusual = false;
            }

            public Column(Type type, string name, int size, bool unusual)
            {
                this.type = type;
                this.name = name;
                this.size = size;
                this.unlimitedSize = false;
                this.unusual = unusual;
            }
        }

        /// <summary>
        /// A string column whose text AddColored splits into colored parts by regex capture groups.
        /// </summary>
        public class ColorColumn : Column
        {
            public Regex regex;
            public ColorHolder.Color[] colors;

            public ColorColumn(string name, int size, Regex regex, ColorHolder.Color[] colors)
                : base(typeof(string), name, size, false)
            {
                this.regex = regex;
                this.colors = colors;
            }

            public ColorColumn(string name, Regex regex, ColorHolder.Color[] colors)
                : base(typeof(string), name, false)
            {
                this.regex = regex;
                this.colors = colors;
            }
        }
    }
}
