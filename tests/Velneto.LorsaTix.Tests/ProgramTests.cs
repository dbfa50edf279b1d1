/*
 * Runs the built setup wizard as a separate process against throwaway media folders and checks
 * what it leaves on disk, in the registry and in its exit code, then drives the same MainForm in
 * process to check its pages and layout. NewMedia builds a media folder with setup files, an XML
 * and driver scripts, and Run starts the wizard under mono with the install and program-group
 * folders moved into that media folder. HelperForm reaches protected install helpers to test
 * error-code merging and file copying on their own. Several tests change static WizardData state
 * or registry keys and restore or delete them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Win32;
using Velneto.LorsaTix.SetupWizard;
using Velneto.LorsaTix.Wizard;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// set_up_wizard.exe run as a user would, on media folders that the tests make, and its window.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Prefix of the uninstall entries the wizard writes; the media title is appended, and each
        /// test deletes its entry in finally.
        /// </summary>
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\kadrvlet ";

        /// <summary>
        /// Exposes MainForm's protected install helpers so tests can call them without walking the
        /// wizard.
        /// </summary>
        private class HelperForm : MainForm
        {
            public HelperForm() : base(false) { }
            /// <summary>
            /// Always passes "step" as the step name, which
            /// InstallErrorCodeOnlyGrowsAndKeepsTheFirstError later expects to find in the stored
            /// error text.
            /// </summary>
            public WizardData.WizardError.Codes Code(WizardData.WizardError.Codes code, bool force = false, bool noErrorIfReboot = false, bool reset = false)
            {
                return InstallHelperWizardErrorCode(code, "step", force, noErrorIfReboot, reset);
            }
            public WizardData.WizardError.Codes Stored { get { return InstallHelperWizardErrorCodeGet(); } }
            public WizardData.WizardError Error { get { return InstallHelperWizardErrorGet(); } }
            /// <summary>
            /// The install log is initialised first, as a no-log variant, because the copy helper
            /// runs outside a real install here.
            /// </summary>
            public void Copy(string source, string dest) { InstallHelperInitNoInstallLog(); InstallHelperCopyFile(source, dest, null, false); }
        }

        /// <summary>
        /// xUnit builds a new instance for every test, so Media and WizardData are initialised
        /// again before each one.
        /// </summary>
        public ProgramTests()
        {
            Media.Init();
            WizardData.Init(new ResourceManager("Velneto.LorsaTix.SetupWizard.Resources.Strings", typeof(MainForm).Assembly));
        }

        /// <summary>
        /// A media folder with the program's build in setup\, its setupwizard.xml under the title
        /// and setup.txt naming the driver script of model 1234.
        /// </summary>
        public static string NewMedia(string title, string driverCommands, string type = "0", string extra = "")
        {
            // The wizard copies the whole setup folder, so the test's own exe and dll files are
            // placed there to make the media runnable.
            string root = Media.NewFolder("exe");
            string setup = Path.Combine(root, "setup");
            Directory.CreateDirectory(Path.Combine(setup, "unwizard", "net48"));
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                if (file.EndsWith(".exe") || file.EndsWith(".dll"))
                    File.Copy(file, Path.Combine(setup, Path.GetFileName(file)));
            }
            // A file in a nested folder lets SilentInstallRunsEndToEnd check that subfolders are
            // copied along with the top-level files.
            File.WriteAllText(Path.Combine(setup, "unwizard", "net48", "README.txt"), "placeholder");
            // The title and type attribute are swapped in, and the default install section is
            // replaced by extra, so an empty extra drops it.
            File.WriteAllText(Path.Combine(setup, "setupwizard.xml"), Media.Xml.Replace("Test Scanner", title).Replace("type=\"0\"", "type=\"" + type + "\"")
                .Replace("<install><removesection><id>Documentation</id><id>NoSuchPage</id></removesection></install>", extra));
            // The driver script sits in the media root, so "$(dirname "$0")" in the commands
            // points there and marker files land in root.
            Media.Script(Path.Combine(root, "driver.sh"), driverCommands);
            // Model 1234 maps to driver.sh; drvlet X installs with driver.sh and configures with
            // cfgmgr.sh, which only DrvletInstallPassesTheCommandLineArguments writes.
            File.WriteAllText(Path.Combine(root, "setup.txt"), "drivers 1234 driver.sh\ndrvletinstallers X driver.sh\ndrvletconfigs X cfgmgr.sh\n");
            return root;
        }

        /// <summary>
        /// The exe's exit code, as the signed byte that the system keeps of it.
        /// </summary>
        public static int Run(string root, string exe, string arguments, out string output)
        {
            // Standard output is redirected so usage text can be checked.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            // ProgramFiles and Programs are pointed inside root, so installs and program-group
            // shortcuts land in the test folder and not on the machine.
            start.EnvironmentVariables["ProgramFiles"] = Path.Combine(root, "pf");
            start.EnvironmentVariables["Programs"] = Path.Combine(root, "programs");
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full pipe cannot leave the child
                // blocked while the test waits for it.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Negative codes come back as the system stores their low byte: 252 is cast to
                // sbyte as -4.
                return (sbyte)process.ExitCode;
            }
        }

        [Fact]
        public void SilentInstallRunsEndToEnd()
        {
            // The driver proves it ran by creating driver-ran in the media root.
            string root = NewMedia("Silent Scanner", "touch \"$(dirname \"$0\")/driver-ran\"");
            string output;
            try
            {
                Assert.Equal(0, Run(root, Path.Combine(root, "setup", "set_up_wizard.exe"), "-s", out output));
                string installed = Path.Combine(root, "pf", "Velneto", "LorsaTix");
                Assert.True(File.Exists(Path.Combine(installed, "set_up_wizard.exe")));
                Assert.True(File.Exists(Path.Combine(installed, "unwizard", "net48", "README.txt")));
                Assert.True(File.Exists(Path.Combine(root, "driver-ran")));
                // With no reboot the field before "(S means yes)" stays empty, while the reboot
                // test expects "RESTART - S".
                Assert.Contains("RESTART -  (S means yes)", File.ReadAllText(Path.Combine(installed, "install.log")));
                // The installed XML records the pages that are done, so a later run of the
                // installed copy skips them.
                Assert.Equal(new List<string> { "Initial", "SoftwareEula", "Software" },
                    WizardXml.ReadValues(Path.Combine(installed, "setupwizard.xml"), "removesection", "install", false, "id"));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + "Silent Scanner"))
                    Assert.Contains(Path.Combine(installed, "install.log"), (string)key.GetValue("UninstallString"));
            }
            finally
            {
                // Passing false keeps cleanup from throwing when the install failed before it
                // created the key.
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + "Silent Scanner", false);
            }
        }

        [Fact]
        public void SilentInstallWhoseDriverAsksForARebootSaysReboot()
        {
            // The driver exits with 78, which RunExe maps to Reboot in
            // WizardDataTests.RunExeMapsExitCodes.
            string root = NewMedia("Reboot Scanner", "exit 78");
            string output;
            try
            {
                int exitCode = Run(root, Path.Combine(root, "setup", "set_up_wizard.exe"), "-s", out output);
                Assert.True(WizardData.WizardError.IsReboot((WizardData.WizardError.Codes)exitCode));
                Assert.Contains("RESTART - S", File.ReadAllText(Path.Combine(root, "pf", "Velneto", "LorsaTix", "install.log")));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + "Reboot Scanner", false);
            }
        }

        [Fact]
        public void GenericAppInstallCreatesItsProgramGroupEntry()
        {
            // Type "1" with a genapp section makes a generic-app install, whose program and
            // shortcut the wizard takes from that section.
            string root = NewMedia("Generic Scanner", "exit 0", "1",
                "<genapp><prgfile>app.exe</prgfile><prggrp>Velneto\\Generic</prggrp><prglnk>Generic App</prglnk><prglnkto>app.exe</prglnkto></genapp>");
            string output;
            try
            {
                Assert.Equal(0, Run(root, Path.Combine(root, "setup", "set_up_wizard.exe"), "-s", out output));
                string app = Path.Combine(root, "pf", "Velneto", "LorsaTix", "app.exe");
                // The program-group entry is a .url file holding the installed app's file URI, and
                // the uninstall entry uses the same app as its icon.
                Assert.Contains(new Uri(app).AbsoluteUri, File.ReadAllText(Path.Combine(root, "programs", "Velneto", "Generic", "Generic App.url")));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + "Generic Scanner"))
                    Assert.Equal(app, key.GetValue("DisplayIcon"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + "Generic Scanner", false);
            }
        }

        [Fact]
        public void DrvletInstallPassesTheCommandLineArguments()
        {
            string output;
            // Runs once with the config manager started and once with -nostartcfgmgr, each time on
            // a fresh media folder.
            foreach (bool skip in new[] { false, true })
            {
                string root = NewMedia("Drvlet Scanner", "echo \"$@\" > \"$(dirname \"$0\")/installer-args\"", "2", "<drvlet><name>X</name></drvlet>");
                Media.Script(Path.Combine(root, "cfgmgr.sh"), "echo \"$@\" > \"$(dirname \"$0\")/cfgmgr-args\"");
                // The words between -DrvletX and -DrvletEnd go to installer X; the config-manager
                // arguments are Base64 of UTF-8 text whose backslash-escaped quotes must reach
                // cfgmgr.sh as plain quotes.
                string arguments = "-s -DrvletX a b -DrvletEnd -cfgmgrx64 " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("c \\\"d\\\"")) + (skip ? " -nostartcfgmgr" : "");
                try
                {
                    Assert.Equal(0, Run(root, Path.Combine(root, "setup", "set_up_wizard.exe"), arguments, out output));
                    Assert.Equal("a b\n", File.ReadAllText(Path.Combine(root, "installer-args")));
                    string cfgmgrArgs = Path.Combine(root, "cfgmgr-args");
                    // Polls up to 20 × 100 ms = 2 s, since the config manager may still be writing
                    // its file after the wizard has returned.
                    for (int wait = 0; wait < 20 && !File.Exists(cfgmgrArgs); wait++)
                        System.Threading.Thread.Sleep(100);
                    // In the skip case the full wait has already passed, so a missing file shows
                    // cfgmgr.sh never ran.
                    if (skip)
                        Assert.False(File.Exists(cfgmgrArgs));
                    else
                        Assert.Equal("c \"d\"\n", File.ReadAllText(cfgmgrArgs));
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + "Drvlet Scanner", false);
                }
            }
        }

        [Fact]
        public void UnknownOptionOrTwoActionsGiveUsage()
        {
            string output;
            string root = Media.Root;
            // The exe in the test folder is used directly, since usage errors stop before any
            // media is needed.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "set_up_wizard.exe");
            // Both an unknown option and two actions at once give -4 (exit byte 252) along with
            // usage text.
            Assert.Equal(-4, Run(root, exe, "-bogus", out output));
            Assert.Contains("Usage: set_up_wizard", output);
            Assert.Equal(-4, Run(root, exe, "-hi -hu", out output));
        }

        [Fact]
        public void HardwareOnlyInstallIsNeededUntilUninstalled()
        {
            string root = NewMedia("Hardware Scanner", "exit 0");
            string source = Path.Combine(root, "setup");
            string output;
            // A hardware-only install without -src and -pg is expected to fail with -2.
            Assert.Equal(-2, Run(root, Path.Combine(source, "set_up_wizard.exe"), "-hi -pf \"Velneto\\hw\"", out output));

            // With the source and program group given, only the wizard exe goes to pf\Velneto\hw,
            // and a "Setup and Connect Scanner" shortcut is made.
            Assert.Equal(0, Run(root, Path.Combine(source, "set_up_wizard.exe"), "-hi -pf \"Velneto\\hw\" -src \"" + source + "\" -pg \"Velneto\\i1234\"", out output));
            string installed = Path.Combine(root, "pf", "Velneto", "hw");
            string entry = Path.Combine(root, "programs", "Velneto", "i1234", "Setup and Connect Scanner.url");
            Assert.Contains(new Uri(Path.Combine(installed, "set_up_wizard.exe")).AbsoluteUri, File.ReadAllText(entry));
            // The installed copy answers -hn with 88 while the hardware install is in place.
            Assert.Equal(88, Run(root, Path.Combine(installed, "set_up_wizard.exe"), "-hn", out output));

            // Uninstall with -del removes the program-group folder but leaves the running exe in
            // place, as the next assertion checks.
            Assert.Equal(0, Run(root, Path.Combine(installed, "set_up_wizard.exe"), "-hu -pg \"Velneto\\i1234\" -del", out output));
            Assert.False(Directory.Exists(Path.GetDirectoryName(entry)));
            Assert.Equal(new[] { Path.Combine(installed, "set_up_wizard.exe") }, Directory.GetFileSystemEntries(installed));
        }

        [Fact]
        public void ServerInstallHasNoHardwarePage()
        {
            // The media XML removes Documentation, so an empty list is set to make every page
            // present before comparing.
            List<WizardData.WizardSection> removed = WizardData.RemovedSections;
            WizardData.RemovedSections = new List<WizardData.WizardSection>();
            try
            {
                using (MainForm form = new MainForm(true))
                    Assert.NotEmpty(form.Controls.Find("step_Hardware", true));
                // Forcing a server install must drop only the hardware page; the software page
                // stays.
                WizardData.ForceServerInstall = true;
                using (MainForm form = new MainForm(true))
                {
                    Assert.Empty(form.Controls.Find("step_Hardware", true));
                    Assert.NotEmpty(form.Controls.Find("step_Software", true));
                }
            }
            finally
            {
                WizardData.ForceServerInstall = false;
                WizardData.RemovedSections = removed;
            }
        }

        [Fact]
        public void RightToLeftWindowHasTheStepsAtTheRightAndWholeStepNames()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentUICulture;
            // A Hebrew UI culture makes the form lay out right to left.
            System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("he-IL");
            try
            {
                using (MainForm form = new MainForm(true))
                {
                    // Showing the form creates its controls and runs layout, which the position
                    // checks depend on.
                    form.Show();
                    Control step = form.Controls.Find("step_Software", true)[0];
                    Control text = step.Controls.Find("step_Software_text", false)[0];
                    Control sections = step.Parent;
                    foreach (string name in new[] { "back", "next", "cancel" })
                        Assert.True(form.Controls.Find(name, true)[0].Right <= sections.Left, name);
                    // The step and its text must fit inside their parents, so step names are not
                    // clipped.
                    Assert.True(step.Left >= 0 && step.Right <= sections.Width && text.Left >= 0 && text.Right <= step.Width);
                }
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void WizardWalksFromInitialToCompleted()
        {
            List<WizardData.WizardSection> removed = WizardData.RemovedSections;
            // An empty RemovedSections gives every page, and NoError is set so the final check
            // sees only this run's errors.
            WizardData.RemovedSections = new List<WizardData.WizardSection>();
            WizardData.ErrorCode = WizardData.WizardError.Codes.NoError;
            WizardData.Silent = true; // an install error closes the form instead of waiting in a message box
            string programFiles = Media.NewFolder("pf");
            // ProgramFiles is changed in this process only, so the in-process install goes to a
            // fresh folder.
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
            try
            {
                using (MainForm form = new MainForm(true))
                {
                    form.Show();
                    Button next = (Button)form.Controls.Find("next", true)[0];
                    // The first click opens the licence page, where Next stays off until the
                    // licence is accepted.
                    next.PerformClick();
                    Assert.False(next.Enabled);
                    // Control.OnClick is protected, so reflection raises the click on the accept
                    // control whatever its type.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.Controls.Find("accept", true)[0], new object[] { EventArgs.Empty });
                    Assert.True(next.Enabled);
                    next.PerformClick();
                    // After these clicks the software install has run, which the install.log check
                    // shows.
                    next.PerformClick();

                    string installed = Path.Combine(programFiles, "Velneto", "LorsaTix");
                    Assert.True(File.Exists(Path.Combine(installed, "install.log")));
                    // Pairing-ID must be off on the hardware page because the selected model does
                    // not use it.
                    Assert.False(((WizardListPanelRadioButton)form.Controls.Find("Hardware_PairingId", true)[0]).Enabled);
                    form.Controls.Find("serial", true)[0].Text = "SN42";
                    // Leaving the hardware page stores the serial and records Hardware as done in
                    // the installed XML.
                    next.PerformClick();
                    Assert.Equal("SN42", WizardData.SettingSerialNumber);
                    Assert.Contains("Hardware", WizardXml.ReadValues(Path.Combine(installed, "setupwizard.xml"), "removesection", "install", false, "id"));
                    next.PerformClick();
                    // The completed step shows "Finished" with an indeterminate check before the
                    // last click closes the form.
                    Assert.Equal("Finished", ((WizardListPanelStep)form.Controls.Find("step_Completed", true)[0]).Text);
                    Assert.Equal(CheckState.Indeterminate, ((WizardListPanelStep)form.Controls.Find("step_Completed", true)[0]).CheckState);
                    next.PerformClick();
                    Assert.False(form.Visible);
                }
                Assert.Equal(WizardData.WizardError.Codes.NoError, WizardData.ErrorCode);
            }
            finally
            {
                WizardData.Silent = false;
                WizardData.RemovedSections = removed;
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + "Test Scanner", false);
            }
        }

        [Fact]
        public void InstallErrorCodeOnlyGrowsAndKeepsTheFirstError()
        {
            using (HelperForm form = new HelperForm())
            {
                // The reset clears whatever an earlier test left in the stored error.
                form.Code(WizardData.WizardError.Codes.NoError, reset: true);
                // With noErrorIfReboot a reboot is stored but NoError is returned.
                Assert.Equal(WizardData.WizardError.Codes.NoError, form.Code(WizardData.WizardError.Codes.Reboot, noErrorIfReboot: true));
                Assert.Equal(WizardData.WizardError.Codes.Reboot, form.Error.Code);
                // Forcing a second reboot raises both the result and the stored code to
                // RebootAndReInstall.
                Assert.Equal(WizardData.WizardError.Codes.RebootAndReInstall, form.Code(WizardData.WizardError.Codes.Reboot, force: true));
                // A plain reboot afterwards does not lower the stored RebootAndReInstall.
                form.Code(WizardData.WizardError.Codes.Reboot);
                Assert.Equal(WizardData.WizardError.Codes.RebootAndReInstall, form.Stored);
                Assert.Equal(WizardData.WizardError.Codes.MissingFile, form.Code(WizardData.WizardError.Codes.MissingFile));
                // Unexpected is returned, but Error keeps the first real error, MissingFile, and
                // its text names the step.
                Assert.Equal(WizardData.WizardError.Codes.Unexpected, form.Code(WizardData.WizardError.Codes.Unexpected));
                Assert.Equal(WizardData.WizardError.Codes.MissingFile, form.Error.Code);
                Assert.Contains("step", form.Error.Text);
                // The reset also drops the stored error object.
                form.Code(WizardData.WizardError.Codes.NoError, reset: true);
                Assert.Null(form.Error);
            }
        }

        [Fact]
        public void CopyFileSkipsAnOlderFileUnlessOfHigherVersionAndALowerVersion()
        {
            string folder = Media.NewFolder("copy");
            string source = Path.Combine(folder, "source"), dest = Path.Combine(folder, "dest");
            File.WriteAllText(source, "new");
            File.WriteAllText(dest, "old");
            using (HelperForm form = new HelperForm())
            {
                // A source older than the destination is skipped.
                File.SetLastWriteTimeUtc(source, DateTime.UtcNow.AddDays(-1));
                form.Copy(source, dest);
                Assert.Equal("old", File.ReadAllText(dest));

                // A newer source replaces the destination.
                File.SetLastWriteTimeUtc(source, DateTime.UtcNow.AddDays(1));
                form.Copy(source, dest);
                Assert.Equal("new", File.ReadAllText(dest));

                // The destination becomes a dll from the test folder; the newer plain-text source
                // must not replace it.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xunit.core.dll"), dest, true);
                form.Copy(source, dest);
                Assert.NotEqual("new", File.ReadAllText(dest));

                // Now the source is that dll and the destination is newer plain text, yet the dll
                // must still be copied over it.
                File.Copy(dest, source, true);
                File.WriteAllText(dest, "old");
                File.SetLastWriteTimeUtc(source, DateTime.UtcNow.AddDays(-1));
                form.Copy(source, dest);
                Assert.NotEqual("old", File.ReadAllText(dest));
            }
        }
    }
}
