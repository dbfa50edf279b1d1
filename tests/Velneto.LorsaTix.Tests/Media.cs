/*
 * Builds, once per process, a temporary media folder that all in-process tests share, then reads
 * its wizard data. The static constructor writes the setup folder with its data file and helper
 * executable, a language image, an uninstaller stub, a driver script and setup.txt in the media
 * root. The XML is read with a German UI culture, which is then restored. Tests run one at a time
 * because WizardData is static state that the tests share.
 */
using System.Globalization;
using System.IO;
using Velneto.LorsaTix.Wizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The media folder that the in-process tests share: WizardData reads its file once a process.
    /// </summary>
    public static class Media
    {
        /// <summary>
        /// Three models, where the third maps onto the second; the removesection list also names an
        /// id that matches no page.
        /// </summary>
        public const string Xml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<setupwizard>
  <info>
    <info title=""Test Scanner"" titlevrs=""Test Scanner VRS"" mfgdir=""Velneto"" modeldir=""LorsaTix"" hardwarewait=""45"" type=""0""/>
    <supported skipserver=""0""/>
    <hardware usb=""1"" pairingid=""1"" wifi=""1"" ether=""0"" default=""usb"" connectionmix=""0""/>
    <website software=""http://sw.example/%model%"" application=""http://app.example/%model%/%swkey%"" troubleshooting=""http://help.example/""/>
    <uninstall publisher=""Velneto"" publisherurl=""http://velneto.example/"" supporturl=""http://support.example/""/>
    <data version=""1.0"" year=""2026""/>
  </info>
  <title><de>Testscanner</de></title>
  <models>
    <model number=""1234"" name=""Scanner 1234"" usb=""1"" pairingid=""0""/>
    <model number=""5678"" name=""Scanner 5678"" link=""s5678"" swkey=""key5678"" usb=""1"" pairingid=""1""/>
    <model number=""5679"" map=""5678""/>
  </models>
  <install><removesection><id>Documentation</id><id>NoSuchPage</id></removesection></install>
</setupwizard>
";

        public static readonly string Root;

        static Media()
        {
            Root = NewFolder("media");
            // RootDirectory points at the setup subfolder, and the other Helper folders used below
            // are read only after it is set.
            Helper.RootDirectory = Path.Combine(Root, "setup");
            Directory.CreateDirectory(Helper.RootDirectory);
            File.WriteAllText(Path.Combine(Helper.RootDirectory, "setupwizard.xml"), Xml);
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "helper.exe"), Path.Combine(Helper.RootDirectory, "helper.exe"));
            Directory.CreateDirectory(Path.Combine(Helper.DataDirectory, "de"));
            new System.Drawing.Bitmap(120, 30).Save(Path.Combine(Helper.DataDirectory, "de", "1234.png"), System.Drawing.Imaging.ImageFormat.Png);
            Directory.CreateDirectory(Path.Combine(Helper.UninstallerDirectory, Helper.NetDirectory));
            File.WriteAllText(Path.Combine(Helper.UninstallerDirectory, Helper.NetDirectory, "set_up_unwizard.exe"), "");
            Directory.CreateDirectory(Path.Combine(Root, "drivers"));
            Script(Path.Combine(Root, "drivers", "drv1234.sh"), "exit 0");
            // setup.txt sits in the media root, which is where Install looks for it; each line is
            // a section, a key and a path relative to that root, and the second driver and the fr
            // folder are never created.
            File.WriteAllText(Path.Combine(Root, "setup.txt"),
                "drivers 1234 drivers/drv1234.sh\ndrivers 5678 drivers/drv5678.sh\n" +
                "languages de setup/data/de\nlanguages fr setup/data/fr\n");

            CultureInfo culture = CultureInfo.CurrentUICulture;
            // The data is read under the de-DE UI culture, and the previous culture is put back
            // afterwards.
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            WizardData.ReadXml(Path.Combine(Helper.RootDirectory, "setupwizard.xml"));
            CultureInfo.CurrentUICulture = culture;
        }

        /// <summary>
        /// Empty on purpose: the first call only forces the static constructor to run.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// An executable shell script that runs the commands.
        /// </summary>
        public static void Script(string file, string commands)
        {
            File.WriteAllText(file, "#!/bin/sh\n" + commands + "\n");
            // Waits for chmod to finish, so the script is executable before anything runs it; this
            // needs a chmod command on the PATH.
            System.Diagnostics.Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
        }

        public static string NewFolder(string name)
        {
            // A random suffix gives each run a fresh folder under the temp path; the folders are
            // never deleted.
            string folder = Path.Combine(Path.GetTempPath(), "lorsatix-tests", name + "-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
