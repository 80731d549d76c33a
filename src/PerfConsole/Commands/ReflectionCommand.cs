/*
 * Base class that turns a command's public static Invoke overloads into a callable command with
 * generated usage text. On first use, InitReflectionCommandInvoke scans the subclass with
 * DelegateToSearchCommandMethodCriteria and indexes each overload by its parameter count and by
 * whether its first parameter takes piped data. InvokeCommand splits the argument text, counts a
 * piped object as one more argument, looks up the matching overload, converts each text argument
 * to its parameter type, calls the method by reflection and records the call on the result's
 * command stack. Usage reads the same index to print one line per overload. Bad arguments are
 * reported and yield null; an unsupported count prints the usage.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using PerfConsole;
using PerfConsole.Data;
using PerfConsole.Shared;

namespace PerfConsole.Commands
{
    public abstract class ReflectionCommand : Command
    {
        /// <summary>
        /// All caches start empty and are filled lazily by InitReflectionCommandInvoke, from Usage
        /// or InvokeCommand, whichever runs first.
        /// </summary>
        public ReflectionCommand()
        {
            usage = null;
            invokeableMethods = null;
            methodParameters = null;
            methodParamNumMap = null;
            maxParameters = -1;
        }

        /// <summary>
        /// Built on first read and cached in usage.
        /// </summary>
        public sealed override ColoredText Usage
        {
            get
            {
                if (usage != null)
                {
                    return usage;
                }

                if (invokeableMethods == null)
                {
                    InitReflectionCommandInvoke();
                }
                Dictionary<string, System.Type> enums = new Dictionary<string, System.Type>();

                usage = new ColoredText();
                usage.Push("Usage: ");
                // First pass: overloads that take piped data, in increasing parameter count, each
                // printed as '<input type> | name <param:Type> ... | <return type>'; the second
                // pass below prints the overloads without piped data.
                for (int paramNum = 0; paramNum < methodParamNumMap.Length; paramNum++)
                {
                    int mi = methodParamNumMap[paramNum].perfData;
                    if (mi != -1)
                    {
                        MethodInfo objMethodInfo = invokeableMethods[mi];

                        ParameterInfo objPerfDataParameter = null;
                        int objTempParamNum = 0;
                        // Sized by the total parameter count; the piped parameter is recorded
                        // separately, so at most paramNum - 1 entries are used.
                        ParameterInfo[] objTempParams = new ParameterInfo[paramNum];
                        if (paramNum > 0)
                        {
                            foreach (ParameterInfo objParam in methodParameters[mi])
                            {
                                Type objParamType = objParam.ParameterType;
                                if (objParamType == typeof(System.String) ||
                                    objParamType == typeof(System.Int32) ||
                                    objParamType == typeof(System.Int64) ||
                                    objParamType == typeof(System.Single) ||
                                    objParamType == typeof(System.Double) ||
                                    objParamType == typeof(System.Boolean))
                                {
                                    objTempParams[objTempParamNum++] = objParam;
                                }
                                else if (objParamType.IsEnum)
                                {
                                    objTempParams[objTempParamNum++] = objParam;
                                    // Enums are keyed by their simple name, so only the first type
                                    // seen under a given name is listed.
                                    if (!enums.ContainsKey(objParamType.Name))
                                    {
                                        enums.Add(objParamType.Name, objParamType);
                                    }
                                }
                                else
                                {
                                    // The one non-simple parameter is the piped input, shown
                                    // before the pipe sign.
                                    objPerfDataParameter = objParam;
                                }
                            }
                        }

                        usage.Push(Environment.NewLine + "       ");
                        if (objPerfDataParameter != null)
                        {
                            usage.Push(Helpers.TypeToString(objPerfDataParameter.ParameterType) + " | ");
                        }
                        usage.Push(Name, ColorHolder.Color.Green);
                        for (int j = 0; j < objTempParamNum; j++)
                        {
                            usage.Push(" <" + objTempParams[j].Name + ":" + objTempParams[j].ParameterType.Name + ">", ColorHolder.Color.DarkGreen);
                        }
                        if (objMethodInfo.ReturnType != typeof(void))
                        {
                            usage.Push(" | " + Helpers.TypeToString(objMethodInfo.ReturnType));
                        }
                    }
                }

                for (int paramNum = 0; paramNum < methodParamNumMap.Length; paramNum++)
                {
                    int mi = methodParamNumMap[paramNum].noPerfData;
                    if (mi != -1)
                    {
                        MethodInfo objMethodInfo = invokeableMethods[mi];

                        int objTempParamNum = 0;
                        ParameterInfo[] objTempParams = new ParameterInfo[paramNum];
                        if (paramNum > 0)
                        {
                            foreach (ParameterInfo objParam in methodParameters[mi])
                            {
                                Type objParamType = objParam.ParameterType;
                                if (objParamType == typeof(System.String) ||
                                    objParamType == typeof(System.Int32) ||
                                    objParamType == typeof(System.Int64) ||
                                    objParamType == typeof(System.Single) ||
                                    objParamType == typeof(System.Double) ||
                                    objParamType == typeof(System.Boolean))
                                {
                                    objTempParams[objTempParamNum++] = objParam;
                                }
                                else if (objParamType.IsEnum)
                                {
                                    objTempParams[objTempParamNum++] = objParam;
                                    if (!enums.ContainsKey(objParamType.Name))
                                    {
                                        enums.Add(objParamType.Name, objParamType);
                                    }
                                }
                                else
                                {
                                    // Reaching this means a complex type got into a non-piped
                                    // overload; it is reported, and the listing carries on.
                                    ERROR.WRITE("These are supposed to be noPerfData types, there should be no complex type.");
                                }
                            }
                        }
                        
                        usage.Push(Environment.NewLine + "       ");
                        usage.Push(Name, ColorHolder.Color.Green);
                        for (int j = 0; j < objTempParamNum; j++)
                        {
                            usage.Push(" <" + objTempParams[j].Name + ":" + objTempParams[j].ParameterType.Name + ">", ColorHolder.Color.DarkGreen);
                        }
                        
                        if (objMethodInfo.ReturnType != typeof(void))
                        {
                            usage.Push(" | " + Helpers.TypeToString(objMethodInfo.ReturnType));
                        }
                    }
                }

                // Trailing section that lists each enum parameter type with its values, sorted by
                // type name.
                ICollection<string> keys = enums.Keys;
                if (keys.Count > 0)
                {
                    usage.Push(Environment.NewLine + Environment.NewLine);
                    usage.Push("Have enum paramters:" + Environment.NewLine);
                    string[] enumNames = new string[keys.Count];
                    keys.CopyTo(enumNames, 0);
                    Array.Sort(enumNames);
                    for (int j = 0; j < enumNames.Length; j++)
                    {
                        Type enumType = enums[enumNames[j]];
                        usage.Push("       " + enumType.Name + " { ");
                        String[] names = Enum.GetNames(enumType);
                        for (int i = 0; i < names.Length; i++)
                        {
                            // GreaterThan and LessThan are shown as '>' and '<', the spellings
                            // InvokeCommand maps back to these names.
                            if (names[i].ToLower() == "greaterthan")
                            {
                                names[i] = ">";
                            }
                            else if (names[i].ToLower() == "lessthan")
                            {
                                names[i] = "<";
                            }
                            if (i < (names.Length - 1))
                            {
                                usage.Push(names[i] + ", ");
                            }
                            else
                            {
                                usage.Push(names[i]);
                            }
                        }

                        // No newline follows the last enum's closing brace.
                        if (j < (enums.Count - 1))
                        {
                            usage.Push(" }" + Environment.NewLine);
                        }
                        else
                        {
                            usage.Push(" }");
                        }
                    }
                }

                return usage;
            }
        }

        /// <summary>
        /// Lazily built usage text; null until first read.
        /// </summary>
        private ColoredText usage;
        /// <summary>
        /// Discovered Invoke overloads; null means InitReflectionCommandInvoke has not yet run.
        /// </summary>
        private MethodInfo[] invokeableMethods;
        /// <summary>
        /// Parameters of each overload, parallel to invokeableMethods.
        /// </summary>
        private ParameterInfo[][] methodParameters;
        /// <summary>
        /// Indexed by parameter count with the piped parameter included; each entry holds the
        /// invokeableMethods index of the piped and of the non-piped overload with that count, or
        /// -1.
        /// </summary>
        private MethodNumMap[] methodParamNumMap;
        /// <summary>
        /// Largest parameter count over all overloads; -1 before initialization.
        /// </summary>
        private int maxParameters;

        /// <summary>
        /// Pairs a discovered method with whether its first parameter receives piped data.
        /// </summary>
        internal class CommandMethodInfoWrapper
        {
            public CommandMethodInfoWrapper(MethodInfo mi, bool hasPerfDataType)
            {
                this.mi = mi;
                this.hasPerfDataType = hasPerfDataType;
            }

            public bool hasPerfDataType;
            public MethodInfo mi;
        }

        /// <summary>
        /// MemberFilter for Type.FindMembers that also collects results: objSearch is the
        /// List&lt;CommandMethodInfoWrapper&gt; that each accepted method is added to. A method is
        /// accepted only if it is named Invoke and returns void, a PerfData-derived type or exactly
        /// one of CoreCommands.acceptableCommandInterfaces. Its parameters must be string, int,
        /// long, float, double, bool or enums, except that the first may instead be
        /// PerfData-derived or an acceptable interface, which marks it as piped. For example,
        /// Invoke(PerfData, ShowCommands) is accepted with the piped flag set.
        /// </summary>
        public static bool DelegateToSearchCommandMethodCriteria(MemberInfo objMemberInfo, Object objSearch)
        {
            if (!objMemberInfo.Name.ToString().Equals("Invoke"))
            {
                return false;
            }

            // FindMembers is asked only for methods, so this cast holds for every member passed
            // in.
            MethodInfo objMethodInfo = objMemberInfo as MethodInfo;

            Type objReturnType = objMethodInfo.ReturnType;
            if (objReturnType != typeof(PerfData) && objReturnType != typeof(void) && !objReturnType.IsSubclassOf(typeof(PerfData)))
            {
                bool acceptableReturn = false;
                foreach (Type acceptableType in CoreCommands.acceptableCommandInterfaces)
                {
                    if (objReturnType == acceptableType)
                    {
                        acceptableReturn = true;
                        break;
                    }
                }
                if (!acceptableReturn)
                {
                    ERROR.WRITE("Return type doesn't match acceptable type.");
                    return false;
                }
            }

            bool hasPerfDataType = false;
            ParameterInfo[] objMethodParameters = objMethodInfo.GetParameters();
            for (int i = 0; i < objMethodParameters.Length; i++)
            {
                ParameterInfo objMethodParameter = objMethodParameters[i];
                Type objParamType = objMethodParameter.ParameterType;
                if (objParamType == typeof(PerfData) || objParamType.IsSubclassOf(typeof(PerfData)))
                {
                    // A PerfData parameter anywhere but first is rejected, because the piped
                    // object can only bind to the first parameter.
                    if (i > 0)
                    {
                        ERROR.WRITE("Method has a PerfData parameter that is at position > 0.");
                        return false;
                    }
                    hasPerfDataType = true;
                }
                else if (objParamType != typeof(string) &&
                    objParamType != typeof(int) &&
                    objParamType != typeof(long) &&
                    objParamType != typeof(float) &&
                    objParamType != typeof(double) &&
                    objParamType != typeof(bool) &&
                    !objParamType.IsEnum)
                {
                    // Any other type must be first and must match an acceptable interface exactly;
                    // it then counts as the piped parameter.
                    if (i > 0)
                    {
                        ERROR.WRITE("Method has a non-primitive parameter in position > 0.");
                        return false;
                    }
                    bool acceptableParam = false;
                    foreach (Type acceptableType in CoreCommands.acceptableCommandInterfaces)
                    {
                        if (objParamType == acceptableType)
                        {
                            hasPerfDataType = true;
                            acceptableParam = true;
                            break;
                        }
                    }
                    if (!acceptableParam)
                    {
                        ERROR.WRITE("Parameter (" + Helpers.TypeToString(objParamType) + ") doesn't match acceptable type.");
                        return false;
                    }
                }
            }
            ((List<CommandMethodInfoWrapper>)objSearch).Add(new CommandMethodInfoWrapper((MethodInfo)objMemberInfo, hasPerfDataType));

            return true;
        }

        /// <summary>
        /// Scans only public static methods declared on the concrete command type itself, so Invoke
        /// methods inherited from a base class are not seen.
        /// </summary>
        private void InitReflectionCommandInvoke()
        {
            List<CommandMethodInfoWrapper> objMethods = new List<CommandMethodInfoWrapper>();
            this.GetType().FindMembers(
                System.Reflection.MemberTypes.Method,
                System.Reflection.BindingFlags.DeclaredOnly |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                DelegateToSearchCommandMethodCriteria,
                objMethods);
            // With no suitable methods, a message is written and the arrays are left empty;
            // maxParameters is then 0 and the map's single entry stays -1, so every call ends in
            // the 'doesn't support' error.
            if (objMethods.Count == 0)
            {
                MESSAGE.WRITE("command: " + Name + " has no suitable methods which are invokeable by ReflectionCommand");
            }

            invokeableMethods = new MethodInfo[objMethods.Count];
            methodParameters = new ParameterInfo[objMethods.Count][];
            maxParameters = 0;
            for (int i = 0; i < objMethods.Count; i++)
            {
                invokeableMethods[i] = objMethods[i].mi;
                methodParameters[i] = objMethods[i].mi.GetParameters();
                maxParameters = Math.Max(maxParameters, methodParameters[i].Length);
            }

            // One slot for each count from 0 to maxParameters, so a count can index the map
            // directly.
            methodParamNumMap = new MethodNumMap[maxParameters + 1];
            for (int i = 0; i < maxParameters + 1; i++)
            {
                // Struct entries default to 0, which would point at the first method; -1 marks a
                // free slot.
                methodParamNumMap[i].noPerfData = -1;
                methodParamNumMap[i].perfData = -1;
            }
            for (int mi = 0; mi < methodParameters.Length; mi++)
            {
                int argNum = methodParameters[mi].Length;
                // Each (count, piped) slot can hold one overload: the slot must still be -1, the
                // condition given to ERROR.CONDITIONAL_THROW with
                // CommandDefinitionUnsupportedException. Set, for example, fills non-piped slots
                // 0, 1 and 2 with its three overloads.
                if (objMethods[mi].hasPerfDataType)
                {
                    ERROR.CONDITIONAL_THROW(methodParamNumMap[argNum].perfData == -1, new CommandDefinitionUnsupportedException());
                    methodParamNumMap[argNum].perfData = mi;
                }
                else
                {
                    ERROR.CONDITIONAL_THROW(methodParamNumMap[argNum].noPerfData == -1, new CommandDefinitionUnsupportedException());
                    methodParamNumMap[argNum].noPerfData = mi;
                }
            }
        }

        /// <summary>
        /// Called with the piped object, or null, and the raw argument text. Returns the method's
        /// PerfData result, or null for void methods, null results and reported errors.
        /// </summary>
        public sealed override PerfData InvokeCommand(PerfData obj, string input)
        {
            if (invokeableMethods == null)
            {
                InitReflectionCommandInvoke();
            }

            PerfData objResult = null;
            // Sized to the largest overload, which bounds the number of text arguments any
            // overload can take.
            string[] str = new string[maxParameters];
            int argCount = Command.SplitParameters(input, ref str);
            bool hasPerfData = obj != null;
            if (hasPerfData)
            {
                // The piped object fills one parameter, so the count matches map indices that
                // include it. Example: 'data | help' has 0 text arguments plus 1 and selects
                // Invoke(PerfData), while plain 'help find' has 1 and selects the non-piped
                // Invoke(string).
                argCount = argCount + 1;
            }
            try
            {
                // A count beyond the map, or a slot still at -1, raises IndexOutOfRangeException,
                // which is caught at the bottom and reported as an unsupported parameter count.
                int mi = hasPerfData ? methodParamNumMap[argCount].perfData :  methodParamNumMap[argCount].noPerfData;
                MethodInfo objSelectedMethod = invokeableMethods[mi];
                ParameterInfo[] objParamInfo = methodParameters[mi];
                int i = 0;
                try
                {
                    object[] objParams = new object[objParamInfo.Length];

                    // k walks the text arguments while i walks the parameters; the piped parameter
                    // consumes no text.
                    int k = 0;

                    for (; i < objParams.Length; i++)
                    {
                        Type objParamType = objParamInfo[i].ParameterType;
                        if (objParamType == typeof(System.String))
                        {
                            objParams[i] = str[k++];
                        }
                        else if (objParamType == typeof(System.Int32))
                        {
                            // Numbers use the standard Parse methods; text that does not parse
                            // throws FormatException, which is reported below with the parameter's
                            // name.
                            objParams[i] = Int32.Parse(str[k++]);
                        }
                        else if (objParamType == typeof(System.Int64))
                        {
                            objParams[i] = Int64.Parse(str[k++]);
                        }
                        else if (objParamType == typeof(System.Single))
                        {
                            objParams[i] = Single.Parse(str[k++]);
                        }
                        else if (objParamType == typeof(System.Double))
                        {
                            objParams[i] = Double.Parse(str[k++]);
                        }
                        else if (objParamType == typeof(System.Boolean))
                        {
                            bool objTmp = false;
                            // Booleans accept only 'true' or 'false', in any case.
                            String objBoolStr = str[k++].ToLower();
                            if (objBoolStr.Equals("true"))
                            {
                                objTmp = true;
                            }
                            else if (objBoolStr.Equals("false"))
                            {
                                objTmp = false;
                            }
                            else
                            {
                                throw new System.FormatException("booleans can only be 'true' or 'false'");
                            }
                            objParams[i] = objTmp;
                        }
                        else if (objParamType.IsEnum)
                        {
                            // Enum text is matched case-insensitively, and '<' and '>' stand for
                            // LessThan and GreaterThan.
                            k++;
                            string enumName = str[k - 1].ToLower();
                            switch (enumName)
                            {
                                case "<": enumName = "lessthan"; break;
                                case ">": enumName = "greaterthan"; break;
                            }
                            String[] enumNames = Enum.GetNames(objParamType);
                            String key = Array.Find<string>(enumNames, delegate(String name) { return name.ToLower() == enumName; });
                            // Without an exact name, the value whose name shares the longest
                            // leading run with the input wins, with ties going to the first in
                            // sorted order. Only the common leading run counts, so extra trailing
                            // characters do not prevent a match: for ShowCommands, 'a' and 'alx'
                            // both give All, while 'x' matches nothing and throws FormatException.
                            if (key == null)
                            {
                                enumName = str[k - 1].ToLower();
                                Array.Sort(enumNames);
                                int longestFind = 0;
                                int bestIndex = 0;
                                int[] matchLengths = new int[enumNames.Length];
                                for (int j = 0; j < enumNames.Length; j++)
                                {
                                    string compareStr = enumNames[j].ToLower();
                                    for (int c = 0; c < enumName.Length; c++)
                                    {
                                        if (c < compareStr.Length && enumName[c] == compareStr[c])
                                        {
                                            matchLengths[j]++;
                                            continue;
                                        }
                                        break;
                                    }
                                    int l = Math.Max(matchLengths[j], longestFind);
                                    if (l != longestFind)
                                    {
                                        longestFind = l;
                                        bestIndex = j;
                                    }
                                }
                                if (longestFind > 0)
                                {
                                    enumName = enumNames[bestIndex];
                                }
                                else
                                {
                                    throw new System.FormatException("enum name doesn't match enum type");
                                }
                            }
                            else
                            {
                                enumName = key;
                            }
                            objParams[i] = Enum.Parse(objParamType, enumName);
                        }
                        else
                        {
                            // Rejects a null value for a piped parameter type.
                            if (obj == null)
                            {
                                throw new OperationNotSupportedException(Name, "null is not an acceptable value for " + Helpers.TypeToString(objParamType) + " parameter");
                            }
                            try
                            {
                                // A piped PerfDataTuple of a different element type is rebuilt as
                                // the parameter's exact tuple type. A new instance from its
                                // parameterless constructor receives each item in order, takes
                                // over the command stack, and replaces obj for the rest of the
                                // call.
                                if (objParamType.IsGenericType && objParamType.GetGenericTypeDefinition() == typeof(PerfDataTuple<IPerfData>).GetGenericTypeDefinition())
                                {
                                    if (obj.GetType() != objParamType)
                                    {
                                        System.Reflection.ConstructorInfo ci = objParamType.GetConstructor(System.Type.EmptyTypes);
                                        Object o = ci.Invoke(System.Type.EmptyTypes);
                                        IPerfDataGenericTuple oldTup = (IPerfDataGenericTuple)obj;
                                        IPerfDataGenericTuple newTup = (IPerfDataGenericTuple)o;

                                        for (int j = 0; j < oldTup.Count; j++)
                                        {
                                            newTup.Add(oldTup.GetItem(j));
                                        }

                                        ((PerfData)newTup).ResetCommandStack(obj.Commands);
                                        obj = (PerfData)newTup;
                                    }
                                }
                            }
                            catch (InvalidCastException)
                            {
                                // A failed cast, such as an item that does not fit the new element
                                // type, is reported as a FormatException for this parameter.
                                throw new System.FormatException("The elements in the PerfDataTuple<T> could not be correctly fit into the correct type, some members of the list are not compatible.");
                            }
                            objParams[i] = obj;
                        }
                    }

                    try
                    {
                        if (objSelectedMethod.ReturnType != typeof(void))
                        {
                            // A result that is not a PerfData also becomes null here, through the
                            // as cast.
                            objResult = objSelectedMethod.Invoke(null, objParams) as PerfData;
                            // A command that gives null, such as help with an unknown name, hands the null on.
                            if (objResult == null)
                                return null;
                            // A result with no history inherits the piped input's command stack
                            // before this command and its converted arguments are pushed, so the
                            // whole chain stays recorded on the result.
                            if (obj != null && objResult.Commands.Count == 0)
                            {
                                objResult.Commands = obj.Commands;
                            }

                            // only push fully formed commands...ones that arn't parameter error checks
                            objResult.Commands.Push(Name, objParams);
                        }
                        else
                        {
                            // Void commands such as exit and ?? produce no result.
                            objSelectedMethod.Invoke(null, objParams);
                            objResult = null;
                        }
                    }
                    catch (TargetInvocationException ex)
                    {
                        // If thrown from reflection grap inner exception and reconstruct it, otherwise we can't catch
                        // it 'cause of the extra stack data holding it in the way
                        Type[] types = new Type[] { typeof(string), typeof(System.Exception) };
                        // The rebuilt exception keeps the original as its inner exception when its
                        // type has a (string, Exception) constructor; otherwise the parameterless
                        // constructor is used and the original is not attached.
                        object[] args = new object[] { "Exception thrown while executing command.", ex.InnerException };
                        System.Reflection.ConstructorInfo ci = ex.InnerException.GetType().GetConstructor(types);
                        if (ci == null)
                        {
                            ci = ex.InnerException.GetType().GetConstructor(new Type[] { });
                            args = new object[] { };
                        }
                        Exception exRebuilt = (Exception)ci.Invoke(args);
                        // The handlers below report parameter errors, so the command's own index
                        // and format errors are passed on as a failed command.
                        if (exRebuilt is IndexOutOfRangeException || exRebuilt is FormatException)
                            throw new OperationNotSupportedException(Name, "Command failed with exception: " + ex.InnerException.Message);
                        // Other exception types, such as Exit's CmdStartExitException, are
                        // rethrown with their own type.
                        throw exRebuilt;
                    }
                    catch (ArgumentException ex)
                    {
                        // Raised when the converted values do not fit the method's parameters; an
                        // error is written and the result stays null.
                        ERROR.WRITE("Parameter (" + i + ") was of the wrong type for command '" + Name + "'. " + ex.Message);
                    }
                    catch (IndexOutOfRangeException ex)
                    {
                        // Exceptions thrown inside the command arrive wrapped in
                        // TargetInvocationException and are handled above, so this catches ones
                        // raised by the code around the call.
                        throw new OperationNotSupportedException("Command failed with exception", ex);
                    }
                }
                catch (FormatException)
                {
                    // i still points at the parameter whose conversion failed, so the message
                    // names that parameter and its type.
                    ERROR.WRITE("Input for parameter '" + objParamInfo[i].Name + "' could not be parsed into correct type (" + Helpers.TypeToString(objParamInfo[i].ParameterType) + ") for command '" + Name + "'.");
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Reports an unsupported count, with singular wording for a count of 1, and then
                // shows the usage listing the accepted forms.
                if (argCount > 1 || argCount == 0)
                {
                    ERROR.WRITE("The command '" + Name + "' doesn't support " + argCount + " parameters.");
                }
                else
                {
                    ERROR.WRITE("The command '" + Name + "' doesn't support 1 parameter.");
                }
                MESSAGE.WRITE(Usage);
            }

            return objResult;
        }

        /// <summary>
        /// One entry of methodParamNumMap: the invokeableMethods indices of the non-piped and the
        /// piped overload for a given count.
        /// </summary>
        struct MethodNumMap
        {
            public int noPerfData;
            public int perfData;
        }
    }
}
