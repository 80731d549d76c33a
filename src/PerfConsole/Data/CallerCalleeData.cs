/*
 * Holds caller/callee (butterfly) profile entries in a list that is filled, then closed, then
 * read. Add groups entries that the dictionary treats as the same key into one list, keyed by the
 * first one added, and tracks the highest Id seen. Close blocks further adds and copies the
 * distinct keys into an array, sorted with Butterfly's own comparison unless sorting is turned
 * off. Count, the indexer and GetItem read that key array. The base class drives sorting and
 * printing through the comparer and the text and HTML table printers supplied here.
 */
namespace PerfConsole.Data
{
    using System;
    using System.Collections.Generic;

    using PerfConsole.Data.Output.Html;
    using PerfConsole.Data.Output;
    using PerfConsole.Data.Types;

    public sealed class CallerCalleeData :
        BaseProfileDataList<Butterfly, ButterflyTablePrinter, PerfConsole.Data.Output.Html.ButterflyTablePrinterHtml>
    {
        #region Private Fields

        /// <summary>
        /// Maps each distinct entry to every entry added that the dictionary treats as equal to it,
        /// including the key itself.
        /// </summary>
        private Dictionary<Butterfly, List<Butterfly>> butterflyList;
        /// <summary>
        /// Set by Close; null until then.
        /// </summary>
        private Butterfly[] keys;
        private int maxId;
        private bool doneAdding;

        #endregion

        #region Constructors

        public CallerCalleeData(string name)
            : base(name)
        {
            this.doneAdding = false;
            this.butterflyList = new Dictionary<Butterfly, List<Butterfly>>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The clone is given the same dictionary and key array objects as this instance, so the
        /// two share them rather than holding copies.
        /// </summary>
        public override PerfData Clone()
        {
            CallerCalleeData ccd = (CallerCalleeData)this.CloneEmpty();
            ccd.CloneInternal(this);
            ccd.butterflyList = this.butterflyList;
            ccd.keys = this.keys;
            ccd.maxId = this.maxId;
            ccd.doneAdding = this.doneAdding;
            ccd.name = this.name;
            return ccd;
        }

        /// <summary>
        /// Carries over only base state: the result has an empty dictionary and no key array, and
        /// can still be added to.
        /// </summary>
        public override PerfData CloneEmpty()
        {
            CallerCalleeData ccd = new CallerCalleeData(this.Name);
            ccd.CloneInternal(this);
            return ccd;
        }

        /// <summary>
        /// Throws InvalidOperationException once Close has run. Example: adding three entries the
        /// dictionary treats as equal, with Ids 4, 9 and 2, leaves one key whose list holds all
        /// three, and MaxId becomes 9.
        /// </summary>
        public override void Add(Butterfly item)
        {
            if (this.doneAdding)
            {
                throw new InvalidOperationException("this collection is baked");
            }

            Butterfly b = item;
            List<Butterfly> list;
            if (!this.butterflyList.TryGetValue(b, out list))
            {
                list = new List<Butterfly>();
                list.Add(b);
                this.butterflyList.Add(b, list);
            }
            else
            {
                list.Add(b);
            }

            this.maxId = Math.Max(b.Id, this.maxId);
        }

        public override void Close()
        {
            this.Close(true);
        }

        /// <summary>
        /// Calling Close again rebuilds the key array from the dictionary.
        /// </summary>
        public void Close(bool sort)
        {
            this.doneAdding = true;
            System.Collections.ICollection col = this.butterflyList.Keys;
            this.keys = new Butterfly[col.Count];
            col.CopyTo(this.keys, 0);

            // sort the keys (for printing etc)
            if (sort)
            {
                Array.Sort(this.keys); // using the compareTo method
            }
        }

        #endregion

        #region Public Properties

        public int MaxId
        {
            get
            {
                return this.maxId;
            }
        }

        /// <summary>
        /// Reads the key array, so Close must have run first; before that keys is null.
        /// </summary>
        public override int Count
        {
            get
            {
                return this.keys.Length;
            }
        }

        public override Butterfly this[int pos]
        {
            get
            {
                return this.GetItem(pos) as Butterfly;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null before Close, or for a position at or past the end of the keys.
        /// </summary>
        public override PerfData GetItem(int pos)
        {
            if (this.keys == null || pos >= this.keys.Length)
            {
                return null;
            }
            return this.keys[pos];
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Only name and the two percentage fields can be sorted on here; any other field throws
        /// ArgumentException.
        /// </summary>
        protected override IComparer<Butterfly> GetComparer(PerfData.SortField field, PerfData.SortDirection direction)
        {
            switch (field)
            {
                case SortField.Name:
                    {
                        return new Base<Butterfly>.NameSort(direction);
                    }
                case SortField.ExclusivePercentage:
                    {
                        return new Base<Butterfly>.ExclusiveSort(direction);
                    }
                case SortField.InclusivePercentage:
                    {
                        return new Base<Butterfly>.InclusiveSort(direction);
                    }
                default:
                    {
                        throw new ArgumentException("Sort order: " + field + " is not supported on this type");
                    }
            }
        }

        protected override ButterflyTablePrinter GetTablePrinter()
        {
            return new ButterflyTablePrinter("Butterfly Table");
        }

        /// <summary>
        /// The HTML printer gets this list, the form commands and the ShowCounts setting.
        /// </summary>
        protected override PerfConsole.Data.Output.Html.ButterflyTablePrinterHtml GetHtmlTablePrinter(FormCommandCollection commands)
        {
            return new PerfConsole.Data.Output.Html.ButterflyTablePrinterHtml(this, commands, PerfConsole.Settings.PublicSettings.ShowCounts);
        }

        #endregion
    }
}
