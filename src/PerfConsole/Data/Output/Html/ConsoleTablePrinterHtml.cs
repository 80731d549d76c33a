/*
 * Builds an HTML table as an ordered list of markup strings, for a column layout that derived
 * printers fill through Add. A constructor records the data, the optional command collection and
 * the columns. AddColumns derives each column's format string and creates the string list, so it
 * must run before any row method. Callers then open the table with StartTable, add titles, a
 * header and rows through AddInternal, and close it with EndTable or let PrintTable close it. Cell
 * text can be wrapped in 'command:' links whose targets come from the command collection.
 */
using System;

using PerfConsole.Settings;


namespace PerfConsole.Data.Output.Html
{
    public abstract class ConsoleTablePrinterHtml<T>
    {
        /// <summary>
        /// Describes one table column. The value type picks its format string. A size given to the
        /// constructor fixes the cell width and allows header trimming; without one, size is 0 and
        /// the column is unlimited. Unusual switches integers to hex and floating values to
        /// percent.
        /// </summary>
        public class Column
        {
            public Column( Type type, string name )
            {
                this.type = type;
                this.name = name;
                this.size = 0;
                this.unlimitedSize = true;
                unusual = false;
            }

            public Column(Type type, string name, bool unusual)
            {
                this.type = type;
                this.name = name;
                this.size = 0;
                this.unlimitedSize = true;
                this.unusual = unusual;
            }

           

            public Column( Type type, string name, int size )
            {
                this.type = type;
                this.name = name;
                this.size = size;
                this.unlimitedSize = false;
                unusual = false;
            }

            public Column( Type type, string name, int size, bool unusual )
            {
                this.type = type;
                this.name = name;
                this.size = size;
                this.unlimitedSize = false;
                this.unusual = unusual;
            }

            public Type type;
            public string name;
            public bool unlimitedSize;
            public int size;
            public bool unusual;
            /// <summary>
            /// Stays null until AddColumns fills it in.
            /// </summary>
            public string formattingString;
        }

        /// <summary>
        /// Written into the table's border attribute, so tables are drawn without borders.
        /// </summary>
        private const int borderWidth = 0;

        /// <summary>
        /// Null turns links off: the constructors set UseCommands from whether this is null.
        /// </summary>
        protected FormCommandCollection commands = null;
        protected short idxCommandList;

        public abstract void Add( T item );

        /// <summary>
        /// Wraps the escaped name in a link whose href is 'command:' followed by whatever the
        /// collection's AddAnchor returns for the item and list index. With commands off, only the
        /// escaped name is returned.
        /// </summary>
        public string MakeAnchor( object item, string name, short idxCommandList )
        {
            if (UseCommands)
            {
                return "<a href='command:" + commands.AddAnchor( item, idxCommandList ) + "'>" + CleanText( name ) + "</a>";
            }
            else
            {
                return CleanText( name );
            }
        }

        /// <summary>
        /// Works like MakeAnchor, but ShowSignatures decides how the parenthesised signature is
        /// shown: kept and split from the name by a space, or dropped.
        /// </summary>
        public string MakeAnchorSig( object item, string name, short idxCommandList )
        {
            if (PublicSettings.ShowSignatures == true)
            {
                if (UseCommands)
                {
                    return "<a href='command:" + commands.AddAnchor (item, idxCommandList) + "'>" + CleanTextSeparateSig( name ) + "</a>";
                }
                else
                {
                    return CleanTextSeparateSig( name );
                }
            }
            else
            {
                if (UseCommands)
                {
                    return "<a href='command:" + commands.AddAnchor (item, idxCommandList) + "'>" + CleanTextNoSig (name) + "</a>";
                }
                else
                {
                    return CleanTextNoSig( name );
                }
            }
        }

        /// <summary>
        /// The sort field's name is the anchored item. Header links appear only if the data had at
        /// least one command when the printer was built; otherwise the header is plain escaped
        /// text.
        /// </summary>
        public string MakeSortAnchor( PerfData.SortField field, string name, short idxSortingCommandsList )
        {
            if (UseHeaderCommands)
            {
                return MakeAnchor(field.ToString(), name, idxSortingCommandsList);
            }
            else
            {
                return CleanText( name );
            }
        }

        /// <summary>
        /// Escapes first, then cuts at the first '(' so the signature disappears; for example
        /// "Foo&lt;int&gt;(a,b)" becomes "Foo&amp;lt;int&amp;gt;".
        /// </summary>
        public static string CleanTextNoSig( string str )
        {
            str = CleanText(str);
            int pos = str.IndexOf('(');
            if (pos != -1)
            {
                str = str.Substring(0, pos );
            }
            return str;
        }

