using System;
using System.Collections.Generic;
using System.IO;

using PerfConsole.Data;
using PerfConsole.Data.Output;
using PerfConsole.Shared;
using PerfConsole.Providers;
using PerfConsole.Providers.VSProfiler;
using PerfConsole.Commands.BuiltIn;
using CallTree = PerfConsole.Providers.VSProfiler.CallTree;
using Info = PerfConsole.Providers.VSProfiler.Info;

namespace PerfConsole
{
    /// <summary>
    /// Stores commands and data globally
    /// </summary>
    public abstract class CoreData
    {
        private static int numLoadedProfiles = 0;

        public static Dictionary<string, PerfData> temps = new Dictionary<string, PerfData>();

        public static Provider[] defaultProviders;

        public static int NumLoadedProfiles
        {
            get { return numLoadedProfiles; }
        }

        internal static void DataSetup()
        {
            temps.Add("last", null);
        }

        internal static void LoadProviders(string[] externalProviderDlls, bool useDefaultProviders)
        {
            if(useDefaultProviders) {
                // The order of providers here is the order in which LoadProfile fills the profile
                // slots.
                defaultProviders = new Provider[5];

                defaultProviders[0] = new FunctionSummary();
                defaultProviders[1] = new ModuleSummary();
                defaultProviders[2] = new ButterflyList();
                defaultProviders[3] = new CallTree();
                defaultProviders[4] = new Info();
            } else {
                if (externalProviderDlls == null) {
                    ERROR.WRITE("No external providers are specified, but we aren't using default providers.");
                }
            }
        }

        public static string LoadProfile(string filename, Provider[] providers)
        {
            //Ascertain filename..
            filename = FileFinder.FindFile(filename, CmdStart.Configuration.ProfilePaths);
            ERROR.CONDITIONAL_THROW(filename != "", new FileNotFoundException());

            string name = "";
            try
            {
                //Lop off the ".vsp" if any, and remove any directory structure
                int lastDir = filename.LastIndexOfAny(new char[] { '\\', '/' });
                // This skips past the last backslash or slash, or starts at 0 when there is none, so only
                // the file name part remains.
                lastDir = lastDir != -1 ? lastDir + 1 : 0;

                // This cuts at the first ".vsp" found anywhere in the name, matched
                // case-sensitively; with none, the whole remaining name is kept.
                int end = filename.IndexOf(".vsp");
                end = end != -1 ? end : filename.Length;

                int length = end - lastDir;
                name = filename.Substring(lastDir, length);

                Profile p = new Profile(filename, name);

                bool foundOneMatch = false;
                //Iterate over all provided providers
                foreach (Provider prov in providers)
                {
                    // A provider whose file is missing is skipped, so a profile loads as long as
                    // at least one provider succeeds.
                    try
                    {
                        //Every specific provider checks to see if it can handle the type.
                        //If it cannot handle the type, then it will ignore the request.
                        //This shouldn't happen though, since GetDataType checks the return type of the function anyway.
                        switch (prov.GetDataType())
                        {
                            case PerfDataType.FunctionSummary:
                                // `as` yields null when a provider returns the wrong type, yet
                                // foundOneMatch is still set.
                                p.Functions = prov.GetData(filename) as FunctionSummaryData;
                                foundOneMatch = true;
                                break;
                            case PerfDataType.ModuleSummary:
                                p.Modules = prov.GetData(filename) as ModuleSummaryData;
                                foundOneMatch = true;
                                break;
                            case PerfDataType.CallTree:
                                p.CallTree = prov.GetData(filename) as CallTreeData;
                                foundOneMatch = true;
                                break;
                            case PerfDataType.CallerCallee:
                                p.Butterfly = prov.GetData(filename) as CallerCalleeData;
                                foundOneMatch = true;
                                break;
                            case PerfDataType.Info:
                                p.Info = prov.GetData(filename) as ProfileInfo;
                                foundOneMatch = true;
                                break;

                            //Shouldn't actually have to handle this.
                            case PerfDataType.FunctionSummary | PerfDataType.CallerCallee:
                                break;
                        }
                        //If we succeeded.. nothing, we keep on going

                    } catch (FileNotFoundException)
                    {
                        //Eh, let's keep on, we would've failed anyway
                    }
                }

                // A profile with no data from any provider is treated as a missing file and
                // reported by the IOException handler below.
                if (foundOneMatch == false)
                {
                    //We didn't ever have a match
                    throw new FileNotFoundException();
                }


                if (temps.ContainsKey(name))
                {
                    MESSAGE.WRITE("Profile: " + p.Name + "; being loaded into @" + name + " which already contains data");
                }

                // The profile is stored under its own name and also as "last"; an existing slot
                // with the same name is overwritten after the warning.
                Save.SaveData(p, name);
                Save.SaveData(p, "last");
                MESSAGE.WRITE("Profile loaded from '" + filename + "' into @" + name);

            }
            catch (IOException e)
            {
                ERROR.WRITE("Failure opening profile at: " + filename + ". " + e.Message);
                ERROR.WRITE("It is possible that you do not have .CSV output files for your profile living next to the .VSP");
                return "";
            }

            // The count rises only when a load succeeds; failures return an empty name.
            numLoadedProfiles++;
            return name;
        }
    }
}
