/*
 * A named command, optionally bound to a hot key, that runs against a form, profile data and an
 * item.
 */
using System;

using PerfConsole.Data;

namespace PerfConsole.Data.Output
{
    public interface IBaseCommand
    {
        String Name { get; }
        bool HasHotKey { get; }
        FormCommandCollection.HotKey HotKey { get; }

        void ExecuteCommand(object form, PerfData data, object item);
    }
}