        /// <summary>
        /// Inserts a space before the first '(' so "Foo(a,b)" becomes "Foo (a,b)"; text without '('
        /// comes back escaped and otherwise unchanged.
        /// </summary>
        public static string CleanTextSeparateSig( string str )
        {
            str = CleanText(str);
            int pos = str.IndexOf('(');
            if (pos != -1)
            {
                str = str.Substring(0, pos ) + " " + str.Substring(pos);
            }
            return str;
        }

        /// <summary>
        /// Only angle brackets are escaped, which is enough for generic type names to show as text;
        /// ampersands and quotes are left as they are.
        /// </summary>
        public static string CleanText( string str )
        {
            str = str.Replace( "<", "&lt;" );
            str = str.Replace( ">", "&gt;" );

            return str;
        }

        public int NumColumns { get { return columns.Length; } }

        Column[] columns;

        bool showCounts;

        public bool ShowCounts { get { return showCounts; } set { showCounts = value; } }

        /// <summary>
        /// Receives every markup fragment in order; it is null until AddColumns creates it.
        /// </summary>
        protected StringList sl;

        bool trim;
        /// <summary>
        /// Indexes of fixed-size string columns, filled only when trimming is on.
        /// </summary>
        int[] columnsToTrim;

        /// <summary>
        /// Leaves the columns unset so the derived class can set haveColoredString first and then
        /// call AddColumns itself. Header commands stay off when there is no command collection.
        /// </summary>
        protected ConsoleTablePrinterHtml( PerfData data, FormCommandCollection commands, bool showCounts )
        {
            this.data = data;
            this.commands = commands;

            UseCommands = (this.commands != null);

            if (UseCommands)
            {
                // Sort links are offered only when the data carries at least one command.
                UseHeaderCommands = this.data.Commands.Count > 0;
            }


            this.showCounts = showCounts;
        }

        /// <summary>
        /// Calls AddColumns straight away, while haveColoredString still holds its initial false,
        /// so this path always gets a plain StringList.
        /// </summary>
        public ConsoleTablePrinterHtml( PerfData data, Column[] columns, bool trimToColumn, bool showCounts, FormCommandCollection commands )
        {
            this.data = data;

            this.commands = commands;

            UseCommands = (this.commands != null);

            if (UseCommands)
            {
                UseHeaderCommands = this.data.Commands.Count > 0;
            }

            this.showCounts = showCounts;

            AddColumns (columns, trimToColumn);
        }

        private bool useCommands = true;
        public bool UseCommands { get { return useCommands; } set { useCommands = value; } }

        private bool useHeaderCommands;
        public bool UseHeaderCommands { get { return useHeaderCommands; } set { useHeaderCommands = value; } }
        
        /// <summary>
        /// Keeps the caller's array itself rather than a copy and writes each column's
        /// formattingString into its Column object.
        /// </summary>
        protected void AddColumns( Column[] columns, bool trimToColumn)
        {
            trim = trimToColumn;

            this.columns = columns;

            object[] args = new object[columns.Length + 1];

            args[0] = "";

            int idx = 0;

            int[ ]  initialColumnsToTrim = new int [ columns.Length ];

            for ( int i=0; i<columns.Length; ++i )
            {
                char charFormat = 'g';


                Column column = columns[i];

                if (column.type == typeof(string))
                {
                    charFormat = 'g';
                }
                else if (
                    column.type == typeof(int) 
                 || column.type == typeof(long) )
                {
                    if (column.unusual)
                    {
                        charFormat = 'x';
                    }
                    else
                    {
                        charFormat = 'd';
                    }
                }
                else if (
                    column.type == typeof(float) 
                 || column.type == typeof(double) )
                {
                    if (column.unusual)
                    {
                        charFormat = 'p';
                    }
                    else
                    {
                        charFormat = 'f';
                    }
                }
                else
                {
                    // A column of any other type keeps the general 'g' format after the error is
                    // reported.
                    ERROR.WRITE( "Unknown type for Column in ConsoleTablePrinter ctor." );
                }

                // Only fixed-size string columns are recorded for trimming; numeric columns never
                // are.
                if (!column.unlimitedSize && trim)
                {
                    if (column.type == typeof(string))
                    {
                        initialColumnsToTrim[idx++] = i;
                    }
                }

                // Every format carries a trailing space: an int column shows 42 as "42 ", and with
                // unusual set it shows 255 as "ff ".
                column.formattingString = "{0:" + charFormat + "} ";

                string value = column.name;

                // A header longer than its fixed size is cut to its first size characters, so
                // "Exclusive" with size 4 becomes "Excl".
                if (trimToColumn && !column.unlimitedSize && column.name.Length > column.size)
                {
                    value = Trim(value, column.size);
                }

                args[i+1] = value;

            }

            // Copies only the filled part of the scratch array, so the length of columnsToTrim
            // equals the number of trimmed columns.
            columnsToTrim = new int[idx];

            for ( int i=0; i<idx; ++i )
            {
                columnsToTrim[i] = initialColumnsToTrim[i];
            }


            // The list type is fixed here, so haveColoredString must be set before AddColumns
            // runs.
            if (haveColoredString)
            {
                sl = new ColoredStringList();
            }
            else
            {
                sl = new StringList();
            }
        }

