/*
 * Reads a profiler module-summary CSV export into a ModuleSummaryData collection with one Module
 * per row. ReadModuleSummary finds out whether the export is sampled or instrumented and chooses
 * five matching fields. It then builds each Module from name, percentages and counts. GetData
 * sorts the result by exclusive percentage, descending. Parse failures on a row are logged and
 * skipped, and FileNotFoundException propagates.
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
	public class ModuleSummary : Provider
	{
		/// <summary>
		/// The exclusive-percentage sort is applied here, so the reader's own output stays in file
		/// order.
		/// </summary>
		public PerfData GetData(string filename)
		{
			filename = Helpers.CorrectName(filename, "_ModuleSummary.CSV");
			ModuleSummaryData ret = ModuleSummaryCSVReader.ReadModuleSummary(filename);
			//enforce the default sorting key
			ret = (ModuleSummaryData)ret.Sort(PerfData.SortField.ExclusivePercentage, PerfData.SortDirection.Descending);
			return ret;
		}

		public PerfDataType GetDataType()
		{
			return PerfDataType.ModuleSummary;
		}

		internal class ModuleSummaryCSVReader
		{
			/// <summary>
			/// Field order of an instrumented module-summary row. Each value is the field's
			/// zero-based position, so reordering members changes what every later Column reads.
			/// </summary>
			private enum MODULE_FIELDS_INSTRUMENTED : uint
			{
				EXCLUSIVE_TRANSITIONS = 0,
				INCLUSIVE_TRANSITIONS,
				EXCLUSIVE_ALLOCS,
				INCLUSIVE_ALLOCS,
				EXCLUSIVE_BYTES_ALLOCATED,
				INCLUSIVE_BYTES_ALLOCATED,
				NUMBER_OF_CALLS,
				BASE_ADDRESS,
				MODULE_SIZE,
				MODULE_IDENTIFIER,
				EXCLUSIVE_TRANSITIONS_PERCENTAGE,
				INCLUSIVE_TRANSITIONS_PERCENTAGE,
				EXCLUSIVE_BYTES_PERCENT,
				INCLUSIVE_BYTES_PERCENT,
				PERCENTAGE_OF_CALLS,
				MODULE_PATH,
				MODULE_NAME,
				PROCESS_NAME,
				UNIQUE_PROCESS_ID,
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
			/// Field order of a sampled module-summary row, beginning with the module name at
			/// position 0.
			/// </summary>
			private enum MODULE_FIELDS_SAMPLED : uint
			{
				MODULE_NAME = 0,
				EXCLUSIVE_SAMPLES,
				INCLUSIVE_SAMPLES,
				EXCLUSIVE_ALLOCS,
				INCLUSIVE_ALLOCS,
				EXCLUSIVE_BYTES_ALLOCATED,
				INCLUSIVE_BYTES_ALLOCATED,
				PROCESS_NAME,
				MODULE_PATH,
				EXCLUSIVE_PERCENT,
				INCLUSIVE_PERCENT,
				EXCLUSIVE_BYTES_PERCENT,
				INCLUSIVE_BYTES_PERCENT,
				BASE_ADDRESS,
				MODULE_SIZE,
				MODULE_ID,
				PROCESS_ID,
				UNIQUE_PROCESS_ID
			};

			internal static ModuleSummaryData ReadModuleSummary(string filename)
			{
				ModuleSummaryData ret = new ModuleSummaryData(string.Empty);
				// Passes the last member of each layout to the helper that decides the profile
				// type.
				ProfileType profileType = Helpers.FigureOutProfileType(filename, (uint)MODULE_FIELDS_SAMPLED.UNIQUE_PROCESS_ID, (uint)MODULE_FIELDS_INSTRUMENTED.PERCENT_TIME_INCLUSIVE_CAP_OVERHEAD);

				// A single set of positions serves both layouts, because both arrays list name,
				// exclusive count or time, inclusive count or time, exclusive percent and
				// inclusive percent in the same order. The values therefore never need
				// reassigning.
				uint COL_EXCLUSIVE_TRANSITIONS = 1;
				uint COL_INCLUSIVE_TRANSITIONS = 2;
				uint COL_EXCLUSIVE_TRANSITIONS_PERCENT = 3;
				uint COL_INCLUSIVE_TRANSITIONS_PERCENT = 4;
				uint COL_MODULE_NAME = 0;

				Column[] columns;
				switch (profileType)
				{
					case ProfileType.Sampled:
						columns = new Column[] { 
                            new Column((uint)MODULE_FIELDS_SAMPLED.MODULE_NAME, ColumnType.STRING),
						    new Column((uint)MODULE_FIELDS_SAMPLED.EXCLUSIVE_SAMPLES, ColumnType.INT64),
						    new Column((uint)MODULE_FIELDS_SAMPLED.INCLUSIVE_SAMPLES, ColumnType.INT64),
						    new Column((uint)MODULE_FIELDS_SAMPLED.EXCLUSIVE_PERCENT, ColumnType.FLOAT),
						    new Column((uint)MODULE_FIELDS_SAMPLED.INCLUSIVE_PERCENT, ColumnType.FLOAT)
                        };
						break;
					case ProfileType.Instrumented:
						columns = new Column[] { 
                            new Column((uint)MODULE_FIELDS_INSTRUMENTED.MODULE_NAME, ColumnType.STRING),
						    new Column((uint)MODULE_FIELDS_INSTRUMENTED.APPLICATION_EXCLUSIVE_TIME, ColumnType.INT64),
						    new Column((uint)MODULE_FIELDS_INSTRUMENTED.APPLICATION_INCLUSIVE_TIME, ColumnType.INT64),
						    new Column((uint)MODULE_FIELDS_INSTRUMENTED.PERCENT_APPLICATION_EXCLUSIVE_TIME, ColumnType.FLOAT),
						    new Column((uint)MODULE_FIELDS_INSTRUMENTED.PERCENT_APPLICATION_INCLUSIVE_TIME, ColumnType.FLOAT)
                        };
						break;
					default:
						Debug.Assert(false);
						// Any other profile type returns null instead of an empty summary.
						return null;
				}

				try
				{
					using (GenericCSVStreamReader sr = new GenericCSVStreamReader(filename, columns))
					{
						// Consumes the header line before the data rows are read.
						sr.ReadHeaderLine();
						Line ll;
						while (sr.ReadLine(out ll))
						{
							try
							{
								// The constructor takes percentages before counts, which is the
								// reverse of the column order. For instrumented files, the counts
								// passed are application exclusive and inclusive times.
								Module m = new Module(ll.GetColAsString(COL_MODULE_NAME), // module name
								   ll.GetColAsFloat(COL_EXCLUSIVE_TRANSITIONS_PERCENT), // exclusive percent
								   ll.GetColAsFloat(COL_INCLUSIVE_TRANSITIONS_PERCENT), // inclusive percent
								   ll.GetColAsLong(COL_EXCLUSIVE_TRANSITIONS), // exclusive samples
								   ll.GetColAsLong(COL_INCLUSIVE_TRANSITIONS) // inclusive samples
								   );
								ret.Add(m);
							}
							catch (FileNotFoundException) { throw; }
							catch (Exception e) { ERROR.WRITE("ERROR: exception in ModuleSummaryCSVReader (1), e=" + e); }
						}
					}
				}
				catch (FileNotFoundException) { throw; }
				catch (Exception e) { ERROR.WRITE("ERROR: exception in ModuleSummaryCSVReader(2), e=" + e); }
				// Also returned after the outer catch logs an error, holding the modules read
				// before the failure.
				return ret;
			}
		};
	};
};
