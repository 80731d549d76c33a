/*
 * Records the chain of commands that produced a view, as a stack of named commands with their
 * arguments, so the chain can be printed, searched, edited and copied. Commands are pushed as they
 * are applied, and position 0 always means the most recent one. A leading PerfData argument is
 * replaced by null. ListCommand nests whole CommandStacks for list elements and clones them
 * deeply, while plain commands share their argument arrays when cloned.
 */
using System;
using System.Collections.Generic;
using PerfConsole;
using Contracts = PerfConsole.Data;

namespace PerfConsole.Shared
{
    public class CommandStack : ICloneable
    {
        public class Command : ICloneable
        {
            protected string name;
            public string Name { get { return name; } }

            /// <summary>
            /// Null when the command was built with no argument array, as ListCommand is.
            /// </summary>
            private object[] arguments;
            public object[] Arguments { get { return arguments; } }

            public object GetArgument( int pos )
            {
                return arguments[pos];
            }

            /// <summary>
            /// Appends a space and the given text to the name, so Find must afterwards be given the
            /// combined name: "sort" becomes "sort special".
            /// </summary>
            public void SetHasSpecialData( string name )
            {
                this.name += " " + name;
            }
            
            /// <summary>
            /// Swaps in a new argument array, nulling a leading PerfData by the same rule as the
            /// constructor.
            /// </summary>
            internal void SetArguments (object[] arguments)
            {
                if ( arguments.Length > 0 && arguments[0] is Contracts.PerfData )
                {
                    arguments[0] = null;
                }
                this.arguments = arguments;
            }

            internal Command( string name, object[] arguments )
            {
                this.name = name;

                /// the first argument is the current data of the 
                /// command implementation that cannot be 
                /// substituted by the user
                if (arguments != null 
                    && arguments.Length > 0 && arguments[0] != null && arguments[0] is Contracts.PerfData)
                {
                    arguments[0] = null;
                }

                this.arguments = arguments;
            }

            /// <summary>
            /// Null arguments are skipped and strings are quoted, so name filter with arguments
            /// "main" and 3 prints filter "main" 3 followed by a trailing space.
            /// </summary>
            public override string ToString()
            {
                string retVal = "";

                retVal += name + " ";

                if (arguments != null)
                {
                    for ( int i=0; i<arguments.Length; ++i )
                    {
                        if (arguments[i] != null)
                        {
                            if (arguments[i].GetType() == typeof (string))
                            {
                                retVal += "\"" + arguments[i].ToString() + "\" ";
                            }
                            else
                            {
                                retVal += arguments[i].ToString() + " ";
                            }
                        }
                    }
                }

                return retVal;
            }

            /// <summary>
            /// The copy receives the same arguments array object, not a copy of it.
            /// </summary>
            public virtual object Clone()
            {
                return new Command( name, arguments );
            }
        }

        /// <summary>
        /// Holds one CommandStack per list element; its own argument array is null.
        /// </summary>
        public class ListCommand : Command
        {
            List<CommandStack> elementCommands;

            internal ListCommand()
                : base( "PerfDataList", null )
            {
                elementCommands = new List<CommandStack>();
            }

            public void Add(CommandStack elementCommandStack)
            {
                elementCommands.Add( elementCommandStack );
            }


            /// <summary>
            /// Prints each element stack's text inside braces, separated by ", ", so two elements
            /// give {first, second}.
            /// </summary>
            public override string ToString()
            {
                string retVal = "{";

                for ( int i=0;i<elementCommands.Count;++i)
                {
                    retVal += elementCommands[i].ToString();
                    if ( i < elementCommands.Count-1)
                        retVal += ", ";
                }

                retVal += "}";

                return retVal;
            }

            public override object Clone()
            {
                ListCommand newList = new ListCommand();

                foreach (CommandStack cmdStack in elementCommands)
                {
                    newList.Add( cmdStack.Clone() as CommandStack );
                }

                return newList;
            }
        }
        

        /// <summary>
        /// Only stored and returned through BaseDataObject; Clone carries it over.
        /// </summary>
        string baseObjectName;

        SimpleStack<Command> commands;

        public CommandStack()
        {
            baseObjectName = null;
            commands = new SimpleStack<Command>();
        }

        public void PushList()
        {
            commands.Push( new ListCommand() );
        }

        public void Push(string name, params object[] arguments)
        {
            commands.Push( new Command( name, arguments ) );
        }

        /// <summary>
        /// Removes and returns the most recent command; Peek positions count down from it.
        /// </summary>
        public Command Pop()
        {
            return commands.Pop();
        }

        public Command Peek()
        {
            return commands.Peek();
        }

        public Command Peek( int pos )
        {
            return commands.Peek( pos );
        }

        public int Count { get { return commands.Count; } }

        public string BaseDataObject { get { return baseObjectName; } set { baseObjectName = value; } }


        /// <summary>
        /// returns the index of the command from the top of the stack or -1 of such command does not exist
        /// </summary>
        public int Find(string name)
        {
            for ( int i=0; i<commands.Count; ++i)
            {
                if ( commands.Peek(i).Name == name )
                {
                    return i;
                }
            }


            return -1;
        }

        /// <summary>
        /// pos counts from the top, as Find returns it. A position past the bottom throws
        /// IndexOutOfRangeException from SimpleStack.Peek.
        /// </summary>
        public void ReplaceArguments( int pos, params object[] arguments)
        {
            commands.Peek( pos ).SetArguments( arguments );
        }

        /// <summary>
        /// Prints from the oldest command to the newest, joined by "| ". After Push("sort","calls")
        /// then Push("top",10) the text is sort "calls" | top 10 with a trailing space.
        /// </summary>
        public override string ToString()
        {
            string retVal = "";

            for (int i = Count-1; i >= 0; --i)
            {
                retVal += commands.Peek(i).ToString();
                if ( i > 0 )
                {
                    retVal += "| ";
                }
            }

            return retVal;
        }

        /// <summary>
        /// Pushes copies starting from the bottom, Peek(Count-1), so the clone keeps the same order
        /// and the same Peek positions as the original.
        /// </summary>
        public object Clone()
        {
            CommandStack retVal = new CommandStack();
            retVal.baseObjectName = baseObjectName;
            retVal.commands= new SimpleStack<Command>();

            for (int i = commands.Count - 1; i >= 0; --i)
            {
                retVal.commands.Push(commands.Peek(i).Clone() as Command);
            }

            return retVal;
        }
    }
}