        protected bool haveColoredString = false;

        private string Trim( string str, int size )
        {
            return str.Substring(0, size);
        }

        /// <summary>
        /// Resets endTableCalled so PrintTable knows this table still needs its closing tag.
        /// </summary>
        protected void StartTable()
        {
            endTableCalled = false;

            sl.Add( "<table" + CmdStart.Style + " border='" + borderWidth + "' width='100%'>" );
        }

        protected void StartTable(int tableWidth)
        {
            endTableCalled = false;

            sl.Add("<table" + CmdStart.Style + " border='" + borderWidth + "' width='" + tableWidth + "'>");
        }

        bool endTableCalled = false;

        public void EndTable()
        {
            endTableCalled = true;

            sl.Add( "</table>" );
        }

        /// <summary>
        /// Spans every column when a layout exists; the name is trimmed and then inserted as given.
        /// </summary>
        protected void AddTitle( string name )
        {
            name = name.Trim();

            if (columns != null)
            {
                sl.Add( "<tr><td colspan='" + columns.Length + "'><h2>" + name + "</h2></td></tr>" );
            }
            else
            {
                sl.Add( "<tr><td><h2>" + name + "</h2></td></tr>" );
            }
        }

        /// <summary>
        /// Same as AddTitle but with an h3 heading; AddTitle3 below uses no heading tag at all.
        /// </summary>
        protected void AddTitle2( string name )
        {
            name = name.Trim();

            if (columns != null)
            {
                sl.Add( "<tr><td colspan='" + columns.Length + "'><h3>" + name + "</h3></td></tr>" );
            }
            else
            {
                sl.Add( "<tr><td><h3>" + name + "</h3></td></tr>" );
            }
        }

        protected void AddTitle3( string name )
        {
            name = name.Trim();

            if (columns != null)
            {
                sl.Add( "<tr><td colspan='" + columns.Length + "'>" + name + "</td></tr>" );
            }
            else
            {
                sl.Add( "<tr><td>" + name + "</td></tr>" );
            }
        }

        /// <summary>
        /// Each column name is written as given, followed by a non-breaking space.
        /// </summary>
        protected void AddHeader()
        {
            sl.Add( "<tr>" );

            foreach ( Column column in columns)
            {
                sl.Add( "<td><b>" + column.name + "</b>&nbsp;</td>" );
            }

            sl.Add( "</tr>" );
        }

        protected PerfData data;

        /// <summary>
        /// The arguments are ignored; the row is one blank cell spanning all columns.
        /// </summary>
        public void AddEmptyLine( params object[] columnValues )
        {
            sl.Add( "<tr><td colspan='" + columns.Length + "'>&nbsp;</td></tr>" );
        }

        /// <summary>
        /// Needs at least one value per column, matched by position and formatted with that
        /// column's formattingString. Fixed-size columns also set the cell width.
        /// </summary>
        public void AddInternal( params object[] columnValues )
        {
            sl.Add( "<tr valign='top'>" );

            for (int i = 0; i < columns.Length; ++i)
            {
                Column column = columns[i];

                if (column.unlimitedSize)
                {
                    sl.Add( "<td>" + String.Format(column.formattingString, columnValues[i]) + "</td>" );
                }
                else
                {
                    sl.Add( "<td width='" + column.size + "'>" + String.Format(column.formattingString, columnValues[i]) + "</td>" );
                }
            }

            sl.Add("</tr>");
        }

        /// <summary>
        /// Adds the closing tag if EndTable has not run since the last StartTable, then returns the
        /// list itself rather than a copy.
        /// </summary>
        public StringList PrintTable()
        {
            if (endTableCalled == false)
            {
                EndTable();
            }

            return sl;
        }

    }
}
