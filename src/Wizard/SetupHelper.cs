namespace Velneto.LorsaTix.Wizard
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;

    /// <summary>
    /// This file is for communicating with the helper.exe program.
    /// </summary>
    /// <remarks>
    /// This is a COM visible class.
    /// </remarks>
    [ComVisible(true)]
    public class SetupHelper
    {
        /// <summary>
        /// These are the sections in the helper xml file.
        /// </summary>
        public enum Section
        {
            /// <summary>
            /// section documentation
            /// </summary>
            Documentation = 0,

            /// <summary>
            /// section drivers
            /// </summary>
            Drivers,

            /// <summary>
            /// section driver applications
            /// </summary>
            DriverApps,

            /// <summary>
            /// section applications
            /// </summary>
            Applications,

            /// <summary>
            /// section languages
            /// </summary>
            Language,

            /// <summary>
            /// general section of xml file
            /// </summary>
            General,

            /// <summary>
            /// section drvlets
            /// </summary>
            Drvlets,

            /// <summary>
            /// section drvletinstaller
            /// </summary>
            DrvletInsts,

            /// <summary>
            /// section drvletconfig
            /// </summary>
            DrvletCfgs,

            /// <summary>
            /// section inuse
            /// </summary>
            InUse,

            /// <summary>
            /// main setupwizard files that contain the overrides
            /// </summary>
            Overrides
        }

        /// <summary>
        /// the list of documentation
        /// </summary>
        private List<List<String>> _xmlItemsDocumentation = new List<List<String>>();

        /// <summary>
        /// the list of drivers 
        /// </summary>
        private List<List<String>> _xmlItemsDrivers = new List<List<String>>();

        private List<List<String>> _xmlItemsDriverApps = new List<List<String>>();

        /// <summary>
        /// the list of applications
        /// </summary>
        private List<List<String>> _xmlItemsApplications = new List<List<String>>();

        /// <summary>
        /// the list of languages
        /// </summary>
        private List<List<String>> _xmlItemsLanguages = new List<List<String>>();

        /// <summary>
        /// the general options
        /// </summary>
        private List<List<String>> _xmlItemsGeneral = new List<List<String>>();

        /// <summary>
        /// list of drvlets
        /// </summary>
        private List<List<string>> _xmlItemsDrvlets = new List<List<string>>();

        /// <summary>
        /// list of drvlet installers
        /// </summary>
        private List<List<String>> _xmlItemsDrvletInstallers = new List<List<String>>();

        /// <summary>
        /// list of drvlet configs
        /// </summary>
        private List<List<String>> _xmlItemsDrvletConfigs = new List<List<String>>();

        /// <summary>
        /// the list of in use items
        /// </summary>
        private List<List<String>> _xmlItemsInUse = new List<List<String>>();

        /// <summary>
        /// the overriden xml setting from the last wizard
        /// </summary>
        private List<List<String>> _xmlItemsOverrides = new List<List<String>>();

        /// <summary>
        /// the primary function that we run when we want to use helper
        /// </summary>
        /// <param name="haveSetupTxt">if we have a setup.txt file, all tags to that is in your lines</param>
        /// <param name="parameterCommand">the command from the command line</param>
        /// <param name="lines">extra lines to pass into xml</param>
        /// <returns>wizard error object if error, null on no error</returns>
        public WizardData.WizardError Run(Boolean haveSetupTxt = true, string parameterCommand = null, List<string> lines = null)
        {
            String inputFile = null;
            OsLog.WriteDebugMessage("SetupHelperInit", 0);

            // The helper is looked up first, so a missing executable fails fast and leaves no temp
            // or log files behind.
            String helperExe = this.GetHelperExe();
            if (helperExe == null)
            {
                return new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile, WizardData.GetStringApp("Error_InstallFile"), "helper.exe");
            }

            // start finding the parameters and reading the manifest
            string helperArguments = "-t \"helperinput.xml\"" + (haveSetupTxt ? "" : " -ns");
            if (!String.IsNullOrEmpty(parameterCommand))
            {
                // A caller-supplied command must name the input file, either directly or through
                // the $HELPERXML$ placeholder. Otherwise the helper would never see the input
                // written below, so the run is refused.
                if (!parameterCommand.Contains("$HELPERXML$") && !parameterCommand.Contains("helperinput.xml"))
                {
                    return new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile, WizardData.GetStringApp("Error_InstallUnexpected"), "helperinput");
                }

                // The caller's command replaces the default arguments entirely, so it must carry
                // its own -t and -ns switches.
                helperArguments = parameterCommand.Replace("$HELPERXML$", "helperinput.xml");
            }

            String resultsFile;
            try
            {
                // figure out the files
                resultsFile = OsCfg.GetLogFile("helperresults.xml", true);
                OsLog.WriteDebugMessage("   results file:  " + resultsFile);
                
                // get the 'in' file destination in the temp folder
                inputFile = OsFile.GetTempPath();
                inputFile = OsFile.PathAppend(inputFile, "helperinput.xml");
                OsLog.WriteDebugMessage("   results input: " + inputFile);

                // create the 'in' file, since this is once, we can use the short-hand writer
                string inputLogFile = OsCfg.GetLogFile("helperinput.xml", true);
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(System.IO.File.Open(inputFile, FileMode.Create), System.Text.Encoding.UTF8))
                {
                    writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    writer.WriteLine("<setuphelper>");
                    writer.WriteLine("\t<format>UTF8</format>");
                    // Values are written unescaped into the XML. A root directory or results path
                    // containing XML special characters would produce input the helper cannot
                    // parse.
                    writer.WriteLine("\t<rootdir>" + OsFile.PathBase(Helper.RootDirectory, true) + "</rootdir>");
                    writer.WriteLine("\t<resultsfile>" + resultsFile + "</resultsfile>");

                    // not everyone needs this
                    if (lines != null)
                    {
                        foreach (string line in lines)
                        {
                            // Each extra line is written as raw XML inside the setuphelper
                            // element, so callers must pass well-formed elements.
                            writer.WriteLine("\t" + line);
                        }
                    }

                    writer.WriteLine("</setuphelper>");
                    writer.Close();
                }

                // copy the 'in' file to the log, retrying to be safe
                // The copy is tried up to five times, 100 ms apart, so about half a second at
                // most. A failure after the last try is not reported and the run goes on.
                for (int i = 0; i < 5; i++)
                {
                    if (OsFile.Copy(inputFile, inputLogFile, false, false))
                    {
                        break;
                    }

                    Thread.Sleep(100);
                }
            }
            catch (Exception ioe)
            {
                OsLog.WriteMessage("   " + ioe.Message);
                return new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile, WizardData.GetStringApp("Error_InstallFile"), ".xml");
            }

            // now start and run the thing...and wait to get back the results that it finishes its job.
            System.Diagnostics.Process helper = new System.Diagnostics.Process();
            helper.StartInfo = new System.Diagnostics.ProcessStartInfo(helperExe, helperArguments);
            try
            {
                // Each failure path deletes the temp input before returning, so no stale input is
                // left for a later run.
                if (!helper.Start())
                {
                    OsLog.WriteMessage("   could not start helper");

                    // remove the 'in' file
                    try
                    {
                        File.Delete(inputFile);
                    }
                    catch (Exception e)
                    {
                        OsLog.WriteMessage("   exception removing the input file " + e.Message);
                    }

                    helper.Dispose();
                    return new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile, WizardData.GetStringApp("Error_InstallFile"), "results");
                }
            }
            catch (Exception se)
            {
                OsLog.WriteMessage("   exception starting helper " + se.Message);

                // remove the 'in' file
                try
                {
                    File.Delete(inputFile);
                }
                catch (Exception e)
                {
                    OsLog.WriteMessage("   exception removing the input file " + e.Message);
                }

                helper.Dispose();
                return new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile, WizardData.GetStringApp("Error_InstallFile"), "results");
            }

            // wait for the application to end before we check out anything
            helper.WaitForExit();
            helper.Dispose();

            // remove the 'in' file
            try
            {
                File.Delete(inputFile);
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("   exception removing the input file " + e.Message);
            }

            // now reload everything back, and see what the helper might left for us!
            if (!OsFile.Exists(resultsFile))
            {
                OsLog.WriteMessage("   result file not found " + resultsFile);
                return new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile, WizardData.GetStringApp("Error_InstallFile"), "results");
            }

            // read our sections into our xml cache
            this._xmlItemsDocumentation = WizardXml.ReadSection(resultsFile, "documentation", WizardXml.WizardXmlType.PathAndInstall, false, "setupresults");
            this._xmlItemsDrivers = WizardXml.ReadSection(resultsFile, "drivers", WizardXml.WizardXmlType.PathAndInstall, false, "setupresults");
            this._xmlItemsDriverApps = WizardXml.ReadSection(resultsFile, "driverapps", WizardXml.WizardXmlType.PathAndInstall, false, "setupresults");
            this._xmlItemsApplications = WizardXml.ReadSection(resultsFile, "applications", WizardXml.WizardXmlType.PathAndInstall, false, "setupresults");
            this._xmlItemsLanguages = WizardXml.ReadSection(resultsFile, "languages", WizardXml.WizardXmlType.PathAndInstall, false, "setupresults");
            this._xmlItemsGeneral = WizardXml.ReadSection(resultsFile, "general", WizardXml.WizardXmlType.Value, false, "setupresults");
            this._xmlItemsDrvlets = WizardXml.ReadSection(resultsFile, "drvlets", WizardXml.WizardXmlType.PathAndInstall, false, "setupresults");
            this._xmlItemsDrvletInstallers = WizardXml.ReadSection(resultsFile, "drvletinstallers", WizardXml.WizardXmlType.PathAndInstall, false, "setupresults");
            this._xmlItemsDrvletConfigs = WizardXml.ReadSection(resultsFile, "drvletconfigs", WizardXml.WizardXmlType.PathAndInstall, false, "setupresults");
            this._xmlItemsInUse = WizardXml.ReadSection(resultsFile, "inuse", WizardXml.WizardXmlType.InUse, false, "setupresults");

            // well we have to do this now, since the setup that reads these overriden settings are not run with any idea what the user
            // put in the setupwizard UI, we need to go find the old xml files for settings and apply those settings on our list we just loaded
            this.ReadOverrides();

            // we need to cleanup the language section. we can not have a list with all languages
            // we need to adjust it to just what is there
            this.CleanUpLanguages();

            // Null means success. Every failure comes back as a WizardError object instead of an
            // exception.
            return null;
        }

        /// <summary>
        /// This reads override information about the install
        /// </summary>
        private void ReadOverrides()
        {
            // The general section is keyed by item name and read through the "Value" attribute. An
            // empty or missing custom path means no earlier install, and the previous override
            // list is left untouched.
            String customPath = this.GetItemValue(Section.General, "CustomPath", "Value");
            if (String.IsNullOrEmpty(customPath))
            {
                OsLog.WriteDebugMessage("no have custom path, so no overrides");
                return;
            }

            // so we do have a last install of our package, now we need to find the setupwizard.xml in that folder and read that in
            // to get our list of overrides
            if (!OsFile.DirectoryExists(customPath))
            {
                OsLog.WriteMessage("custom path does not exist: " + customPath);
                return;
            }

            string xmlfile = OsFile.PathSet(customPath);
            xmlfile = OsFile.PathAppend(xmlfile, "setupwizard.xml");
            if (!OsFile.Exists(xmlfile))
            {
                OsLog.WriteDebugMessage("custom path does not have override file for us, so skip: " + xmlfile);
                return;
            }

            // read that file overrides please
            this._xmlItemsOverrides = WizardXml.ReadSection(xmlfile, "overrides", WizardXml.WizardXmlType.Normal, false, "setupwizard");
        }

        /// <summary>
        /// This finds the item we want to search for. Returns null for not found, otherwise the value we are looking for
        /// Installed/Skipped is not in this section
        /// </summary>
        /// <param name="section">the section to search</param>
        /// <param name="item">the item value to find</param>
        /// <returns>returns null for not found otherwise the file path</returns>
        public string FindItem(Section section, string item)
        {
            // The install flag is discarded, so this overload only finds the path.
            bool unused = false;

            return this.FindItem(section, item, ref unused);
        }

        /// <summary>
        /// This finds the item we want to search for. Returns null for not found, otherwise the value we are looking for
        /// </summary>
        /// <param name="section">the section to search</param>
        /// <param name="item">the item value to find</param>
        /// <param name="install">true if we should install item, false if not</param>
        /// <returns>returns null for not found otherwise the file path</returns>
        public string FindItem(Section section, string item, ref bool install)
        {
            bool isInstallSection = true;
            List<List<String>> items;
            switch (section)
            {
                case Section.Documentation:
                    {
                        items = this._xmlItemsDocumentation;
                        break;
                    }

                case Section.Drivers:
                    {
                        items = this._xmlItemsDrivers;
                        break;
                    }
                
                case Section.DriverApps:
                    {
                        items = this._xmlItemsDriverApps;
                        break;
                    }

                case Section.Applications:
                    {
                        items = this._xmlItemsApplications;
                        break;
                    }

                case Section.Language:
                    {
                        items = this._xmlItemsLanguages;
                        break;
                    }

                case Section.General:
                    {
                        items = this._xmlItemsGeneral;
                        isInstallSection = false;
                        break;
                    }

                case Section.Drvlets:
                    {
                        items = this._xmlItemsDrvlets;
                        isInstallSection = false;
                        break;
                    }

                case Section.DrvletInsts:
                    {
                        items = this._xmlItemsDrvletInstallers;
                        isInstallSection = false;
                        break;
                    }

                case Section.DrvletCfgs:
                    {
                        items = this._xmlItemsDrvletConfigs;
                        isInstallSection = false;
                        break;
                    }

                case Section.InUse:
                    {
                        items = this._xmlItemsInUse;
                        isInstallSection = false;
                        break;
                    }

                case Section.Overrides:
                    {
                        items = this._xmlItemsOverrides;
                        isInstallSection = false;
                        break;
                    }

                default:
                    {
                        // This is reached only for a value outside the enum, such as a cast
                        // integer. It keeps a new section from silently searching nothing.
                        throw new InvalidEnumArgumentException("SetupHelper.cs: FindItem() missing case statement");
                    }
            }

            // Lookups compare the first column with exact string equality after lowercasing the
            // search key. The match works only when the cache holds the keys already lowercased,
            // and the first match wins when keys repeat.
            item = item.ToLowerInvariant();
            foreach (List<String> row in items)
            {
                if (row[0] != item)
                {
                    continue;                      // next item
                }

                // A matching item with an empty path ends the whole search and returns null. Later
                // duplicates of the same key are never considered.
                if (String.IsNullOrEmpty(row[1]))
                {
                    break;                      // something wrong
                }

                // For the five install sections the third column carries the install flag, and
                // only the exact text "1" means install. Every other section reports true, so
                // callers should not rely on the flag for those sections.
                install = isInstallSection ? (row[2] == "1") : true;

                return row[1];
            }

            return null;
        }

        /// <summary>
        /// This function returns the path to the file we are looking for's image, locally
        /// </summary>
        /// <param name="file">the file we want to get the image path for</param>
        /// <param name="skipError">true if we should not log an error on failure</param>
        /// <returns>the path of the image file or null if not found</returns>
        public String FindImage(string file, bool skipError = false)
        {
            string image;

            // look through our list of languages we found
            foreach (List<string> row in this._xmlItemsLanguages)
            {
                image = Helper.DataDirectory;
                image = OsFile.PathAppend(image, row[1]);
                image = OsFile.PathAppend(image, file);
                if (File.Exists(image))
                {
                    return image;
                }
            }

            // look for it at the root of the data directory
            image = OsFile.PathAppend(Helper.DataDirectory, file);
            if (File.Exists(image))
            {
                return image;
            }

            // When skipError is set, a miss goes only to the debug log. Otherwise it is also
            // recorded as a wizard error.
            if (skipError)
            {
                OsLog.WriteDebugMessage("   Image file not found: " + file);
            }
            else
            {
                OsLog.WriteMessage("   Image file not found: " + file);
                WizardXml.AddError(file);
            }

            return null;
        }

        /// <summary>
        /// This function returns a value from the input list given. This is also built out to help you figure out where
        /// to look for that item in a particular list that you are looking for.
        /// </summary>
        /// <param name="section">the section to find the file in</param>
        /// <param name="item">the value to look for in the section</param>
        /// <param name="attribute">an attribute to use if the section has attributes</param>
        /// <returns>the specified value or null if not there or error</returns>
        public String GetItemValue(Section section, string item, string attribute = "")
        {
            List<List<String>> items;
            switch (section)
            {
                case Section.Documentation:
                    {
                        items = this._xmlItemsDocumentation;
                        break;
                    }

                case Section.Drivers:
                    {
                        items = this._xmlItemsDrivers;
                        break;
                    }

                case Section.DriverApps:
                    {
                        items = this._xmlItemsDriverApps;
                        break;
                    }

                case Section.Applications:
                    {
                        items = this._xmlItemsApplications;
                        break;
                    }

                case Section.Language:
                    {
                        items = this._xmlItemsLanguages;
                        break;
                    }

                case Section.General:
                    {
                        items = this._xmlItemsGeneral;
                        break;
                    }

                case Section.Drvlets:
                    {
                        items = this._xmlItemsDrvlets;
                        break;
                    }

                case Section.DrvletInsts:
                    {
                        items = this._xmlItemsDrvletInstallers;
                        break;
                    }

                case Section.DrvletCfgs:
                    {
                        items = this._xmlItemsDrvletConfigs;
                        break;
                    }

                case Section.InUse:
                    {
                        items = this._xmlItemsInUse;
                        break;
                    }

                case Section.Overrides:
                    {
                        items = this._xmlItemsOverrides;
                        break;
                    }

                default:
                    {
                        throw new InvalidEnumArgumentException("SetupHelper.cs: GetItemValue() missing case statement");
                    }
            }

            // well, first, we have to find the item they are referring to
            List<String> found = null;
            item = item.ToLowerInvariant();
            foreach (List<String> row in items)
            {
                if (row[0] != item)
                {
                    continue;               // skip this one
                }

                found = row;
                break;
            }

            // A missing item is logged at debug level and returns null rather than throwing.
            if (found == null)
            {
                OsLog.WriteDebugMessage("   item '" + item + "' not found in: " + section);
                return null;
            }

            // next is dependent on the section, we know the item, now the attribute or value
            switch (section)
            {
                // The attribute is interpreted according to how the section was parsed. This must
                // stay in step with the types used in Run and ReadOverrides.
                case Section.Documentation:
                case Section.Drivers:
                case Section.DriverApps:
                case Section.Applications:
                case Section.Language:
                    {
                        return WizardXml.GetSectionAttribute(WizardXml.WizardXmlType.PathAndInstall, found, attribute);
                    }

                case Section.General:
                    {
                        return WizardXml.GetSectionAttribute(WizardXml.WizardXmlType.Value, found, attribute);
                    }

                case Section.Drvlets:
                case Section.DrvletInsts:
                case Section.DrvletCfgs:
                    {
                        return WizardXml.GetSectionAttribute(WizardXml.WizardXmlType.PathAndInstall, found, attribute);
                    }

                case Section.InUse:
                    {
                        return WizardXml.GetSectionAttribute(WizardXml.WizardXmlType.InUse, found, attribute);
                    }

                // Overrides were read with Normal parsing, so the attribute is ignored and the
                // element's own text is returned.
                case Section.Overrides:
                    {
                        // just means that item has a value...and not a path listing
                        return WizardXml.GetSectionTagValue(WizardXml.WizardXmlType.Normal, found);
                    }

                default:
                    {
                        break;
                    }
            }

            // This is reached only if a section is added to the first switch but not to this one.
            throw new InvalidEnumArgumentException("SetupHelper.cs: GetItemValue() missing case statement");
        }

        /// <summary>
        /// This function we will remove the languages from the xml document that are not used in this setup.
        /// This makes it easier for us on some level to deal with that piece. The problem is that it does not
        /// reference one language essential, LanguageC, plus that lang has some extra pieces in common that
        /// we want to preserve so we are going to add both of those back into the list, and hope for the best there.
        /// The problem is that the xml file is more general and that LanguageC is included in some laguanges but not
        /// others (En*), the common ones vary, and we dont know upfront what all that is. We also need to look at the
        /// language data directory to determine if the sub directory exists and use it.
        /// </summary>
        private void CleanUpLanguages()
        {
            // add what we are going to want to add to this list
            List<string> extra = new List<string>();
            extra.Add("LanguageC");
            extra.Add("common");
            // The extra entry has only a name and a directory, with no install column. It is added
            // before the directory check below, so it survives only when its folder exists under
            // the data directory.
            this._xmlItemsLanguages.Add(extra);

            // clean up this section for non supported directories and add up my extra ones
            for (int i = 0; i < this._xmlItemsLanguages.Count; i++)
            {
                string dir = OsFile.PathAppend(Helper.DataDirectory, this._xmlItemsLanguages[i][1]);
                if (!Directory.Exists(dir))
                {
                    this._xmlItemsLanguages.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// this finds the helper.exe executable, and returns the value of your find.
        /// </summary>
        /// <returns>return a string to the helper.exe or null if it does not exist</returns>
        private String GetHelperExe()
        {
            // pointers to places we can look
            List<string> places = new List<string>();
            // The search order is the root directory itself, then the sibling drivers folder, then
            // the parent directory. The first hit wins.
            string cur = OsFile.PathSet(Helper.RootDirectory);
            places.Add(cur);

            // look for the root drivers directory
            cur = OsFile.PathBase(Helper.RootDirectory, true);
            cur = OsFile.PathAppend(cur, "drivers");
            places.Add(cur);

            // look straight in the root directory
            cur = OsFile.PathBase(Helper.RootDirectory, true);
            places.Add(cur);

            // now look for the exes to see which ones are available
            if (OsCfg.IsOs64bit())
            {
                foreach (string place in places)
                {
                    cur = OsFile.PathSet(place);
                    cur = OsFile.PathAppend(cur, "helper64.exe");
                    if (File.Exists(cur))
                    {
                        OsLog.WriteDebugMessage("using helper: " + cur);
                        return cur;
                    }
                }
            }

            // no 64 bit version so look for the 32 bit version
            foreach (string place in places)
            {
                cur = OsFile.PathSet(place);
                cur = OsFile.PathAppend(cur, "helper.exe");
                if (File.Exists(cur))
                {
                    OsLog.WriteDebugMessage("using helper: " + cur);
                    return cur;
                }
            }

            // Null makes Run fail with a missing helper.exe error before any files are written.
            OsLog.WriteMessage("   missing helper.exe");
            return null;
        }
    }
}
