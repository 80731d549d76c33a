/*
 * Reads a profiler caller/callee CSV report into CallerCalleeData for the VS profiler provider.
 * GetData maps the given name to its _CallerCallee.CSV file, and ReadCallerCallee parses that file
 * into Butterfly entries. The result is then closed and sorted by inclusive percentage, highest
 * first. The reader uses the header's column count to decide between the sampled and instrumented
 * layouts, and picks ten columns by position for that layout. It then walks the rows: each
 * function row starts a new Butterfly, and the caller and callee rows that follow are attached to
 * it.
 */
using System;
using System.IO;

using PerfConsole;
using PerfConsole.Data;
using PerfConsole.Data.Types;

using PerfConsole.IO;

using Shared_PC = PerfConsole.Shared;

using Function = PerfConsole.Data.Types.Function;
using Module = PerfConsole.Data.Types.Module;

namespace PerfConsole.Providers.VSProfiler {
    public class ButterflyList : Provider {

        public PerfData GetData(String filename) {
            filename = Helpers.CorrectName(filename, "_CallerCallee.CSV");

            CallerCalleeData data = ButterflyList.CallerCalleeCSVReader.ReadCallerCallee(filename);
            data.Close();
            // Close is called before Sort, and the object returned by Sort replaces the one the
            // reader built.
            data = (CallerCalleeData)data.Sort(PerfData.SortField.InclusivePercentage, PerfData.SortDirection.Descending);

            return data;
        }

        public PerfDataType GetDataType() {
            return PerfDataType.CallerCallee;
        }

        // Code to parse out CSV files to CallerCalleeData objects. This is only here as VSProfiler specific.
        internal class CallerCalleeCSVReader {

            /// <summary>
            /// Zero-based column positions in an instrumented report, of which only ten are read.
            /// The highest, 54, is the count passed to FigureOutProfileType, which compares it
            /// against the last column index of the header row.
            /// </summary>
            private enum CALLERCALLEE_FIELDS_INSTRUMENTED {
                TYPE = 0,
                ROOT_FUNCTION = 1,
                ROOT_NUM_CALLS = 2,
                ROOT_APPLICATION_EXCLUSIVE_TIME = 3,
                ROOT_APPLICATION_INCLUSIVE_TIME = 4,
                ROOT_ELAPSED_EXCLUSIVE_TIME = 5,
                ROOT_ELAPSED_INCLUSIVE_TIME = 6,
                EXCLUSIVE_TRANSITIONS = 7,
                INCLUSIVE_TRANSITIONS = 8,
                NUMBER_OF_CALLS = 9,
                EXCLUSIVE_ALLOCS = 10,
                INCLUSIVE_ALLOCS = 11,
                EXCLUSIVE_BYTES_ALLOCATED = 12,
                INCLUSIVE_BYTES_ALLOCATED = 13,
                FUNCTION_ADDRESS = 14,
                LINE_NUMBER = 15,
                PROCESS_ID = 16,
                UNIQUE_PROCESS_ID = 17,
                UNIQUE_ID = 18,
                EXCLUSIVE_TRANSITIONS_PERCENTAGE = 19,
                INCLUSIVE_TRANSITIONS_PERCENTAGE = 20,
                EXCLUSIVE_BYTES_PERCENT = 21,
                INCLUSIVE_BYTES_PERCENT = 22,
                PERCENTAGE_OF_CALLS = 23,
                ROOT_NODE_RECURSIVE = 24,
                FUNCTION_NAME = 25,
                SOURCE_FILE_NAME = 26,
                PROCESS_NAME = 27,
                MODULE_NAME = 28,
                MODULE_PATH = 29,
                MODULE_IDENTIFIER = 30,
                ELAPSED_EXCLUSIVE_TIME = 31,
                APPLICATION_EXCLUSIVE_TIME = 32,
                ELAPSED_INCLUSIVE_TIME = 33,
                APPLICATION_INCLUSIVE_TIME = 34,
                TIME_EXCLUSIVE_CAP_OVERHEAD = 35,
                TIME_INCLUSIVE_CAP_OVERHEAD = 36,
                MAX_ELAPSED_EXCLUSIVE_TIME = 37,
                MAX_APPLICATION_EXCLUSIVE_TIME = 38,
                MAX_ELAPSED_INCLUSIVE_TIME = 39,
                MAX_APPLICATION_INCLUSIVE_TIME = 40,
                MIN_ELAPSED_EXCLUSIVE_TIME = 41,
                MIN_APPLICATION_EXCLUSIVE_TIME = 42,
                MIN_ELAPSED_INCLUSIVE_TIME = 43,
                MIN_APPLICATION_INCLUSIVE_TIME = 44,
                AVG_ELAPSED_EXCLUSIVE_TIME = 45,
                AVG_APPLICATION_EXCLUSIVE_TIME = 46,
                AVG_ELAPSED_INCLUSIVE_TIME = 47,
                AVG_APPLICATION_INCLUSIVE_TIME = 48,
                PERCENT_ELAPSED_EXCLUSIVE_TIME = 49,
                PERCENT_APPLICATION_EXCLUSIVE_TIME = 50,
                PERCENT_ELAPSED_INCLUSIVE_TIME = 51,
                PERCENT_APPLICATION_INCLUSIVE_TIME = 52,
                PERCENT_TIME_EXCLUSIVE_CAP_OVERHEAD = 53,
                PERCENT_TIME_INCLUSIVE_CAP_OVERHEAD = 54,
            }

