/*
 * Exception type with no state of its own; each constructor only passes an optional message and
 * inner exception on to Exception.
 */
using System;

namespace PerfConsole.Commands
{
    public class CommandDefinitionUnsupportedException : Exception
    {
        public CommandDefinitionUnsupportedException() {}
        public CommandDefinitionUnsupportedException(string msg) : base(msg) { }
        public CommandDefinitionUnsupportedException(string msg, Exception inner) : base(msg, inner) { }
    }
}
