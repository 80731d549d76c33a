/*
 * Loads a command assembly from a path, finds each type marked with
 * PerfConsoleCustomCommandAttribute, and builds one instance of each through its public
 * parameterless constructor, returning them cast to Command in the order the assembly lists the
 * types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PerfConsole.Commands
{
    public abstract class Extensions
    {
        public static List<Command> LoadExtensionDll(string dllName)
        {
            List<Command> commands = new List<Command>();

            List<Type> commandTypes = new List<Type>();
            Assembly asm = Assembly.LoadFrom(dllName);
            foreach (Type t in asm.GetTypes())
            {
                // Only attributes declared directly on the type are read, and a type is added once
                // for each matching attribute it carries.
                foreach (Object a in t.GetCustomAttributes(false))
                {
                    if (a is PerfConsoleCustomCommandAttribute)
                    {
                        commandTypes.Add(t);
                    }
                }
            }
            
            foreach(Type type in commandTypes)
            {
                ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
                Command command = (Command)ctor.Invoke(new object[]{});

                commands.Add(command);
            }

            return commands;
        }
    }
}
