/*
 * Defines the abstract base for console commands: a name, help text, colored usage, and an
 * InvokeCommand that takes a PerfData input and an argument string and returns a PerfData result.
 * The static SplitParameters turns that argument string into separate values. Bare words are split
 * on spaces and quoted text is kept whole. A parenthesized saved-variable name is resolved through
 * CoreCommands.ResolveSaved, and can be followed by a property that is read by reflection.
 */
namespace PerfConsole.Commands
{
    using System;
    using System.Reflection;

    using static ColorHolder;

    using PerfConsole.Data;

    public abstract class Command
    {
        public const Color COLOR_CommandName = Color.Green;
        public const Color COLOR_Parameters = Color.DarkGreen;

        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract ColoredText Usage { get; }

        public abstract PerfData InvokeCommand(PerfData obj, string input);

        /// <summary>
        /// Fills parameters from the front and returns how many slots were written. The caller
        /// sizes the array, and more tokens than slots throw IndexOutOfRangeException. Null or
        /// empty input returns 0. Example: a "b c" d gives a, then b c, then d, and returns 3.
        /// </summary>
        public static int SplitParameters(string input, ref string[] parameters)
        {
            int currentParam = 0;
            if (input != null && input.Length > 0)
            {
                input = input.Trim(); 
                while (input.Length > 0)
                {
                    // Each pass cuts one token, or one stray splitter, off the front of input and
                    // loops on the remainder.
                    char[] splittingChars = { ' ', '"', '(' };
                    int indexOfSplitter = input.IndexOfAny(splittingChars);

                    // if its the end, just make the last param all the remaining data.
                    if (indexOfSplitter == -1)
                    {
                        parameters[currentParam++] = input;
                        break;
                    }

                    // Takes the text from index 1 up to the next quote, then drops that quote and
                    // the one character after it, which is the separator. Without a closing quote,
                    // the quote falls through and is handled as an ordinary splitter below.
                    if (input[indexOfSplitter] == '"')
                    {
                        int indexOfNextQuote = input.IndexOf('"', indexOfSplitter + 1);
                        if (indexOfNextQuote != -1)
                        {
                            parameters[currentParam++] = input.Substring(1, indexOfNextQuote - 1);
                            if (input.Length > indexOfNextQuote + 2)
                            {
                                input = input.Substring(indexOfNextQuote + 2);
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    // Example: for (x).Name rest, x is resolved and the close paren is at 2.
                    // moveTo finds the space at 8, and the property text starts two characters
                    // past the paren, skipping the dot. Name is then read case-insensitively and
                    // its ToString becomes the token, with rest kept for the next pass. For (x)
                    // alone, moveTo is the end of input and the saved object's own ToString is
                    // used.
                    if (input[indexOfSplitter] == '(')
                    {
                        // resolve it to the stored variable
                        PerfData pdo = null;
                        int indexOfNextEndParen = input.IndexOf(')', indexOfSplitter + 1);
                        if (indexOfNextEndParen != -1)
                        {
                            string variableName = input.Substring(indexOfSplitter + 1, indexOfNextEndParen - indexOfSplitter - 1);
                            CoreCommands.ResolveSaved(ref pdo, ref variableName);
                            ERROR.CONDITIONAL_THROW((pdo != null), new System.ArgumentException("Field accessors cannot be used on a null object"));

                            // check if they are trying to get a property
                            int moveTo = input.IndexOf(' ', indexOfNextEndParen);
                            moveTo = moveTo != -1 ? moveTo : input.Length;

                            // there is no property
                            if (moveTo == indexOfNextEndParen || moveTo == indexOfNextEndParen + 1)
                            {
                                parameters[currentParam++] = pdo.ToString();
                            }
                            else
                            {
                                indexOfNextEndParen += 2;
                                string PropertyName = input.Substring(indexOfNextEndParen, moveTo - indexOfNextEndParen);
                                Type t = pdo.GetType();
                                PropertyInfo Value = t.GetProperty(PropertyName, System.Reflection.BindingFlags.IgnoreCase
                                    | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                                ERROR.CONDITIONAL_THROW((Value != null), new System.ArgumentException("Property accessor failed: Property name ('" + PropertyName +"') doesn't match any properties on this type."));
                                Object ret = Value.GetValue(pdo, null);

                                ERROR.CONDITIONAL_THROW((ret != null), new System.ArgumentException("Property accessor returned null"));
                                parameters[currentParam++] = ret.ToString();
                            }
                            // use the rest of the string (if ther is more)
                            if (input.Length > moveTo + 1)
                            {
                                input = input.Substring(moveTo + 1);
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
    

                    }

                    // if the space is at the start, just trim it of
                    if (indexOfSplitter == 0)
                    {
                        if (input.Length > 1)
                        {
                            input = input.Substring(1);
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Text before a space, or before a quote or paren that was never closed,
                        // becomes a token, and the splitter itself is dropped.
                        parameters[currentParam++] = input.Substring(0, indexOfSplitter);
                        input = input.Substring(indexOfSplitter + 1);
                    }
                }
            }
            return currentParam;
        }
    }
}
