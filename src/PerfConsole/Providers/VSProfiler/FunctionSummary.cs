/*
 * Reads a profiler function-summary CSV export into a FunctionSummaryData collection with one
 * Function per row. ReadFunctionSummary finds out whether the export is sampled or instrumented,
 * chooses the matching fields and column positions, and adds each parsed row. GetData then sorts
 * the result by inclusive percentage, descending. Rows that fail to parse are logged and skipped,
 * and FileNotFoundException is rethrown to the caller.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

using PerfConsole.IO;
using PerfConsole.Data;
using PerfConsole.Data.Types;

namespace PerfConsole.Providers.VSProfiler
{
	public class FunctionSummary : Provider
	{
		/// <summary>
		/// Sorting happens here rather than in the reader, so ReadFunctionSummary alone returns
		/// rows in file order.
		/// </summary>
		public PerfData GetData(string filename)
		{
			filename = Helpers.CorrectName(filename, "_FunctionSummary.CSV");
			FunctionSummaryData ret = FunctionSummaryCSVReader.ReadFunctionSummary(filename);
			//enforce the default sorting key
			ret = (FunctionSummaryData)ret.Sort(PerfData.SortField.InclusivePercentage, PerfData.SortDirection.Descending);
			return ret;
		}

		public PerfDataType GetDataType()
		{
			return PerfDataType.FunctionSummary;
		}

		internal class FunctionSummaryCSVReader
		{
			/// <summary>
			/// Field order of an instrumented function-summary row. Values count up from 0, so each
			/// is the field's position, and moving a member shifts all later ones.
			/// </summary>
			private enum FUNCTION_FIELDS_INSTRUMENTED : uint
			{
				EXCLUSIVE_TRANSITIONS = 0,
				INCLUSIVE_TRANSITIONS,
				NUMBER_OF_CALLS,
				EXCLUSIVE_ALLOCS,
				INCLUSIVE_ALLOCS,
				EXCLUSIVE_BYTES_ALLOCATED,
				INCLUSIVE_BYTES_ALLOCATED,
				FUNCTION_ADDRESS,
				LINE_NUMBER,
				PROCESS_ID,
				UNIQUE_PROCESS_ID,
				UNIQUE_ID,
				EXCLUSIVE_TRANSITIONS_PERCENTAGE,
				INCLUSIVE_TRANSITIONS_PERCENTAGE,
				EXCLUSIVE_BYTES_PERCENT,
				INCLUSIVE_BYTES_PERCENT,
				PERCENTAGE_OF_CALLS,
				ROOT_NODE_RECURSIVE,
				FUNCTION_NAME,
				SOURCE_FILE_NAME,
				PROCESS_NAME,
				MODULE_NAME,
				MODULE_PATH,
				MODULE_IDENTIFIER,
				ELAPSED_EXCLUSIVE_TIME,
				APPLICATION_EXCLUSIVE_TIME,
				ELAPSED_INCLUSIVE_TIME,
				APPLICATION_INCLUSIVE_TIME,
				TIME_EXCLUSIVE_CAP_OVERHEAD,
				TIME_INCLUSIVE_CAP_OVERHEAD,
				MAX_ELAPSED_EXCLUSIVE_TIME,
				MAX_APPLICATION_EXCLUSIVE_TIME,
				MAX_ELAPSED_INCLUSIVE_TIME,
				MAX_APPLICATION_INCLUSIVE_TIME,
				MIN_ELAPSED_EXCLUSIVE_TIME,
				MIN_APPLICATION_EXCLUSIVE_TIME,
				MIN_ELAPSED_INCLUSIVE_TIME,
				MIN_APPLICATION_INCLUSIVE_TIME,
				AVG_ELAPSED_EXCLUSIVE_TIME,
				AVG_APPLICATION_EXCLUSIVE_TIME,
				AVG_ELAPSED_INCLUSIVE_TIME,
				AVG_APPLICATION_INCLUSIVE_TIME,
				PERCENT_ELAPSED_EXCLUSIVE_TIME,
				PERCENT_APPLICATION_EXCLUSIVE_TIME,
				PERCENT_ELAPSED_INCLUSIVE_TIME,
				PERCENT_APPLICATION_INCLUSIVE_TIME,
				PERCENT_TIME_EXCLUSIVE_CAP_OVERHEAD,
				PERCENT_TIME_INCLUSIVE_CAP_OVERHEAD
			};

			/// <summary>
			/// Field order of a sampled function-summary row, starting with the function name at
			/// position 0.
			/// </summary>
			private enum FUNCTION_FIELDS_SAMPLED : uint
			{
				FUNCTION_NAME = 0,
				EXCLUSIVE_SAMPLES,
				INCLUSIVE_SAMPLES,
				EXCLUSIVE_ALLOCS,
				INCLUSIVE_ALLOCS,
				EXCLUSIVE_BYTES_ALLOCATED,
				INCLUSIVE_BYTES_ALLOCATED,
				LINE_NUMBER,
				SOURCE_FILE_NAME,
				MODULE_NAME,
				MODULE_PATH,
				PROCESS_NAME,
				EXCLUSIVE_PERCENT,
				INCLUSIVE_PERCENT,
				EXCLUSIVE_ALLOCS_PERCENT,
				INCLUSIVE_ALLOCS_PERCENT,
				EXCLUSIVE_BYTES_PERCENT,
				INCLUSIVE_BYTES_PERCENT,
				PROCESS_ID,
				UNIQUE_PROCESS_ID,
				UNIQUE_ID,
				MODULE_IDENTIFIER,
				FUNCTION_ADDRESS
			};


			internal static FunctionSummaryData ReadFunctionSummary(string fileName)
			{
				FunctionSummaryData ret = new FunctionSummaryData(string.Empty);

				// Passes the last member of each layout to the helper that decides the profile
				// type.
				ProfileType profileType = Helpers.FigureOutProfileType(fileName, (uint)FUNCTION_FIELDS_SAMPLED.FUNCTION_ADDRESS, (uint)FUNCTION_FIELDS_INSTRUMENTED.PERCENT_TIME_INCLUSIVE_CAP_OVERHEAD);

				// These defaults fit the sampled array: each COL_ value is its field's position
				// there (FUNCTION_NAME 0 through FUNCTION_ADDRESS 8). Keep them in step with any
				// change to that array.
				uint COL_EXCLUSIVE_SAMPLES = 1;
				uint COL_INCLUSIVE_SAMPLES = 2;
				uint COL_FUNCTION_ADDRESS = 8;
				uint COL_LINE_NUMBER = 3;
				uint COL_FUNCTION_NAME = 0;
				uint COL_SOURCE_FILE_NAME = 4;
				uint COL_MODULE_NAME = 5;
				uint COL_EXCLUSIVE_PERCENT = 6;
				uint COL_INCLUSIVE_PERCENT = 7;

				Column[] columns;
				switch (profileType)
				{
					case ProfileType.Sampled:
						columns = new Column[] { 
                            new Column((uint)FUNCTION_FIELDS_SAMPLED.FUNCTION_NAME, ColumnType.STRING),
						    new Column((uint)FUNCTION_FIELDS_SAMPLED.EXCLUSIVE_SAMPLES, ColumnType.INT64),
						    new Column((uint)FUNCTION_FIELDS_SAMPLED.INCLUSIVE_SAMPLES, ColumnType.INT64),
						    new Column((uint)FUNCTION_FIELDS_SAMPLED.LINE_NUMBER, ColumnType.INT32), 
						    new Column((uint)FUNCTION_FIELDS_SAMPLED.SOURCE_FILE_NAME, ColumnType.STRING), 
						    new Column((uint)FUNCTION_FIELDS_SAMPLED.MODULE_NAME, ColumnType.STRING), 
                            new Column((uint)FUNCTION_FIELDS_SAMPLED.EXCLUSIVE_PERCENT, ColumnType.FLOAT),
						    new Column((uint)FUNCTION_FIELDS_SAMPLED.INCLUSIVE_PERCENT, ColumnType.FLOAT),
						    new Column((uint)FUNCTION_FIELDS_SAMPLED.FUNCTION_ADDRESS, ColumnType.INT64)
                        };
						break;
					case ProfileType.Instrumented:
						// The instrumented array starts with the address and places application
						// times where sample counts sit in the sampled array. The reassignments
						// below match it, so COL_FUNCTION_ADDRESS becomes 0 and
						// COL_EXCLUSIVE_SAMPLES becomes 5.
						columns = new Column[] { 
                            new Column((uint)FUNCTION_FIELDS_INSTRUMENTED.FUNCTION_ADDRESS, ColumnType.INT64),
						    new Column((uint)FUNCTION_FIELDS_INSTRUMENTED.LINE_NUMBER, ColumnType.INT32),
						    new Column((uint)FUNCTION_FIELDS_INSTRUMENTED.FUNCTION_NAME, ColumnType.STRING),
						    new Column((uint)FUNCTION_FIELDS_INSTRUMENTED.SOURCE_FILE_NAME, ColumnType.STRING),
						    new Column((uint)FUNCTION_FIELDS_INSTRUMENTED.MODULE_NAME, ColumnType.STRING),
						    new Column((uint)FUNCTION_FIELDS_INSTRUMENTED.APPLICATION_EXCLUSIVE_TIME, ColumnType.INT64),
						    new Column((uint)FUNCTION_FIELDS_INSTRUMENTED.APPLICATION_INCLUSIVE_TIME, ColumnType.INT64),
						    new Column((uint)FUNCTION_FIELDS_INSTRUMENTED.PERCENT_APPLICATION_EXCLUSIVE_TIME, ColumnType.FLOAT),
						    new Column((uint)FUNCTION_FIELDS_INSTRUMENTED.PERCENT_APPLICATION_INCLUSIVE_TIME, ColumnType.FLOAT)
                        };
						COL_EXCLUSIVE_SAMPLES = 5;
						COL_INCLUSIVE_SAMPLES = 6;
						COL_FUNCTION_NAME = 2;
						COL_SOURCE_FILE_NAME = 3;
						COL_MODULE_NAME = 4;
						COL_FUNCTION_ADDRESS = 0;
						COL_EXCLUSIVE_PERCENT = 7;
						COL_INCLUSIVE_PERCENT = 8;
						COL_LINE_NUMBER = 1;
						break;
					default:
						Debug.Assert(false);
						// Any other profile type returns null instead of an empty summary.
						return null;
				}

				try
				{
					using (GenericCSVStreamReader sr = new GenericCSVStreamReader(fileName, columns))
					{
						// Consumes the header line before the data rows are read.
						sr.ReadHeaderLine();
						Line ll;
						while (sr.ReadLine(out ll))
						{
							try
							{
								// Unlike the call-tree reader, no name substitution happens here.
								// Empty names and "<no symbol>" are kept exactly as read. For
								// instrumented rows, the samples arguments receive application
								// times.
								Function f = new Function(ll.GetColAsString(COL_FUNCTION_NAME), // function name
								ll.GetColAsString(COL_MODULE_NAME),	// module name
								ll.GetColAsLong(COL_FUNCTION_ADDRESS),
								ll.GetColAsFloat(COL_EXCLUSIVE_PERCENT),
								ll.GetColAsFloat(COL_INCLUSIVE_PERCENT),
								ll.GetColAsLong(COL_EXCLUSIVE_SAMPLES),
								ll.GetColAsLong(COL_INCLUSIVE_SAMPLES),
								ll.GetColAsString(COL_SOURCE_FILE_NAME),
								ll.GetColAsInt(COL_LINE_NUMBER)
								);
								// A row reaches the collection only if every column parsed. Any
								// other exception skips the row after logging.
								ret.Add(f);
							}
							catch (FileNotFoundException) { throw; }
							catch (Exception e) { ERROR.WRITE("Exception in FunctionSummaryCSVReader (1), e=" + e); }
						}
					}
				}
				catch (FileNotFoundException) { throw; }
				catch (Exception e) { ERROR.WRITE("Exception in FunctionSummaryCSVReader (2), e=" + e); }

				// Also returned after the outer catch logs an error, holding the rows read before
				// the failure.
				return ret;
			}
		}
	}
}
