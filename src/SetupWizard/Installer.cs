/*
 * Runs the hardware-only install (-hi) or uninstall (-hu) through a MainForm built without a
 * window, so that the shared install helpers are available. HardwareInstall creates the Installer,
 * sets up the helpers without an install log and then takes one branch. The install can copy a
 * setup folder into Program Files, rewrites the wizard data so that a later wizard run starts at
 * the hardware step, and can add a program group entry. The uninstall removes that entry, and its
 * group folder once the folder is empty, and with the delete option clears the setup folder except
 * for the running executable. Both branches report failure as false and log the reason through
 * OsLog.
 */
using System;
using System.IO;
using System.Reflection;

using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;

namespace Velneto.LorsaTix.SetupWizard
{
    /// <summary>
    /// Install and uninstall for the hardware steps only (-hi, -hu), through the install helpers of
    /// a MainForm without a window; this mode keeps no install log.
    /// </summary>
    public class Installer : MainForm
    {
        /// <summary>
        /// Both creating and removing the program group entry use this name, so the uninstall finds
        /// the same .url file that the install wrote.
        /// </summary>
        private static readonly string _entryName = "Setup and Connect Scanner";

        /// <summary>
        /// Passing false makes the MainForm constructor read the wizard data file and return before
        /// it builds any controls.
        /// </summary>
        private Installer()
            : base(false)
        {
        }

        /// <summary>
        /// true installs (-hi), false uninstalls (-hu); false where it failed.
        /// </summary>
        public static bool HardwareInstall(bool install)
        {
            using (Installer installer = new Installer())
            {
                // Sets up the install helpers before either branch calls them.
                installer.InstallHelperInitNoInstallLog();
                return install ? installer.InstallHardware() : installer.UninstallHardware();
            }
        }

        private bool InstallHardware()
        {
            // The two IsNullOrEmpty results differ only when exactly one of -pf and -src is given:
            // -pf alone gives true != false and fails, while both or neither goes on.
            if (String.IsNullOrEmpty(Program._pathProgramFiles) != String.IsNullOrEmpty(Program._pathSource))
            {
                OsLog.WriteMessage("-pf and -src must be given together");
                return false;
            }

            // When neither option is given, the data file is rewritten in the setup folder itself.
            string folder = Helper.RootDirectory;
            if (!String.IsNullOrEmpty(Program._pathProgramFiles))
            {
                // -pf is a path under Program Files; the -src folder is copied there, and that
                // copy then receives the data file and the entry target.
                folder = OsFile.PathAppend(OsCfg.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Program._pathProgramFiles);
                if (InstallHelperCopyDir(Program._pathSource, folder, "copy hardware setup", false, true) != WizardData.WizardError.Codes.NoError)
                    return false;
            }

            // Hardware is put back in play and the software steps are marked as removed, so the
            // written file leads a wizard run straight to the hardware page.
            WizardData.RemovedSections.Remove(WizardData.WizardSection.Hardware);
            InstallHelperRemoveSoftwareSections();
            if (!WizardData.InstallWriteData(OsFile.PathAppend(folder, Program._xmlFilename + ".xml")))
                return false;

            // Without a program group, no entry is made and the install counts as done; otherwise
            // the entry points at set_up_wizard.exe in the chosen folder.
            return String.IsNullOrEmpty(Program._pathProgramGroup)
                || InstallHelperProgramEntry(Program._pathProgramGroup, _entryName, OsFile.PathAppend(folder, "set_up_wizard.exe"));
        }

        private bool UninstallHardware()
        {
            if (!String.IsNullOrEmpty(Program._pathProgramGroup))
            {
                // Builds the same path that InstallHelperProgramEntry wrote to; group is its
                // parent folder.
                string entry = InstallHelperProgramEntryPath(Program._pathProgramGroup, _entryName);
                string group = OsFile.PathBase(entry, true);
                try
                {
                    File.Delete(entry);
                    // The group folder is deleted only when it is empty, so other entries in it
                    // stay; any exception in this block fails the uninstall before any files are
                    // deleted.
                    if (Directory.Exists(group) && Directory.GetFileSystemEntries(group).Length == 0)
                        Directory.Delete(group);
                }
                catch (Exception ex)
                {
                    OsLog.WriteMessage("unable to remove the program group entry: " + ex.Message);
                    return false;
                }
            }

            if (Program._deleteFiles)
                DeleteFiles(Helper.RootDirectory, Assembly.GetEntryAssembly().Location);
            return true;
        }

        /// <summary>
        /// Deletes as many files and folders as it can, but the one given.
        /// </summary>
        private static void DeleteFiles(string folder, string keep)
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                try
                {
                    // Compares full paths ignoring case; a file that cannot be deleted is logged
                    // and skipped, and the loop goes on.
                    if (!String.Equals(Path.GetFullPath(file), Path.GetFullPath(keep), StringComparison.OrdinalIgnoreCase))
                        File.Delete(file);
                }
                catch (Exception ex)
                {
                    OsLog.WriteMessage("unable to delete " + file + ": " + ex.Message);
                }
            }
            // Recurses first and removes a subfolder only when it is empty afterwards, so a
            // subfolder that holds the kept file or an undeletable file stays; the top folder is
            // never removed.
            foreach (string dir in Directory.GetDirectories(folder))
            {
                DeleteFiles(dir, keep);
                if (Directory.GetFileSystemEntries(dir).Length == 0)
                    Directory.Delete(dir);
            }
        }
    }
}
