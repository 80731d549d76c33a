/*
 * Exception for an operation that a command cannot carry out, with an optional name of the command
 * involved.
 */
using System;

namespace PerfConsole.Commands
{
    public class OperationNotSupportedException : Exception
    {
        private string name = "unnamed operation";

        public string CommandName { get { return name; } }

        public OperationNotSupportedException() : base() { }
        public OperationNotSupportedException(string msg) : base(msg) { }
        public OperationNotSupportedException(string msg, Exception inner) : base(msg, inner) { }

        /// <summary>
        /// Only this overload sets CommandName; every other constructor keeps "unnamed operation".
        /// </summary>
        public OperationNotSupportedException(string name, string message) : base(message) { this.name = name; }
    }
}
