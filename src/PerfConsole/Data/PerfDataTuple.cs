/*
 * Holds an ordered list of items of type T and treats them as one PerfData value. Items are added
 * with Add and read back by index. They are shown as console text through Print, or as HTML
 * through GetHtml and GetHtmlWithCommands. The casts through object link the generic T to the
 * PerfData base type, so each item is expected to be both.
 */
using System;
using System.Collections.Generic;
using PerfConsole.Data.Output;

namespace PerfConsole.Data
{
    /// <summary>
    /// a list of PerfData
    /// </summary>
    [Serializable()]
    public class PerfDataTuple<T> : PerfData, IPerfDataGenericTuple, PerfData.IHtmlPrintable
        where T : IPerfData
    {
        private List<T> data;

        public override PerfData Clone()
        {
            PerfDataTuple<T> pd = new PerfDataTuple<T>();
            pd.CloneInternal(this);
            // The clone gets its own list, filled with the same items in the same order.
            pd.data.AddRange(this.data);
            return pd;
        }

        public override PerfData CloneEmpty()
        {
            return new PerfDataTuple<T>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerfDataTuple{T}"/> class.
        /// </summary>
        public PerfDataTuple()
        {
            data = new List<T>();
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(PerfData item)
        {
            // The cast goes through object because PerfData and T are unrelated at compile time.
            // An item that is not a T fails here with an InvalidCastException.
            data.Add((T)(object)item);
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return data.Count; }
        }

        /// <summary>
        /// Gets the <see cref="PerfData"/> at the specified pos.
        /// </summary>
        /// <value></value>
        public T this[int pos]
        {
            get { return data[pos]; }
        }

        #region IPerfDataGenericTuple Members

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="pos">The pos.</param>
        /// <returns></returns>
        public PerfData GetItem(int pos)
        {
            return (PerfData)(object)data[pos];
        }

        #endregion

        public StringList GetHtml()
        {
            StringList sl = new StringList();

            foreach (T d in data)
            {
                // Items that cannot render HTML are skipped silently. Each printable item is
                // followed by a spacer table so that consecutive items stay visually separate.
                if (d is PerfData.IHtmlPrintable)
                {
                    sl.Add(((IHtmlPrintable)(object)d).GetHtml());
                    sl.Add("<table" + CmdStart.Style + "><tr><td>&nbsp;</td></tr></table>");
                }
            }

            return sl;
        }

        public StringList GetHtmlWithCommands(FormCommandCollection commands)
        {
            StringList sl = new StringList();

            foreach (T d in data)
            {
                // Same filtering and spacing as GetHtml, but each item gets the command collection
                // so it can bind its own anchors.
                if (d is PerfData.IHtmlPrintable)
                {
                    sl.Add(((IHtmlPrintable)(object)d).GetHtmlWithCommands(commands));
                    sl.Add("<table" + CmdStart.Style + "><tr><td>&nbsp;</td></tr></table>");
                }
            }

            return sl;
        }

        public override StringList Print()
        {
            StringList sl = new ColoredStringList();

            sl.Add("This is a PerfDataList:");
            sl.Add("");

            // The output starts with a header line and a blank line, then appends each item's own
            // Print output in list order.
            for (int x = 0; x < data.Count; x++)
            {
                PerfData d = (PerfData)(object)data[x];
                sl.Add(d.Print());
            }

            return sl;
        }
    }
}
