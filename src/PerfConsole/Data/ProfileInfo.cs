/*
 * Stores profile-wide facts as text key/value pairs and prints them as key = value lines.
 */
namespace PerfConsole.Data
{
    using System.Collections.Generic;

    public sealed class ProfileInfo : PerfData
    {
        #region Private Fields

        private Dictionary<string, string> info;

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies each entry into the new instance's own dictionary, so later adds on either
        /// instance stay separate.
        /// </summary>
        public override PerfData Clone()
        {
            ProfileInfo p = new ProfileInfo();
            p.CloneInternal(this);
            foreach (string key in this.info.Keys)
            {
                p.info.Add(key, this.info[key]);
            }
            return p;
        }

        public override PerfData CloneEmpty()
        {
            ProfileInfo p = new ProfileInfo();
            p.CloneInternal(this);
            return p;
        }
        #endregion

        #region Constructors

        public ProfileInfo()
        {
            this.info = new Dictionary<string, string>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The first value stored under a key is kept; later adds with the same key are ignored
        /// instead of throwing.
        /// </summary>
        public void AddInfo(string key, string value)
        {
            if (this.info.ContainsKey(key))
                return;

            this.info.Add(key, value);
        }

        public override StringList Print()
        {
            StringList s = new StringList();
            foreach (string key in this.info.Keys)
            {
                s.Add(key + " = " + this.info[key]);
            }

            return s;
        }

        /// <summary>
        /// Returns null for a key that was never added.
        /// </summary>
        public string this[string item]
        {
            get
            {
                string ret;
                if (this.info.TryGetValue(item, out ret))
                    return ret;

                return null;
            }
        }

        #endregion
    }
}
