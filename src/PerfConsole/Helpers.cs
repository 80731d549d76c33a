/*
 * Builds a short readable name for a type, adding generic arguments in angle brackets.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;


namespace PerfConsole
{
    abstract class Helpers
    {
		/// <summary>
		/// Type.Name keeps the backtick arity, and arguments use only their own Name. For example,
		/// Dictionary&lt;string,int&gt; gives "Dictionary`2&lt;String,Int32&gt;",
		/// List&lt;List&lt;int&gt;&gt; gives "List`1&lt;List`1&gt;", and null gives "Null".
		/// </summary>
		public static string TypeToString(Type t)
		{
			if (t == null)
				return "Null";
			string tStr = t.Name;
			if (t.IsGenericType)
			{
				tStr += "<";
				Type[] genTypes = t.GetGenericArguments();
				for (int i = 0; i < genTypes.Length; i++)
				{
					Type gt = genTypes[i];
					tStr += gt.Name;
					if (i < genTypes.Length - 1)
						tStr += ",";
				}
				tStr += ">";
			}
			return tStr;
		}
    }
}