            /// <summary>
            /// Zero-based column positions in a sampled report. The highest, 20, is the count
            /// FigureOutProfileType uses to recognise this layout.
            /// </summary>
            private enum CALLERCALLEE_FIELDS_SAMPLED {
                TYPE = 0,
                FUNCTION_NAME = 1,
                EXCLUSIVE_SAMPLES = 2,
                INCLUSIVE_SAMPLES = 3,
                EXCLUSIVE_ALLOCS = 4,
                INCLUSIVE_ALLOCS = 5,
                EXCLUSIVE_BYTES_ALLOCATED = 6,
                INCLUSIVE_BYTES_ALLOCATED = 7,
                LINE_NUMBER = 8,
                SOURCE_FILE_NAME = 9,
                MODULE_NAME = 10,
                MODULE_PATH = 11,
                PROCESS_NAME = 12,
                EXCLUSIVE_PERCENT = 13,
                INCLUSIVE_PERCENT = 14,
                EXCLUSIVE_BYTES_PERCENT = 15,
                INCLUSIVE_BYTES_PERCENT = 16,
                PROCESS_ID = 17,
                MODULE_IDENTIFIER = 18,
                UNIQUE_PROCESS_ID = 19,
                FUNCTION_ADDRESS = 20,
            }

            /// <summary>
            /// The TYPE column holds an integer cast to this enum by declaration order: 0 is a
            /// function row, 1 a caller and 2 a callee.
            /// </summary>
            private enum CALLERCALLEE_TYPE { FUNCTION, CALLER, CALLEE };

