/*
 * Finds a source file from its recorded path, first as given and then under a list of search
 * roots, and remembers where matches were found. The cache maps a leading directory prefix of a
 * recorded path to the search root that supplied the rest of it, so later files from the same tree
 * resolve with one File.Exists check. FindFile checks the cache first and tries the search roots
 * only after the direct path fails. An empty string means the file was not found.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PerfConsole.Shared
{
    public class FileFinder
    {
        /// <summary>
        /// Static and shared by all calls; this class only ever adds entries to it.
        /// </summary>
        static Dictionary<string, string> cachedPaths = new Dictionary<string, string>();

        /// <summary>
        /// Tries each prefix that ends in a backslash, shortest first. With key "C:\src\" cached as
        /// "D:\copy\", the path "C:\src\x\y.cs" resolves to "D:\copy\x\y.cs" if that file exists.
        /// </summary>
        static bool InDictionary( string path, out string realSourcePath )
        {
            if ( path == "" )
            {
                realSourcePath = "";
                return false;
            }

            /// filter the path to find a better substitute if it exists!
            string fileSearchSubstr = "";

            if (path[0] == '\\' && path[1] == '\\')
            {
                // network path, searched as it is
            }
            else if (path[1] == ':')
            {
                // drive path, searched as it is
            }
            else // relative path
            {
                // Relative paths get a leading backslash so they match the keys FindFile stores
                // for them.
                path = "\\" + path;
            }

            int pos = 0;

            while ((pos = path.IndexOf('\\', pos+1)) != -1)
            {
                fileSearchSubstr = path.Substring(0, pos + 1);

                if ( cachedPaths.ContainsKey(fileSearchSubstr) )
                {
                    string candidatePath = cachedPaths[fileSearchSubstr] + path.Substring(pos + 1);
                    if ( File.Exists( candidatePath ) )
                    {
                        realSourcePath = candidatePath;
                        return true;
                    }
                }
            }

            realSourcePath = "";
            return false;
        }

        static void AddToDictionary( string path, string extension, string originalPath)
        {
            /// cut the source extension out, we're left with the root)
            string fileSearchSubstr = originalPath.Substring(0, originalPath.Length - extension.Length);

            // The key is the original path minus the suffix found under the root: "C:\src\a\b.cs"
            // found as "a\b.cs" gives the key "C:\src\". A key of just "\" is never stored.
            if (fileSearchSubstr == "\\")
            {
                return;
            }

            if ( ! cachedPaths.ContainsKey(fileSearchSubstr))
            {
                cachedPaths.Add(fileSearchSubstr, path);
            }
        }

        public static string FindFile(string sourcePath, IList<string> searchPaths)
        {
            if (sourcePath == "")
            {
                return "";
            }


            string originalPath = sourcePath;

            /// check if the filename is already in the dictionary
            string realSourcePath = null;
            if (InDictionary( originalPath, out realSourcePath ))
            {
                return realSourcePath;
            }

            if ( File.Exists( sourcePath ) )
            {
                AddToDictionary( sourcePath, "", originalPath);
                return sourcePath;
            }


            if (searchPaths == null)
            {
                return "";
            }

            // A network path loses its server name, so "\\srv\share\a.cs" becomes "\share\a.cs"; a
            // drive path loses its drive letter.
            if (sourcePath[0] == '\\' && sourcePath[1] == '\\')
            {
                sourcePath = sourcePath.Substring(sourcePath.IndexOf('\\',3));
            }
            else if (sourcePath[1] == ':')
            {
                sourcePath = sourcePath.Substring(2);
            }
            else // relative path
            {
                sourcePath = "\\" + sourcePath;
                originalPath = sourcePath;
            }


            int pos = sourcePath.IndexOf('\\');

            // Drops one leading directory per pass and tries the rest under every search root.
            // Root and remainder are joined with no separator added, so a root without a trailing
            // backslash forms a different path.
            while ((pos = sourcePath.IndexOf('\\')) != -1)
            {
                sourcePath = sourcePath.Substring(pos + 1);

                foreach (string searchPath in searchPaths)
                {
                    if (File.Exists(searchPath + sourcePath))
                    {
                        AddToDictionary( searchPath, sourcePath, originalPath);
                        return searchPath + sourcePath;
                    }
                }
            }


            return "";
        }

    }
}
