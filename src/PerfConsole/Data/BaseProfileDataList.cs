/*
 * Defines PerfData, the base for profile data objects, which carry a name and a command stack,
 * plus the capability interfaces and option enums for listing, sorting, searching, trimming and
 * HTML output. BaseProfileDataList implements all of them over one entry type. Sort, Search and
 * Trim never change the receiver. Each builds a new list from CloneEmpty, which copies the name
 * and command stack, and fills it with the chosen entries. Printing passes every entry in order to
 * a printer built by the derived class. Derived classes supply CloneEmpty, the comparer and the
 * two printers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PerfConsole.Data.Output;
using PerfConsole.Data.Output.Html;
using PerfConsole.Data.Types;
using PerfConsole.Settings;


namespace PerfConsole.Data
{
	public abstract class PerfData : IPerfData
	{
		/// <summary>
		/// Each object starts with its own stack. CloneInternal replaces it with the source stack's
		/// Clone(), so a derived list gets its stack from the source rather than holding the same
		/// object.
		/// </summary>
		protected Shared.CommandStack commandStack = new PerfConsole.Shared.CommandStack();
		protected string name = "";

		// Interfaces that your class can support
		public interface IList : IPerfData { void Add(PerfData item); void Close(); int Count { get; } PerfData GetItem(int pos); }
		public interface IHtmlPrintable : IPerfData { StringList GetHtml(); StringList GetHtmlWithCommands(FormCommandCollection commands); }

		public interface ISortable : IPerfData { ISortable Sort(); ISortable Sort(SortField field); ISortable Sort(SortField field, SortDirection direction); }

		public enum SortField { Name, ExclusivePercentage, InclusivePercentage, Address };
		public enum SortDirection { Ascending, Descending };

		public interface ISearchable : IPerfData { ISearchable Search(string matchString); ISearchable Search(string matchString, SearchField field); ISearchable Search(string matchString, SearchType matchType); ISearchable Search(string matchString, SearchField field, SearchType matchType); }

		public enum SearchField { Name, Module, ModuleAndName };
		public enum SearchType { Contains, BeginsWith, EndsWith, ExactlyMatches };

		public interface ITrimable : IPerfData { ITrimable Trim(TrimField field, TrimCutoff cutoff, float amount); }

		public enum TrimField { InclusivePercentage, ExclusivePercentage };
		public enum TrimCutoff { LessThan, GreaterThan };

		///////////////////////////////////////////////////////
		/// <summary>
		/// This is the method all derived classes have to implement to clone themselves
		/// This method should create NEW derived class based on the corrent information
		/// in the current class. Use CloneInternal
		/// </summary>
		/// <returns></returns>
		public abstract PerfData Clone();

		/// <summary>
		/// This is the method all derived classes have to implement to create an empty
		/// 'version' of themselves, so only a select number of items can be added to it.
		/// Clone() won't do for that, because it copies all the items from the list.
		/// CloneEmpty() just creates an empty object and CloneInternal() copies the
		/// internal variables.
		/// </summary>
		/// <returns></returns>
		public abstract PerfData CloneEmpty();

		/// <summary>
		/// Copies name and command stack from the given object onto this one. Derived CloneEmpty
		/// implementations call it, so an empty clone still carries the source's identity.
		/// </summary>
		protected void CloneInternal(PerfData objectToClone)
		{
			this.name = objectToClone.name;
			this.commandStack = (Shared.CommandStack)objectToClone.commandStack.Clone();
		}

		///////////////////////////////////////////////////////

		public Shared.CommandStack Commands
		{
			get { return commandStack; }
			// The setter stores the given reference, so this object then shares that stack with
			// whoever passed it.
			set { commandStack = value; }
		}

		public void ResetCommandStack()
		{
			commandStack = new Shared.CommandStack();
		}

		public void ResetCommandStack(Shared.CommandStack cs)
		{
			commandStack = cs;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public virtual StringList Print()
		{
			// The base prints nothing; lists override this with a table.
			return new StringList();
		}
	}

	abstract public class BaseProfileDataList<EntryType, TablePrinter, HtmlTablePrinter> : PerfData
		, PerfData.IList, PerfData.ISortable, PerfData.ISearchable, PerfData.ITrimable, PerfData.IHtmlPrintable, IEnumerable<EntryType>
		where EntryType : Types.Base<EntryType>, IBaseEntry, IMatchableEntry
		where TablePrinter : ConsoleTablePrinter<EntryType>
		where HtmlTablePrinter : ConsoleTablePrinterHtml<EntryType>
	{
		/// <summary>
		/// Entries in insertion order. Sort reorders only a copy of this list, never this one.
		/// </summary>
		protected List<EntryType> list;

		protected abstract TablePrinter GetTablePrinter();
		protected abstract IComparer<EntryType> GetComparer(SortField field, SortDirection direction);

		protected abstract HtmlTablePrinter GetHtmlTablePrinter(FormCommandCollection commands);
	
		///////////////////////////////////////////////////////

		public BaseProfileDataList(string name)
		{
			this.name = name;
			list = new List<EntryType>();
		}

		public virtual void Add(EntryType item)
		{
			list.Add(item);
		}

		public override PerfData Clone()
		{
			// The clone holds the same entry objects, not copies, because the entry type is a
			// class and AddRange copies references.
			BaseProfileDataList<EntryType, TablePrinter, HtmlTablePrinter> bl = (BaseProfileDataList<EntryType, TablePrinter, HtmlTablePrinter>)CloneEmpty();
			bl.CloneInternal(this);
			bl.list.AddRange(list);
			return bl;
		}

		public override StringList Print()
		{
			TablePrinter printer = GetTablePrinter();
			// This goes through Count and GetItem rather than the list, so overrides in derived
			// classes control what is printed.
			for (int i = 0; i < Count; i++)
			{
				printer.Add((EntryType)GetItem(i));
			}
			return printer.PrintTable();
		}

		///////////////////////////////////////////////////////

		public virtual EntryType this[int pos]
		{
			get { return list[pos]; }
		}

		///////////////////////////////////////////////////////

		public virtual void Add(PerfData item)
		{
			// Throws InvalidCastException if the item is not of this list's entry type.
			IBaseEntry interfaceItem = (IBaseEntry)item;
			Add((EntryType)interfaceItem);
		}

		public virtual void Close()
		{
		}

		public virtual int Count
		{
			get { return list.Count; }
		}

		public virtual PerfData GetItem(int pos)
		{
			return list[pos];
		}

		///////////////////////////////////////////////////////

		public virtual ISortable Sort()
		{
			// Default order is inclusive percentage, highest first.
			return Sort(SortField.InclusivePercentage, SortDirection.Descending);
		}

		public virtual ISortable Sort(SortField field)
		{
			return Sort(field, SortDirection.Descending);
		}

		public virtual ISortable Sort(SortField field, SortDirection direction)
		{
			// The receiver stays in its old order; the sorted result is a separate clone.
			BaseProfileDataList<EntryType, TablePrinter, HtmlTablePrinter> bl = (BaseProfileDataList<EntryType, TablePrinter, HtmlTablePrinter>)Clone();
			bl.list.Sort(GetComparer(field, direction));
			return bl;
		}

		///////////////////////////////////////////////////////

		public virtual ISearchable Search(string matchString)
		{
			// Default search: the name contains matchString.
			return Search(matchString, SearchField.Name, SearchType.Contains);
		}

		public virtual ISearchable Search(string matchString, SearchField field)
		{
			return Search(matchString, field, SearchType.Contains);
		}

		public virtual ISearchable Search(string matchString, SearchType type)
		{
			return Search(matchString, SearchField.Name, type);
		}

		public virtual ISearchable Search(string matchString, SearchField field, SearchType matchType)
		{
			// Matches go through the virtual Add and then Close, so derived lists can process
			// entries as they arrive. With no matches, the result is an empty list that keeps the
			// name and commands.
			BaseProfileDataList<EntryType, TablePrinter, HtmlTablePrinter> bl = (BaseProfileDataList<EntryType, TablePrinter, HtmlTablePrinter>)this.CloneEmpty();
			for (int i = 0; i < Count; i++)
			{
				EntryType entry = (EntryType)this.GetItem(i);
				if (entry.IsMatch(matchString, field, matchType))
					bl.Add(entry);
			}
			bl.Close();
			return bl;
		}

		///////////////////////////////////////////////////////

		public ITrimable Trim(TrimField field, TrimCutoff cutoff, float amount)
		{
			BaseProfileDataList<EntryType, TablePrinter, HtmlTablePrinter> bl = (BaseProfileDataList<EntryType, TablePrinter, HtmlTablePrinter>)this.CloneEmpty();
			for (int i = 0; i < Count; i++)
			{
				IBaseEntry entry = (IBaseEntry)this.GetItem(i);
				// Both TrimField values set testValue, so the 0 default is only reached for a
				// value outside the enum.
				float testValue = 0;
				switch (field)
				{
					case TrimField.InclusivePercentage:
						testValue = entry.InclusivePercentage;
						break;
					case TrimField.ExclusivePercentage:
						testValue = entry.ExclusivePercentage;
						break;
				}
				bool matches = false;
				switch (cutoff)
				{
					// Both cutoffs include the boundary. With amount 5, an entry at exactly 5.0 is
					// kept by GreaterThan and by LessThan.
					case TrimCutoff.GreaterThan:
						if (testValue >= amount)
							matches = true;
						break;
					case TrimCutoff.LessThan:
						if (testValue <= amount)
							matches = true;
						break;
				}
				if (matches)
					bl.Add((PerfData)entry);
			}
			bl.Close();
			return bl;
		}

		///////////////////////////////////////////////////////

		public virtual StringList GetHtml()
		{
			// Passing null means the HTML table is built without form commands.
			HtmlTablePrinter printer = GetHtmlTablePrinter(null);
			for (int i = 0; i < Count; i++)
			{
				printer.Add((EntryType)GetItem(i));
			}
			// EndTable is called before PrintTable so the table is closed in the output.
			printer.EndTable();
			return printer.PrintTable();
		}

		public virtual StringList GetHtmlWithCommands(FormCommandCollection commands)
		{
			HtmlTablePrinter printer = GetHtmlTablePrinter(commands);
			for (int i = 0; i < Count; i++)
			{
				printer.Add((EntryType)GetItem(i));
			}
			printer.EndTable();
			return printer.PrintTable();
		}

		///////////////////////////////////////////////////////
		/// Section for supporting custom iterators
		/// 

		// IEnumerator<T> interface - used by foreach

		public IEnumerator< EntryType > GetEnumerator()
		{
			// Count is read again on every step, so the loop follows the current virtual Count and
			// GetItem.
			for (int i = 0; i < Count; i++)
				yield return (EntryType)GetItem(i);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			for(int i = 0; i < Count; i++)
				yield return GetItem(i);
		}
	}

}
