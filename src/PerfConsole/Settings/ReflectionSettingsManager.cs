/*
 * Lets settings be listed, read and written by name as text, through reflection over the public
 * static properties of PublicSettings. The first call to any public method builds two things: a
 * lower-cased name-to-property map, which makes lookups case-insensitive, and a sorted array of
 * the original names used for listing. SetGeneric parses the text to the property's type before
 * assigning it. Failures are reported through ERROR.WRITE and turned into a false result rather
 * than an exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PerfConsole.Settings
{
    public abstract class ReflectionSettingsManager
    {
        public class SettingState
        {
            public SettingState( string name, object value )
            {
                this.name = name;
                this.value = value;
            }
            public string name;
            public object value;
        }

        /// <summary>
        /// Null until first use; whether it is null is the only sign that initialisation has run.
        /// </summary>
        static Dictionary<string, PropertyInfo> propertyAccessors;
        static string[] settingsKeys;

        private static void InitAccessorsDictionary()
        {
            propertyAccessors = new Dictionary<string, PropertyInfo>();
            List<string>  keys = new List<string>();

            Type type = typeof( PublicSettings );
            // DeclaredOnly limits the scan to properties declared on PublicSettings itself. Types
            // other than the four listed below are skipped, so they cannot be reached by name.
            PropertyInfo[] accessors = type.GetProperties( BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly );

            foreach (PropertyInfo accessor in accessors)
            {
                if ( accessor.CanRead && accessor.CanWrite )
                {
                    if (
                        accessor.PropertyType == typeof(bool) ||
                        accessor.PropertyType == typeof(string) ||
                        accessor.PropertyType == typeof(int) ||
                        accessor.PropertyType == typeof(float)
                        )
                    {
                        try
                        {
                            keys.Add(accessor.Name);
                            // Dictionary.Add throws on a repeated key, so two properties whose
                            // names differ only by case cannot both be mapped.
                            propertyAccessors.Add(accessor.Name.ToLower(), accessor);
                        }
                        catch (System.ArgumentException)
                        {
                            ERROR.WRITE( "Can't overload settings based on case sensitive names" );
                        }
                    }
                }
            }

            settingsKeys = new string[keys.Count];

            // Sorting uses the original capitalisation of the names, which gives the listing
            // order.
            keys.Sort();

            keys.CopyTo(settingsKeys);
        }

        /// <summary>
        /// Reads each setting's current value on every call, so the result reflects changes made
        /// since the last listing.
        /// </summary>
        public static List<SettingState> GetSettingsSorted()
        {
            if (propertyAccessors == null)
            {
                InitAccessorsDictionary();
            }

            List<SettingState> retVal = new List<SettingState>();

            foreach (string key in settingsKeys)
            {
                retVal.Add( new SettingState( key, propertyAccessors[key.ToLower()].GetValue(null, null) ) );
            }

            return retVal;
        }
                                                              
        /// <summary>
        /// For example, name "ShowCounts" with value "False" sets the bool and returns true. Value
        /// "yes" throws FormatException and gives false. An unknown name reports a missing setting
        /// and gives false.
        /// </summary>
        public static bool SetGeneric( string name, string value )
        {
            if (propertyAccessors == null)
            {
                InitAccessorsDictionary();
            }

            name = name.ToLower();

            try
            {
                object newValue = null;

                // An unknown name throws KeyNotFoundException here, before any parsing.
                Type type = propertyAccessors[name].PropertyType;

                if (type == typeof(bool))
                {
                    newValue = bool.Parse(value);
                }
                else if (type == typeof(string))
                {
                    newValue = value;
                }
                else if (type == typeof(int))
                {
                    newValue = int.Parse(value);
                }
                else if (type == typeof(float))
                {
                    newValue = float.Parse(value);
                }

                propertyAccessors[name].SetValue(null, newValue, null);

                return true;
            }
            catch (KeyNotFoundException )
            {
                ERROR.WRITE( "No setting named '" + name + "'" );
            }
            catch (SystemException e) when (e is FormatException || e is OverflowException)
            {
                // Also reached for int text outside the Int32 range, such as "3000000000".
                ERROR.WRITE( "Value='" + value + "' could not be parsed into correct type for property" );
            }

            return false;
        }

        /// <summary>
        /// On an unknown name, value is set to null and the result is false; the error message
        /// shows the lower-cased name.
        /// </summary>
        public static bool GetGeneric(string name, out object value )
        {
            if (propertyAccessors == null)
            {
                InitAccessorsDictionary();
            }

            name = name.ToLower();

            try
            {
                value = propertyAccessors[name].GetValue(null, null);
                return true;
            }
            catch (KeyNotFoundException)
            {
                ERROR.WRITE( "No setting named '" + name + "'" );
            }


            value = null;
            return false;
        }
    }
}
