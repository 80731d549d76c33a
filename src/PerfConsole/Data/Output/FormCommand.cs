using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using PerfConsole.Data.Types;

namespace PerfConsole.Data.Output
{
    /// <summary>
    /// Used to create commands that execute via CmdStart.
    /// </summary>
    public class FormCommand<T> : IBaseCommand
    {
        #region private class Replacement
        /// <summary>
        /// Pairs a placeholder token in the command text with a delegate that produces its value
        /// for the current data and item.
        /// </summary>
        protected class Replacement
        {
            //the result of the command may be looking at the data, or taking into account data, or whatever.
            private event GetReplacementText DoReplace;
            private string replacementText;

            public string ReplaceText { get { return replacementText; } }
            public string ReplaceWith(PerfData data, T item)
            {
                // The delegate's result is converted with ToString, so it must not return null.
                // Having no handler would also throw.
                return DoReplace(data, item).ToString();
            }

            public Replacement(string replacementText, GetReplacementText replacementDelegate)
            {
                this.replacementText = replacementText;
                this.DoReplace += replacementDelegate;
            }
        }
        #endregion

        #region public delegate definition
        /// <summary>
        /// Gets the replacement text.
        /// </summary>
        public delegate object GetReplacementText(PerfData dataObject, T item);
        #endregion

        private string name;
        private string commandText;
        private List<Replacement> replacements;
        private bool hasHotKey;
        private bool alt;
        private Keys key;

        #region public properties

        /// <summary>
        /// Gets a value indicating whether this instance has hot key.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has hot key; otherwise, <c>false</c>.
        /// </value>
        public bool HasHotKey
        {
            get { return hasHotKey; }
        }

        /// <summary>
        /// Gets the HotKey.
        /// </summary>
        /// <value>The hot key.</value>
        public FormCommandCollection.HotKey HotKey
        {
            get { return new FormCommandCollection.HotKey() {Alt = alt, key = key, functionName = name }; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return name; }
        }
        #endregion

