/*
 * Parses and runs text command sequences against PerfData values. LoadCommands fills the static
 * tables first: the public interfaces nested in PerfData, the built-in commands, then any
 * extension DLLs. ParseCommand_CmdLine splits a line into statements on ';'.
 * ExecuteCommandSequence splits each statement into stages on '|', and the PerfData produced by
 * each stage is the input to the next. A stage is a saved temp ('@name'), a tuple ('{...}') or a
 * command name with argument text run through IssueCommand. Sequence execution is serialized by
 * one static lock, which the thread-pool form path also takes.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using PerfConsole;
using PerfConsole.Data;
using PerfConsole.Shared;
using PerfConsole.Commands;
using BuiltIn = PerfConsole.Commands.BuiltIn;

namespace PerfConsole
{
    #region core command related functions
    public abstract class CoreCommands
    {
        /// <summary>
        /// Lookups lowercase the command name before indexing, and the dictionary uses the default
        /// case-sensitive comparer, so entries must be keyed in lower case to be found.
        /// </summary>
        public static Dictionary<string, CommandWrapper> commands = new Dictionary<string, CommandWrapper>();
        /// <summary>
        /// Filled by LoadCommands with each public interface declared directly inside PerfData.
        /// </summary>
        public static List<Type> acceptableCommandInterfaces = new List<Type>();

        /// <summary>
        /// MemberFilter for FindMembers that keeps a nested type only when it is an interface;
        /// objSearch is ignored.
        /// </summary>
        private static bool DelegateToSearchInterfaceCriteria(MemberInfo objMemberInfo, Object objSearch)
        {
            Type m = objMemberInfo as Type;
            if (m.IsInterface)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only FileNotFoundException is caught per DLL, so any other load failure propagates and
        /// the remaining DLLs are not loaded.
        /// </summary>
        internal static void LoadCommands ( string[] externalCommandDlls )
        {
            #region handle the case where the interfaces are buried within another type: be it class or interface

            // DeclaredOnly limits the search to types declared on PerfData itself, not ones
            // inherited from its base types.
            BindingFlags publicOnlyFlagSearch = BindingFlags.DeclaredOnly | BindingFlags.Public;

            MemberInfo[] objMemberInfoInterfaces = typeof ( PerfConsole.Data.PerfData ).FindMembers ( MemberTypes.NestedType, publicOnlyFlagSearch, new MemberFilter ( DelegateToSearchInterfaceCriteria ), null );

            foreach ( MemberInfo member in objMemberInfoInterfaces )
            {
                acceptableCommandInterfaces.Add((Type) member);
            }

            #endregion

            // Built-in commands are registered before any extension DLL is loaded.
            BuiltIn.BuiltIn.AddBuiltInCommands();

            // A null or empty array skips extension loading.
            if ((externalCommandDlls != null) && (externalCommandDlls.Length > 0))
            {
                foreach (string commandDll in externalCommandDlls)
                {
                    try
                    {
                        BuiltIn.Load.Invoke(BuiltIn.Load.LoadType.CommandDll, commandDll);
                    }
                    catch (System.IO.FileNotFoundException e)
                    {
                        // A missing DLL is reported and the loop continues with the next one.
                        ERROR.WRITE("Could not find extension dll : " + commandDll + " to load");
                    }
                }
            }
        }

        // needs to grab it and return it while also clearing the input at the point of this start
        internal static string ResolveSaved(ref PerfData data, ref string input)
        {
            // Drops the leading '@' and lowercases the rest, so "@Last" looks up the temp "last".
            string key = input.Substring(1).ToLower();
            PerfData newData = null;
            try
            {
                // NOTE this should always return a CLONE () the cloned data
                newData = (PerfData) CoreData.temps[key].Clone();

                // need to reset this data's commands
                newData.ResetCommandStack();
            }
            catch (KeyNotFoundException e)
            {
                // On a missing key newData stays null, and that null is what the caller receives.
                ERROR.WRITE( "Temp doesn't currently exist, returning NULL" );
            }
            // The '@' text is consumed here, so callers pass no argument text on.
            input = "";
            // The caller's data is replaced even on failure, so a missing temp also discards the
            // previous stage's result.
            data = newData;
            if (data == null)
                return null;

            // reset the command stack so we don't process any commands in the stack by mistake
            data.ResetCommandStack();

            // The alias "last" is replaced by the profile's ShortName, so a "last" temp holding a
            // Profile named "boot" is recorded and returned as "@boot".
            if ((key == "last") && (newData.GetType() == typeof(Data.Profile)))
                key = ((Data.Profile)newData).ShortName;

            // push the temp as a NEW CLONE as a base onto the command stack
            data.Commands.BaseDataObject = "@" + key;

            // return each resolved command in the sequence to this point
            return "@" + key;
        }

        // This function attempt to find a common base type for all the types in the list
        private static Type FindCommonType(List<PerfData> objects)
        {
            // Precondition: the list is non-empty. ResolveTuple checks this before calling. The
            // candidate starts as the first element's type and climbs its base chain until each
            // later element is that type or derived from it. For example, two types that both
            // derive only from PerfData give PerfData.
            Type rType = objects[0].GetType();

            for ( int i = 1; i < objects.Count; i++ )
            {
                Type nextType = objects[i].GetType();

                while(rType != typeof (object))
                {
                    // Will return if Types are equal or r is a base of current
                    if (nextType == rType || nextType.IsSubclassOf(rType))
                    {
                        break;
                    }
                    rType = rType.BaseType;
                }

                // Once object is reached no narrower common type is possible, so the remaining
                // elements are skipped.
                if(rType == typeof (object))
                {
                    break;
                }
            }

            return rType;
        }

        /// <summary>
        /// ',' separates items. '"' opens a quoted span whose commas are not split on.
        /// </summary>
        private static readonly char[] splittingChars = new char[] { ',', '"' };
        // this needs to be smarter than this but as a fist attempt it work
        private static string[] SplitListCommandSequences(string input)
        {
            // Trace for `a, "x,y", b`: the first ',' yields "a". In the rest, the quote at 1
            // closes at 5, so the search resumes at 6, and the ',' there yields ` "x,y"`. " b" is
            // left with no split character and is taken whole. Items are not trimmed here.
            List<string> list = new List<string>();

            if (input != null && input.Length > 0)
            {
                input = input.Trim();

                int beginningSearchIndex = 0;
                while (input.Length > 0)
                {
                    int indexAt = input.IndexOfAny(splittingChars, beginningSearchIndex);
                    // Resets after each search: a skipped quote moves the start only once, and
                    // after a split the input is shortened, so the search restarts at 0.
                    beginningSearchIndex = 0;

                    if (indexAt == -1)
                    {
                        // NO SPLITTING CHARS OR JUST ONE WE GRAB THE WHOLE INPUT
                        list.Add(input);
                        break;
                    }

                    if (input[indexAt] == '"')
                    {
                        // An unclosed quote makes the whole remaining input one item.
                        beginningSearchIndex = input.IndexOf('"', indexAt + 1);
                        if (beginningSearchIndex == -1)
                        {
                            // NO SPLITTING CHARS OR JUST ONE WE GRAB THE WHOLE INPUT
                            list.Add(input);
                            break;
                        }
                        beginningSearchIndex++;
                    }
                    else
                    {
                        list.Add(input.Substring(0, indexAt));
                        // A trailing comma leaves an empty input, which ends the loop without
                        // adding an empty item.
                        input = input.Substring(indexAt + 1);
                    }
                }
            }

            return list.ToArray();
        }

        private static void ResolveTuple(ref PerfData data, ref string input)
        {
            // The tuple gets a new stack whose top is a list command. Each item's own command
            // stack is added to it, so the tuple records how every element was produced.
            CommandStack stack = new CommandStack();
            stack.PushList ();
            
            input = input.Trim();
            // Assumes the trimmed text starts with '{' and ends with '}', and strips exactly one
            // character from each end.
            input = input.Substring(1, input.Length - 2);

            string[] tuple = SplitListCommandSequences(input);
            // The tuple is consumed here, as a saved result is, so its text is not passed on as
            // command arguments.
            input = "";

            List<PerfData> list = new List<PerfData>();
            for (int i = 0; i < tuple.Length; i++)
            {
                PerfData ndata = null;
                string temptuple = tuple[i].Trim();
                string ntemp = null;

                switch (temptuple[0])
                {
                    case '@':
                        ntemp = ResolveSaved(ref ndata, ref temptuple);
                        if (ndata != null)
                            ndata.Commands.Push(ntemp, null);
                        break;
                    default:
                        // A non-temp item is run as a complete sub-sequence with no input data.
                        // This re-enters the sequence lock on the same thread, which Monitor
                        // allows.
                        ndata = ExecuteCommandSequence(null, temptuple);
                        break;
                }

                // Items that resolve to null are left out of the tuple, so "{@a, @missing}" yields
                // a one-element tuple.
                if (ndata != null)
                {
                    ((CommandStack.ListCommand)stack.Peek()).Add(ndata.Commands);  
                    list.Add(ndata);
                }
            }

            // this should only occur if there was an error
            if (list.Count == 0)
            {
                // The previous data is dropped in every case: the result is either the tuple or
                // null.
                data = null;
                return;
            }

            // Builds PerfDataTuple<T> by reflection, with T the common type, e.g. all Profile
            // items give PerfDataTuple<Profile>. This needs a public parameterless constructor and
            // a type that implements IPerfDataGenericTuple and derives from PerfData.
            Type commonType = FindCommonType(list);
            
            Type tupleType = typeof (PerfDataTuple<>);
            Type[] typeArgs = { commonType };  
            Type generic = tupleType.MakeGenericType ( typeArgs );  
            ConstructorInfo cinfo = generic.GetConstructor( System.Type.EmptyTypes );  
            IPerfDataGenericTuple result = (IPerfDataGenericTuple) cinfo.Invoke ( new object[] { } );

            foreach(PerfData i in list) 
                result.Add(i);

            data = (PerfData) result;
            // Swaps in the list stack built above as the tuple's command history.
            data.ResetCommandStack(stack);
        }

        private static PerfData IssueCommand(PerfData data, string command, string input)
        {
            PerfData newdata = null;
            
            CommandWrapper wrapper = null;
            try
            {
                // A null result from here, whether from an unknown command or an unsupported
                // operation, makes ExecuteCommandSequence stop the sequence. Other exceptions
                // propagate to the caller.
                wrapper = commands[command.ToLower()];
                newdata = wrapper.InvokeCommand(input, data);
            }
            catch ( KeyNotFoundException e )
            {
                ERROR.WRITE( "Unsupported command: " + command );
            }
            catch ( OperationNotSupportedException e )
            {
                // prefer the inner OperationNotSupportedException if there is one,
                // that's the context where it gets thrown
                if (e.InnerException != null && e.InnerException.GetType() == typeof(OperationNotSupportedException))
                    e = ((OperationNotSupportedException) e.InnerException);

                // Reports the command name carried by the exception, then the wrapper's usage
                // text. wrapper is set here because only InvokeCommand, called after a successful
                // lookup, can throw this.
                ERROR.WRITE("Unsupported opertion (" + (e.CommandName) + "): " + e.Message);
                MESSAGE.WRITE( wrapper.Usage );
            }

            return newdata;
        }


        #region "async functions"
        /// <summary>
        /// Shared by ExecuteCommandSequence and DANGEROUS_RelinquishCommandSequenceLock; it
        /// serializes sequence execution across threads.
        /// </summary>
        static object executeCommandSequenceLock = new object();

        /// <summary>
        /// Used in a using block by code running under ExecuteCommandSequence: construction
        /// releases the sequence lock and Dispose takes it back. Monitor.Exit drops only one level
        /// of recursion, so when the lock is held more than once, as under a tuple sub-sequence,
        /// other threads still cannot take it.
        /// </summary>
        public class DANGEROUS_RelinquishCommandSequenceLock : IDisposable
        {
            public DANGEROUS_RelinquishCommandSequenceLock()
            {
                try
                {
                    System.Threading.Monitor.Exit(executeCommandSequenceLock);
                }
                catch (System.Threading.SynchronizationLockException slex)
                {
                    ERROR.WRITE("We are not currently holding the execute command sequence lock, check callstack, this indicates that we managed to get into here without being under ExecuteCommandSequence or we are using the DANGEROUS_* functions incorrectly.");
                    ERROR.WRITE(slex.ToString());
                }
            }


            public void Dispose()
            {
                try
                {
                    // Blocks until the lock is free again and must run on the thread that created
                    // the object.
                    System.Threading.Monitor.Enter(executeCommandSequenceLock);
                }
                catch (System.Threading.SynchronizationLockException slex)
                {
                    ERROR.WRITE("We are not currently holding the execute command sequence lock, check callstack, this indicates that we managed to get into here without being under ExecuteCommandSequence or we are using the DANGEROUS_* functions incorrectly.");
                    ERROR.WRITE(slex.ToString());
                }

            }
        }

        // this class exists for the async call functions only
        private class CommandSequenceToForm
        {
            /// <summary>
            /// A null form means a new form is launched for the result. Otherwise it must be a
            /// SimpleWebForm.
            /// </summary>
            public object form;
            public string commandSequence;
            public bool newCommand;

            public CommandSequenceToForm(object f, string cs, bool nc)
            {
                this.form = f;
                this.commandSequence = cs;
                this.newCommand = nc;
            }
        }

        /// <summary>
        /// Returns at once; the sequence runs later on a pool thread under the sequence lock.
        /// </summary>
        internal static void ExecuteCommandSequenceToForm(object form, string commandSequence, bool newCommand)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(ExecuteCommandSequenceToFormThreadProc, new CommandSequenceToForm(form, commandSequence, newCommand));
        }

        /// <summary>
        /// The lock order here is the form's update lock first, then the sequence lock taken inside
        /// ExecuteCommandSequence.
        /// </summary>
        private static void ExecuteCommandSequenceToFormThreadProc(object obj)
        {
            try
            {
                CommandSequenceToForm rule = (CommandSequenceToForm)obj;

                SimpleWebForm form = rule.form as SimpleWebForm;

                if (rule.form == null)
                {
                    // need to create our own form
                    BuiltIn.LaunchForm.InvokeNewForm(
                        ExecuteCommandSequence(null, rule.commandSequence));
                }
                else if (form != null)
                {
                    // Waits up to 100000 ms (100 s) and gives up with an error if the lock is not
                    // obtained.
                    if (System.Threading.Monitor.TryEnter(form.FormUpdateLock, 100000))
                    {
                        // A null FormUpdateLock after entry is treated as a closed form, and
                        // FormUpdateLock_PostClose is the object released.
                        if (form.FormUpdateLock == null) // the form was closed underneath us
                        {
                            ERROR.WRITE("the form was closed underneath us");
                            System.Threading.Monitor.Exit(form.FormUpdateLock_PostClose);
                            return;
                        }
                        try
                        {

                            // The sequence is run while the form lock is held, so the form cannot
                            // take another update until this one is written.
                            BuiltIn.LaunchForm.InvokeToForm(
                                form, 
                                ExecuteCommandSequence(null, rule.commandSequence),
                                rule.commandSequence,
                                rule.newCommand);

                        }
                        finally
                        {
                            System.Threading.Monitor.Exit(form.FormUpdateLock);
                        }
                    }
                    else
                    {
                        ERROR.WRITE("Waited 100000 ms trying to get the form update lock. But we couldn't get it.");
                        return;
                    }
                }
                else
                {
                    throw new Exception("SHOULD NOT GET HERE, why did you pass something that wasn't SimpleWeb*?");
                }
            }
            catch (Exception e)
            {
                // The wrong-form-type case also ends here, so every failure becomes an error
                // message instead of escaping the pool thread.
                ERROR.WRITE("ExecuteCommandSequenceToFormThreadProc caught an exception: " + e.Message);
            }
        }
        #endregion

        private static PerfData ExecuteCommandSequence(PerfData data, string commandSequence)
        {
            // this is a multi-threaded programming error at the UI level, don't let these things in deeper in the tool.
            lock (executeCommandSequenceLock)
            {
                // you shouldn't be passing data into these anyway... that may get pulled
                if (data != null)
                {
                    // Works on a clone with a fresh command stack, so the caller's object is not
                    // changed.
                    data = data.Clone();
                    data.ResetCommandStack();
                }

                int splitpoint = 0;
                string end = commandSequence.Trim();

                while (splitpoint != -1)
                {
                    // determine where to split the command sequence to get 
                    // a single sub-command
                    if (end[0] == '{')
                    {
                        int temp = end.IndexOf('}');
                        // With no closing character the search starts from 0.
                        temp = (temp != -1) ? temp : 0;
                        splitpoint = end.IndexOf('|', temp);
                    }
                    else if (end[0] == '"')
                    {
                        int temp = end.IndexOf('"', 1);
                        temp = (temp != -1) ? temp : 0;
                        splitpoint = end.IndexOf('|', temp);
                    }
                    else
                    {
                        // Skips '|' inside quoted spans. Trace for `cmd "a|b" | next`: the '|' at
                        // 6 lies inside the quotes at 4 and 8, so the search restarts at 9 and
                        // finds the '|' at 10. The stage is `cmd "a|b"`.
                        int index = 0;
                        splitpoint = 0;
                        bool testagain = false;

                        int begintest = 0;
                        int begin = 0;

                        do
                        {
                            testagain = false;

                            splitpoint = end.IndexOf('|', begintest);

                            begin = end.IndexOf('\"', begintest);
                            while ((begin != -1) && (splitpoint != -1) && (splitpoint > begin))
                            {
                                index = end.IndexOf('\"', begin + 1);
                                // An unclosed quote accepts the current '|' as the split point.
                                if (index == -1)
                                    break;

                                if (splitpoint < index)
                                {
                                    begintest = index + 1;
                                    testagain = true;
                                    break;
                                }

                                begintest = index + 1;
                                begin = end.IndexOf('\"', begintest);
                            }
                        }
                        while (testagain);
                    }

                    string begin_sequence;
                    // No '|' left means this is the last stage; splitpoint of -1 ends the loop
                    // after it runs.
                    if (splitpoint == -1)
                    {
                        begin_sequence = end.Trim();
                    }
                    else
                    {
                        begin_sequence = end.Substring(0, splitpoint).Trim();
                        end = end.Substring(splitpoint + 1);
                    }

                    // process delimiters until you find a command that's being requested
                    string ntemp = null;
                    switch (begin_sequence[0])
                    {
                        // A temp stage replaces the previous result with a clone of the temp. A
                        // missing temp ends the whole sequence with null.
                        case '@':
                            ntemp = ResolveSaved(ref data, ref begin_sequence);
                            if (data == null)
                                return null;
                            data.Commands.Push(ntemp, null);
                            break;
                        case '{':
                            // A tuple stage also replaces the previous result, and it may leave
                            // null for the next stage.
                            ResolveTuple(ref data, ref begin_sequence);
                            break;
                        default:
                            // ok lets find the command parsing stuff and filter out everything else that costs speed
                            string command;
                            string commandData;

                            // The command name runs up to the first space, and the rest is
                            // argument text.
                            int findit = begin_sequence.IndexOf(' ');
                            if (findit == -1)
                            {
                                command = begin_sequence;
                                commandData = "";
                            }
                            else
                            {
                                command = begin_sequence.Substring(0, findit).Trim();
                                commandData = begin_sequence.Substring(findit + 1).Trim();
                            }

                            if (commandData != null && commandData.Length > 0)
                            {
                                // An argument starting with '@' or '{' becomes the command's input
                                // data and leaves no argument text. For example, "top @last" runs
                                // top on a clone of the temp "last".
                                switch (commandData[0])
                                {
                                    case '@':
                                        ntemp = ResolveSaved(ref data, ref commandData);
                                        break;
                                    case '{':
                                        ResolveTuple(ref data, ref commandData);
                                        break;
                                }
                            }

                            // if we get a false result back then we abort this parsing immediately.
                            data = IssueCommand(data, command, commandData); /* a little messy on the args list in here but it works */
                            if (data == null)
                            {
                                // A null from the last stage just ends the loop. A null
                                // mid-sequence prints the unrun tail in red. For "a | b | c"
                                // failing at b, end is " c", so "a | b |" is plain and " c" is
                                // red.
                                if (splitpoint == -1)
                                    break;
                                
                                MESSAGE.WRITE("Aborting command execution early because command ('" + command + "') returned null");
                                ColoredText prefix = new ColoredText();
                                prefix.Push(commandSequence.Substring(0, commandSequence.Length - end.Length));
                                prefix.Push(commandSequence.Substring(commandSequence.Length - end.Length), ColorHolder.Color.Red);
                                MESSAGE.WRITE(prefix);
                                return data;
                            }

                            if (ntemp != null)
                                data.Commands.Peek().SetHasSpecialData(ntemp);
                            break;
                    }
                }

                return data;
            }
        }


        internal static void ParseCommand_CmdLine ( string inputLine )
        {
            if ( inputLine == null || inputLine == "" )
                return;

            string parseline = inputLine;
            string next = null;
            
            // record the positions of the " symbols
            int index1 = parseline.IndexOf('"');
            int index2 = parseline.IndexOf(';');
            // Only the first quoted span is checked. For `x "a;b"; y` the quote at 2 closes at 6,
            // which is past the ';' at 4, so the split moves to the ';' at 7. An unclosed quote
            // falls back to the first ';'.
            if (index1 != -1 && index2 != -1 && index1 < index2)
            {
                // need to make sure the ; command delimiter comes after the entire string
                int index3 = parseline.IndexOf('"', index1 + 1);
                if (index3 == -1 || index3 >= index2)
                {
                    index2 = parseline.IndexOf(';', index3 + 1); // we're checking for a command delimiter
                }
            }

            if ( index2 != -1 ) // support for multiple commands on one line
            {
                next = parseline.Substring ( index2 + 1 );
                parseline = parseline.Substring ( 0, index2 ).Trim (); /* trim start/end whitespaces just in case */
            }

            PerfData data = ExecuteCommandSequence ( null, parseline );

            if (data != null)
            {
                // The setting chooses between showing the result in a form and printing it to the
                // console.
                if (Settings.PublicSettings.WinFormOutput)
                {
                    BuiltIn.LaunchForm.Invoke(data);
                }
                else
                {
                    BuiltIn.Print.Invoke(data); /* this could return false which is painful but it does leave new line instead of old prompt so that works well */
                }
            }
            else
            {
                // A failed statement prints an empty line instead of a result.
                Output.WriteLine();
            }

            if ( next != null )
            {
                // Each ';' adds one recursion level, and the statements run in order.
                ParseCommand_CmdLine ( next );
            }
        }
    }
    #endregion
}
