using System;
using System.Collections.Generic;
using System.Text;
using PerfConsole.Data.Output;

namespace PerfConsole.Data
{
    /// <summary>
    /// A class used to store a list of strings (similar to an extensible version of array<string>
    /// </summary>
    [Serializable()]
    public class StringList : PerfData, PerfData.IHtmlPrintable
    {
        /// <summary>
        /// The running sum of the lengths of all added strings. It is used only as a capacity hint
        /// in ToString.
        /// </summary>
        protected int totalLength;
        internal List<string> strings;

        public override PerfData Clone()
        {
            StringList sl = new StringList();
            sl.CloneInternal(this);
            // Add copies the entries into the new list's own storage, so later adds to either list
            // do not affect the other. totalLength is set afterwards because Add has already added
            // the source total to it.
            sl.Add(this);
            sl.totalLength = totalLength;
            return sl;
        }

        public override PerfData CloneEmpty()
        {
            return new StringList();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringList"/> class.
        /// </summary>
        public StringList()
        {
            totalLength = 0;
            strings = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringList"/> class.
        /// </summary>
        /// <param name="s">The s.</param>
        public StringList(string s)
        {
            strings = new List<string>();
            strings.Add(s);
            // totalLength is still 0 here because the field default is used. A null s throws at
            // this line.
            totalLength += s.Length;
        }

        #region public StringList Methods and Properties

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual void Add(string item)
        {
            strings.Add(item);
            totalLength += item.Length;
        }

        /// <summary>
        /// Adds the specified sl.
        /// </summary>
        /// <param name="sl">The sl.</param>
        public virtual void Add(StringList sl)
        {
            // A coloured list cannot be merged into plain string storage, so its entries are
            // added as their plain text. A ColoredStringList receiver takes its own override.
            if (sl is ColoredStringList)
            {
                for (int i = 0; i < sl.Count; i++)
                    Add(sl[i]);
                return;
            }

            strings.AddRange(sl.strings);
            totalLength += sl.totalLength;
        }

        /// <summary>
        /// Adds the specified items.
        /// </summary>
        /// <param name="items">The items.</param>
        public virtual void Add(string[] items)
        {
            foreach (string s in items)
            {
                Add(s);
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public virtual int Count
        {
            get { return strings.Count; }
        }

        /// <summary>
        /// Gets the <see cref="System.String"/> at the specified pos.
        /// </summary>
        /// <value></value>
        public virtual string this[int pos]
        {
            get { return strings[pos]; }
        }

        #endregion

        #region Printable Implementation

        public override StringList Print()
        {
           return this;
        }
        #endregion

        #region IHtmlPrintable Members

        public virtual StringList GetHtml()
        {
            StringList sl = new StringList();

            foreach (string s in strings)
            {
                sl.Add(s + "<br/>");
            }

            return sl;
        }

        public virtual StringList GetHtmlWithCommands(FormCommandCollection commands)
        {
            return GetHtml();
        }
        #endregion

        public virtual void Render()
        {
            foreach (string s in strings)
            {
                PerfConsole.Output.WriteLine(s);
            }
        }

        public virtual void RenderLine(int lineNum)
        {
            PerfConsole.Output.WriteLine(strings[lineNum]);
        }

        public override string ToString()
        {
            // Adds two characters per line for the newline that AppendLine writes. For example 3
            // strings totalling 40 characters reserve 46.
            StringBuilder sb = new StringBuilder(totalLength + (strings.Count * 2)); //strings can have carriage return
            
            for (int i = 0; i < strings.Count; i++)
            {
                sb.AppendLine(strings[i]);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Entries are kept as either a string or a ColoredText, in the order added. The base class's
    /// strings list and totalLength are not used by this class.
    /// </summary>
    public class ColoredStringList : StringList
    {
        /// <summary>
        /// Every entry must be a string or a ColoredText. Render, RenderLine and GetHtml cast
        /// anything that is not exactly ColoredText to string.
        /// </summary>
        private List<object> coloredStrings;

        public override PerfData Clone()
        {
            ColoredStringList sl = new ColoredStringList();
            sl.CloneInternal(this);
            // Add(ColoredStringList) copies the entry references into a new list. Any ColoredText
            // objects are shared with the source, not copied.
            sl.Add(this);
            return sl;
        }

        public override PerfData CloneEmpty()
        {
            return new ColoredStringList();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColoredStringList"/> class.
        /// </summary>
        public ColoredStringList()
        {
            coloredStrings = new List<object>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColoredStringList"/> class.
        /// </summary>
        /// <param name="s">The s.</param>
        public ColoredStringList(string s)
        {
            coloredStrings = new List<object>();
            coloredStrings.Add(s);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColoredStringList"/> class.
        /// </summary>
        /// <param name="t">The t.</param>
        public ColoredStringList(ColoredText t)
        {
            coloredStrings = new List<object>();
            coloredStrings.Add(t);
        }

        #region public ColoredStringList overrides and methods

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Add(string item)
        {
            coloredStrings.Add(item);
        }

        public override void Add(StringList sl)
        {
            // A plain StringList is added line by line from its strings field, so each line
            // becomes an uncoloured entry.
            if (sl is ColoredStringList)
            {
                Add((ColoredStringList)sl);
                return;
            }

            foreach (string s in sl.strings)
            {
                Add(s);
            }
        }

        public override void Add(string[] items)
        {
            foreach (string s in items)
                Add(s);
        }

        public void Add(ColoredStringList sl)
        {
            coloredStrings.AddRange(sl.coloredStrings);
        }

        public void Add(ColoredText item)
        {
            coloredStrings.Add(item);
        }

        public override int Count
        {
            get { return coloredStrings.Count; }
        }

        public override string this[int pos]
        {
            // ColoredText entries come back as their ToString text, without colour.
            get {  return coloredStrings[pos].ToString(); }
        }
        #endregion

        #region Printable Implementation

        public override StringList Print()
        {
            return this;
        }
        #endregion

        #region IHtmlPrintable Members

        public override StringList GetHtml()
        {
            StringList sl = new StringList();

            foreach (object o in coloredStrings)
            {
                sl.Add("<p><pre>");
                // This is an exact type test, so a subclass of ColoredText would fall into the
                // string cast and throw.
                if (o.GetType() == typeof(ColoredText))
                {
                    sl.Add(((ColoredText)o).RenderHtml());
                }
                else
                {
                    sl.Add((string)o);
                }

                sl.Add("</pre></p>");
            }

            return sl;
        }

        public override StringList GetHtmlWithCommands(FormCommandCollection commands)
        {
            return GetHtml();
        }
        #endregion

        public override void Render()
        {
            foreach (object o in coloredStrings)
            {
                if (o.GetType() == typeof(ColoredText))
                    ((ColoredText)o).Render();
                else
                    PerfConsole.Output.WriteLine((string)o);
            }
        }

        public override string ToString()
        {
            // totalLength is never updated by this class, so the capacity hint covers only the
            // newline allowance.
            StringBuilder sb = new StringBuilder(totalLength + (coloredStrings.Count * 2)); //strings can have carriage return
            
            for (int i = 0; i < coloredStrings.Count; i++)
            {
                sb.AppendLine(coloredStrings[i].ToString());
            }

            return sb.ToString();
        }

        public override void RenderLine(int lineNum)
        {
            object o = coloredStrings[lineNum];
            if (o.GetType() == typeof(ColoredText))
            {
                ((ColoredText)o).Render();
            }
            else
            {
                PerfConsole.Output.WriteLine((string)o);
            }
        }
    }
}
