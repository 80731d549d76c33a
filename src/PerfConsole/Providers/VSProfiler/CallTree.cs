/*
 * Reads a profiler call-tree CSV export into a CallTreeData list of entries. GetData adds the file
 * suffix and calls ReadCallTree. ReadCallTree finds out whether the export is sampled or
 * instrumented, picks the matching field layout, and streams the rows through
 * GenericCSVStreamReader. Each row becomes a Function wrapped in a CallTreeEntry, together with
 * its tree depth and a row counter, and depths are shifted so the tree starts at 0. Rows that fail
 * to parse are logged and skipped, and only FileNotFoundException reaches the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

using PerfConsole.IO;
using PerfConsole.Data;
using PerfConsole.Data.Types;


namespace PerfConsole.Providers.VSProfiler
{
	public class CallTree : Provider
	{
		/// <summary>
		/// Returns the rows in file order. The result is null when the detected profile type is
		/// neither sampled nor instrumented.
		/// </summary>
		public PerfData GetData(string filename)
		{
			filename = Helpers.CorrectName(filename, "_CallTree.CSV");
			return CallTreeCSVReader.ReadCallTree(filename);
		}

		public PerfDataType GetDataType()
		{
			return PerfDataType.CallTree;
		}

		internal class CallTreeCSVReader
		{
			/// <summary>
			/// Field order of an instrumented call-tree row. Members count up from 0, so each value
			/// is that field's position in the row, and inserting or moving a member shifts every
			/// later value.
			/// </summary>
			private enum CALLTREE_FIELDS_INSTRUMENTED : uint
			{
				LEVEL = 0,
				EXCLUSIVE_TRANSITIONS,
				INCLUSIVE_TRANSITIONS,
				EXCLUSIVE_ALLOCS,
				INCLUSIVE_ALLOCS,
				EXCLUSIVE_BYTES_ALLOCATED,
				INCLUSIVE_BYTES_ALLOCATED,
				NUMBER_OF_CALLS,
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
				MODULE_NAME,
				MODULE_PATH,
				PROCESS_NAME,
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
			/// Field order of a sampled call-tree row. As in the instrumented layout, values are
			/// positions, so reordering members changes which field each Column reads.
			/// </summary>
			private enum CALLTREE_FIELDS_SAMPLED : uint
			{
				LEVEL = 0,
				FUNCTION_NAME,
				EXCLUSIVE_SAMPLES,
				INCLUSIVE_SAMPLES,
				EXCLUSIVE_ALLOCS,
				INCLUSIVE_ALLOCS,
				EXCLUSIVE_BYTES_ALLOCATED,
				INCLUSIDE_BYTES_ALLOCATED,
				LINE_NUMBER,
				SOURCE_FILE_NAME,
				MODULE_NAME,
				MODULE_PATH,
				PROCESS_NAME,
				EXCLUSIVE_PERCENT,
				INCLUSIVE_PERCENT,
				EXCLUSIVE_BYTES_PERCENT,
				INCLUSIVE_BYTES_PERCENT,
				PROCESS_ID,
				MODULE_IDENTIFIER,
				UNIQUE_PROCESS_ID,
				UNIQUE_ID,
				FUNCTION_ADDRESS,
				PARENT_FUNCTION_ADDRESS
			};

			internal static CallTreeData ReadCallTree(string fileName)
			{
				List<CallTreeEntry> cte = new List<CallTreeEntry>();
				// Passes the last member of each layout to the helper that decides the profile
				// type.
				ProfileType profileType = Helpers.FigureOutProfileType(fileName, (uint)CALLTREE_FIELDS_SAMPLED.PARENT_FUNCTION_ADDRESS, (uint)CALLTREE_FIELDS_INSTRUMENTED.PERCENT_TIME_INCLUSIVE_CAP_OVERHEAD);
				// These defaults fit the sampled columns array: each COL_ value equals its field's
				// position in that array (LEVEL 0, FUNCTION_NAME 1 through FUNCTION_ADDRESS 9).
				// Editing the array means updating these values.
				uint COL_LEVEL = 0;
				uint COL_EXCLUSIVE_SAMPLES = 2;
				uint COL_INCLUSIVE_SAMPLES = 3;
				uint COL_FUNCTION_NAME = 1;
				uint COL_SOURCE_FILE_NAME = 5;
				uint COL_MODULE_NAME = 6;
				uint COL_FUNCTION_ADDRESS = 9;
				uint COL_LINE_NUMBER = 4;
				uint COL_EXCLUSIVE_PERCENT = 7;
				uint COL_INCLUSIVE_PERCENT = 8;
				Column[] columns;
				switch (profileType)
				{
					case ProfileType.Sampled:
						columns = new Column[] { 
                            new Column((uint)CALLTREE_FIELDS_SAMPLED.LEVEL, ColumnType.INT32),
						    new Column((uint)CALLTREE_FIELDS_SAMPLED.FUNCTION_NAME, ColumnType.STRING),
						    new Column((uint)CALLTREE_FIELDS_SAMPLED.EXCLUSIVE_SAMPLES, ColumnType.INT64),
						    new Column((uint)CALLTREE_FIELDS_SAMPLED.INCLUSIVE_SAMPLES, ColumnType.INT64),
						    new Column((uint)CALLTREE_FIELDS_SAMPLED.LINE_NUMBER, ColumnType.INT32), 
						    new Column((uint)CALLTREE_FIELDS_SAMPLED.SOURCE_FILE_NAME, ColumnType.STRING), 
						    new Column((uint)CALLTREE_FIELDS_SAMPLED.MODULE_NAME, ColumnType.STRING), 
						    new Column((uint)CALLTREE_FIELDS_SAMPLED.EXCLUSIVE_PERCENT, ColumnType.FLOAT),
						    new Column((uint)CALLTREE_FIELDS_SAMPLED.INCLUSIVE_PERCENT, ColumnType.FLOAT),
						    new Column((uint)CALLTREE_FIELDS_SAMPLED.FUNCTION_ADDRESS, ColumnType.INT64)
                        };
						break;
					case ProfileType.Instrumented:
						// The instrumented array puts the application exclusive and inclusive
						// times where the sampled array has sample counts. The COL_ values below
						// are reset to match, so COL_EXCLUSIVE_SAMPLES becomes 6, the position of
						// APPLICATION_EXCLUSIVE_TIME.
						columns = new Column[] { 
                            new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.LEVEL, ColumnType.INT32),
						    new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.FUNCTION_ADDRESS, ColumnType.INT64),
						    new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.LINE_NUMBER, ColumnType.INT32),
						    new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.FUNCTION_NAME, ColumnType.STRING),
						    new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.SOURCE_FILE_NAME, ColumnType.STRING),
						    new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.MODULE_NAME, ColumnType.STRING),
						    new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.APPLICATION_EXCLUSIVE_TIME, ColumnType.INT64),
						    new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.APPLICATION_INCLUSIVE_TIME, ColumnType.INT64),
						    new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.PERCENT_APPLICATION_EXCLUSIVE_TIME, ColumnType.FLOAT),
						    new Column((uint)CALLTREE_FIELDS_INSTRUMENTED.PERCENT_APPLICATION_INCLUSIVE_TIME, ColumnType.FLOAT)
                        };

						COL_LEVEL = 0;
						COL_EXCLUSIVE_SAMPLES = 6;
						COL_INCLUSIVE_SAMPLES = 7;
						COL_FUNCTION_NAME = 3;
						COL_SOURCE_FILE_NAME = 4;
						COL_MODULE_NAME = 5;
						COL_FUNCTION_ADDRESS = 1;
						COL_LINE_NUMBER = 2;
						COL_EXCLUSIVE_PERCENT = 8;
						COL_INCLUSIVE_PERCENT = 9;
						break;
					default:
						// Any other profile type returns null instead of an empty tree.
						Debug.Assert(false);
						return null;
				}

				try
				{
					using (GenericCSVStreamReader sr = new GenericCSVStreamReader(fileName, columns))
					{
						//if we have a profile of detail level LOW or HIGH we need to trade some RAM for performance
						//the intermediate List is big and tends to be reallocated aggressively so 
						//we should reserve some space to conserve some effort
						if (sr.BaseStream != null)
						{
							long length = sr.BaseStream.Length;
							// Presizes the list at about one entry per 300 bytes of file. For
							// example, a 30,000,000-byte file gives a capacity of 100,000. If
							// BaseStream is null, the list keeps its default capacity.
							int capacity = (int)(length / 300);
							cte = new List<CallTreeEntry>(capacity);
						}
						// Consumes the header, so the loop below sees only data rows.
						sr.ReadHeaderLine();
						bool skip0 = false;
						bool first_node = true;
						long i = 0;
						Line ll;
						while (sr.ReadLine(out ll))
						{
							try
							{
								int l = ll.GetColAsInt(COL_LEVEL);

								// The first row whose level parses decides the shift. If its level
								// is 1, every level is lowered by one, so 1,2,2,3 becomes 0,1,1,2.
								// If parsing throws before this point, first_node stays set and
								// the next row decides.
								if (first_node)
								{
									if (l == 1) skip0 = true;
									first_node = false;
								}

								if (skip0) l--;

								long address = ll.GetColAsLong(COL_FUNCTION_ADDRESS);
								string functionName = ll.GetColAsString(COL_FUNCTION_NAME);
								// Because && binds tighter than ||, the name is replaced by the
								// decimal address in two cases: a sampled row with an empty name,
								// or any row whose name is exactly "<no symbol>". For example,
								// address 4198400 gives "4198400". An empty name in an
								// instrumented row stays empty.
								if (profileType == ProfileType.Sampled && functionName == "" || functionName != "" && functionName[0] == '<' && functionName == "<no symbol>")
								{
									functionName = address.ToString();
								}

								// For instrumented rows, the two samples arguments receive
								// application exclusive and inclusive times.
								CallTreeEntry c = new CallTreeEntry(new Function(functionName, // function name
								ll.GetColAsString(COL_MODULE_NAME),	// module name
								address, // function_address
								ll.GetColAsFloat(COL_EXCLUSIVE_PERCENT),
								ll.GetColAsFloat(COL_INCLUSIVE_PERCENT),
								ll.GetColAsLong(COL_EXCLUSIVE_SAMPLES), // exclusive samples
								ll.GetColAsLong(COL_INCLUSIVE_SAMPLES), // inclusive samples
								ll.GetColAsString(COL_SOURCE_FILE_NAME), // source file name
								ll.GetColAsInt(COL_LINE_NUMBER)	 // line number
								),
								l,
								i);
								cte.Add(c);
							}
							catch (FileNotFoundException) { throw; }
							catch (Exception e) { ERROR.WRITE("Exception in CallTreeCSVReader (1), e=" + e); }
							// The counter also advances for rows that failed, so i is the row's
							// zero-based position among data rows, and skipped rows leave gaps.
							i = i + 1;
						}
					}
					// Runs after the reader has been disposed, once the list is fully built.
					GC.Collect();
				}
				catch (FileNotFoundException) { throw; }
				catch (Exception e) { ERROR.WRITE("Exception in CallTreeCSVReader (2), e=" + e); }
				// Also reached after the outer catch logs an error, so a partly read file yields
				// the entries gathered so far.
				CallTreeData ret = new CallTreeData(string.Empty, cte);
				return ret;
			}
		}
	}
}
