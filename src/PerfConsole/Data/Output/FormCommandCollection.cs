using System.Collections.Generic;
using System.Windows.Forms;

namespace PerfConsole.Data.Output
{
    /// <summary>
    /// Holds the command lists and the anchors that bind items to them.
    /// </summary>
    public class FormCommandCollection
    {
        /// <summary>
        /// Indexes into this list are returned as short, so more than 32767 command lists would
        /// wrap to negative values when cast.
        /// </summary>
        private List<CommandList> commandLists;
        private List<Anchor> anchorList;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormCommandCollection"/> class.
        /// </summary>
        public FormCommandCollection()
        {
            commandLists = new List<CommandList>();
            anchorList = new List<Anchor>();
        }

        /// <summary>
        /// Adds an anchor for the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="idxCommandList">The index of the command list.</param>
        /// <returns>The index of the anchor.</returns>
        public int AddAnchor(object item, short idxCommandList)
        {
            anchorList.Add(new Anchor(item, idxCommandList));
            // The returned anchor index is the id that the indexer later parses back from a
            // string.
            return anchorList.Count - 1;
        }

        /// <summary>
        /// Adds the command list.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns>The index of the command list.</returns>
        public short AddCommandList(CommandList list)
        {
            commandLists.Add(list);
            return (short)(commandLists.Count - 1);
        }

        /// <summary>
        /// Gets the commands for the anchor with the specified id.
        /// </summary>
        public ItemCommandList this[string id]
        {
            get
            {
                // The id must be the decimal text of an index returned by AddAnchor. Non-numeric
                // text throws FormatException, and an out-of-range index throws
                // ArgumentOutOfRangeException.
                Anchor a = anchorList[int.Parse(id)];
                return new ItemCommandList(a.item, commandLists[a.idxCommandList]);
            }
        }

        /// <summary>
        /// Gets the hot keys of all commands.
        /// </summary>
        /// <returns></returns>
        public List<HotKey> GetHotKeys()
        {
            List<HotKey> keys = new List<HotKey>();

            for (int list = 0; list < commandLists.Count; list++)
            {
                for (int pos = 0; pos < commandLists[list].Count; pos++)
                {
                    if (commandLists[list][pos].HasHotKey)
                    {
                        // HotKey is a struct returned by value, so setting the list and position
                        // here changes only this copy and never the command.
                        HotKey hk = commandLists[list][pos].HotKey;
                        hk.commandList = list;
                        hk.commandPosition = pos;
                        keys.Add(hk);
                    }
                }
            }

            return keys;
        }

        protected struct Anchor
        {
            public object item;
            public short idxCommandList;

            public Anchor(object item, short idxCommandList)
            {
                this.item = item;
                this.idxCommandList = idxCommandList;
            }
        }

        public class CommandList
        {
            private List<IBaseCommand> commands;
            private object extraData;

            public CommandList()
            {
                commands = new List<IBaseCommand>();
                extraData = null;
            }

            public void AddCommand(IBaseCommand command)
            {
                commands.Add(command);
            }

            public IBaseCommand Default
            {
                // Default is the first command added. It throws if the list is empty.
                get { return commands[0]; }
            }

            public int Count
            {
                get { return commands.Count; }
            }

            public IBaseCommand this[int pos]
            {
                get { return commands[pos]; }
            }

            public object ExtraData
            {
                get { return extraData; }
                set { extraData = value; }
            }
        }

        public class ItemCommandList
        {
            private object item;
            public CommandList commands;

            public ItemCommandList(object item, CommandList commands)
            {
                this.item = item;
                this.commands = commands;
            }

            public void ExecuteCommand(object form, PerfData data, int commandNumber)
            {
                // Runs the command on the item that the anchor was bound to, so the same command
                // list can serve many items.
                commands[commandNumber].ExecuteCommand(form, data, item);
            }
        }

        public struct HotKey
        {
            public bool Alt;
            public Keys key;
            public string functionName;
            public int commandPosition;
            public int commandList;
        }
    }
}
