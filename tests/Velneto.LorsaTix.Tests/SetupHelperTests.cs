/*
 * Checks SetupHelper against the test media: that Run reads the manifest, finds drivers, language
 * entries and images, picks up the folder and overrides of an earlier install found through its
 * uninstall entry, and returns MissingFile when the input file or helper is absent. Each test
 * starts from a fresh Media.Init, and the one that moves Helper.RootDirectory restores it in
 * finally.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Velneto.LorsaTix.Wizard;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    public class SetupHelperTests
    {
        public SetupHelperTests()
        {
            Media.Init();
        }

        [Fact]
        public void RunReadsTheManifest()
        {
            SetupHelper helper = new SetupHelper();
            // A null result from Run means no error.
            Assert.Null(helper.Run());

            bool install = false;
            // Model 1234 has a driver marked for install, 5678 has one that is not, and 9999 has
            // none, so the ref flag and the null result both show.
            Assert.Equal(Path.Combine(Media.Root, "drivers", "drv1234.sh"), helper.FindItem(SetupHelper.Section.Drivers, "1234", ref install));
            Assert.True(install);
            Assert.NotNull(helper.FindItem(SetupHelper.Section.Drivers, "5678", ref install));
            Assert.False(install);
            Assert.Null(helper.FindItem(SetupHelper.Section.Drivers, "9999", ref install));

            Assert.NotNull(helper.GetItemValue(SetupHelper.Section.Language, "de", "Path"));
            Assert.Null(helper.GetItemValue(SetupHelper.Section.Language, "fr", "Path"));
            // The image is looked up in the data folder for the "de" language, the only language
            // with a path; 5678.png has none.
            Assert.Equal(Path.Combine(Helper.DataDirectory, "de", "1234.png"), helper.FindImage("1234.png", true));
            Assert.Null(helper.FindImage("5678.png", true));
            Assert.Null(helper.GetItemValue(SetupHelper.Section.General, "CustomPath", "Value"));
        }

        [Fact]
        public void CustomPathOfAnEarlierInstallGivesItsOverrides()
        {
            string earlier = Media.NewFolder("earlier");
            File.WriteAllText(Path.Combine(earlier, "setupwizard.xml"), "<setupwizard><overrides><connection>6</connection></overrides></setupwizard>");
            string key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\kadrvlet Helper Test";
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(key))
                entry.SetValue("UninstallString", "\"un.exe\" -uil \"" + Path.Combine(earlier, "install.log") + "\" -64");
            try
            {
                SetupHelper helper = new SetupHelper();
                // The extra title line makes the media title match the uninstall entry written
                // above, so Run treats it as an earlier install.
                Assert.Null(helper.Run(true, null, new List<string> { "<title>Helper Test</title>" }));
                // The custom path is the folder of the install.log named after -uil in the entry's
                // UninstallString, and that folder's setupwizard.xml supplies the overrides.
                Assert.Equal(earlier, helper.GetItemValue(SetupHelper.Section.General, "CustomPath", "Value"));
                Assert.Equal("6", helper.GetItemValue(SetupHelper.Section.Overrides, "Connection"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void RunWithoutHelperOrInputFileIsMissingFile()
        {
            SetupHelper helper = new SetupHelper();
            // A -t naming an input file that does not exist gives MissingFile.
            Assert.Equal(WizardData.WizardError.Codes.MissingFile, helper.Run(true, "-t \"other.xml\"").Code);

            string root = Helper.RootDirectory;
            // A root with no helper files also gives MissingFile; the old root is restored so
            // later tests see the real media.
            Helper.RootDirectory = Path.Combine(Media.NewFolder("nohelper"), "setup");
            try
            {
                Assert.Equal(WizardData.WizardError.Codes.MissingFile, helper.Run().Code);
            }
            finally
            {
                Helper.RootDirectory = root;
            }
        }
    }
}
