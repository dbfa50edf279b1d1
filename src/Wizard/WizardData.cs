using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Velneto.LorsaTix.Wizard
{
  [System.Runtime.InteropServices.ComVisible(true)]
  public static class WizardData
  {

    public enum InstallType
    {
      Unknown = -1,
      Driver,
      GenericApp,
      Drvlet
    }

    public enum ConnectionType
    {
      Unknown = -1,
      UsbOld,
      Usb,
      PairingId = 6
    }

    public enum WizardSection
    {
      Initial,
      MediaType,
      InstallType,
      SoftwareEula,
      Software,
      Hardware,
      TestScan,
      Applications,
      Completed,
      Documentation,
      Confirmation
    }

    public class WizardError
    {
      public WizardError(Codes code, string format, string arg0 = "", string arg1 = "", string arg2 = "")
      {
        // this wants to make sure the strings are not null
        IniError1 = arg0;
        if (IniError1 == null) IniError1 = "";
        IniError2 = arg1;
        if (IniError2 == null) IniError2 = "";
        IniError3 = arg2;
        if (IniError3 == null) IniError3 = "";

        // this builds the text to display
        Text = string.Format(format, IniError1, IniError2, IniError3,
          WizardData.GetStringApp("ButtonAbort").Replace("&", ""),
          WizardData.GetStringApp("ButtonRetry").Replace("&", ""),
          WizardData.GetStringApp("ButtonIgnore").Replace("&", ""),
          WizardData.GetStringApp("ButtonCancel").Replace("&", ""));

        // set the code
        Code = code;
      }

      public bool IsAbortRetryIgnore
      {
        get
        {
          // Code 25 is not named in Codes, so it is matched by number.
          switch ((int)Code)
          {
            case (int)Codes.InUse:
            case 25:
              return true;
          }
          return false;
        }
      }

      public bool IsRetryCancel
      {
        get
        {
          switch ((int)Code)
          {
            case 3:
            case 5:
            case 6:
            case 23:
            case 26:
            case 27:
              return true;
          }
          return false;
        }
      }

      public bool IsWarning
      {
        get
        {
          // No code is listed, so this always returns false.
          switch (Code)
          {
            default:
              break;
          }
          return false;
        }
      }

      public static bool IsReboot(Codes code)
      {
        switch (code)
        {
          case Codes.RebootAndReInstall:
          case Codes.Reboot:
            return true;
        }
        return false;
      }

      public enum Codes
      {
        // standard error codes: 0..63
        NoError = 0,
        Canceled = -1,
        Unexpected = -2,
        LowMemory = -3,
        MissingArgument = -4,
        MissingFile = -5,
        Unsupported = -6,
        InUse = -7,
        Busy = -8,

        // wizard specific error codes: 64..150
        RebootAndReInstall = 77,
        Reboot = 78,
        SoftwareGeneral = 79,
        HardwareNeeded = 88,

        // scanner error codes: 200..299
        // codes from scanner service
        ScannerBusy = 200,
        ScannerNotFound = 201,
        ScannerNotOwner = 202,

        // scan error codes: 300..399
        // codes from scan service
        ScanFailed = 300,
        ScanFeed = 301,
        ScanNoMedia = 302,

        // determined from the failure of an action
        // indicated by an exception from .NET library
        InstallStopFailed = 400,
        InstallStartFailed = 401,
        InstallLogUpdateFail = 402,
        InstallRegUpdateFail = 403,
      }

      public Codes Code { get; set; }
      public string Text { get; set; }
      public string IniError1 { get; set; }
      public string IniError2 { get; set; }
      public string IniError3 { get; set; }

      public string IniMsg
      {
        get
        {
          // NOTE: when passing a message to the IniFile error analysis, you need to
          // remove any new line. need to remove CR and LF ('\r' and '\n').

          string text = Text;
          text = text.Replace("\r\n", " ");
          text = text.Replace("\n\r", " ");
          text = text.Replace("\n", " ");
          text = text.Replace("\r", " ");

          return text;
        }
      }
    }

    public enum ControlItem
    {
      Default,
      Prompt,
      Choice,
      Description,
      Instructions,
      Sections,
      Divider,
      Progress,
      Button,
      TestScan
    }

    /// <summary>
    /// Runs before any member is used, so the error code starts as NoError and RemovedSections is
    /// never null.
    /// </summary>
    static WizardData()
    {
      _resourceManager = null;
      _mainForm = null;

      SettingPairingId = "";
      SettingSerialNumber = "";
      SettingModelNumber = "";

      IsCd = true;
      Silent = false;
      HideScreen = false;

      ClearError();

      RemovedSections = new List<WizardSection>();

      ForceServerInstall = false;
      ForceNoServerInstall = false;
    }

    public static void Init(ResourceManager resourceManager)
    {
      _resourceManager = resourceManager;
    }

    public static Form MainForm
    {
      get
      {
        return _mainForm;
      }

      set
      {
        _mainForm = value;

        // fix rtl
        // need to not do this on a client language because the server language might support rtl
        if (_mainForm != null && RtlHelper.IsRtl())
        {
          _mainForm.RightToLeftLayout = true;
          _mainForm.RightToLeft = RightToLeft.Yes;
          RtlHelper.FlipControls(_mainForm.Controls, true);
        }
      }
    }

    public static Bitmap GetBitmapWizard(string name)
    {
      return (Bitmap)Velneto.LorsaTix.Wizard.Properties.Resources.ResourceManager.GetObject(name);
    }

    public static string GetStringApp(string name)
    {
      // Without Init, the resource name itself is returned as the text.
      if (_resourceManager == null)
      {
        OsLog.WriteMessage("***ResourceManager IS NOT SET***");
        return name;
      }
      // An unknown name returns null from ResourceManager, which breaks the Replace calls in
      // WizardError.
      return _resourceManager.GetString(name);
    }

    public static bool IsServer()
    {
      // The order matters: unsupported wins over the command line, the command line forces over
      // installed copy, and only then is the computer checked.
      if (_serverSupported == false)
      {
        OsLog.WriteDebugMessage("server install is not even supported");
        return false;
      }

      if (ForceServerInstall)
      {
        OsLog.WriteDebugMessage("server install because of commandline");
        return true;
      }

      if (ForceNoServerInstall)
      {
        OsLog.WriteDebugMessage("not server install because of commandline");
        return false;
      }

      if (InstalledCopy == true)
      {
        OsLog.WriteDebugMessage("not server install because it is an installed copy");
        return false;
      }

      if (OsCfg.PcIsServerSystem() == true)
      {
        OsLog.WriteDebugMessage("server install because computer is a server");
        return true;
      }
      OsLog.WriteDebugMessage("not server install");
      return false;
    }

    public static string ReadTranslation(string file, string section, string defaultValue = "", bool noFileOk = false)
    {
      string language = "";
      string neutralLanguage = "";

      // get the current language and its neutral parent
      try
      {
        language = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLowerInvariant();
        neutralLanguage = System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToLowerInvariant();
      }
      catch (Exception ex)
      {
        OsLog.WriteMessage("unable to get the language names: " + ex.Message);
        return defaultValue;
      }
      OsLog.WriteDebugMessage("Translation Get - languages <" + language + "> <" + neutralLanguage + ">: " + section);

      // chinese neutral languages are stored by script
      if (neutralLanguage == "zh-chs" || neutralLanguage == "zh-cn")
      {
        neutralLanguage = "zh-hans";
        OsLog.WriteDebugMessage("Translation Get - neutral language now <" + neutralLanguage + ">");
      }
      else if (neutralLanguage == "zh-cht" || neutralLanguage == "zh-tw")
      {
        neutralLanguage = "zh-hant";
        OsLog.WriteDebugMessage("Translation Get - neutral language now <" + neutralLanguage + ">");
      }

      // read all translations for this section
      List<List<string>> translations = WizardXml.ReadTagsAll(file, section, noFileOk);

      // first try the specific language
      if (string.IsNullOrEmpty(language) == false)
      {
        foreach (List<string> translation in translations)
        {
          if (translation[0] == language)
          {
            OsLog.WriteDebugMessage("Translation Get - for <" + section + ">, using <" + language + "> <" + translation[1] + ">");
            return translation[1];
          }
        }
      }

      // then try the neutral language
      if (string.IsNullOrEmpty(neutralLanguage) == false)
      {
        foreach (List<string> translation in translations)
        {
          if (translation[0] == neutralLanguage)
          {
            OsLog.WriteDebugMessage("Translation Get - for <" + section + ">, using <" + neutralLanguage + "> <" + translation[1] + ">");
            return translation[1];
          }
        }
      }

      OsLog.WriteDebugMessage("Translation Get - no langauge match for <" + section + ">, using default <" + defaultValue + ">");
      return defaultValue;
    }

    private static OsXmlTask.Argument FindTag(string tag, List<OsXmlTask.Argument> arguments)
    {
      if (arguments != null)
      {
        foreach (OsXmlTask.Argument argument in arguments)
        {
          if (argument.Name == tag)
          {
            return argument;
          }
        }
      }

      return null;
    }

    private static bool HaveMultipleConnections()
    {
      OsLog.WriteDebugMessage("HardwareConnectionTypeNeeded");

      // Wifi and Ether are always multiple type
      if (PairingId == true || PairingIdOld == true)
      {
        OsLog.WriteDebugMessage("   have at least one network connection, so is needed");
        return true;
      }

      // check the single choices
      int count = 0;
      if (Usb == true || UsbOld == true)
      {
        count++;
      }

      // is is multiple if more than one is specified
      if (count > 1)
      {
        OsLog.WriteDebugMessage("   have more than one 'main' type, so is needed");
        return true;
      }

      // no multiple connections
      OsLog.WriteDebugMessage("   no network and only one other type, so NOT needed");
      return false;
    }

    public static void ReadXml(string setupWizardXml, bool noFileOk = false)
    {
      // Reading happens once per process; later calls keep the first file's values even when they
      // pass a different path.
      if (_initializedXml == true)
      {
        // it was already initialized
        return;
      }
      _initializedXml = true;

      // read the text first, so colors are ready for drawing
      string usb = "";
      string pairingId = "";
      string wifi = "";
      string ether = "";
      string defaultConnection = "";
      List<float> fontSizes = new List<float>();

      // read the text first, so colors are ready for drawing

      // forms info tag
      Title = "";  // set in .ini file, but mandatory
      TitleVrs = "";  // set in .ini file, but mandatory
      MfgDir = "";  // set in .ini file, but mandatory
      ModelDir = "";  // set in .ini file, but mandatory
      HardwareTimeout = 30;  // default: not mandatory
      SimModel = "";  // default: not mandatory
      DefaultModel = "";  // can be empty or <auto> (latter means determine from hardware)
      Type = WizardData.InstallType.Driver;

      string[] tagsInfo = new string[] { "title", "titlevrs", "mfgdir", "modeldir", "hardwarewait", "simmodel", "defaultmodel", "type" };
      List<string> valuesInfo = WizardXml.ReadAttributes(setupWizardXml, "info", tagsInfo, noFileOk, "info");
      // Each tag is applied only when the reader returns exactly one value per requested
      // attribute; otherwise every field keeps its default.
      if (valuesInfo != null && valuesInfo.Count == tagsInfo.Length)
      {
        Title = valuesInfo[0];
        TitleVrs = valuesInfo[1];
        MfgDir = valuesInfo[2];
        ModelDir = valuesInfo[3];

        if (string.IsNullOrEmpty(valuesInfo[4]) == false)
        {
          try
          {
            // A non-numeric hardware wait keeps the default of 30.
            HardwareTimeout = Convert.ToInt32(valuesInfo[4]);
          }
          catch
          {
            // no change
          }
        }

        if (string.IsNullOrEmpty(valuesInfo[5]) == false)
        {
          SimModel = valuesInfo[5];
        }

        if (string.IsNullOrEmpty(valuesInfo[6]) == false)
        {
          DefaultModel = valuesInfo[6];
        }

        switch (valuesInfo[7])
        {
          case null:
          case "":
            Type = WizardData.InstallType.Driver; // default
            break;
          case "0":
            Type = WizardData.InstallType.Driver;
            break;
          case "1":
            Type = WizardData.InstallType.GenericApp;
            break;
          case "2":
            Type = WizardData.InstallType.Drvlet;
            break;
          default:
            OsLog.WriteDebugMessage("Unsupported type");
            // An unknown type is reported as a file error but leaves Type as Driver.
            WizardXml.AddError(setupWizardXml);
            break;
        }
      }

      // The registry keeps the untranslated title, so it is taken before the translation replaces
      // Title.
      TitleRegistry = Title;

      // read initial layout data from file
      Title = ReadTranslation(setupWizardXml, "title", Title, noFileOk);

      // is server supported
      _serverSupported = true;
      string[] tagsSupported = new string[] { "skipserver" };
      List<string> valuesSupported = WizardXml.ReadAttributes(setupWizardXml, "supported", tagsSupported, noFileOk, "info");
      if (valuesSupported != null && valuesSupported.Count == tagsSupported.Length)
      {
        // Only "1" disables server installs; any other value leaves them allowed.
        if (string.IsNullOrEmpty(valuesSupported[0]) == false && valuesSupported[0] == "1")
        {
          _serverSupported = false;
        }
      }

      // connection types
      UsbOld = true;  // if no usb is specified, assume legacy support
      Usb = false;
      PairingId = false;
      PairingIdOld = false;
      PairingIdHomeButton = false;
      Wifi = false;
      Ether = false;

      SettingConnection = WizardData.ConnectionType.UsbOld;  // default to legacy

      // we enable connection mix if there is more than one connection supported
      // but it gets disabled if there is a specific default
      ConnectionMix = false;
      string[] tagsHardware = new string[] { "usb", "pairingid", "wifi", "ether", "default", "connectionmix" };
      List<string> valuesHardware = WizardXml.ReadAttributes(setupWizardXml, "hardware", tagsHardware, noFileOk, "info");
      if (valuesHardware != null && valuesHardware.Count == tagsHardware.Length)
      {
        // if one is set, we are no longer using the legacy value
        UsbOld = false;

        usb = valuesHardware[0];
        pairingId = valuesHardware[1];
        wifi = valuesHardware[2];
        ether = valuesHardware[3];
        defaultConnection = valuesHardware[4];

        if (valuesHardware[5] == "1")
        {
          ConnectionMix = true;
        }

        // XP only works with original USB and PairingId applied to the "Velneto Device"
        if (OsCfg.IsWindowsXp() == true)
        {
          OsLog.WriteDebugMessage("Is XP, so turn off Wifi");
          wifi = "0";
          // On XP, Ether "2" survives here but is then changed to "1" below, so XP keeps Ether
          // only for that value.
          if (ether != "2")   // 2 is pairingid home button
          {
            OsLog.WriteDebugMessage("Is XP, so turn off Ether");
            ether = "0";
          }
        }

        // Any Ether value other than empty, "0" or "1" becomes "1", so Ether is on for every such
        // value.
        if (string.IsNullOrEmpty(ether) == false)
        {
          if (ether != "0" && ether != "1")
          {
            ether = "1";
          }
        }
      }

      // website: software
      _websiteSoftware = "";
      _websiteApplication = "";
      _websiteTroubleshooting = "";
      string[] tagsWebsite = new string[] { "software", "application", "troubleshooting" };
      List<string> valuesWebsite = WizardXml.ReadAttributes(setupWizardXml, "website", tagsWebsite, noFileOk, "info");
      if (valuesWebsite != null && valuesWebsite.Count == tagsWebsite.Length)
      {
        _websiteSoftware = valuesWebsite[0];
        _websiteApplication = valuesWebsite[1];
        _websiteTroubleshooting = valuesWebsite[2];
      }

      // determine what connection method to pre-select
      // the installer is capable of passing in a hardware connection id
      if (UsbOld == false)
      {
        // synch capabilities
        Usb = usb == "1";
        Wifi = wifi == "1";
        Ether = ether == "1";

        // get some combined capabilities
        PairingId = (pairingId == "1" || pairingId == "3") &&  // 1 is pairing id, 3 is pairing id with Home button detection.
                    (Wifi == true || Ether == true);
        PairingIdOld = pairingId == "2" &&  // 2 is old pairing
                       (Wifi == true || Ether == true);
        // Home button detection follows "3" alone and does not need a network connection.
        PairingIdHomeButton = pairingId == "3";

        // make sure what was set for the default is possible
        if (string.IsNullOrEmpty(defaultConnection) == false)
        {
          defaultConnection = defaultConnection.ToLowerInvariant();
          switch (defaultConnection)
          {
            case "usb":
              if (Usb == true)
              {
                SettingConnection = WizardData.ConnectionType.Usb;
              }
              else
              {
                defaultConnection = null;
              }
              break;
            case "pairingid":
              if (PairingId == true || PairingIdOld == true)
              {
                SettingConnection = WizardData.ConnectionType.PairingId;
              }
              else
              {
                defaultConnection = null;
              }
              break;
            default:
              defaultConnection = null;
              break;
          }
        }

        // when default is not specified, select best choice
        if (string.IsNullOrEmpty(defaultConnection))
        {
          if (PairingId == true || PairingIdOld == true)
          {
            SettingConnection = WizardData.ConnectionType.PairingId;
          }
          else
          {
            // assume original USB will work
            SettingConnection = WizardData.ConnectionType.Usb;
          }
        }
      }

      // make sure we have the show any connections flag right
      Any = (UsbOld == true || Usb == true || PairingId == true || PairingIdOld == true);

      // special cases to override choices
      if (UsbOld == true || PairingIdOld == true)
      {
        OsLog.WriteDebugMessageAlways("old connections supported, so mix is not selected");
        ConnectionMix = false;
      }

      // determine if we need to look at connection types at all
      Multiple = HaveMultipleConnections();

      // application
      AppPrgName = "";
      AppPrgFile = "";
      AppPrgData = "";
      AppPrgGrp = "";
      AppPrgLnk = "";
      AppPrgLnkTo = "";
      AppUninstall = "";
      AppUninstallFlags = "";
      if (Type == WizardData.InstallType.GenericApp)
      {
        // get data from file
        List<List<string>> settings = WizardXml.ReadSection(setupWizardXml, "genapp", WizardXml.WizardXmlType.Normal, noFileOk);
        foreach (List<string> oneSetting in settings)
        {
          string tag = oneSetting[0];
          switch (tag)
          {
            case "prgname":
              AppPrgName = oneSetting[1];
              break;
            case "prgfile":
              AppPrgFile = oneSetting[1];
              break;
            case "prgdata":
              AppPrgData = oneSetting[1];
              break;
            case "prggrp":
              AppPrgGrp = oneSetting[1];
              break;
            case "prglnk":
              AppPrgLnk = oneSetting[1];
              break;
            case "prglnkto":
              AppPrgLnkTo = oneSetting[1];
              break;
            case "uninstall":
              AppUninstall = oneSetting[1];
              break;
            case "uninstallflags":
              AppUninstallFlags = oneSetting[1];
              break;
          }
        }
      }

      // uninstall
      Publisher = "";
      PublisherUrl = "";
      SupportUrl = "";
      string[] tagsUninstall = new string[] { "publisher", "publisherurl", "supporturl" };
      List<string> valuesUninstall = WizardXml.ReadAttributes(setupWizardXml, "uninstall", tagsUninstall, noFileOk, "info");
      if (valuesUninstall != null && valuesUninstall.Count == tagsUninstall.Length)
      {
        if (valuesUninstall[0] != null)
        {
          Publisher = valuesUninstall[0];
        }

        if (valuesUninstall[1] != null)
        {
          PublisherUrl = valuesUninstall[1];
        }

        if (valuesUninstall[2] != null)
        {
          SupportUrl = valuesUninstall[2];
        }
      }

      // get the name for drvlet
      DrvletName = "";
      if (Type == WizardData.InstallType.Drvlet)
      {
        // get data from file
        List<List<string>> settings = WizardXml.ReadSection(setupWizardXml, "drvlet", WizardXml.WizardXmlType.Normal, noFileOk);
        foreach (List<string> oneSetting in settings)
        {
          string tag = oneSetting[0];
          switch (tag)
          {
            case "name":
              DrvletName = oneSetting[1];
              break;
          }
        }
      }

      // read forms layout from file
      ReadColors();
      ReadModels(setupWizardXml, noFileOk);
      ReadInstall(setupWizardXml, noFileOk);

      // read the mainscreen text
      Version = "";
      Year = "";
      string[] tagsData = new string[] { "version", "year" };
      List<string> valuesData = WizardXml.ReadAttributes(setupWizardXml, "data", tagsData, noFileOk, "info");
      if (valuesData != null && valuesData.Count == tagsData.Length)
      {
        // version
        if (valuesData[0] != null)
        {
          // Values still starting with "__" are unreplaced placeholders and are treated as
          // missing.
          if (valuesData[0].StartsWith("__") == false)
          {
            Version = valuesData[0];
          }
        }

        // year
        if (valuesData[1] != null)
        {
          if (valuesData[1].StartsWith("__") == false)
          {
            Year = valuesData[1];
          }
        }
      }

      // get the official brand name
      string prefix = "";
      // The prefix "v__VERSION__" becomes, for version "2.1", "v2.1" on its own line above the
      // text once ReadXmlDrawText replaces the placeholder.
      if (Version != "" && InstalledCopy == false)
      {
        // need this magic name for replacement later
        prefix = "v" + "__VERSION__";
      }

      // we are going to default to zalmelio for any brand name
      string copyright;
      string brandName = OsCfg.Brand.CompanyNameShort.ToLowerInvariant();
      switch (brandName)
      {
        case @"velneto":
        default:
          if (Type == WizardData.InstallType.Drvlet)
          {
            copyright = "© __YEAR__ Velneto Zalmelio LLC";
          }
          else
          {
            copyright = "© __YEAR__ Velneto Zalmelio LLC\nTM/MC/MR Licensed from Nordanix Velneto Company: Velneto";
          }
          break;

        case @"galrevio":
          copyright = "";
          break;
      }

      // the mainscreen is used as a family set, because it can include the dynamic version on via canvas
      MainScreenText = WizardData.ReadXmlDrawText(setupWizardXml, noFileOk,
        prefix, ref fontSizes,
        @"mainscreentext", copyright, 10,
        null, null, 28, 0, 0, 11, ContentAlignment.BottomLeft);

      // the mainscreen title is not used
      MainScreenTitle = WizardData.ReadXmlDrawText(setupWizardXml, noFileOk,
        "", ref fontSizes,
        @"mainscreentitle", Title, 20,
        Color.Black, null, 22, 0, 82, 0, ContentAlignment.TopLeft);

      MainScreenImageSize = WizardData.ReadXmlDrawText(setupWizardXml, noFileOk,
        "", ref fontSizes,
        "mainscreenimagesize", "", 0,
        null, Color.White, 12, 784, 8, 478, ContentAlignment.TopLeft);

      // allocate font atlases based on size needed
      ReadFonts(fontSizes);
    }

    private static WizardDrawText ReadXmlDrawText(string setupWizardXml, bool noFileOk, string versionFormat, ref List<float> fontSizes,
      string tag, string text, int fontSize = 0, Color? foreColor = null, Color? backColor = null,
      int offsetLeft = 0, int offsetRight = 0, int offsetTop = 0, int offsetBottom = 0,
      ContentAlignment contentAlignment = ContentAlignment.TopLeft)
    {
      WizardDrawText wizardText = new WizardDrawText();
      wizardText.Text = text;
      wizardText.FontSize = fontSize;
      wizardText.ForeColor = foreColor;
      wizardText.BackColor = backColor;
      wizardText.OffsetLeft = offsetLeft;
      wizardText.OffsetRight = offsetRight;
      wizardText.OffsetTop = offsetTop;
      wizardText.OffsetBottom = offsetBottom;
      wizardText.Alignment = contentAlignment;

      // The order of these names sets the indexes used below; change both together.
      string[] tags = new string[] { "text", "fontsize", "forecolor", "backcolor", "offsetleft", "offsetright", "offsettop", "offsetbottom", "alignment", "version" };
      List<string> values = WizardXml.ReadAttributes(setupWizardXml, tag, tags, noFileOk, "info");
      if (values != null && values.Count == tags.Length)
      {
        // text to display
        if (values[0] != null)
        {
          wizardText.Text = values[0];
        }

        // fontsize to use (does not include zoom)
        try
        {
          if (string.IsNullOrEmpty(values[1]) == false)
          {
            // float.Parse uses the current culture, so a value such as "10.5" may not parse under
            // a comma decimal separator; a bad value keeps the default size.
            wizardText.FontSize = float.Parse(values[1]);
          }
        }
        catch
        {
        }

        // fore color
        try
        {
          if (string.IsNullOrEmpty(values[2]) == false)
          {
            // Color.FromName does not throw on an unknown name; it returns a colour with all parts
            // zero, which is transparent, rather than keeping the default.
            wizardText.ForeColor = Color.FromName(values[2]);
          }
        }
        catch
        {
        }

        // back color
        try
        {
          if (string.IsNullOrEmpty(values[3]) == false)
          {
            wizardText.BackColor = Color.FromName(values[3]);
          }
        }
        catch
        {
        }

        // offset from left
        try
        {
          if (string.IsNullOrEmpty(values[4]) == false)
          {
            wizardText.OffsetLeft = int.Parse(values[4]);
          }
        }
        catch
        {
        }

        // offset from right
        try
        {
          if (string.IsNullOrEmpty(values[5]) == false)
          {
            wizardText.OffsetRight = int.Parse(values[5]);
          }
        }
        catch
        {
        }

        // offset from top
        try
        {
          if (string.IsNullOrEmpty(values[6]) == false)
          {
            wizardText.OffsetTop = int.Parse(values[6]);
          }
        }
        catch
        {
        }

        // offset from bottom
        try
        {
          if (string.IsNullOrEmpty(values[7]) == false)
          {
            wizardText.OffsetBottom = int.Parse(values[7]);
          }
        }
        catch
        {
        }

        // text alignment (set based on offsets!!)
        try
        {
          if (string.IsNullOrEmpty(values[8]) == false)
          {
            wizardText.Alignment = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), values[8], true);
          }
        }
        catch
        {
        }

        // format for this text
        if (values[9] != null)
        {
          // get the version format
          versionFormat = values[9];
        }
      }

      // add in the color used to atlases
      fontSizes.Add(wizardText.FontSize);

      // using the format replace with version
      if (string.IsNullOrEmpty(versionFormat) == false)
      {
        // The prefix goes on its own line above the text, before the placeholders are replaced so
        // it can hold them too.
        wizardText.Text = versionFormat + "\n" + wizardText.Text;
      }

      // replacements
      wizardText.Text = wizardText.Text.Replace("__YEAR__", Year).Replace("__VERSION__", Version);

      return wizardText;
    }

    public static string WebsiteGetUrl(string address, bool appendModel = false, bool appendSerialNumber = false)
    {
      string url = address;
      string modelNumber = "";

      if (string.IsNullOrEmpty(url))
      {
        return url;
      }

      // pick the model to use for the address
      if (string.IsNullOrEmpty(SettingModelNumber) == false)
      {
        modelNumber = SettingModelNumber;
      }
      else if (ModelCount() == 1)
      {
        modelNumber = _modelNumbers[0];
      }
      else if (string.IsNullOrEmpty(DefaultModel) == false)
      {
        modelNumber = DefaultModel;
      }

      // replace the model placeholders
      url = url.Replace("%model%", ModelGetActualNumber(modelNumber));
      url = url.Replace("%swkey%", ModelSwKeyFromNumber(modelNumber));

      if (appendModel == true)
      {
        string link = ModelLinkFromNumber(modelNumber);
        if (string.IsNullOrEmpty(link) == false)
        {
          url = UrlAddParameter(url, "m", link);
        }
      }

      if (appendSerialNumber == true)
      {
        url = UrlAddParameter(url, "sn", SettingSerialNumber);
      }

      return url;
    }

    private static ConnectionType ValidateConnectionType(OsXmlTask.Argument argument, ConnectionType current)
    {
      if (argument == null || string.IsNullOrEmpty(argument.Value) || Enum.IsDefined(typeof(ConnectionType), argument.Value) == false)
      {
        OsLog.WriteDebugMessage("value is not valid");
        return current;
      }

      // Only values named in ConnectionType pass IsDefined, so numeric text such as "6" or a name
      // such as "PairingId" are both accepted, while "2" is rejected before this switch; a defined
      // type the install does not support keeps the current value.
      switch ((ConnectionType)Enum.Parse(typeof(ConnectionType), argument.Value))
      {
        case ConnectionType.UsbOld:
          if (UsbOld == true)
          {
            return ConnectionType.UsbOld;
          }
          break;
        case ConnectionType.Usb:
          if (Usb == true)
          {
            return ConnectionType.Usb;
          }
          break;
        case ConnectionType.PairingId:
          if (PairingId == true || PairingIdOld == true)
          {
            return ConnectionType.PairingId;
          }
          break;
        default:
          OsLog.WriteMessage("enum not supported");
          break;
      }
      return current;
    }

    private static bool ValidateBool(OsXmlTask.Argument argument, bool current)
    {
      if (argument == null || string.IsNullOrEmpty(argument.Value))
      {
        OsLog.WriteDebugMessage("value is not valid");
        return current;
      }
      // Only exactly "true" after trimming is true; any other non-empty value gives false, not the
      // current value.
      return argument.Value.Trim() == "true";
    }

    private static int ValidateInt(OsXmlTask.Argument argument, int current)
    {
      if (argument == null || string.IsNullOrEmpty(argument.Value))
      {
        OsLog.WriteDebugMessage("value is not valid");
        return current;
      }

      try
      {
        // Text that does not convert keeps the current value.
        return Convert.ToInt32(argument.Value);
      }
      catch
      {
        OsLog.WriteDebugMessage("value is not valid");
      }
      return current;
    }

    private static string UrlAddParameter(string address, string variable, string value)
    {
      string url = address;
      if (string.IsNullOrEmpty(variable) || string.IsNullOrEmpty(value))
      {
        OsLog.WriteDebugMessage("url variable or value are missing");
        return url;
      }

      // first parameter starts the query, others are appended
      url += url.Contains("?") ? "&" : "?";
      url = url + variable + "=" + value;
      return url;
    }

    private static string ValidateString(OsXmlTask.Argument argument, string current)
    {
      if (argument == null || string.IsNullOrEmpty(argument.Value))
      {
        OsLog.WriteDebugMessage("value is not valid");
        return current;
      }
      return argument.Value.Trim();
    }

    public static string Title { get; set; } // default from forms dialog definition
    public static string TitleVrs { get; set; } // default from forms dialog definition
    public static string TitleRegistry { get; set; } // default from forms dialog definition

    public static string MfgDir { get; set; } // default from forms dialog definition
    public static string ModelDir { get; set; } // default from forms dialog definition
    public static int HardwareTimeout { get; set; } // default from forms dialog definition
    public static string SimModel { get; set; } // default from forms dialog definition
    public static string DefaultModel { get; set; } // default from forms dialog definition
    public static InstallType Type { get; set; }
    public static bool Any { get; set; }
    public static bool Multiple { get; set; }
    public static bool UsbOld { get; set; }
    public static bool Usb { get; set; }
    public static bool PairingId { get; set; }
    public static bool PairingIdOld { get; set; }
    public static bool Wifi { get; set; }
    public static bool Ether { get; set; }
    public static bool PairingIdHomeButton { get; set; }
    public static bool ConnectionMix { get; set; }
    public static string Version { get; set; }
    public static string Year { get; set; }
    public static string Publisher { get; set; }
    public static string PublisherUrl { get; set; }
    public static string SupportUrl { get; set; }
    public static string AppPrgName { get; set; }
    public static string AppPrgData { get; set; }

    public static string AppPrgFile { get; set; }
    public static string AppPrgGrp { get; set; }
    public static string AppPrgLnk { get; set; }

    public static string AppPrgLnkTo { get; set; }

    public static string AppUninstall { get; set; }

    public static string AppUninstallFlags { get; set; }

    public static string DrvletName { get; set; }

    public static WizardDrawText MainScreenText { get; set; }
    public static WizardDrawText MainScreenTitle { get; set; }
    public static WizardDrawText MainScreenImageSize { get; set; }

    static string _websiteSoftware = null;
    static string _websiteApplication = null;
    static string _websiteTroubleshooting = null;
    static bool _serverSupported = true;
    public static string SoftwareWebsite { get { return WebsiteGetUrl(_websiteSoftware); } }
    public static string ApplicationWebsite { get { return WebsiteGetUrl(_websiteApplication, true, true); } }
    public static string TroubleshootingWebsite { get { return WebsiteGetUrl(_websiteTroubleshooting); } }

    public static bool IsCd { get; set; }
    public static bool Silent { get; set; }
    public static bool HideScreen { get; set; }

    public static bool InstalledCopy { get; set; }

    public static ConnectionType SettingConnection { get; set; }

    public static string SettingPairingId { get; set; }
    public static string SettingSerialNumber { get; set; }
    public static string SettingModelNumber { get; set; }

    public static List<WizardSection> RemovedSections { get; set; }

    public static bool ForceServerInstall { get; set; }
    public static bool ForceNoServerInstall { get; set; }

    static void ClearError()
    {
      ErrorCode = WizardError.Codes.NoError;
      Error1 = "";
      Error2 = "";
    }

    public static void SetError(WizardError error)
    {
      // NOTE: don't allow cancel if we already have an error - treat as generic cancel

      if (error.Code == WizardError.Codes.Canceled && ErrorCode != WizardError.Codes.NoError)
      {
        return;
      }
      // Error1 and Error2 are not set here; only the code is recorded.
      ErrorCode = error.Code;
    }

    public static WizardError.Codes ErrorCode { get; set; }
    public static string Error1 { get; set; }

    public static string Error2 { get; set; }

    static readonly string _installSection = "install";
    static readonly string _removeSection = "removesection";

    static public bool InstallWriteData(string setupWizardXml)
    {
      if (string.IsNullOrEmpty(setupWizardXml) || File.Exists(setupWizardXml) == false)
      {
        OsLog.WriteMessage("wizard file is missing: " + setupWizardXml);
        return false;
      }

      // build a section?
      string newSection = "\t<" + _installSection + ">\r\n";
      // Always writes the install section, even with no removed sections, so the copy becomes an
      // installed copy on the next read.
      if (RemovedSections.Count > 0)
      {
        newSection += "\t\t<" + _removeSection + ">\r\n";
        foreach (WizardSection section in RemovedSections)
        {
          newSection += "\t\t\t<id>" + section.ToString() + "</id>\r\n";
        }
        newSection += "\t\t</" + _removeSection + ">\r\n";
      }
      newSection += "\t</" + _installSection + ">\r\n";

      return WizardXml.WriteSection(setupWizardXml, _installSection, newSection);
    }

    static void ReadInstall(string setupWizardXml, bool noFileOk = false)
    {
      // get data from file
      List<string> sectionNames;

      // Loads once; later calls do not read the file again.
      if (_initializedInstall == true)
      {
        // it was already initialized
        return;
      }
      _initializedInstall = true;

      // read the sections removed by an earlier install
      sectionNames = WizardXml.ReadValues(setupWizardXml, _removeSection, _installSection, noFileOk, "id");
      foreach (string sectionName in sectionNames)
      {
        try
        {
          // Names are matched case-insensitively; an unknown name is logged and skipped, and
          // duplicates are added once.
          WizardSection section = (WizardSection)Enum.Parse(typeof(WizardSection), sectionName, true);
          if (RemovedSections.Contains(section) == false)
          {
            RemovedSections.Add(section);
          }
        }
        catch (Exception ex)
        {
          OsLog.WriteMessage("Bad section name '" + sectionName + "': " + ex.Message);
        }
      }

      // an install section means this is an installed copy
      InstalledCopy = WizardXml.SectionExist(setupWizardXml, _installSection, noFileOk);
    }

    static bool _initializedXml = false;
    static bool _initializedInstall = false;
    static bool _initializedModels = false;
    static bool _initializedColors = false;
    static bool _initializedFonts = false;

    static ResourceManager _resourceManager = null;
    static Form _mainForm = null;

    // colors
    public static Color ColorBackground { get; set; }
    public static Color ColorText { get; set; }
    public static Color ColorTextDisabled { get; set; }
    public static Color ColorTextLink { get; set; }
    public static int SizeChoiceGap { get; set; }
    public static int SizeGraphicGap { get; set; }
    public static Color ColorSectionsBackground { get; set; }
    public static Color ColorSectionsText { get; set; }
    public static Color ColorSectionsTextDisabled { get; set; }
    public static int SizeSectionsChoiceGap { get; set; }
    public static int SizeSectionsGraphicGap { get; set; }
    public static Color ColorDividerBackground { get; set; }
    public static Color ColorProgressBackground { get; set; }
    public static Color ColorButtonText { get; set; }
    public static Color ColorButtonBack { get; set; }
    public static Color ColorButtonBorder { get; set; }
    public static int SizeButtonBorder { get; set; }
    public static int SizeButtonBorderFocus { get; set; }
    public static Color ColorButtonTextOver { get; set; }
    public static Color ColorButtonBackOver { get; set; }
    public static Color ColorButtonBorderOver { get; set; }
    public static int SizeButtonBorderOver { get; set; }
    public static int SizeButtonBorderOverFocus { get; set; }
    public static Color ColorButtonTextDown { get; set; }
    public static Color ColorButtonBackDown { get; set; }
    public static Color ColorButtonBorderDown { get; set; }
    public static int SizeButtonBorderDown { get; set; }
    public static int SizeButtonBorderDownFocus { get; set; }
    public static Color ColorButtonTextDisabled { get; set; }
    public static Color ColorButtonBackDisabled { get; set; }
    public static Color ColorButtonBorderDisabled { get; set; }
    public static int SizeButtonBorderDisabled { get; set; }
    public static int SizeButtonBorderDisabledFocus { get; set; }

    static void ReadColors()
    {
      if (_initializedColors == true)
      {
        // it was already initialized
        return;
      }
      _initializedColors = true;

      // setting fixed system requirement colors
      ColorBackground = Color.White;
      ColorText = Color.FromArgb(85, 85, 85);
      ColorTextDisabled = Color.FromArgb(200, 200, 200);
      ColorTextLink = Color.FromArgb(63, 176, 178);
      SizeChoiceGap = 18;
      SizeGraphicGap = 4;
      ColorSectionsBackground = Color.FromArgb(63, 176, 178);
      ColorSectionsText = Color.FromArgb(255, 255, 255);
      ColorSectionsTextDisabled = Color.FromArgb(97, 214, 200);
      SizeSectionsChoiceGap = 24;
      SizeSectionsGraphicGap = 4;
      ColorDividerBackground = Color.FromArgb(215, 215, 215);
      ColorProgressBackground = Color.FromArgb(63, 176, 178);

      // setting fixed button colors (that are lolly pop colors)
      ColorButtonText = Color.FromArgb(63, 176, 178);
      ColorButtonBack = Color.FromArgb(255, 255, 255);
      ColorButtonBorder = Color.FromArgb(63, 176, 178);
      SizeButtonBorder = 1;
      SizeButtonBorderFocus = 1;
      ColorButtonTextOver = Color.FromArgb(255, 255, 255);
      ColorButtonBackOver = Color.FromArgb(63, 176, 178);
      ColorButtonBorderOver = Color.FromArgb(63, 176, 178);
      SizeButtonBorderOver = 1;
      SizeButtonBorderOverFocus = 1;
      ColorButtonTextDown = Color.FromArgb(255, 255, 255);
      ColorButtonBackDown = Color.FromArgb(50, 138, 132);
      ColorButtonBorderDown = Color.FromArgb(50, 138, 132);
      SizeButtonBorderDown = 1;
      SizeButtonBorderDownFocus = 1;
      ColorButtonTextDisabled = Color.FromArgb(220, 220, 220);
      ColorButtonBackDisabled = Color.FromArgb(200, 200, 200);
      ColorButtonBorderDisabled = Color.FromArgb(200, 200, 200);
      SizeButtonBorderDisabled = 0;
      SizeButtonBorderDisabledFocus = 0;
    }

    static List<string> _modelNumbers = new List<string>();
    static List<string> _modelNames = new List<string>();
    static List<string> _modelLinks = new List<string>();
    static List<string> _modelSwKeys = new List<string>();
    static List<bool> _modelUsbs = new List<bool>();
    static List<bool> _modelPairingIds = new List<bool>();
    static List<string> _modelMapNumbers = new List<string>();
    static List<string> _modelMapNumbersReal = new List<string>();

    static public int ModelCount()
    {
      return _modelNumbers.Count;
    }

    static public string ModelGetActualNumber(string modelNumber)
    {
      // Returns the first real number mapped to this one, or the number itself when it is not
      // mapped.
      for (int index = 0; index < _modelMapNumbers.Count; ++index)
      {
        if (_modelMapNumbers[index] == modelNumber)
        {
          return _modelMapNumbersReal[index];
        }
      }
      return modelNumber;
    }

    static public bool ModelGetPairingId(string modelNumber)
    {
      // make sure we use the right number for mapped models
      modelNumber = ModelGetActualNumber(modelNumber);

      for (int index = 0; index < _modelNumbers.Count; ++index)
      {
        if (_modelNumbers[index] == modelNumber)
        {
          return _modelPairingIds[index];
        }
      }

      // don't know model, so assume hardware if needed
      return PairingId;
    }

    static public bool ModelGetUsb(string modelNumber)
    {
      // make sure we use the right number for mapped models
      modelNumber = ModelGetActualNumber(modelNumber);

      for (int index = 0; index < _modelNumbers.Count; ++index)
      {
        if (_modelNumbers[index] == modelNumber)
        {
          return _modelUsbs[index];
        }
      }

      // don't know model, so assume hardware if needed
      return Usb;
    }

    static public string ModelLinkFromNumber(string modelNumber)
    {
      // make sure we use the right number for mapped models
      modelNumber = ModelGetActualNumber(modelNumber);

      for (int index = 0; index < _modelNumbers.Count; ++index)
      {
        if (_modelNumbers[index] == modelNumber)
        {
          return _modelLinks[index];
        }
      }
      return "";
    }

    static public string ModelSwKeyFromNumber(string modelNumber)
    {
      // make sure we use the right number for mapped models
      modelNumber = ModelGetActualNumber(modelNumber);

      for (int index = 0; index < _modelNumbers.Count; ++index)
      {
        if (_modelNumbers[index] == modelNumber)
        {
          return _modelSwKeys[index];
        }
      }
      return "";
    }

    static public string ModelNameByIndex(int index)
    {
      if (index >= 0 && index < _modelNames.Count)
      {
        return _modelNames[index];
      }

      // could not find it
      return "";
    }

    static public string ModelNumberByIndex(int index)
    {
      if (index >= 0 && index < _modelNumbers.Count)
      {
        return _modelNumbers[index];
      }

      // could not find it
      return "";
    }

    static void ReadModels(string setupWizardXml, bool noFileOk = false)
    {
      // get data from file
      List<List<string>> models;

      if (_initializedModels == true)
      {
        // it was already initialized
        return;
      }
      _initializedModels = true;

      // read all the models from the file
      models = WizardXml.ReadSection(setupWizardXml, "models", WizardXml.WizardXmlType.Model, noFileOk);
      foreach (List<string> model in models)
      {
        // Rows shorter than seven fields or with no number are skipped, so every index used below
        // exists; a row with neither a name nor a mapped number is also skipped and never becomes
        // a model.
        if (model.Count >= 7 && string.IsNullOrEmpty(model[0]) == false)
        {
          // check for mapping
          if (string.IsNullOrEmpty(model[1]) == false ||
               string.IsNullOrEmpty(model[4]) == false)
          {
            // so this number us use, not one of the real numbers
            if (string.IsNullOrEmpty(model[4]) == false)
            {
              // this is a mapped number (human number can be wide, need to concatenate text)
              _modelMapNumbers.Add(model[0]);
              // The mapped and real lists are parallel as well and always grow as a pair.
              _modelMapNumbersReal.Add(model[4]);

              // some mapped numbers require they appear in the list too (human has display text)
              if (string.IsNullOrEmpty(model[1]) == false)
              {
                _modelNumbers.Add(model[0]);
                _modelNames.Add(model[1]);
                _modelLinks.Add("");
                _modelSwKeys.Add("");
                _modelUsbs.Add(false);
                _modelPairingIds.Add(false);
              }
            }
            else
            {
              // this is a regular model
              _modelNumbers.Add(model[0]);
              _modelNames.Add(model[1]);
              // An empty link falls back to the display name and an empty software key falls back
              // to the model number.
              if (string.IsNullOrEmpty(model[2]) == false)
              {
                _modelLinks.Add(model[2]);
              }
              else
              {
                _modelLinks.Add(model[1]);
              }
              if (string.IsNullOrEmpty(model[3]) == false)
              {
                _modelSwKeys.Add(model[3]);
              }
              else
              {
                _modelSwKeys.Add(model[0]);
              }
              // A model can only narrow the install-wide USB and pairing support: "1" or "0"
              // applies only while the install-wide flag is true, and any other value keeps that
              // flag.
              bool modelUsb = Usb;
              if (modelUsb == true)
              {
                if (model[5] == "1")
                {
                  modelUsb = true;
                }
                else if (model[5] == "0")
                {
                  modelUsb = false;
                }
              }
              _modelUsbs.Add(modelUsb);
              bool modelPairingId = PairingId;
              if (modelPairingId == true)
              {
                if (model[6] == "1")
                {
                  modelPairingId = true;
                }
                else if (model[6] == "0")
                {
                  modelPairingId = false;
                }
              }
              _modelPairingIds.Add(modelPairingId);
            }
          }
        }
      }
    }

    public static Color GetBackColor(ControlItem item)
    {
      switch (item)
      {
        case ControlItem.Sections:
          return ColorSectionsBackground;
        case ControlItem.Divider:
          return ColorDividerBackground;
        case ControlItem.Progress:
          return ColorProgressBackground;
      }
      return ColorBackground;
    }

    public static Color GetForeColor(ControlItem item)
    {
      switch (item)
      {
        case ControlItem.Sections:
          return ColorSectionsText;
      }
      return ColorText;
    }

    public static Color GetForeColorDisabled(ControlItem item)
    {
      switch (item)
      {
        case ControlItem.Sections:
          return ColorSectionsTextDisabled;
      }
      return ColorTextDisabled;
    }

    public static Color GetLinkColor(ControlItem item)
    {
      switch (item)
      {
      }
      return ColorTextLink;
    }

    public static int GetChoiceGap(ControlItem item)
    {
      switch (item)
      {
        case ControlItem.Sections:
          return SizeSectionsChoiceGap;
      }
      return SizeChoiceGap;
    }

    public static int GetGraphicGap(ControlItem item)
    {
      switch (item)
      {
        case ControlItem.Sections:
          return SizeSectionsGraphicGap;
      }
      return SizeGraphicGap;
    }

    /// <summary>
    /// Draws the text in the given colour because Windows' disabled rendering ignores a custom
    /// colour.
    /// </summary>
    public static void DrawDisabledText(Control control, PaintEventArgs e, Color color)
    {
      // we have to compute the text rendering, because Windows does not support DISABLED
      // text rendering when color specific

      bool useMnemonic = false;
      ContentAlignment alignment = ContentAlignment.TopLeft;
      if (control is System.Windows.Forms.Label)
      {
        useMnemonic = (control as System.Windows.Forms.Label).UseMnemonic;
        alignment = (control as System.Windows.Forms.Label).TextAlign;
      }
      else if (control is System.Windows.Forms.Button)
      {
        useMnemonic = (control as System.Windows.Forms.Button).UseMnemonic;
        alignment = (control as System.Windows.Forms.Button).TextAlign;
      }
      string text = control.Text;

      // we need to clean any mnemonic text from display
      if (useMnemonic == true)
      {
        // Only the first '&' is removed, so "&&" shows as a single "&".
        int mnemonicIndex = text.IndexOf('&');
        if (mnemonicIndex >= 0)
        {
          // remove the mnemonic
          text = text.Remove(mnemonicIndex, 1);
        }
      }

      // get the format
      TextFormatFlags format = TextFormatFlags.NoClipping | ContentAlignmentToTextFormat(alignment);

      // figure out the nice drawing area
      Rectangle drawArea = control.ClientRectangle;
      // One pixel is taken off the height so the text does not paint low.
      drawArea.Height -= 1;  // not sure why we need this, but paints greyed a little low

      TextRenderer.DrawText(e.Graphics, text, control.Font, drawArea, color, format);
    }

    static TextFormatFlags ContentAlignmentToTextFormat(ContentAlignment alignment)
    {
      // NOTE: this process appears to be different in each programming language
      // including being a little different in Windows Forms (so this is an exception)

      // - need to skip System.Drawing.ContentAlignment (3) - it is an exceptions

      switch (alignment)
      {
        // Alignments that are not listed draw top-left.
        default:
        case ContentAlignment.TopLeft:
          return TextFormatFlags.Default;
        case ContentAlignment.TopCenter:
          return TextFormatFlags.HorizontalCenter;
        case ContentAlignment.TopRight:
          return TextFormatFlags.Right;
        case ContentAlignment.MiddleLeft:
          return TextFormatFlags.VerticalCenter;
        case ContentAlignment.MiddleCenter:
          return TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
        case ContentAlignment.MiddleRight:
          return TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
        case ContentAlignment.BottomLeft:
          return TextFormatFlags.Bottom;
        case ContentAlignment.BottomCenter:
          return TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
        case ContentAlignment.BottomRight:
          return TextFormatFlags.Bottom | TextFormatFlags.Right;
      }
    }

    static float _sizeDefault = 9.0F;
    static float _sizeChoice = 9.0F;
    static float _sizeDescription = 9.0F;
    static float _sizeInstructions = 9.0F;
    static float _sizePrompt = 9.0F;
    static float _sizeSections = 9.0F;
    static float _sizeButton = 9.0F;
    static float _sizeTestScan = 9.0F;
    static PrivateFontCollection _pfc = null;
    static List<Font> _fonts = new List<Font>();
    static List<float> _fontSizes = new List<float>();

    public static Font GetFont(ControlItem type)
    {
      float size;

      switch (type)
      {
        case ControlItem.Choice:
          size = _sizeChoice;
          break;
        case ControlItem.Description:
          size = _sizeDescription;
          break;
        case ControlItem.Instructions:
          size = _sizeInstructions;
          break;
        case ControlItem.Prompt:
          size = _sizePrompt;
          break;
        case ControlItem.Sections:
          size = _sizeSections;
          break;
        case ControlItem.Button:
          size = _sizeButton;
          break;
        case ControlItem.TestScan:
          size = _sizeTestScan;
          break;
        default:
          size = _sizeDefault;
          break;
      }

      return GetFont(size);
    }

    public static Font GetFont(float size)
    {
      // Exact match only; a size not added before the fonts were loaded returns null, and SetFont
      // then keeps the control's font.
      for (int index = 0; index < _fontSizes.Count; ++index)
      {
        if (_fontSizes[index] == size)
        {
          return _fonts[index];
        }
      }
      return null;
    }

    public static void SetFont(Control control, ControlItem type)
    {
      Font font = GetFont(type);
      if (font != null)
      {
        control.Font = font;
      }
    }

    static void ReadFonts(List<float> sizes = null, string resourcesNameSpace = "Velneto.LorsaTix.Wizard", string font = "OpenSans-Regular")
    {
      // include all the default control search
      AddFontSize(_sizeDefault);
      AddFontSize(_sizeChoice);
      AddFontSize(_sizeDescription);
      AddFontSize(_sizeInstructions);
      AddFontSize(_sizePrompt);
      AddFontSize(_sizeSections);
      AddFontSize(_sizeButton);
      AddFontSize(_sizeTestScan);

      // include any extras
      if (sizes != null)
      {
        foreach (float size in sizes)
        {
          AddFontSize(size);
        }
      }

      // load the fonts
      LoadFonts(font, resourcesNameSpace);
    }

    private static void AddFontSize(float size)
    {
      // only add if not already there
      for (int index = 0; index < _fontSizes.Count; ++index)
      {
        if (_fontSizes[index] == size)
        {
          return;
        }
      }

      // if the size is zero, than the font will not be used
      if (size == 0.0F)
      {
        return;
      }

      // add this to collection
      _fontSizes.Add(size);
    }

    private static void LoadFonts(string name, string resourcesNameSpace)
    {
      // Loads only once; sizes added later never get fonts.
      if (_initializedFonts == true)
      {
        // it was already initialized
        return;
      }
      _initializedFonts = true;

      // NOTE: if the name==null, the system font is used
      if (string.IsNullOrEmpty(name) == false)
      {
        // load a custom font
        if (LoadCustomFont(name, resourcesNameSpace) == true)
        {
          // font is loaded
          return;
        }
      }

      // use same font name as in .NET label (no way to change this right now)
      name = System.Drawing.SystemFonts.DefaultFont.Name;

      // add the fonts to our collection (custom load loads its own)
      for (int index = 0; index < _fontSizes.Count; ++index)
      {
        _fonts.Add(new Font(name, _fontSizes[index], FontStyle.Regular));
      }
    }

    private static bool LoadCustomFont(string name, string resourcesNameSpace)
    {
      IntPtr pointer = IntPtr.Zero;
      byte[] bytes = null;

      // try to load from resource
      try
      {
        // try to get the font from the embedded resources
        // this MUST include the same path as RESX file parent directory
        Assembly asm = Assembly.GetExecutingAssembly();
        // The name must match the embedded resource path exactly, for example
        // "Velneto.LorsaTix.Wizard.Resources.OpenSans-Regular.ttf".
        string resourceName = resourcesNameSpace + ".Resources." + name + ".ttf";
        using (Stream fontStream = asm.GetManifestResourceStream(resourceName))
        {
          if (fontStream != null)
          {
            // get the data from the font file
            bytes = new byte[fontStream.Length];   // max this should ever be 2GB (bytes)
            if (bytes != null)
            {
              // create a private font colleciton (so the font will be accessed)
              _pfc = new System.Drawing.Text.PrivateFontCollection();
              if (_pfc != null)
              {
                int fontLength = bytes.Length;   // max this should ever be 2GB (bytes)

                // allocate global memory
                pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(fontLength);
                if (pointer != IntPtr.Zero)
                {
                  // read in the font file and fill the array
                  fontStream.Read(bytes, 0, fontLength);

                  System.Runtime.InteropServices.Marshal.Copy(bytes, 0, pointer, fontLength);

                  // WIN64 specific - need to load the font
                  if (OsCfg.IsWindows() == true)
                  {
                    uint count = 0;
                    // The font is also added through GDI so controls drawn with GDI can find it;
                    // the returned handle is not kept.
                    AddFontMemResourceEx(pointer, (uint)fontLength, IntPtr.Zero, ref count);
                  }

                  // load the font into the private colleciton
                  _pfc.AddMemoryFont(pointer, fontLength);

                  // clear the source of the font
                  bytes = null;

                  // can free the memory because fonts moved to private colleciton
                  System.Runtime.InteropServices.Marshal.FreeHGlobal(pointer);
                  pointer = IntPtr.Zero;

                  // create a font based on one of the loaded fonts
                  // NOTE: The name to access the font from the private collections
                  // appears to be the second name: OpenSans_Regular, not the first: OpenSans
                  for (int index = 0; index < _fontSizes.Count; ++index)
                  {
                    // Every size uses the first family of the collection.
                    _fonts.Add(new Font(_pfc.Families[0], _fontSizes[index], FontStyle.Regular));
                  }
                }
                else
                {
                  bytes = null;
                  _pfc = null;
                  return false;
                }
              }
              else
              {
                bytes = null;
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
      }
      catch
      {
        // make sure everything is freed
        if (pointer != IntPtr.Zero)
        {
          System.Runtime.InteropServices.Marshal.FreeHGlobal(pointer);
          pointer = IntPtr.Zero;
        }
        bytes = null;
        _pfc = null;
        return false;
      }

      // all done
      return true;
    }

    #region DLLImport

    [DllImport("gdi32.dll")]
    private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);
    #endregion
  }
}
