/*
 * Builds and drives the wizard window and runs the software install from it. The constructor
 * always reads the wizard data file; only when a window is wanted does it build the controls and a
 * step list with one step per shown section, where _steps and _pages run in parallel. ShowPage
 * fills the page for a section and may set _pageDone, which the Next button runs in place of plain
 * advancing. The Software page runs Install through InstallAndReport, and the Hardware page stores
 * the user's settings and rewrites the data file. The install helpers keep one error code, the
 * worst one reported so far, which Install returns at its end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security;
using System.Windows.Forms;

using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.Wizard;

namespace Velneto.LorsaTix.SetupWizard
{
    /// <summary>
    /// The wizard's window: a step list on the left, the page of the current step on the right, and
    /// the install that the Software page (or -s) runs.
    /// </summary>
    public partial class MainForm
    {
        public enum InstallSection
        {
            Hardware
        }

        /// <summary>
        /// The sections that have a page, in their order; the others hold nothing that the wizard
        /// shows.
        /// </summary>
        private static readonly WizardData.WizardSection[] _pageSections =
        {
            WizardData.WizardSection.Initial, WizardData.WizardSection.SoftwareEula, WizardData.WizardSection.Software,
            WizardData.WizardSection.Hardware, WizardData.WizardSection.Applications, WizardData.WizardSection.Completed
        };
        /// <summary>
        /// _pages[i] and _steps[i] refer to the same section; _current indexes both.
        /// </summary>
        private readonly List<WizardData.WizardSection> _pages = new List<WizardData.WizardSection>();
        private readonly List<WizardListPanelStep> _steps = new List<WizardListPanelStep>();
        private int _current = 0;
        /// <summary>
        /// The data file that the wizard reads and the hardware page writes; it starts in the setup
        /// folder and moves to the install folder after a software install, and the Completed page
        /// shows its folder.
        /// </summary>
        private string _installedXml;
        private SetupHelper _setupHelper = new SetupHelper();
        private WizardLabel _heading;
        private Panel _page;
        private Button _back, _next, _cancel;
        /// <summary>
        /// The action that Next runs for the current page; it decides itself whether to move on,
        /// and ShowPage clears it for each new page.
        /// </summary>
        private Action _pageDone;

        public MainForm(bool showWizard)
        {
            this._installedXml = OsFile.PathAppend(Helper.RootDirectory, Program._xmlFilename + ".xml");
            // Read before the showWizard check, so that the windowless Installer also has the
            // data.
            WizardData.ReadXml(this._installedXml);
            if (!showWizard)
                return;

            // The page area takes its size from the main screen image's right and bottom offsets.
            Size page = new Size(WizardData.MainScreenImageSize.OffsetRight, WizardData.MainScreenImageSize.OffsetBottom);
            Text = Program._isVrs ? WizardData.TitleVrs : WizardData.Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            BackColor = WizardData.GetBackColor(WizardData.ControlItem.Default);
            // 216 is the page's left edge (the 200-wide step list plus margin) and 12 is the right
            // margin; the buttons end at 96 plus the page height, so 104 leaves 8 below them. A
            // 500x300 page gives a 728x404 client area.
            ClientSize = new Size(216 + page.Width + 12, 104 + page.Height);

            WizardPanel sections = new WizardPanel { ControlItem = WizardData.ControlItem.Sections, Dock = DockStyle.Left, Width = 200 };
            this._heading = new WizardLabel { ControlItem = WizardData.ControlItem.Prompt, Location = new Point(216, 8), Size = new Size(page.Width, 32) };
            this._page = new Panel { Location = new Point(216, 48), Size = page };
            WizardPanel divider = new WizardPanel { ControlItem = WizardData.ControlItem.Divider, Location = new Point(216, 56 + page.Height), Size = new Size(page.Width, 1) };
            // Left positions are relative to the page width, so for any width the three 84-wide
            // buttons end at the page's right edge with small gaps; NewButton adds 216 and 68.
            this._back = NewButton("back", "ButtonBack", page.Width - 264, page.Height, (sender, e) => ShowPage(this._current - 1));
            this._next = NewButton("next", "ButtonNext", page.Width - 176, page.Height, (sender, e) => NextPage());
            this._cancel = NewButton("cancel", "ButtonCancel", page.Width - 84, page.Height, (sender, e) => Cancel());
            Controls.AddRange(new Control[] { sections, this._heading, this._page, divider, this._back, this._next, this._cancel });

            // Removed sections, and Hardware when no hardware setup is needed, get neither a step
            // nor a page; each step sits 36 below the one before it, so the third step is at 88.
            foreach (WizardData.WizardSection section in _pageSections)
            {
                if (WizardData.RemovedSections.Contains(section))
                    continue;
                if (section == WizardData.WizardSection.Hardware && !SetupNeededForSection(InstallSection.Hardware))
                    continue;
                WizardListPanelStep step = new WizardListPanelStep(12, 188, 32, "step_" + section, WizardData.GetStringApp("Page_" + section));
                step.Top = 16 + 36 * this._steps.Count;
                sections.Controls.Add(step);
                this._steps.Add(step);
                this._pages.Add(section);
            }

            // Registers this form with WizardData before the first page is shown.
            WizardData.MainForm = this;
            ShowPage(0);
        }

        public bool SetupNeededForSection(InstallSection section)
        {
            // The result depends only on the wizard data: hardware setup is needed when
            // WizardData.Any is set, the machine is not a server, and the Hardware section has not
            // been removed.
            return WizardData.Any && !WizardData.IsServer() && !WizardData.RemovedSections.Contains(WizardData.WizardSection.Hardware);
        }

        /// <summary>
        /// Stores the code where it is worse than the stored one (NoError, Reboot, RebootAndReInstall,
        /// then any error, the first of which stays), with a default error built from msg; reset
        /// stores it as it is.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperWizardErrorCode(WizardData.WizardError.Codes code, string msg, bool forceReInstallForReboot,
            bool returnNoErrorIfReboot, bool reset)
        {
            // reset stores the given code as it is, even when it is lower than the stored one, and
            // clears the stored error.
            if (reset)
            {
                this._installhelperWizardErrorCode = code;
                this._installhelperWizardError = null;
                return code;
            }

            // The upgrade comes before the comparison, so such a reboot ranks as
            // RebootAndReInstall.
            if (code == WizardData.WizardError.Codes.Reboot && forceReInstallForReboot)
                code = WizardData.WizardError.Codes.RebootAndReInstall;

            // Only a strictly higher rank replaces the stored code, and every error ranks 3, so
            // the first error is kept: a stored Reboot (1) gives way to an error (3), but a later,
            // different error does not.
            if (Severity(code) > Severity(this._installhelperWizardErrorCode))
            {
                this._installhelperWizardErrorCode = code;
                this._installhelperWizardError = new WizardData.WizardError(code, WizardData.GetStringApp("Error_InstallUnexpected"), msg);
            }

            // Lets the caller treat a reboot as success while the reboot code stays recorded.
            if (returnNoErrorIfReboot && WizardData.WizardError.IsReboot(code))
                return WizardData.WizardError.Codes.NoError;
            return code;
        }

        private static int Severity(WizardData.WizardError.Codes code)
        {
            switch (code)
            {
                case WizardData.WizardError.Codes.NoError: return 0;
                case WizardData.WizardError.Codes.Reboot: return 1;
                case WizardData.WizardError.Codes.RebootAndReInstall: return 2;
            }
            // Every code other than the three named ones, including Canceled and every error,
            // ranks 3.
            return 3;
        }

        /// <summary>
        /// Installs from the media into Program Files (or the folder of an earlier install); the
        /// return is the install's error, null where there is none.
        /// </summary>
        private WizardData.WizardError Install()
        {
            // The media root is the setup folder's parent, and whether setup.txt exists there is
            // the first argument to the setup run; the registry title goes in as an escaped XML
            // element.
            string mediaRoot = OsFile.PathBase(Helper.RootDirectory, true);
            WizardData.WizardError error = this._setupHelper.Run(OsFile.Exists(OsFile.PathAppend(mediaRoot, "setup.txt")), null,
                new List<string> { "<title>" + SecurityElement.Escape(WizardData.TitleRegistry) + "</title>" });
            if (error != null)
                return error;

            // CustomPath comes from the setup run; when it is empty, the install goes to
            // ProgramFiles\MfgDir\ModelDir.
            string installPath = this._setupHelper.GetItemValue(SetupHelper.Section.General, "CustomPath", "Value");
            if (String.IsNullOrEmpty(installPath))
                installPath = OsFile.PathAppend(OsFile.PathAppend(OsCfg.GetFolderPath(Environment.SpecialFolder.ProgramFiles), WizardData.MfgDir), WizardData.ModelDir);

            // The helpers are set up with the install path before the setup folder is copied into
            // it; the copy's return is not checked here, and the result comes from
            // InstallHelperWizardErrorGet at the end.
            InstallHelperInit(installPath);
            InstallHelperCopyDir(Helper.RootDirectory, installPath, "copy setup files", false, false);

            if (WizardData.Type == WizardData.InstallType.Driver)
            {
                for (int index = 0; index < WizardData.ModelCount(); index++)
                {
                    bool install = false;
                    // FindItem sets install through ref; a driver runs only when it was found and
                    // marked for install.
                    string driver = this._setupHelper.FindItem(SetupHelper.Section.Drivers, WizardData.ModelNumberByIndex(index), ref install);
                    int exitCode;
                    if (driver != null && install)
                        InstallHelperRunExe(driver, "", "install driver " + WizardData.ModelNumberByIndex(index), false, true, out exitCode);
                }
            }

            // The uninstall entry's icon is the wizard executable, except for GenericApp, which
            // points to its own program file and gets a program group entry.
            string displayIcon = OsFile.PathAppend(installPath, "set_up_wizard.exe");
            if (WizardData.Type == WizardData.InstallType.GenericApp)
            {
                InstallHelperProgramEntry(WizardData.AppPrgGrp, WizardData.AppPrgLnk, OsFile.PathAppend(installPath, WizardData.AppPrgLnkTo));
                displayIcon = OsFile.PathAppend(installPath, WizardData.AppPrgFile);
            }
            else if (WizardData.Type == WizardData.InstallType.Drvlet)
            {
                InstallDrvlet();
            }

            InstallHelperUninstaller(displayIcon);

            // Marks the software steps as removed and writes the data into the install folder, and
            // _installedXml moves with it, so that the Hardware and Completed pages use the
            // installed copy.
            InstallHelperRemoveSoftwareSections();
            this._installedXml = OsFile.PathAppend(installPath, Program._xmlFilename + ".xml");
            WizardData.InstallWriteData(this._installedXml);

            InstallHelperEnd();
            return InstallHelperWizardErrorGet();
        }

        /// <summary>
        /// The steps up to the software install are done: an installed copy starts at the hardware.
        /// </summary>
        protected static void InstallHelperRemoveSoftwareSections()
        {
            // Adds only the sections that are missing, so repeated calls add no duplicates.
            foreach (WizardData.WizardSection section in new[] { WizardData.WizardSection.Initial, WizardData.WizardSection.SoftwareEula, WizardData.WizardSection.Software })
            {
                if (!WizardData.RemovedSections.Contains(section))
                    WizardData.RemovedSections.Add(section);
            }
        }

        /// <summary>
        /// Runs the drvlet's installer, then starts its configuration manager (unless
        /// -nostartcfgmgr), each with the arguments given for it on the command line.
        /// </summary>
        private void InstallDrvlet()
        {
            bool install = false;
            int exitCode;
            // The installer runs only when FindItem found it and set install to true.
            string installer = this._setupHelper.FindItem(SetupHelper.Section.DrvletInsts, WizardData.DrvletName, ref install);
            if (installer != null && install)
                InstallHelperRunExe(installer, CommandLineArguments("Drvlet" + WizardData.DrvletName), "install drvlet " + WizardData.DrvletName, false, true, out exitCode);

            string configManager = this._setupHelper.FindItem(SetupHelper.Section.DrvletCfgs, WizardData.DrvletName);
            // With -nostartcfgmgr, or when no configuration manager is listed, the method stops
            // after the install.
            if (Program._skipStartCfgMgr || configManager == null)
                return;
            try
            {
                InstallHelperLogPath("Start: {0}", configManager);
                // Starts the process without the shell and does not wait for it; Dispose only
                // frees the Process object.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(configManager, CommandLineArguments("CfgMgr" + WizardData.DrvletName)) { UseShellExecute = false }).Dispose();
            }
            catch (Exception ex)
            {
                InstallHelperLogError("unable to start: {0} {1}", configManager, ex.Message);
            }
        }

        private static string CommandLineArguments(string name)
        {
            // _cmdLineDrvletName and _cmdLineDrvletArgs are parallel lists: a name such as
            // "Drvlet" plus the drvlet name is matched ignoring case, and its arguments are taken
            // at the same index; with no match the arguments are empty.
            int index = Program._cmdLineDrvletName.FindIndex(given => String.Equals(given, name, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? "" : Program._cmdLineDrvletArgs[index];
        }

        /// <summary>
        /// Runs the install until it succeeds or the user gives up; true where the wizard goes on.
        /// </summary>
        private bool InstallAndReport()
        {
            // Only Retry loops back and runs the whole install again.
            while (true)
            {
                WizardData.WizardError error = Install();
                if (error == null)
                    return true;

                // Abort stays the result when no dialog shows (silent mode or a reboot code);
                // Retry/Cancel and Abort/Retry/Ignore come from the error's flags, and otherwise
                // only OK is offered.
                DialogResult result = DialogResult.Abort;
                if (!WizardData.Silent && !WizardData.WizardError.IsReboot(error.Code))
                {
                    MessageBoxButtons buttons = error.IsRetryCancel ? MessageBoxButtons.RetryCancel
                        : error.IsAbortRetryIgnore ? MessageBoxButtons.AbortRetryIgnore : MessageBoxButtons.OK;
                    result = MessageBox.Show(this, error.Text, Text, buttons, MessageBoxIcon.Error);
                    if (result == DialogResult.Retry)
                        continue;
                }
                WizardData.SetError(error);
                // The error is stored either way; the wizard goes on after a reboot code or Ignore
                // and stops for anything else.
                return WizardData.WizardError.IsReboot(error.Code) || result == DialogResult.Ignore;
            }
        }

        /// <summary>
        /// With -s no window shows: the install runs and the form closes.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            // In hidden mode the window never becomes visible; on the first show the handle is
            // created so that BeginInvoke can queue the install and Close for the message loop,
            // and later show calls only keep the window hidden.
            if (WizardData.HideScreen && value)
            {
                value = false;
                if (!IsHandleCreated)
                {
                    CreateHandle();
                    BeginInvoke(new Action(() => { InstallAndReport(); Close(); }));
                }
            }
            base.SetVisibleCore(value);
        }

        /// <summary>
        /// A program group entry in the Start menu's Programs\group that starts the target (a .url
        /// file: there is no COM here to make a shell link).
        /// </summary>
        protected bool InstallHelperProgramEntry(string group, string name, string target)
        {
            string entry = InstallHelperProgramEntryPath(group, name);
            if (!OsFile.CreateDirectory(OsFile.PathBase(entry, true)) || !OsFile.Create(entry, true, false, 5)
                || !OsFile.WriteAppend(entry, "[InternetShortcut]\r\nURL=" + new Uri(target).AbsoluteUri + "\r\n", null, false, false, 5))
            {
                InstallHelperLogError("unable to create program group entry: {0}", entry);
                return false;
            }
            // Success also needs the path logging to return NoError.
            return InstallHelperLogPath("Shortcut: {0}", entry) == WizardData.WizardError.Codes.NoError;
        }

        protected static string InstallHelperProgramEntryPath(string group, string name)
        {
            // Programs folder\group\name.url; the create and the uninstall both build it here, so
            // they name the same file.
            return OsFile.PathAppend(OsFile.PathAppend(OsCfg.GetFolderPath(Environment.SpecialFolder.Programs), group), name + ".url");
        }

        private Button NewButton(string name, string text, int left, int top, EventHandler click)
        {
            // left and top are relative to the page, which starts at 216, and the buttons sit 68
            // below its bottom, under the divider.
            Button button = new Button { Name = name, Text = WizardData.GetStringApp(text), Location = new Point(216 + left, 68 + top), Size = new Size(84, 28) };
            WizardData.SetFont(button, WizardData.ControlItem.Button);
            button.Click += click;
            return button;
        }

        private void Cancel()
        {
            // Records a Canceled error before closing, so that the result says the user gave up.
            WizardData.SetError(new WizardData.WizardError(WizardData.WizardError.Codes.Canceled, WizardData.GetStringApp("Error_Canceled")));
            Close();
        }

        private void NextPage()
        {
            // The page's action runs in place of advancing and calls ShowPage itself when its
            // input is done.
            if (this._pageDone != null)
                this._pageDone();
            else
                ShowPage(this._current + 1);
        }

        private void ShowPage(int index)
        {
            // Moving past the last page closes the form; that is how Finish on the Completed page
            // ends the wizard.
            if (index >= this._pages.Count)
            {
                Close();
                return;
            }

            this._current = index;
            this._pageDone = null;
            for (int step = 0; step < this._steps.Count; step++)
                this._steps[step].CheckState = step < index ? CheckState.Checked : step == index ? CheckState.Indeterminate : CheckState.Unchecked;

            WizardData.WizardSection section = this._pages[index];
            this._heading.Text = WizardData.GetStringApp("Page_" + section);
            this._page.Controls.Clear();
            // Back is off on the first page, on Completed, and on the page right after Software,
            // so the wizard never returns to a software install that has already run.
            this._back.Enabled = index > 0 && section != WizardData.WizardSection.Completed && this._pages[index - 1] != WizardData.WizardSection.Software;
            this._next.Enabled = true;
            this._next.Text = WizardData.GetStringApp(section == WizardData.WizardSection.Completed ? "ButtonFinish" : "ButtonNext");
            this._cancel.Enabled = section != WizardData.WizardSection.Completed;

            switch (section)
            {
                case WizardData.WizardSection.Initial:
                    // The Initial page is a page-sized bitmap, filled with the image's back color
                    // (or the default color), with the title and text drawn on it.
                    Bitmap bitmap = new Bitmap(this._page.Width, this._page.Height);
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                        graphics.Clear(WizardData.MainScreenImageSize.BackColor ?? WizardData.GetBackColor(WizardData.ControlItem.Default));
                    WizardData.MainScreenTitle.Draw(bitmap);
                    WizardData.MainScreenText.Draw(bitmap);
                    this._page.Controls.Add(new PictureBox { Image = bitmap, Dock = DockStyle.Fill });
                    break;

                case WizardData.WizardSection.SoftwareEula:
                    WizardListPanelCheckBox accept = new WizardListPanelCheckBox(0, this._page.Width, 24, "accept", WizardData.GetStringApp("Eula_Accept"), null);
                    accept.Dock = DockStyle.Bottom;
                    // Next follows the accept box and starts disabled, so the EULA must be
                    // accepted to go on.
                    accept.Click += (sender, e) => this._next.Enabled = accept.Checked;
                    // A multiline TextBox breaks lines only at CRLF, hence the replace.
                    TextBox eula = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = Resources.StringsEula.Eula.Replace("\n", "\r\n"), Dock = DockStyle.Fill };
                    this._page.Controls.Add(eula);
                    this._page.Controls.Add(accept);
                    this._next.Enabled = false;
                    break;

                case WizardData.WizardSection.Software:
                    AddText(String.Format(WizardData.GetStringApp("Software_Text"), WizardData.Title), 0);
                    // Next runs the install; when the wizard may go on, it shows the page after
                    // this one (index is captured), and otherwise the form closes.
                    this._pageDone = () =>
                    {
                        if (InstallAndReport())
                            ShowPage(index + 1);
                        else
                            Close();
                    };
                    break;

                case WizardData.WizardSection.Hardware:
                    ShowHardware(index);
                    break;

                case WizardData.WizardSection.Applications:
                    AddLink(WizardData.GetStringApp("Applications_Text"), WizardData.ApplicationWebsite, 0);
                    break;

                case WizardData.WizardSection.Completed:
                    // The folder of the data file, which is the install folder after a software
                    // install.
                    string installPath = OsFile.PathBase(this._installedXml, true);
                    AddText(String.Format(WizardData.GetStringApp("Completed_Text"), WizardData.Title, installPath), 0);
                    AddLink(WizardData.GetStringApp("Completed_Software"), WizardData.SoftwareWebsite, 60);
                    AddLink(WizardData.GetStringApp("Completed_Troubleshooting"), WizardData.TroubleshootingWebsite, 90);
                    break;
            }
        }

        /// <summary>
        /// The connection, the model, its serial number and, for network pairing, its pairing id.
        /// </summary>
        private void ShowHardware(int index)
        {
            List<WizardListPanelRadioButton> radios = new List<WizardListPanelRadioButton>();
            List<WizardData.ConnectionType> types = new List<WizardData.ConnectionType>();
            // Connection choices are offered only for multiple connections: USB (the current type
            // preferred over the old one) and a pairing id when either pairing flag is set.
            if (WizardData.Multiple)
            {
                if (WizardData.Usb || WizardData.UsbOld)
                    types.Add(WizardData.Usb ? WizardData.ConnectionType.Usb : WizardData.ConnectionType.UsbOld);
                if (WizardData.PairingId || WizardData.PairingIdOld)
                    types.Add(WizardData.ConnectionType.PairingId);
            }
            foreach (WizardData.ConnectionType type in types)
            {
                string name = type == WizardData.ConnectionType.PairingId ? "Hardware_PairingId" : "Hardware_Usb";
                WizardListPanelRadioButton radio = new WizardListPanelRadioButton(0, 360, 28, name, WizardData.GetStringApp(name), null);
                radio.Top = 30 * radios.Count;
                radio.Checked = type == WizardData.SettingConnection;
                // Each radio stands alone, so a click checks the clicked one and unchecks the
                // others.
                radio.Click += (sender, e) => radios.ForEach(other => other.Checked = other == sender);
                radios.Add(radio);
                this._page.Controls.Add(radio);
            }

            // Controls start 16 below the radios: with two radios, at 76.
            int top = 30 * radios.Count + 16;
            WizardDropListImage models = null;
            // The model list shows only when there is more than one model; each entry is the
            // model's image from the media, or else its name drawn on a 240x18 bitmap.
            if (WizardData.ModelCount() > 1)
            {
                AddText(WizardData.GetStringApp("Hardware_Model"), top);
                List<Image> images = new List<Image>();
                for (int model = 0; model < WizardData.ModelCount(); model++)
                {
                    string file = this._setupHelper.FindImage(WizardData.ModelNumberByIndex(model) + ".png", true);
                    if (file != null)
                    {
                        images.Add(Image.FromFile(file));
                        continue;
                    }
                    Bitmap bitmap = new Bitmap(240, 18);
                    new WizardDrawText { Text = WizardData.ModelNameByIndex(model), Alignment = ContentAlignment.MiddleLeft }.Draw(bitmap, null, true);
                    images.Add(bitmap);
                }
                models = new WizardDropListImage { Name = "models", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(160, top), Width = 260 };
                this._page.Controls.Add(models);
                models.KdsImages = images;
                // A model change enables only the radios whose connection that model supports;
                // when the checked radio becomes disabled, every radio's Checked takes its Enabled
                // value, so with two radios the other one gets the check.
                models.SelectedIndexChanged += (sender, e) =>
                {
                    string number = WizardData.ModelNumberByIndex(models.SelectedIndex);
                    for (int radio = 0; radio < radios.Count; radio++)
                    {
                        radios[radio].Enabled = types[radio] == WizardData.ConnectionType.PairingId ? WizardData.ModelGetPairingId(number) : WizardData.ModelGetUsb(number);
                        if (!radios[radio].Enabled && radios[radio].Checked)
                            radios.ForEach(other => other.Checked = other.Enabled);
                    }
                };
                // Set after the handler is added, so the first selection also sets the radios; an
                // unknown model number gives -1 and falls back to the first model.
                models.SelectedIndex = Math.Max(0, ModelIndex(WizardData.SettingModelNumber));
                top += models.Height + 12;
            }

            AddText(WizardData.GetStringApp("Hardware_Serial"), top);
            TextBox serial = new TextBox { Name = "serial", Location = new Point(160, top), Width = 260, Text = WizardData.SettingSerialNumber };
            bool pairing = WizardData.PairingId || WizardData.PairingIdOld;
            // The pairing id label and box are hidden when the data supports no pairing id; the
            // message line sits 72 below the serial number.
            AddText(WizardData.GetStringApp("Hardware_PairingIdLabel"), top + 32).Visible = pairing;
            TextBox pairingId = new TextBox { Name = "pairingid", Location = new Point(160, top + 32), Width = 260, Text = WizardData.SettingPairingId, Visible = pairing };
            Label message = AddText("", top + 72);
            this._page.Controls.AddRange(new Control[] { serial, pairingId });

            this._pageDone = () =>
            {
                int checkedRadio = radios.FindIndex(radio => radio.Checked);
                if (checkedRadio >= 0)
                    WizardData.SettingConnection = types[checkedRadio];
                // Without a model list, the model is always the first one.
                WizardData.SettingModelNumber = WizardData.ModelNumberByIndex(models == null ? 0 : models.SelectedIndex);
                WizardData.SettingSerialNumber = serial.Text.Trim();
                WizardData.SettingPairingId = pairingId.Text.Trim();
                // A pairing id connection needs an id: the message shows and the page stays until
                // one is given.
                if (WizardData.SettingConnection == WizardData.ConnectionType.PairingId && WizardData.SettingPairingId == "")
                {
                    message.Text = WizardData.GetStringApp("Hardware_PairingIdMissing");
                    return;
                }

                // Marking Hardware as removed and writing the data means a later run skips this
                // step.
                WizardData.RemovedSections.Add(WizardData.WizardSection.Hardware);
                WizardData.InstallWriteData(this._installedXml);
                ShowPage(index + 1);
            };
        }

        private int ModelIndex(string modelNumber)
        {
            // Exact, case-sensitive match; -1 when no model has the number.
            for (int model = 0; model < WizardData.ModelCount(); model++)
            {
                if (WizardData.ModelNumberByIndex(model) == modelNumber)
                    return model;
            }
            return -1;
        }

        private WizardLabel AddText(string text, int top)
        {
            // AutoSize with a maximum width of the page and a maximum height of 0 wraps the text
            // at the page width with no height limit.
            WizardLabel label = new WizardLabel { ControlItem = WizardData.ControlItem.Description, Text = text, Location = new Point(0, top), AutoSize = true, MaximumSize = new Size(this._page.Width, 0) };
            this._page.Controls.Add(label);
            return label;
        }

        private void AddLink(string text, string link, int top)
        {
            WizardLinkLabel label = new WizardLinkLabel { ControlItem = WizardData.ControlItem.Description, Location = new Point(0, top), AutoSize = true };
            // The whole text is one link.
            label.SetText(text, 0, text.Length, link);
            this._page.Controls.Add(label);
        }
    }
}
