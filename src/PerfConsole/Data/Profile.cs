/*
 * Bundles the data sets of one profile: function summary, module summary, caller/callee data, call
 * tree and info. Each setter records its set in the supportedDataTypes bit flags and points that
 * set's command stack at "@" plus the short name. Each getter renames the set to the short name
 * before returning it. Clone copies the flags and shares the same data objects with the original.
 */
using PerfConsole.Data.Output;
using PerfConsole.Data.Types;
using PerfConsole.Settings;


namespace PerfConsole.Data
{
	public class Profile : PerfData
	{
		private FunctionSummaryData functions;
		private ModuleSummaryData modules;
		private CallerCalleeData butterfly;
		private CallTreeData calltree;
		private ProfileInfo info;

		/// <summary>
		/// Bits are only ever added, by the setters; nothing here clears them.
		/// </summary>
		private PerfDataType supportedDataTypes;

		public PerfDataType SupportedDataTypes
		{
			get { return supportedDataTypes; }
		}

		public bool SupportsDataType(PerfDataType flag)
		{
			// True only when every bit of flag is set, e.g. FunctionSummary|CallTree needs both
			// sets present.
			return ((supportedDataTypes & flag) == flag);
		}

		private string shortName;
		///////////////////////////////////////////////////////

		public override PerfData Clone()
		{
			// The data sets are shared, not copied, so a getter renaming a set on the clone
			// renames the original's set too.
			Profile p = new Profile(this.name, this.shortName);
			p.CloneInternal(this);
			p.supportedDataTypes = this.supportedDataTypes;
			p.functions = this.functions;
			p.modules = this.modules;
			p.butterfly = this.butterfly;
			p.calltree = this.calltree;
			p.info = this.info;
			return p;
		}

		public override PerfData CloneEmpty()
		{
			// Reports an error and returns a blank profile with no data sets and no flags.
			ERROR.WRITE("We shouldn't be cloning a Profile in an 'empty' way");
			return new Profile("", "");
		}

		///////////////////////////////////////////////////////

		public Profile(string name, string shortName)
		{
			this.name = name;
			this.shortName = shortName;
			supportedDataTypes = PerfDataType.None;
			functions = null;
			modules = null;
			butterfly = null;
			calltree = null;
		}

		///////////////////////////////////////////////////////

		public string ShortName
		{
			get { return shortName; }
		}

		public FunctionSummaryData Functions
		{
			get
			{//note: we have "name" for commands, but a "shortname" for the data stored in the profile
				// Throws NullReferenceException if Functions was never set; check SupportsDataType
				// first. Every read also overwrites the set's Name.
				functions.Name = shortName;
				return functions;
			}
			set
			{
				supportedDataTypes |= PerfDataType.FunctionSummary;
				functions = value;
				// With shortName "p1", the set's base data object becomes "@p1", while the profile
				// keeps its full name for commands.
				functions.Commands.BaseDataObject = "@" + shortName;

			}
		}

		public ModuleSummaryData Modules
		{
			get
			{
				modules.Name = shortName;
				return modules;
			}
			set
			{
				supportedDataTypes |= PerfDataType.ModuleSummary;
				modules = value;
				modules.Commands.BaseDataObject = "@" + shortName;
			}
		}

		public CallerCalleeData Butterfly
		{
			get
			{
				butterfly.Name = shortName;
				return butterfly;
			}
			set
			{
				supportedDataTypes |= PerfDataType.CallerCallee;
				butterfly = value;
				butterfly.Commands.BaseDataObject = "@" + shortName;
			}
		}

		public CallTreeData CallTree
		{
			get
			{
				calltree.Name = shortName;
				return calltree;
			}
			set
			{
				supportedDataTypes |= PerfDataType.CallTree;
				calltree = value;
				calltree.Commands.BaseDataObject = "@" + shortName;
			}
		}

		public ProfileInfo Info
		{
			get
			{
				info.Name = shortName;
				return info;
			}
			set
			{
				// Info sets a flag too, but neither Print overload reports the info set.
				supportedDataTypes |= PerfDataType.Info;
				info = value;
				info.Commands.BaseDataObject = "@" + shortName;
			}
		}

		public StringList Print(string location)
		{
			StringList sl = new StringList();
			// The same as Print() except that the header line includes the location.
			sl.Add("Profile (" + location + "): " + name);
			if (functions != null)
				sl.Add("    Has FunctionSummaryData (" + functions.Count + " function entries)");
			if (modules != null)
				sl.Add("    Has ModuleSummaryData (" + modules.Count + " module entries)");
			if (butterfly != null)
				sl.Add("    Has Butterfly data (" + butterfly.Count + " butterfly entries)");
			if (calltree != null)
				sl.Add("    Has CallTree (maximum depth = " + calltree.MaxDepth + ")");

			return sl;
		}

		public override StringList Print()
		{
			StringList sl = new StringList();
			sl.Add("Profile: " + name);
			if (functions != null)
				sl.Add("    Has FunctionSummaryData (" + functions.Count + " function entries)");
			if (modules != null)
				sl.Add("    Has ModuleSummaryData (" + modules.Count + " module entries)");
			if (butterfly != null)
				sl.Add("    Has Butterfly data (" + butterfly.Count + " butterfly entries)");
			if (calltree != null)
				sl.Add("    Has CallTree (maximum depth = " + calltree.MaxDepth + ")");

			return sl;
		}

		///////////////////////////////////////////////////////

	}
}
