/*
 * Declares the contracts for profile data sets (cloning, naming, printing, command stack) and for
 * positional collections of them, plus flags naming the kinds of data a set holds.
 */
using System;
using PerfConsole.Data.Types;
using PerfConsole.IO;
using PerfConsole.Shared;
using PerfConsole.Data.Output;

namespace PerfConsole.Data
{
    #region Base DataCollection Interfaces

    public interface IPerfData
    {
        PerfData Clone();
        PerfData CloneEmpty();
        CommandStack Commands { get; set; }
        void ResetCommandStack();
        void ResetCommandStack(CommandStack cs);


        string Name { get; set; }
        StringList Print();
    }

    
    public interface IPerfDataGenericTuple
    {
        void Add(PerfData item);
        int Count { get; }
        PerfData GetItem(int pos);
    }

    #endregion


    #region Enums
    
    /// <summary>
    /// Each value is a distinct power of two, so kinds combine with bitwise OR and None (0) means
    /// no kind; for example FunctionSummary | CallTree is 5.
    /// </summary>
    [Flags]
    public enum PerfDataType
    {
        None                = 0,
        FunctionSummary     = 1,
        CallerCallee        = 2,
        CallTree            = 4,
        ModuleSummary       = 8,
        ThreadSummary       = 16,
        Info				= 32
    }

    #endregion
}