        #region public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FormCommand"/> class.
        /// </summary>
        /// <param name="Name">The name to put on the form as the command.</param>
        /// <param name="commandText">The command text to emulate.</param>
        public FormCommand(string name, string commandText)
        {
            this.name = name;
            this.commandText = commandText;
            hasHotKey = false;

            replacements = new List<Replacement>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormCommand"/> class.
        /// </summary>
        /// <param name="Name">The name to put on the form as the command.</param>
        /// <param name="commandText">The command text to emulate.</param>
        /// <param name="hotKey">The key to bind to this command.</param>
        /// <param name="alt">if set to <c>true</c> [alt].</param>
        public FormCommand(string name, string commandText, Keys hotKey, bool alt)
        {
            this.name = name;
            this.commandText = commandText;

            hasHotKey = true;
            this.alt = alt;
            this.key = hotKey;

            replacements = new List<Replacement>();
        }
        #endregion

        #region public methods

        /// <summary>
        /// Adds the replacement.
        /// </summary>
        /// <param name="replacementText">The replacement text.</param>
        /// <param name="replacementDelegate">The replacement delegate.</param>
        public virtual void AddReplacement(string replacementText, GetReplacementText replacementDelegate)
        {
            replacements.Add(new Replacement(replacementText, replacementDelegate));
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Gets the command as string. Handles making all the replacements.
        /// </summary>
        /// <returns></returns>
        protected virtual string GetCommandAsString(PerfData data, T item)
        {
            string s = commandText;

            // Replacements are applied in the order they were added, each to the output of the
            // previous one. A replacement value that contains a later token gets replaced again.
            foreach (Replacement r in replacements)
                s = s.Replace(r.ReplaceText, r.ReplaceWith(data, item));

            return s;
        }
        #endregion

        #region IBaseCommand Members

        public virtual void ExecuteCommand(object form, PerfData data, object item)
        {
            // item must be a T, or null when T is a reference type. Anything else throws
            // InvalidCastException.
            ExecuteCommand(form, data, (T)item);
        }

        public virtual void ExecuteCommand(object form, PerfData data, T item)
        {
            CoreCommands.ExecuteCommandSequenceToForm(form, GetCommandAsString(data, item), true);
        }

        #endregion
    }

    /// <summary>
    /// Used to create a command that executes in another thread. Good for data intensive or long running operations.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class LongRunningCommand<T> : FormCommand<T>
    {
        #region protected class ExecuteCommandThreadArgs
        protected class ExecuteCommandThreadArgs
        {
            public object form;
            public PerfData data;
            public T item;
        }
        #endregion

        #region private methods
        /// <summary>
        /// The WaitCallback wrapping the ExecuteCommandThreadProc.
        /// </summary>
        /// <param name="state"></param>
        protected abstract void ExecuteCommandThreadProc(object state);
        #endregion
        #region public constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LongRunningCommand"/> class.
        /// </summary>
        /// <param name="name">The name to put on the form as the command.</param>
        /// <param name="commandText">The command text to emulate.</param>
        public LongRunningCommand(string name, string commandText)
            : base(name, commandText)
        {


        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LongRunningCommand"/> class.
        /// </summary>
        /// <param name="name">The name to put on the form as the command.</param>
        /// <param name="commandText">The command text to emulate.</param>
        /// <param name="hotKey">The key to bind to this command.</param>
        /// <param name="alt">if set to <c>true</c> [alt].</param>
        public LongRunningCommand(string name, string commandText, Keys key, bool alt)
            : base(name, commandText, key, alt)
        {


        }
        #endregion
        /// <summary>
        /// Executes the command. Note that this will return before it is finished!
        /// </summary>
        /// <param name="form">The form.</param>
        /// <param name="data">The data.</param>
        public sealed override void ExecuteCommand(object form, PerfData data, T item)
        {
            ExecuteCommandThreadArgs ctArgs = new ExecuteCommandThreadArgs();
            ctArgs.form = form;
            ctArgs.data = data;
            ctArgs.item = item;

            // On an STA thread, usually the Windows Forms UI thread, the work is queued to the
            // thread pool so the form does not block. On any other thread it runs inline and
            // finishes before this returns.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(ExecuteCommandThreadProc), ctArgs);
            }
            else
            {
                ExecuteCommandThreadProc(ctArgs);
            }

        }

        /// <summary>
        /// Sealed so that subclasses cannot bypass the threading choice in the typed overload.
        /// </summary>
        public sealed override void ExecuteCommand(object form, PerfData data, object item)
        {
            ExecuteCommand(form, data, (T)item);
        }
    }

    /// <summary>
    /// Used to execute a source command
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SourceCommand<T> : LongRunningCommand<T>
        where T : IFunctionEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceCommand"/> class.
        /// </summary>
        /// <param name="name">The name to put on the form as the command.</param>
        public SourceCommand(string name)
            : base(name, "")
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceCommand"/> class.
        /// </summary>
        /// <param name="name">The name to put on the form as the command.</param>
        /// <param name="key">The key to bind to this command.</param>
        /// <param name="alt">if set to <c>true</c> [alt].</param>
        public SourceCommand(string name, Keys key, bool alt)
            : base(name, "", key, alt)
        {

        }

        /// <summary>
        /// The WaitCallback wrapping the ExecuteCommandThreadProc.
        /// </summary>
        /// <param name="state"></param>
        protected override void ExecuteCommandThreadProc(object state)
        {
            // This may run on a pool thread with no caller to catch exceptions, so every failure
            // is reported to the form instead of being thrown.
            try
            {
                ExecuteCommandThreadArgs args = (ExecuteCommandThreadArgs)state;

                string editor = CmdStart.Configuration.Editor;
                string editorArgs = CmdStart.Configuration.EditorArguments;

                if (args.item.Filename == "")
                {
                    ERROR.FORM_WRITE("No file specified for function: " + args.item.Name);
                    return;
                }

                string fileName = PerfConsole.Shared.FileFinder.FindFile(args.item.Filename, CmdStart.Configuration.SourcePaths);

                // An empty result means the file was not found under any of the configured source
                // paths.
                if (fileName == "")
                {
                    ERROR.FORM_WRITE("File not found for function: " + args.item.Name + ", filename: " + args.item.Filename);
                    return;
                }

                // %line is replaced before %file, so a "%file" inside the line text is never
                // created. A path that itself contains "%line" is left as it is.
                editorArgs = editorArgs.Replace("%line", args.item.LineNumber.ToString()).Replace("%file", fileName);
                System.Diagnostics.Process.Start(editor, editorArgs);
            }
            catch (Exception ex)
            {
                ERROR.FORM_WRITE("Source command failed to execute with an exception: " + ex.Message);
            }
        }
    }
}
