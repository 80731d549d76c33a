/*
 * Writes a small profile to disk. Write creates an empty .vsp and then builds the rows of each
 * report with Row, which places the values at the column positions its Layout gives and leaves
 * every other column empty. Report then writes a header of generic FieldN names, one per column,
 * followed by the rows. The instrumented flag chooses a whole second set of layouts, so only the
 * positions and the column count differ between the two kinds of report.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PerfConsole.Tests
{
    /// <summary>
    /// Writes a profile as the profiler leaves it: name.vsp with its five CSV reports beside it,
    /// CRLF lines, a header row whose column count tells sampled from instrumented reports.
    /// Main calls Worker, which calls Parse and Log; Main also calls Parse directly.
    /// </summary>
    static class TestProfile
    {
        // name, module, address, exclusive samples, inclusive samples
        static readonly object[][] functions =
        {
            new object[] { "Main.Program.Main(string[])", "app.exe", 4096, 5, 100 },
            new object[] { "Main.Worker.Run()", "app.exe", 4200, 30, 90 },
            new object[] { "System.Text.Parse(int,int)", "lib.dll", 8192, 60, 60 },
            new object[] { "Util.Helper.Log", "lib.dll", 8300, 5, 5 },
        };

        // Field positions of: name, exclusive, inclusive, exclusive %, inclusive %, address, module,
        // then the field count, per report and layout.
        class Layout
        {
            /// <summary>
            /// A value of -1 means the report has no such column. Row skips Module, Address and
            /// Source when they are -1, and it writes First only when it is given a value. Source
            /// and Line default to -1, so only the function summary layouts get source columns.
            /// </summary>
            public int Name, Exc, Inc, ExcPct, IncPct, Address, Module, First, Count, Source = -1, Line = -1;
        }

        /// <summary>
        /// Sampled function summary, 23 fields: the name at 0, exclusive at 1, inclusive at 2, and
        /// the address last at 22.
        /// </summary>
        static readonly Layout sampledFunctions = new Layout { Name = 0, Exc = 1, Inc = 2, Line = 7, Source = 8, Module = 9, ExcPct = 12, IncPct = 13, Address = 22, First = -1, Count = 23 };
        /// <summary>
        /// The instrumented layouts hold the same values at other positions in wider rows, 48
        /// fields here. The header's column count is all that separates the two kinds.
        /// </summary>
        static readonly Layout instrFunctions = new Layout { Address = 7, Line = 8, Name = 18, Source = 19, Module = 21, Exc = 25, Inc = 27, ExcPct = 43, IncPct = 45, First = -1, Count = 48 };
        /// <summary>
        /// Module reports have no module or address column, because the name field holds the module
        /// itself.
        /// </summary>
        static readonly Layout sampledModules = new Layout { Name = 0, Exc = 1, Inc = 2, ExcPct = 9, IncPct = 10, Address = -1, Module = -1, First = -1, Count = 18 };
        static readonly Layout instrModules = new Layout { Name = 16, Exc = 20, Inc = 22, ExcPct = 38, IncPct = 40, Address = -1, Module = -1, First = -1, Count = 43 };
        /// <summary>
        /// Call tree rows start with the depth at field 0.
        /// </summary>
        static readonly Layout sampledTree = new Layout { First = 0, Name = 1, Exc = 2, Inc = 3, Module = 10, ExcPct = 13, IncPct = 14, Address = 21, Count = 23 };
        static readonly Layout instrTree = new Layout { First = 0, Address = 8, Name = 19, Module = 21, Exc = 25, Inc = 27, ExcPct = 43, IncPct = 45, Count = 48 };
        /// <summary>
        /// Caller/callee rows start with the row type at field 0.
        /// </summary>
        static readonly Layout sampledCallers = new Layout { First = 0, Name = 1, Exc = 2, Inc = 3, Module = 10, ExcPct = 13, IncPct = 14, Address = 20, Count = 21 };
        static readonly Layout instrCallers = new Layout { First = 0, Address = 14, Name = 25, Module = 28, Exc = 32, Inc = 34, ExcPct = 50, IncPct = 52, Count = 55 };

        /// <summary>Writes dir/name.vsp and its reports and returns the .vsp path.</summary>
        public static string Write(string dir, string name, bool instrumented = false)
        {
            Directory.CreateDirectory(dir);
            string vsp = Path.Combine(dir, name + ".vsp");
            // The .vsp is written empty, and all the data goes into the CSV reports beside it.
            File.WriteAllText(vsp, "");

            var rows = new List<string>();
            foreach (object[] f in functions)
                rows.Add(Row(instrumented ? instrFunctions : sampledFunctions, null, f));
            Report(dir, name, "FunctionSummary", instrumented ? instrFunctions : sampledFunctions, rows);

            rows.Clear();
            // Module rows pass null as the module and 0 as the address. Those layouts mark both
            // columns -1, so Row leaves them out. lib.dll gets 65/65 and app.exe gets 35/100.
            rows.Add(Row(instrumented ? instrModules : sampledModules, null, new object[] { "lib.dll", null, 0, 65, 65 }));
            rows.Add(Row(instrumented ? instrModules : sampledModules, null, new object[] { "app.exe", null, 0, 35, 100 }));
            Report(dir, name, "ModuleSummary", instrumented ? instrModules : sampledModules, rows);

            Layout tree = instrumented ? instrTree : sampledTree;
            rows.Clear();
            // The depths run 1, 2, 3, 3, 2: Main, then Worker under it, then Parse and Log under
            // Worker. A second Parse with zero samples follows at depth 2 for Main's direct call.
            rows.Add(Row(tree, 1, functions[0]));
            rows.Add(Row(tree, 2, functions[1]));
            rows.Add(Row(tree, 3, functions[2]));
            rows.Add(Row(tree, 3, functions[3]));
            rows.Add(Row(tree, 2, new object[] { "System.Text.Parse(int,int)", "lib.dll", 8192, 0, 0 }));
            Report(dir, name, "CallTree", tree, rows);

            // Rows of type 0 are functions, 1 their callers and 2 their callees.
            Layout callers = instrumented ? instrCallers : sampledCallers;
            rows.Clear();
            // There are two groups: Worker with its caller Main and its callees Parse and Log,
            // then Parse with its caller Worker.
            rows.Add(Row(callers, 0, functions[1]));
            rows.Add(Row(callers, 1, functions[0]));
            rows.Add(Row(callers, 2, functions[2]));
            rows.Add(Row(callers, 2, functions[3]));
            rows.Add(Row(callers, 0, functions[2]));
            rows.Add(Row(callers, 1, functions[1]));
            Report(dir, name, "CallerCallee", callers, rows);

            // The header report holds name,value lines. ViewTests expects "Samples (Broken) = 2"
            // and "Target = run.exe" from it.
            File.WriteAllText(Path.Combine(dir, name + "_Header.CSV"),
                "Samples (Broken),2\r\nSamples (Aborted),1\r\nTarget," + name + ".exe\r\n");
            return vsp;
        }

        /// <summary>
        /// first is the depth or row type for the tree and caller reports, and null for the
        /// summaries.
        /// </summary>
        static string Row(Layout layout, int? first, object[] f)
        {
            // Every field starts as an empty string, so unused columns still join into exactly
            // Count comma-separated fields.
            var fields = new string[layout.Count];
            for (int i = 0; i < fields.Length; i++)
                fields[i] = "";
            if (first.HasValue)
                fields[layout.First] = first.ToString();
            // Only the name can hold a comma, as in Parse(int,int), and it is quoted so the reader
            // keeps it as one field.
            fields[layout.Name] = Quote((string)f[0]);
            if (layout.Module >= 0)
                fields[layout.Module] = (string)f[1];
            if (layout.Address >= 0)
                fields[layout.Address] = f[2].ToString();
            // The function summary names each function's source as the build machine saw it.
            if (layout.Source >= 0)
            {
                // The file name is the second dotted part of the function name: Main.Worker.Run()
                // gives C:\build\Worker.cs and Util.Helper.Log gives Helper.cs. The line is always
                // 12.
                fields[layout.Source] = @"C:\build\" + ((string)f[0]).Split('.')[1] + ".cs";
                fields[layout.Line] = "12";
            }
            fields[layout.Exc] = f[3].ToString();
            fields[layout.Inc] = f[4].ToString();
            // The samples add up to 100, so the percentages equal them.
            fields[layout.ExcPct] = f[3] + ".0";
            fields[layout.IncPct] = f[4] + ".0";
            return string.Join(",", fields);
        }

        static string Quote(string s)
        {
            // A quote is added only for commas, and quotes inside the value are not escaped.
            return s.Contains(",") ? "\"" + s + "\"" : s;
        }

        static void Report(string dir, string name, string report, Layout layout, List<string> rows)
        {
            var sb = new StringBuilder();
            // The header names the columns Field0 to FieldN-1, so the header carries only the
            // column count.
            for (int i = 0; i < layout.Count; i++)
                sb.Append(i == 0 ? "" : ",").Append("Field" + i);
            // Rows end in CRLF, as the summary states.
            sb.Append("\r\n");
            foreach (string row in rows)
                sb.Append(row).Append("\r\n");
            File.WriteAllText(Path.Combine(dir, name + "_" + report + ".CSV"), sb.ToString());
        }
    }
}
