/*
 * Marker attribute with no data; it sets no AttributeUsage, so the default targets apply.
 */
using System;

namespace PerfConsole.Commands
{
    public class PerfConsoleCustomCommandAttribute : Attribute
    {
    }
}
