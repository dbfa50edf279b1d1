/*
 * Runs the install steps behind the setup wizard form and keeps one running result code for the
 * whole run. InstallHelperInit or InstallHelperInitNoInstallLog must run first, because they set
 * the install, log and uninstaller paths that later calls read. The copy, run-exe and uninstaller
 * steps then report their outcomes, most of them through InstallHelperWizardErrorCode, and write
 * each action to an install.log file. InstallHelperEnd runs last. It turns the stored code into
 * restart and exit-code lines and copies the log to the OsCfg log location. When no log path is
 * set, messages go only to OsLog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Threading;
using System.IO;
using System.Security.AccessControl;

using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.Wizard;
using System.Security.Principal;

namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Install root. It is null after InstallHelperInitNoInstallLog or after an empty path, and
        /// every log-file and uninstaller step checks for that.
        /// </summary>
        private string _installhelperInstallPath = null;
        /// <summary>
        /// Full path of install.log under the install root. While it is null, InstallHelperLog
        /// writes nothing to disk.
        /// </summary>
        private string _installhelperInstallLog = null;
        /// <summary>
        /// Folder that InstallHelperUninstaller copies Helper.UninstallerDirectory into.
        /// </summary>
        private string _installhelperUnwizardPath = null;
        /// <summary>
        /// Uninstaller executable, which is the unwizard folder, then Helper.NetDirectory, then
        /// set_up_unwizard.exe. It is referenced by the registry UninstallString.
        /// </summary>
        private string _installhelperUnwizardExe = null;
        /// <summary>
        /// Shared result code. It is volatile and read by InstallHelperEnd, by the final return of
        /// InstallHelperCopyDir and by InstallHelperWizardErrorSet.
        /// </summary>
        private volatile WizardData.WizardError.Codes _installhelperWizardErrorCode = WizardData.WizardError.Codes.NoError;
        /// <summary>
        /// Detailed error object, assigned here only by InstallHelperWizardErrorSet.
        /// </summary>
        private volatile WizardData.WizardError _installhelperWizardError;

        /// <summary>
        /// Sets up the paths for a run that keeps a log file. An empty path clears every path
        /// field, reports Unexpected and returns before any log line is written.
        /// </summary>
        protected void InstallHelperInit(string installPath)
        {
            if (String.IsNullOrEmpty(installPath))
            {
                _installhelperInstallPath = null;
                _installhelperInstallLog = null;
                _installhelperUnwizardPath = null;
                _installhelperUnwizardExe = null;
                InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, null, false, false, true);
                OsLog.WriteMessage("invalid log filename");
                return;
            }

            this._installhelperInstallPath = installPath;
            // The log sits directly in the install root, so installPath "C:\App" gives
            // "C:\App\install.log".
            this._installhelperInstallLog = OsFile.PathAppend(installPath, "install.log");

            _installhelperUnwizardPath = OsFile.PathAppend(_installhelperInstallPath, "unwizard");

            // The exe path is built in two appends, so the Helper.NetDirectory subfolder sits
            // between the unwizard folder and the file name.
            _installhelperUnwizardExe = OsFile.PathAppend(_installhelperUnwizardPath, Helper.NetDirectory);
            _installhelperUnwizardExe = OsFile.PathAppend(_installhelperUnwizardExe, "set_up_unwizard.exe");

            InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, null, false, false, true);

            // This first InstallHelperLog call also creates the log file and any missing parent
            // folders.
            InstallHelperLog("***  Installation Started {0}  ***", DateTime.Now.ToString("MM/dd/yyyy HH:mm"));
        }
        /// <summary>
        /// Same start as InstallHelperInit but with every path null. The banner then reaches only
        /// the OsLog debug output, and InstallHelperUninstaller and InstallHelperLogStart will
        /// report errors.
        /// </summary>
        protected void InstallHelperInitNoInstallLog()
        {
            _installhelperInstallPath = null;
            _installhelperInstallLog = null;
            _installhelperUnwizardPath = null;
            _installhelperUnwizardExe = null;
            InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, null, false, false, true);
            InstallHelperLog("***  Installation Started {0}  ***", DateTime.Now.ToString("MM/dd/yyyy HH:mm"));
        }


        protected void InstallHelperEnd()
        {
            // output reboot exit code
            string restart = "";
            // Maps the stored code to a restart marker. NoError gives an empty marker, Reboot
            // gives "S", RebootAndReInstall gives "S R" and any other code gives "N".
            switch (_installhelperWizardErrorCode)
            {
                case WizardData.WizardError.Codes.NoError: break;
                case WizardData.WizardError.Codes.Reboot: restart = "S"; break;
                case WizardData.WizardError.Codes.RebootAndReInstall: restart = "S R"; break;
                default: restart = "N"; break;
            }
            InstallHelperLog("RESTART - " + restart + " (S means yes); R means re-install");

            // output error type
            InstallHelperLog("exit code: {0} {1}", ((int)_installhelperWizardErrorCode).ToString(), _installhelperWizardErrorCode.ToString());

            // output end time
            InstallHelperLog("{0}  - End of install", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));

            string src = _installhelperInstallLog;
            // No copy is attempted without a log file, as after InstallHelperInitNoInstallLog.
            if (!String.IsNullOrEmpty(src) && OsFile.Exists(src))
            {
                string dest = OsCfg.GetLogFile("install.log", true);
                OsLog.WriteDebugMessage("Copy install.log: <" + src + "> <" + dest + ">");
                // Waits half a second before copying the log. A failed copy is only written to
                // OsLog and does not change the stored code.
                System.Threading.Thread.Sleep(500);
                if (!OsFile.Copy(src, dest, true, false))
                    OsLog.WriteMessage("unable to copy install.log");
            }
        }

        /// <summary>
        /// Recursively copies the files in source into dest, then its subdirectories, stopping at
        /// the first step that returns something other than NoError. Items copied before the stop
        /// stay in place. Only the top call logs msg and passes it on. Nested calls pass null and
        /// returnNoErrorIfReboot true.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperCopyDir(string source, string dest, string msg, bool forceReInstallForReboot, bool returnNoErrorIfReboot)
        {
            WizardData.WizardError.Codes code = WizardData.WizardError.Codes.NoError;

            if (msg != null)
            {
                // A failure to write msg to the log aborts before anything is created or copied.
                code = InstallHelperLog(msg);
                if (code != WizardData.WizardError.Codes.NoError)
                    return code;
            }

            if (String.IsNullOrEmpty(source) || String.IsNullOrEmpty(dest))
            {
                OsLog.WriteMessage("null parameters not allowed");
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
            }

            if (!OsFile.DirectoryExists(dest))
            {
                if (!OsFile.CreateDirectory(dest))
                {
                    OsLog.WriteMessage("unable to create directory: " + dest);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
                }
                // This log result is overwritten by the loops below, so a failed "Made Dir" line
                // does not stop the copy.
                code = InstallHelperLog("Made Dir: {0}", dest);
            }

            string[] files, dirs;
            string target;

            files = Directory.GetFiles(source);
            foreach (string file in files)
            {
                // Each target is dest with the OsFile.PathSplit result of the source entry
                // appended. The same pattern is used for subdirectories below.
                target = OsFile.PathSet(dest);
                target = OsFile.PathAppend(target, OsFile.PathSplit(file));
                // Files go through InstallHelperCopyFile, so its timestamp and version checks and
                // its rename-on-reboot fallback apply to every file in the tree.
                code = InstallHelperCopyFile(file, target, null, forceReInstallForReboot);
                if (code != WizardData.WizardError.Codes.NoError)
                    return InstallHelperWizardErrorCode(code, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
            }

            dirs = Directory.GetDirectories(source);
            foreach (string dir in dirs)
            {
                target = OsFile.PathSet(dest);
                target = OsFile.PathAppend(target, OsFile.PathSplit(dir));
                code = InstallHelperCopyDir(dir, target, null, forceReInstallForReboot, true);
                if (code != WizardData.WizardError.Codes.NoError)
                    return InstallHelperWizardErrorCode(code, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
            }

            // The result is built from the shared field rather than the local code, so the outcome
            // can carry a code that earlier calls left there.
            return InstallHelperWizardErrorCode(_installhelperWizardErrorCode, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
        }

        /// <summary>
        /// Copies one file, or skips it, by timestamp and version. If the direct copy fails, it
        /// schedules a rename at reboot. returnNoErrorIfReboot defaults to true, so a plain call
        /// lets InstallHelperWizardErrorCode decide how a reboot result is returned.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperCopyFile(string source, string dest, string msg, bool forceReInstallForReboot,
            bool returnNoErrorIfReboot = true)
        {
            if (String.IsNullOrEmpty(source) || String.IsNullOrEmpty(dest))
            {
                OsLog.WriteMessage("null parameters not allowed");
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
            }

            string logFormat = "File Copy: {0}";

            bool failed;
            int timestamp;

            // An existing destination switches the log text to "File Overwrite" and triggers the
            // comparison below. A new destination is always copied.
            if (OsFile.Exists(dest))
            {
                logFormat = "File Overwrite: {0}";

                // copy only if dest does not exist or it is older or this module has a higher version than the existing one

                timestamp = OsFile.CompareTimestamp(source, dest, out failed);
                // Without a timestamp comparison no decision can be made, so the copy is refused
                // as Unexpected.
                if (failed)
                {
                    OsLog.WriteMessage("unable to get file information");
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
                }
                else
                {
                    // Worked cases, assuming negative means source older or lower. With timestamp
                    // -1 and version 1 the file is copied. With timestamp -1 and version 0 it is
                    // skipped. With timestamp 1 and version -1 it is skipped by the second test.
                    // With 0 and 0 it is overwritten. Skips return NoError.
                    int version = OsFile.CompareVersion(source, dest);

                    // A source of higher version is copied even when it is older than the
                    // destination. Otherwise a file is copied only when it is neither older nor
                    // of lower version.
                    if (timestamp < 0 && version <= 0)
                    {
                        OsLog.WriteDebugMessage("do not copy <" + source + "> is older than <" + dest + ">");
                        return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
                    }

                    if (version < 0)
                    {
                        OsLog.WriteDebugMessage("do not copy <" + source + "> has lower version than <" + dest + ">");
                        return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
                    }
                }
            }

            // The path is logged before the copy, unchanged because make32BitPath is false. A log
            // failure stops the copy.
            WizardData.WizardError.Codes code = InstallHelperLogPath(logFormat, dest, false);
            if (code != WizardData.WizardError.Codes.NoError)
            {
                return InstallHelperWizardErrorCode(code, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
            }

            if (OsFile.Copy(source, dest, true, true))
            {
                code = WizardData.WizardError.Codes.NoError;
                return InstallHelperWizardErrorCode(code, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
            }


            // When the direct copy fails, the file is registered to be moved at the next reboot.
            // Success then yields Reboot, and failure to register yields Unexpected.
            if (!OsFile.RenameOnReboot(source, dest, true))
            {
                code = WizardData.WizardError.Codes.Unexpected;
                return InstallHelperWizardErrorCode(code, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
            }

            code = WizardData.WizardError.Codes.Reboot;
            return InstallHelperWizardErrorCode(code, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
        }

        /// <summary>
        /// Runs a program through Helper.RunExe, which supplies both the result code and the raw
        /// exit code. exitCodesToSkip and exitCodeSuccess are passed on to it unchanged.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperRunExe(string filename, string parameters, string msg, bool forceReInstallForReboot,
            bool returnNoErrorIfReboot, out int exitCode, List<int> exitCodesToSkip = null, int exitCodeSuccess = 0)
        {
            WizardData.WizardError.Codes code = Helper.RunExe(filename, parameters, out exitCode, exitCodesToSkip, exitCodeSuccess);
            // An exit code that is not a value of the Codes enum is only logged. The result code
            // from Helper.RunExe is returned unchanged.
            if (!Enum.IsDefined(typeof(WizardData.WizardError.Codes), exitCode))
            {
                InstallHelperLog("exe exit code not known: " + exitCode);
            }
            return InstallHelperWizardErrorCode(code, msg, forceReInstallForReboot, returnNoErrorIfReboot, false);
        }


        /// <summary>
        /// Copies the uninstaller next to the install and writes the Add/Remove Programs entry
        /// under HKLM. It needs the paths from InstallHelperInit and every listed WizardData field
        /// to be non-empty.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperUninstaller(string displayIcon, bool forceReInstallForReboot = true)
        {
            string msgbase = "copy uninstaller";

            if (String.IsNullOrEmpty(_installhelperInstallPath) || String.IsNullOrEmpty(_installhelperInstallLog) ||
                String.IsNullOrEmpty(_installhelperUnwizardExe) ||
                String.IsNullOrEmpty(WizardData.Title) || String.IsNullOrEmpty(WizardData.TitleRegistry) || String.IsNullOrEmpty(WizardData.Version) ||
                String.IsNullOrEmpty(WizardData.Publisher) || String.IsNullOrEmpty(WizardData.PublisherUrl) || String.IsNullOrEmpty(WizardData.SupportUrl))
            {
                OsLog.WriteMessage("invalid parameters");
                // These early failures pass returnNoErrorIfReboot false. The registry failures
                // below pass true.
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msgbase, forceReInstallForReboot, false, false);
            }

            if (!OsFile.DirectoryExists(Helper.UninstallerDirectory))
            {
                OsLog.WriteMessage("invalid parameters");
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msgbase, forceReInstallForReboot, false, false);
            }

            // The uninstaller folder is copied before the registry entry is written, so a copy
            // failure leaves the registry untouched.
            WizardData.WizardError.Codes code = InstallHelperCopyDir(Helper.UninstallerDirectory, _installhelperUnwizardPath, msgbase, forceReInstallForReboot, true);
            if (code != WizardData.WizardError.Codes.NoError)
                return code;

            // The uninstaller is started with the quoted log path after -uil, plus -64. For
            // example, "C:\App\install.log" gives ... -uil "C:\App\install.log" -64.
            string uninstallString = "\"" + _installhelperUnwizardExe + "\" -uil \"" + _installhelperInstallLog + "\" -64";
            string regPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\kadrvlet " + WizardData.TitleRegistry;
            Microsoft.Win32.RegistryKey registryKey;

            try
            {
                // CreateSubKey opens the key if it exists or creates it, with write access to the
                // subtree. A null key or an exception both map to InstallRegUpdateFail.
                registryKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regPath, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (registryKey == null)
                {
                    InstallHelperLogError("unable to create uninstall entry: {0}", regPath);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallRegUpdateFail, msgbase, forceReInstallForReboot, true, false);
                }
            }
            catch (Exception ex)
            {
                InstallHelperLogError("unable to create uninstall entry: {0}", regPath);
                OsLog.WriteMessage("exception: " + ex.Message);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallRegUpdateFail, msgbase, forceReInstallForReboot, true, false);
            }

            // The values are written in a fixed order, and the first failure skips every later
            // write. DisplayIcon is written only when one is supplied.
            code = InstallHelperRegSetValue(registryKey, "DisplayName", WizardData.Title);
            if (code == WizardData.WizardError.Codes.NoError)
                code = InstallHelperRegSetValue(registryKey, "DisplayVersion", WizardData.Version);
            if (code == WizardData.WizardError.Codes.NoError &&  !String.IsNullOrEmpty(displayIcon))
                code = InstallHelperRegSetValue(registryKey, "DisplayIcon", displayIcon);
            if (code == WizardData.WizardError.Codes.NoError)
                code = InstallHelperRegSetValue(registryKey, "UninstallString", uninstallString);
            if (code == WizardData.WizardError.Codes.NoError)
                code = InstallHelperRegSetValue(registryKey, "Publisher", WizardData.Publisher);
            if (code == WizardData.WizardError.Codes.NoError)
                code = InstallHelperRegSetValue(registryKey, "URLInfoAbout", WizardData.PublisherUrl);
            if (code == WizardData.WizardError.Codes.NoError)
                code = InstallHelperRegSetValue(registryKey, "HelpLink", WizardData.SupportUrl);

            // The key is closed on every path that reached this point, including after a failed
            // write.
            registryKey.Close();

            return InstallHelperWizardErrorCode(code, msgbase, forceReInstallForReboot, true, false);
        }


        /// <summary>
        /// Writes the start banner. Unlike InstallHelperLog, which quietly succeeds without a log
        /// path, this reports InstallLogUpdateFail when no log path is set.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperLogStart()
        {
            if (String.IsNullOrEmpty(_installhelperInstallLog))
            {
                OsLog.WriteMessage("invalid log filename");
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null, false, false, false);
            }

            WizardData.WizardError.Codes code = InstallHelperLog("***  Installation Started {0}  ***", DateTime.Now.ToString("MM/dd/yyyy HH:mm"));

            if (code != WizardData.WizardError.Codes.NoError)
                return code;
            
            return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, null, false, false, false);
        }

		/// <summary>
		/// Formats format with up to three arguments and appends the line to install.log, creating
		/// the file and its folders on first use. format must be a valid composite format that uses
		/// only indexes 0 to 2. Otherwise String.Format throws, so braces in text passed as format
		/// must be doubled. logMsg false suppresses the OsLog debug copy.
		/// </summary>
		protected WizardData.WizardError.Codes InstallHelperLog(string format, string arg0 = "", string arg1 = "", string arg2 = "", bool logMsg = true)
        {
            if (format == null)
            {
                OsLog.WriteMessage("null parameters not allowed");
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null, false, false, false);
            }

            string text;
            const int retryCount = 500;

            // Null arguments are replaced by empty strings before formatting.
            if (arg0 == null)
                arg0 = "";
            if (arg1 == null)
                arg1 = "";
            if (arg2 == null)
                arg2 = "";

            text = String.Format(format, arg0, arg1, arg2);
            if (logMsg)
                OsLog.WriteDebugMessage(text);

            // With no log path the message reaches only OsLog, and the call counts as success.
            if (String.IsNullOrEmpty(_installhelperInstallLog))
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, null, false, false, false);

            List<string> uncreatedDirs = new List<string>();

            if (!OsFile.Exists(_installhelperInstallLog)) // need to make directory or file
            {
                string parentDir = OsFile.PathBase(_installhelperInstallLog, true);
                if (!OsFile.DirectoryExists(parentDir))
                {
                    // The missing folders must be collected before CreateDirectory runs.
                    // Afterwards they exist, and the list would come back empty.
                    uncreatedDirs = InstallHelperUncreatedDirs(parentDir);
                    if (!OsFile.CreateDirectory(parentDir))
                    {
                        OsLog.WriteMessage("unable to create install folder for: " + _installhelperInstallLog);
                        return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null, false, false, false);
                    }
                }
                // Creation and every append are retried up to 500 times through the OsFile retry
                // count.
                if (!OsFile.Create(_installhelperInstallLog, true, false, retryCount))
                {
                    OsLog.WriteMessage("unable to create install log file: " + _installhelperInstallLog);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null, false, false, false);
                }

            }

            if (!OsFile.WriteAppend(_installhelperInstallLog, text + "\r\n", null, true, false, retryCount))
            {
                OsLog.WriteMessage("unable to write to install log file: " + _installhelperInstallLog);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null, false, false, false);
            }

            // The "Made Dir" lines are appended after the message. For a log at C:\A\B\install.log
            // where only C:\ exists, the message line comes first, then "Made Dir: C:\A", then
            // "Made Dir: C:\A\B".
            foreach (string dir in uncreatedDirs)
            {
                string line = String.Format("Made Dir: {0}\r\n", dir);
                if (!OsFile.WriteAppend(_installhelperInstallLog, line, null, true, false, retryCount))
                {
                    OsLog.WriteMessage("unable to write to install log file: " + _installhelperInstallLog);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null, false, false, false);
                }
            }

            return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, null, false, false, false);
        }

        /// <summary>
        /// Walks upward from dir through OsFile.PathBase while each level is missing. It stops at a
        /// directory that OsFile.IsDirectorySpecial flags. The list is reversed so the outermost
        /// missing folder comes first. An existing dir gives an empty list.
        /// </summary>
        protected List<string> InstallHelperUncreatedDirs(string dir)
        {
            List<string> dirs = new List<string>();

            while (!OsFile.DirectoryExists(dir))
            {
                if (OsFile.IsDirectorySpecial(dir))
                    break;

                dirs.Add(dir);
                dir = OsFile.PathBase(dir, true);
            }

            dirs.Reverse();
            return dirs;
        }

        /// <summary>
        /// Prefixes "ERROR - " and writes the text to OsLog as a message. It then logs to the file
        /// with logMsg false, so the text is not repeated as a debug message.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperLogError(string format, string arg0 = "", string arg1 = "", string arg2 = "")
        {
            format = "ERROR - " + format;
            OsLog.WriteMessage(String.Format(format, arg0, arg1, arg2));
            return InstallHelperLog(format, arg0, arg1, arg2, false);
        }
        
        protected WizardData.WizardError.Codes InstallHelperLogPath(string format, string path, bool make32BitPath = false)
        {
            // Only the logged text changes, and only on a 64-bit OS when asked. System32 is
            // rewritten before SysWOW64, because reversing the order would turn the new "system32"
            // into "sysnative". For example, C:\Windows\SysWOW64\a.dll is logged as
            // C:\Windows\system32\a.dll. Matches are case-insensitive and can occur anywhere in
            // the path.
            if (!String.IsNullOrEmpty(path) && OsCfg.IsOs64bit() && make32BitPath)
            {
                path = System.Text.RegularExpressions.Regex.Replace(path, "System32", "sysnative", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                path = System.Text.RegularExpressions.Regex.Replace(path, "SysWOW64", "system32", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            return InstallHelperLog(format, path);
        }

		protected WizardData.WizardError InstallHelperWizardErrorGet()
        {
            // Returns the detail object set by InstallHelperWizardErrorSet. It is read from a
            // volatile field.
            return this._installhelperWizardError;
        }

        protected WizardData.WizardError.Codes InstallHelperWizardErrorCodeGet()
        {
            return this._installhelperWizardErrorCode;
        }

        protected void InstallHelperWizardErrorSet(WizardData.WizardError.Codes code, string format, string arg0 = "", string arg1 = "", string arg2 = "")
        {
            // no check if the error code has already been set because
            // this call is intended to supply specific info when the error code was defaulted

            InstallHelperWizardErrorCode(code, null, false, false, false);
            // The detail object is created only when the stored code now equals code. If the call
            // left another code in place, the old detail object stays.
            if (code == this._installhelperWizardErrorCode)
                this._installhelperWizardError = new WizardData.WizardError(code, format, arg0, arg1, arg2);
        }

        /// <summary>
        /// Writes a listing of dir to sw, subdirectories first, then files. Each line holds the
        /// creation time with milliseconds in 12-hour form, then r/h/s flags for read-only, hidden
        /// and system, then "&lt;DIR&gt;" or the size, then the name.
        /// </summary>
        private void InstallHelperDumpDirInfo(StreamWriter sw, bool recursive, string dir, string pattern)
        {
            sw.WriteLine("");
            sw.WriteLine("");
            sw.WriteLine("");
            sw.WriteLine("Directory " + dir);
            sw.WriteLine("");

            // A missing directory still leaves its heading in the output, and only the debug log
            // notes the skip.
            if (!Directory.Exists(dir))
            {
                OsLog.WriteDebugMessage("Directory does not exist, so nothing to dump: " + dir);
                return;
            }


            DirectoryInfo di = new DirectoryInfo(dir);
            DirectoryInfo[] diSub = di.GetDirectories(pattern);
            FileInfo[] fi = di.GetFiles(pattern);
            DateTime created;

            foreach (DirectoryInfo d in diSub)
            {
                created = d.CreationTime;
                string line = created.ToString("MM/dd/yyyy hh:mm:ss.fff tt   ");
                line += (d.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly ? "r" : " ";
                line += (d.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden ? "h" : " ";
                line += (d.Attributes & FileAttributes.System) == FileAttributes.System ? "s" : " ";
                line += "<DIR>".PadLeft(15);
                line += " " + d.Name;
                sw.WriteLine(line);
            }

            foreach (FileInfo f in fi)
            {
                created = f.CreationTime;
                string line = created.ToString("MM/dd/yyyy hh:mm:ss.fff tt   ");
                line += (f.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly ? "r" : " ";
                line += (f.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden ? "h" : " ";
                line += (f.Attributes & FileAttributes.System) == FileAttributes.System ? "s" : " ";
                // Sizes use the current culture's group separators and are right-aligned in 15
                // characters. In an English culture, 1234567 bytes shows as "1,234,567".
                line += f.Length.ToString("N0").PadLeft(15);
                line += " " + f.Name;
                sw.WriteLine(line);
            }

            // Recursion enters only the subdirectories that matched pattern, and lists everything
            // below them with "*".
            if (recursive)
                foreach (DirectoryInfo d in diSub)
                    InstallHelperDumpDirInfo(sw, true, d.FullName, "*");

            return;
        }


        /// <summary>
        /// Writes one string value to an open key and logs the key, value, name, root index and any
        /// earlier string value. It returns codes directly, so the caller decides what becomes of
        /// them.
        /// </summary>
        private WizardData.WizardError.Codes InstallHelperRegSetValue(Microsoft.Win32.RegistryKey registryKey, string name, string value)
        {
            // Position in this table is the root index written to the log. "UNUSED" keeps
            // HKEY_CURRENT_CONFIG at index 5.
            string[] regRoot =
			{
				"HKEY_CLASSES_ROOT",
				"HKEY_CURRENT_USER",
				"HKEY_LOCAL_MACHINE",
				"HKEY_USERS",
				"UNUSED",
				"HKEY_CURRENT_CONFIG"
			};

            string oldValue = null;

            string keyName = registryKey.Name;
            int regRootIndex = -1;
            for (int i = 0; i < regRoot.Length; i++)
            {
                if (keyName.StartsWith(regRoot[i]))
                {
                    // Strips the root name and the following backslash.
                    // "HKEY_LOCAL_MACHINE\Software\X" gives keyName "Software\X" with index 2.
                    keyName = keyName.Substring(regRoot[i].Length + 1);
                    regRootIndex = i;
                    break;
                }
            }
            if (regRootIndex == -1)
            {
                InstallHelperLogError("unable to determine base reg key: {0}", registryKey.Name);
                return WizardData.WizardError.Codes.InstallRegUpdateFail;
            }

            object current;
            try
            {
                // The old value is read before the write so it can be logged. A value that is not
                // a string is not logged as old.
                current = registryKey.GetValue(name);
                if (current != null && current is System.String)
                    oldValue = (string)current;
            }
            catch (Exception ex)
            {
                InstallHelperLogError("unable to get current value: {0}", keyName + "\\" + name);
                OsLog.WriteMessage("exception: " + ex.Message);
                return WizardData.WizardError.Codes.InstallRegUpdateFail;
            }

            try
            {
                registryKey.SetValue(name, value);
            }
            catch (Exception ex)
            {
                InstallHelperLogError("unable to set current value: {0}", keyName + "\\" + name);
                OsLog.WriteMessage("exception: " + ex.Message);
                return WizardData.WizardError.Codes.InstallRegUpdateFail;
            }

            WizardData.WizardError.Codes code;

            // The log lines are written only after a successful SetValue. A failed log write
            // returns its code even though the registry value is already changed.
            code = InstallHelperLog("RegDB Key: {0}", keyName);
            if (code != WizardData.WizardError.Codes.NoError) return code;

            code = InstallHelperLog("RegDB Val: {0}", value);
            if (code != WizardData.WizardError.Codes.NoError) return code;

            code = InstallHelperLog("RegDB Name: {0}", name);
            if (code != WizardData.WizardError.Codes.NoError) return code;

            code = InstallHelperLog("RegDB Root: {0}", regRootIndex.ToString());
            if (code != WizardData.WizardError.Codes.NoError) return code;

            if (oldValue != null)
            {
                code = InstallHelperLog("RegDB Old: {0}", oldValue);
                if (code != WizardData.WizardError.Codes.NoError) return code;
            }

            return WizardData.WizardError.Codes.NoError;
        }
    }
}
