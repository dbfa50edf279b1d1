using System;
using System.Collections.Generic;
using System.Diagnostics;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.Wizard
{
    /// <summary>
    /// The folders of the media that the wizard runs from, and running the programs it installs.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// the folder of the running program, which holds setupwizard.xml
        /// </summary>
        public static string RootDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        public static string DataDirectory
        {
            get { return OsFile.PathAppend(RootDirectory, "data"); }
        }

        public static string UninstallerDirectory
        {
            get { return OsFile.PathAppend(RootDirectory, "unwizard"); }
        }

        /// <summary>
        /// the folder of the uninstaller's .NET build, under the uninstaller directory
        /// </summary>
        public static string NetDirectory
        {
            get { return "net48"; }
        }

        /// <summary>
        /// Runs the program and waits for it: the exit code of success or one to skip gives
        /// NoError, a wizard code gives that code, any other Unexpected.
        /// </summary>
        public static WizardData.WizardError.Codes RunExe(string file, string parameters, out int exitCode, List<int> exitCodesToSkip = null, int exitCodeSuccess = 0)
        {
            exitCode = -1;
            OsLog.WriteDebugMessage("run: <" + file + "> " + parameters);
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(OsFile.PathSet(file), parameters ?? "") { UseShellExecute = false }))
                {
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("unable to run <" + file + ">: " + ex.Message);
                return WizardData.WizardError.Codes.MissingFile;
            }

            if (exitCode == exitCodeSuccess || (exitCodesToSkip != null && exitCodesToSkip.Contains(exitCode)))
                return WizardData.WizardError.Codes.NoError;
            if (Enum.IsDefined(typeof(WizardData.WizardError.Codes), exitCode))
                return (WizardData.WizardError.Codes)exitCode;
            return WizardData.WizardError.Codes.Unexpected;
        }
    }
}
