/*
 * Shows an IHtmlPrintable result as HTML in an embedded browser, turns its "command:" links into
 * command runs, and keeps a back/forward history of the results shown. RenderHtml builds the page,
 * fills a fresh FormCommandCollection with the link paths and reads its hotkeys, and pushes new
 * results onto commandStack. Link clicks, context-menu items and Alt/Ctrl hotkeys all look up a
 * path in commands and call ExecuteCommand with the current data cast to PerfData and a position
 * in that path's command list. The toolbar combo box either runs typed text through CoreCommands
 * or jumps to a history entry. Closing the form holds FormUpdateLock from FormClosing to
 * FormClosed, then moves it into FormUpdateLock_PostClose.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Security.Policy;
using System.Runtime.InteropServices;
using System.IO;
using System.Dynamic;
using PerfConsole.Data;
using static PerfConsole.Data.PerfData;
using PerfConsole.Data.Output;
using PerfConsole.Shared;
using System.Collections.Generic;

namespace PerfConsole
{
    public class SimpleWebForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The browser's own context menu is turned off, so right-clicks show wbContextMenuStrip,
        /// which is filled per link in wbContextMenuStrip_Opening.
        /// </summary>
        private System.Windows.Forms.WebBrowser wb1;
        private System.Windows.Forms.ToolStrip ts1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripButton butExecute;
        private System.Windows.Forms.ToolStripButton butSave;
        private System.Windows.Forms.ToolStripButton butBack;
        private System.Windows.Forms.ToolStripButton butForeward;
        /// <summary>
        /// Used both as the command input line and, when dropped down, as the history list of
        /// commandStack.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox toolStripComboBox1;
        private System.Windows.Forms.ContextMenuStrip wbContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem somethingToDoToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components is disposed only on an explicit Dispose, not when called from a
            // finalizer.
            if( disposing ) 
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimpleWebForm));
            this.wb1 = new System.Windows.Forms.WebBrowser();
            this.wbContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.somethingToDoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ts1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.butSave = new System.Windows.Forms.ToolStripButton();
            this.butForeward = new System.Windows.Forms.ToolStripButton();
            this.butBack = new System.Windows.Forms.ToolStripButton();
            this.toolStripComboBox1 = new System.Windows.Forms.ToolStripComboBox();
            this.butExecute = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.wbContextMenuStrip.SuspendLayout();
            this.ts1.SuspendLayout();
            this.SuspendLayout();
            // 
            // wb1
            // 
            this.wb1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.wb1.ContextMenuStrip = this.wbContextMenuStrip;
            this.wb1.IsWebBrowserContextMenuEnabled = false;
            this.wb1.Location = new System.Drawing.Point(0, 28);
            this.wb1.MinimumSize = new System.Drawing.Size(20, 20);
            this.wb1.Name = "wb1";
            this.wb1.Size = new System.Drawing.Size(782, 490);
            this.wb1.TabIndex = 0;
            this.wb1.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.wb1_Navigating);
            this.wb1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.wb1_PreviewKeyDown);
            this.wb1.NewWindow += new System.ComponentModel.CancelEventHandler(this.wb1_NewWindow);
            // 
            // wbContextMenuStrip
            // 
            this.wbContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.somethingToDoToolStripMenuItem});
            this.wbContextMenuStrip.Name = "wbContextMenuStrip";
            this.wbContextMenuStrip.ShowImageMargin = false;
            this.wbContextMenuStrip.ShowItemToolTips = false;
            this.wbContextMenuStrip.Size = new System.Drawing.Size(127, 26);
            this.wbContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.wbContextMenuStrip_Opening);
            this.wbContextMenuStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.wbContextMenuStrip_ItemClicked);
            // 
            // somethingToDoToolStripMenuItem
            // 
            this.somethingToDoToolStripMenuItem.Name = "somethingToDoToolStripMenuItem";
            this.somethingToDoToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
            this.somethingToDoToolStripMenuItem.Text = "something to do";
            // 
            // ts1
            // 
            this.ts1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.ts1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.toolStripButton1,
            this.butSave,
            this.butForeward,
            this.butBack,
            this.toolStripComboBox1,
            this.butExecute,
            this.toolStripButton2});
            this.ts1.Location = new System.Drawing.Point(0, 0);
            this.ts1.Name = "ts1";
            this.ts1.Size = new System.Drawing.Size(782, 25);
            this.ts1.TabIndex = 1;
            this.ts1.Text = "toolStrip1";
            this.ts1.Resize += new System.EventHandler(this.ts1_Resize);
            this.ts1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ts1_MouseDown);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripLabel1.Size = new System.Drawing.Size(58, 22);
            this.toolStripLabel1.Text = "Command:";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton1.Text = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // butSave
            // 
            this.butSave.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.butSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.butSave.Image = ((System.Drawing.Image)(resources.GetObject("butSave.Image")));
            this.butSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.butSave.Name = "butSave";
            this.butSave.Size = new System.Drawing.Size(23, 22);
            this.butSave.Text = "Save Html";
            this.butSave.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // butForeward
            // 
            this.butForeward.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.butForeward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.butForeward.Enabled = false;
            this.butForeward.Image = ((System.Drawing.Image)(resources.GetObject("butForeward.Image")));
            this.butForeward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.butForeward.Name = "butForeward";
            this.butForeward.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.butForeward.Size = new System.Drawing.Size(23, 22);
            this.butForeward.Text = "Forward";
            this.butForeward.ToolTipText = "Forward (Ctrl+Right)";
            this.butForeward.Click += new System.EventHandler(this.toolStripButton4_Click);
            // 
            // butBack
            // 
            this.butBack.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.butBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.butBack.Enabled = false;
            this.butBack.Image = ((System.Drawing.Image)(resources.GetObject("butBack.Image")));
            this.butBack.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.butBack.Name = "butBack";
            this.butBack.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.butBack.Size = new System.Drawing.Size(23, 22);
            this.butBack.Text = "Back";
            this.butBack.ToolTipText = "Back (Ctrl+Left)";
            this.butBack.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // toolStripComboBox1
            // 
            this.toolStripComboBox1.AutoSize = false;
            this.toolStripComboBox1.DropDownWidth = 600;
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            this.toolStripComboBox1.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripComboBox1.Size = new System.Drawing.Size(450, 21);
            this.toolStripComboBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toolStripComboBox1_KeyDown);
            this.toolStripComboBox1.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBox1_SelectedIndexChanged);
            this.toolStripComboBox1.DropDown += new System.EventHandler(this.toolStripComboBox1_DropDown);
            // 
            // butExecute
            // 
            this.butExecute.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.butExecute.Image = ((System.Drawing.Image)(resources.GetObject("butExecute.Image")));
            this.butExecute.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.butExecute.Name = "butExecute";
            this.butExecute.Size = new System.Drawing.Size(50, 22);
            this.butExecute.Text = "Execute";
            this.butExecute.Click += new System.EventHandler(this.toolStripButton1_Click_1);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(79, 22);
            this.toolStripButton2.Text = "Clone Window";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click_1);
            // 
            // SimpleWebForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(782, 518);
            this.Controls.Add(this.wb1);
            this.Controls.Add(this.ts1);
            this.Name = "SimpleWebForm";
            this.Text = "SimpleWebForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SimpleWebForm_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SimpleWebForm_FormClosing);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SimpleWebForm_MouseDown);
            this.wbContextMenuStrip.ResumeLayout(false);
            this.ts1.ResumeLayout(false);
            this.ts1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        //Use this as a way to stop multiple threads from updating the form - we want to submit the click, and
        //then have the href link kill all the other threads (so that pressing abort stops lots of stuff all clicking at once)
        //by checking for abort inside the FormUpdateLock, and throwing an exception otherwise
        public volatile Object FormUpdateLock = new Object();
        //This is a Lock used to make sure that after the form has closed, we don't try to access the FormUpdateLock
        //It is also used to signal that the form is closed
        public volatile Object FormUpdateLock_PostClose;

        
        /// <summary>
        /// Title and command text used for the first render in OnLoad.
        /// </summary>
        String name;
        /// <summary>
        /// Result now on screen; command handlers cast it to PerfData, so a non-PerfData result
        /// fails there.
        /// </summary>
        IHtmlPrintable data;
        /// <summary>
        /// Rebuilt on every render, so link paths resolve only against the page now shown.
        /// </summary>
        FormCommandCollection commands;


        //We need to remember what commands executed this window
        public delegate void SetHtmlDelegate(String name, IHtmlPrintable newData, Boolean newCommand);
        /// <summary>
        /// History of rendered results; the code treats position 0 as the entry pushed last.
        /// </summary>
        private SimpleStack<IHtmlPrintable> commandStack = new SimpleStack<IHtmlPrintable>();
        /// <summary>
        /// Number of steps back from the newest entry that the view now is; 0 means the newest
        /// entry is shown.
        /// </summary>
        private int stackPos = 0;

        /// <summary>
        /// Only stores the data; rendering waits for OnLoad, once the browser control exists on a
        /// loaded form.
        /// </summary>
        public SimpleWebForm(String name, IHtmlPrintable newData) : base()
        {
            InitializeComponent();

            data = newData;
            this.name = name;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // newCommand is true, so the first result becomes the only history entry.
            RenderHtml(name, data, true);
        }

        //Call with the FormUpdateLock
        public void UpdateCommandStackWindow()
        {
            // Example: with 3 entries and stackPos 0, Back is enabled and Forward disabled; at
            // stackPos 2, Back is disabled and Forward enabled.
            if (stackPos < commandStack.Count -1)
                butBack.Enabled = true;
            else
                butBack.Enabled = false;

            if (stackPos > 0)
                butForeward.Enabled = true;
            else
                butForeward.Enabled = false;
        }

      
        //Call with the FormUpdateLock
        //We can now store multiple commands
        int oldSelectIndex;
        /// <summary>
        /// Hotkeys of the page now shown, searched in wb1_PreviewKeyDown.
        /// </summary>
        List<FormCommandCollection.HotKey> hotKeys;
        /// <summary>
        /// One flag per letter, indexed by its offset from 'A', so keys that no command uses are
        /// rejected before the list is searched.
        /// </summary>
        bool[] haveHotKey = new bool[26];
        public void RenderHtml(String command, IHtmlPrintable newData, bool newCommand)
        {
            this.Text = command;
            data = newData;
            StringList ret = new StringList();
            ret.Add("<html><body"+CmdStart.Style+">");
            try
            {
                // A new collection per render, so GetHtmlWithCommands registers only the links of
                // this page.
                commands = new FormCommandCollection();
                ret.Add(data.GetHtmlWithCommands(commands));
                List<FormCommandCollection.HotKey> hklist = commands.GetHotKeys();
                // Reset so that letters from the previous page no longer match.
                haveHotKey = new bool[26];
                foreach (FormCommandCollection.HotKey hk in hklist)
                {
                    // Keys.A to Keys.Z have the same numbers as 'A' to 'Z', so a letter key maps
                    // to 0 to 25; any other key gives an out-of-range index, which the catch below
                    // turns into an error page.
                    haveHotKey[(int)hk.key - 'A'] = true;
                }
                hotKeys = hklist;
            }
            catch (Exception e)
            {
                ERROR.WRITE("Error rendering html for form: " + e.Message);
                ERROR.WRITE(e.ToString());
                // The closing tags are still added after this, so the browser always gets a
                // complete document, with the error text in place of the content.
                ret.Add("Something went wrong: " + e.Message);
            }
            ret.Add("</body></html>");
            toolStripComboBox1.Text = command;
            wb1.DocumentText = ret.ToString();
            // A new command drops the entries newer than the current view before pushing. Example:
            // 4 entries at stackPos 2 pop two to leave 2, then the push gives 3 with stackPos 0.
            if (newCommand)
            {
                while (stackPos > 0)
                {
                    commandStack.Pop();
                    stackPos--;
                }
                commandStack.Push(data);
                stackPos = 0;
            }
            UpdateCommandStackWindow();

            wb1.Select(); //In case this is a new window we'll want it to have focus; in the case this is an update then the window will already be selected
        }



        /// <summary>
        /// Moves one step toward newer entries; does nothing at the newest.
        /// </summary>
        private void GoForeward()
        {
            if (stackPos > 0)
            {
                this.GoPos(--stackPos);
            }
        }



        /// <summary>
        /// Moves one step toward older entries; does nothing at the oldest.
        /// </summary>
        private void GoBack()
        {
            if (stackPos + 1 < commandStack.Count)
            {
                GoPos(++stackPos);
            }
        }

        private void GoPos(int pos)
        {
                IHtmlPrintable o = commandStack.Peek(pos);
                // newCommand is false, so moving through history never changes the stack itself.
                this.RenderHtml(o.Commands.ToString(), o, false); //This sets the commandstring
                UpdateCommandStackWindow();
        }


        /// <summary>
        /// Splits the URL at its first colon. Example: "command:foo" gives prefix "command" and
        /// path "foo"; the prefix is lower-cased, so "COMMAND:foo" matches as well.
        /// </summary>
        private void wb1_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            
            String navigatingTo = e.Url.ToString();
            String prefix = navigatingTo.ToLower();
            int colon = prefix.IndexOf(":");
            if (colon != -1)
            {
                prefix = prefix.Substring(0, colon); //trim to just the 'command:' part
                if (navigatingTo.Length > colon + 1)
                {
                    navigatingTo = navigatingTo.Substring(colon + 1);
                }
                else
                {
                    navigatingTo = "";
                }
            }

            // Only command links are cancelled and run; other URLs load as usual. A plain link
            // click runs position 0 of the path's command list.
            if (prefix == "command")
            {
                e.Cancel = true;
                String simpleCommand = navigatingTo;
                commands[simpleCommand].ExecuteCommand(this, (PerfData)data, 0);
            }
            return;
        }

        private void toolStripButton1_Click_1(object sender, EventArgs e)
        {
            // Runs the typed text as a command sequence with this form as the target.
            CoreCommands.ExecuteCommandSequenceToForm(this, toolStripComboBox1.Text, true);
        }

        /// <summary>
        /// Saves the page as built by GetHtml rather than GetHtmlWithCommands, so the commands
        /// collection of the window is left as it is.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.AddExtension = true;
            saveFileDialog.CreatePrompt = false;
            saveFileDialog.DefaultExt = "html";
            saveFileDialog.Filter = "HTML File|*.html";
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.ShowDialog();
            // An empty FileName means the dialog was cancelled.
            if (saveFileDialog.FileName != "")
            {
                StringList ret = new StringList();
                ret.Add("<html><body"+CmdStart.Style+">");
                try
                {
                    ret.Add(data.GetHtml());
                }
                catch (Exception ex)
                {
                    ERROR.WRITE("Error rendering html for form: " + ex.Message);
                    ERROR.WRITE(ex.ToString());
                    ret.Add("Something went wrong: " + ex.Message);

                }
                ret.Add("</body></html>");
                try
                {
                    // FileMode.Create replaces an existing file; the dialog has already asked
                    // before overwriting.
                    using (TextWriter stm = new StreamWriter(new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.Write)))
                    {
                        stm.Write(ret.ToString());
                    }
                }
                catch (IOException ex)
                {
                    // Only IOException is caught and reported here.
                    ERROR.FORM_WRITE("IO Exception, message=" + Environment.NewLine + ex.Message);
                }
            }
        }

        private void wb1_NewWindow(object sender, CancelEventArgs e)
        {
            WebBrowser wb = (WebBrowser)sender;
            MESSAGE.WRITE("URL=" + wb.Url.ToString());
            
                // Every request for a new window is cancelled, so links never open outside this
                // form.
                e.Cancel = true;
        }
       
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            GoBack();
        }

        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            GoForeward();
        }

        private void toolStripComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting SelectedIndex in the DropDown handler raises this event too; when the index
            // equals oldSelectIndex nothing is rendered.
            if (oldSelectIndex != toolStripComboBox1.SelectedIndex)
            {
                oldSelectIndex = toolStripComboBox1.SelectedIndex;
                // Item index equals stack position because the DropDown handler adds items in
                // stack order.
                GoPos(stackPos = oldSelectIndex);
            }
        }

        private void toolStripComboBox1_DropDown(object sender, EventArgs e)
        {
            // Rebuilt on each opening so the list matches the history; Begin/EndUpdate hold
            // painting until all items are added.
            toolStripComboBox1.BeginUpdate();
            toolStripComboBox1.Items.Clear();
            for (int i = 0; i < commandStack.Count; i++)
            {
                toolStripComboBox1.Items.Add(commandStack.Peek(i).Commands);
            }
            toolStripComboBox1.SelectedIndex = stackPos;
            toolStripComboBox1.EndUpdate();
            
        }

        /// <summary>
        /// Enter runs the typed text like the Execute button; Ctrl+Shift+A selects all of it.
        /// </summary>
        private void toolStripComboBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Return)
            {
                CoreCommands.ExecuteCommandSequenceToForm(this, toolStripComboBox1.Text, true);
            }

            if (e.Shift && e.Control && e.KeyCode == Keys.A)
            {
                toolStripComboBox1.SelectAll();
            }
        }

        
        private void ts1_Resize(object sender, EventArgs e)
        {
            // Keeps the combo box at two thirds of the toolbar, e.g. 782 wide gives 521.
            toolStripComboBox1.Width = 2 * ts1.Width / 3;
        }


        private void wbContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            wb1.Focus(); //Selects the webbrowser control. This gives focus to the 'message view' window.
            // StatusText holds the URL of the link under the mouse, so the menu opens only over
            // command links and is cancelled elsewhere.
            if ( wb1.StatusText.StartsWith("command:") )
            {
                String cmdPath = wb1.StatusText.Substring("command:".Length);
                FormCommandCollection.ItemCommandList commandList = commands[cmdPath];

                // Menu items are built once per command list and cached in ExtraData; later
                // openings reuse that array.
                if (commandList.commands.ExtraData == null)
                {
                    ToolStripMenuItem[] tmpMenuItems = new ToolStripMenuItem[commandList.commands.Count];
                    for (int i = 0; i < commandList.commands.Count; i++)
                    {
                        IBaseCommand curComm = commandList.commands[i];
                        String curCommName = curComm.Name;
                        bool curCommHasHotKey = curComm.HasHotKey;
                        ToolStripMenuItem tmpMenuItem = new ToolStripMenuItem(curCommName);
                        if (curCommHasHotKey)
                        {
                            // Alt hotkeys show as Alt+key and all others as Ctrl+key, matching how
                            // wb1_PreviewKeyDown tests the modifiers.
                            if (curComm.HotKey.Alt)
                                tmpMenuItem.ShortcutKeyDisplayString = ("Alt+" + curComm.HotKey.key);
                            else
                                tmpMenuItem.ShortcutKeyDisplayString = ("Ctrl+" + curComm.HotKey.key);
                        }
                        // The path is stored in each item's Name so ItemClicked can find the
                        // command list again.
                        tmpMenuItem.Name = cmdPath;
                        tmpMenuItems[i] = tmpMenuItem;
                    }
                    commandList.commands.ExtraData = tmpMenuItems;
                } else {
                    // A cached list can be reached from a different link, so each item's Name is
                    // set to the current path.
                    foreach (ToolStripMenuItem item in (ToolStripMenuItem[])commandList.commands.ExtraData)
                        item.Name = cmdPath;
                }
                wbContextMenuStrip.Items.Clear();
                wbContextMenuStrip.Items.AddRange(commandList.commands.ExtraData as ToolStripMenuItem[]);
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void toolStripButton1_Click(object sender, EventArgs e) {
            wb1.ShowPrintDialog(); //Print the currently rendered browser page
        }

        private void wbContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            wbContextMenuStrip.Hide();

            // The position is found by matching item text; the first match wins, and 0 is used if
            // none matches.
            String cmdPath = e.ClickedItem.Name;
            String cmdText = e.ClickedItem.Text;
            int index = 0;
            for (int i = 0; i < wbContextMenuStrip.Items.Count; i++)
            {
                if (cmdText.Equals(wbContextMenuStrip.Items[i].Text))
                {
                    index = i;
                    break;
                }
            }
            commands[cmdPath].ExecuteCommand(this, (PerfData)data, index);
        }


        /// <summary>
        /// Example: Ctrl+B gives index 1; if a Ctrl hotkey uses B and the mouse is over a command
        /// link, that command runs at the hotkey's position in the list.
        /// </summary>
        private void wb1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.Alt || e.Control)
            {
                int index = ( (int)e.KeyCode) - ((int)'A');
                if ( (index>=0) && (index < 26) && haveHotKey[index] ) {

                    foreach (FormCommandCollection.HotKey hk in hotKeys)
                    {
                        // Alt hotkeys need Alt held; all other hotkeys need Control held.
                        if ( (e.Alt && hk.Alt || e.Control && !hk.Alt) )
                        {
                            if (e.KeyCode == hk.key)
                            {
                                if (wb1.StatusText.StartsWith("command:")) {
                                    String cmdPath = wb1.StatusText.Substring("command:".Length);
                                     commands[cmdPath].ExecuteCommand(this, (PerfData)data, hk.commandPosition);
                                     // Return skips the Ctrl+Left/Right check below, so a matched
                                     // hotkey does not also move through history.
                                     return;
                                }
                            }
                        }
                    }
                }
            }
            if (e.Control)
            {
                if (e.KeyCode == Keys.Left)
                    GoBack();
                if (e.KeyCode == Keys.Right)
                    GoForeward();
            }
        }

        private void toolStripButton2_Click_1(object sender, EventArgs e)
        {
            // Runs the current history entry's command text again, passing null rather than this
            // form as the target.
            CoreCommands.ExecuteCommandSequenceToForm(null, commandStack.Peek(stackPos).Commands.ToString(), true);
        }

        private void SimpleWebForm_MouseDown(object sender, MouseEventArgs e)
        {
            // The mouse's extra side buttons move back and forward like the toolbar buttons.
            if (e.Button == MouseButtons.XButton1)
                GoBack();
            if (e.Button == MouseButtons.XButton2)
                GoForeward();
        }

        private void SimpleWebForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The lock is held from here until FormClosed, so other threads that take
            // FormUpdateLock wait while the form closes.
            System.Threading.Monitor.Enter(FormUpdateLock);
        }

        private void SimpleWebForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The object is saved before the field is cleared, because Monitor.Exit must be given
            // the same object that was entered; both handlers run on the UI thread, which Monitor
            // requires.
            FormUpdateLock_PostClose = FormUpdateLock;
            FormUpdateLock = null;
            System.Threading.Monitor.Exit(FormUpdateLock_PostClose);
        }

        private void ts1_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {

        }

        
    }
}