            /// <summary>
            /// Returns null if the profile type is neither sampled nor instrumented. A
            /// FileNotFoundException propagates to the caller. Any other error is logged, and the
            /// rows parsed up to that point are returned.
            /// </summary>
            internal static CallerCalleeData ReadCallerCallee(string filename) {
                CallerCalleeData ccdata = new CallerCalleeData("");

                // The number of columns tells sampled from instrumented reports
                ProfileType profType = Helpers.FigureOutProfileType(filename, 20, 54);

                // Positions within the list of columns that is read from the file
                uint TYPE_COL = 0;
                // These are indices into mColumns, not into the file, and their defaults fit the
                // sampled order. The instrumented case reassigns them because it requests its
                // columns in a different order.
                uint NAME_COL = 1;
                uint EXCLUSIVE_COL = 2;
                uint INCLUSIVE_COL = 3;
                uint LINE_COL = 4;
                uint SOURCE_FILE_COL = 5;
                uint MODULE_COL = 6;
                uint EXCLUSIVE_PERCENT_COL = 7;
                uint INCLUSIVE_PERCENT_COL = 8;
                uint ADDRESS_COL = 9;

                // Each Column pairs a file column position with the type to parse it as. GetColAsX
                // on a line takes the index of the entry in this array.
                Column[] mColumns;
                switch (profType) {
                    case ProfileType.Sampled:
                        mColumns = new Column[10];
                        mColumns[0] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.TYPE, ColumnType.INT32);
                        mColumns[1] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.FUNCTION_NAME, ColumnType.STRING);
                        mColumns[2] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.EXCLUSIVE_SAMPLES, ColumnType.INT64);
                        mColumns[3] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.INCLUSIVE_SAMPLES, ColumnType.INT64);
                        mColumns[4] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.LINE_NUMBER, ColumnType.INT32);
                        mColumns[5] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.SOURCE_FILE_NAME, ColumnType.STRING);
                        mColumns[6] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.MODULE_NAME, ColumnType.STRING);
                        mColumns[7] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.EXCLUSIVE_PERCENT, ColumnType.FLOAT);
                        mColumns[8] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.INCLUSIVE_PERCENT, ColumnType.FLOAT);
                        mColumns[9] = new Column((uint)CALLERCALLEE_FIELDS_SAMPLED.FUNCTION_ADDRESS, ColumnType.INT64);
                        break;
                    // For instrumented reports, the exclusive and inclusive values are application
                    // times rather than sample counts, yet they fill the same Function slots.
                    case ProfileType.Instrumented:
                        mColumns = new Column[10];
                        mColumns[0] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.TYPE, ColumnType.INT32);
                        mColumns[1] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.FUNCTION_ADDRESS, ColumnType.INT64);
                        mColumns[2] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.LINE_NUMBER, ColumnType.INT32);
                        mColumns[3] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.FUNCTION_NAME, ColumnType.STRING);
                        mColumns[4] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.SOURCE_FILE_NAME, ColumnType.STRING);
                        mColumns[5] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.MODULE_NAME, ColumnType.STRING);
                        mColumns[6] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.APPLICATION_EXCLUSIVE_TIME, ColumnType.INT64);
                        mColumns[7] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.APPLICATION_INCLUSIVE_TIME, ColumnType.INT64);
                        mColumns[8] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.PERCENT_APPLICATION_EXCLUSIVE_TIME, ColumnType.FLOAT);
                        mColumns[9] = new Column((uint)CALLERCALLEE_FIELDS_INSTRUMENTED.PERCENT_APPLICATION_INCLUSIVE_TIME, ColumnType.FLOAT);

                        TYPE_COL = 0;
                        ADDRESS_COL = 1;
                        LINE_COL = 2;
                        NAME_COL = 3;
                        SOURCE_FILE_COL = 4;
                        MODULE_COL = 5;
                        EXCLUSIVE_COL = 6;
                        INCLUSIVE_COL = 7;
                        EXCLUSIVE_PERCENT_COL = 8;
                        INCLUSIVE_PERCENT_COL = 9;
                        break;
                    // Any other ProfileType makes the reader return null, which GetData would then
                    // call Close on.
                    default:
                        return null;
                }

                try {
                    using (GenericCSVStreamReader reader = new GenericCSVStreamReader(filename, mColumns)) {
                        // The header row is consumed first, so index counts data rows starting at
                        // 1.
                        reader.ReadHeaderLine();

                        int index = 0;
                        Butterfly current = null;
                        Line line;
                        while (reader.ReadLine(out line)) {
                            index++;
                            // An error on one row is logged and that row dropped, and reading
                            // carries on with the next line.
                            try {
                                CALLERCALLEE_TYPE type = (CALLERCALLEE_TYPE)line.GetColAsInt(TYPE_COL);

                                // This loop body runs once per row. The exception is the
                                // nameless-function skip below, which continues the loop so that
                                // the function row it reached is processed with the freshly read
                                // line and type.
                                while (true) {
                                    // A Function is built the same way for every row kind. For
                                    // function rows it becomes the butterfly's own entry;
                                    // otherwise it becomes a caller or callee.
                                    Function aggregateFunc = new Function(line.GetColAsString(NAME_COL),
                                                                          line.GetColAsString(MODULE_COL),
                                                                          line.GetColAsLong(ADDRESS_COL),
                                                                          line.GetColAsFloat(EXCLUSIVE_PERCENT_COL),
                                                                          line.GetColAsFloat(INCLUSIVE_PERCENT_COL),
                                                                          line.GetColAsLong(EXCLUSIVE_COL),
                                                                          line.GetColAsLong(INCLUSIVE_COL),
                                                                          line.GetColAsString(SOURCE_FILE_COL),
                                                                          line.GetColAsInt(LINE_COL));

                                    if (type == CALLERCALLEE_TYPE.FUNCTION) {
                                        // A function row without a name: skip ahead to the next function row,
                                        // and stop reading when the file ends
                                        if (aggregateFunc.Name == null || aggregateFunc.Name == "") {
                                            // The caller and callee rows under a nameless function
                                            // are read past and discarded with it. Rows consumed
                                            // here do not advance index, so later butterflies
                                            // carry a smaller index than their row number.
                                            do {
                                                if (!reader.ReadLine(out line)) {
                                                    if (current != null) {
                                                        current.SortInternal();
                                                    }
                                                    // Reaching the end of the file during the skip sorts
                                                    // the last butterfly and returns at once, bypassing
                                                    // the sort after the main loop.
                                                    return ccdata;
                                                }
                                                type = (CALLERCALLEE_TYPE)line.GetColAsInt(TYPE_COL);
                                            } while (type != CALLERCALLEE_TYPE.FUNCTION);
                                            continue;
                                        }

                                        // The previous butterfly is sorted when the next one starts,
                                        // once all its callers and callees are in; the last one is
                                        // sorted when the file ends.
                                        Butterfly nextCurrent = new Butterfly(aggregateFunc, index);

                                        if (current != null) {
                                            current.SortInternal();
                                        }
                                        current = nextCurrent;
                                        // The butterfly is added as soon as it starts, and the
                                        // caller and callee rows that follow fill it in place.
                                        ccdata.Add(current);
                                    } else if (type == CALLERCALLEE_TYPE.CALLER) {
                                        // A caller or callee row before any function row finds
                                        // current null. The resulting exception is caught below,
                                        // logged, and that row dropped.
                                        current.AddCaller(aggregateFunc);
                                    } else if (type == CALLERCALLEE_TYPE.CALLEE) {
                                        current.AddCallee(aggregateFunc);
                                    }
                                    // Ends the single pass for this row, so the outer loop reads
                                    // the next line.
                                    break;
                                }
                            } catch (FileNotFoundException) {
                                throw; // Need to relay file not found to upper layers
                            } catch (Exception e) {
                                ERROR.WRITE("Exception in CallerCalleeCSVReader (1), e=" + e.ToString());
                            }
                        }
                        // Sorts the last butterfly, because no later function row triggers its
                        // sort.
                        if (current != null) {
                            current.SortInternal();
                        }
                    }
                } catch (FileNotFoundException) {
                    throw;
                } catch (Exception e) {
                    // Errors outside the per-row handler, such as in the header read, are logged
                    // here, and whatever was parsed so far is returned.
                    ERROR.WRITE("Exception in CallerCalleeCSVReader (2), e=" + e.ToString());
                }

                return ccdata;
            }
        }
    }
}
