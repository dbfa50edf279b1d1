/*
 * Checks the static WizardData state that Media.Init loads from the test XML, writing the install
 * section back into a copy of that XML, and how Helper.RunExe turns process exit codes into wizard
 * error codes. Each test starts from a fresh Media.Init, so settings changed here do not carry
 * over.
 */
using System.Collections.Generic;
using System.IO;
using Velneto.LorsaTix.Wizard;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    public class WizardDataTests
    {
        public WizardDataTests()
        {
            Media.Init();
        }

        [Fact]
        public void ReadXmlReadsTheWholeFile()
        {
            Assert.Equal("Testscanner", WizardData.Title);
            Assert.Equal("Test Scanner", WizardData.TitleRegistry);
            Assert.Equal(45, WizardData.HardwareTimeout);
            Assert.True(WizardData.Usb && WizardData.PairingId && WizardData.Multiple && WizardData.Any);
            Assert.Equal(WizardData.ConnectionType.Usb, WizardData.SettingConnection);

            Assert.Equal(2, WizardData.ModelCount());
            // Model 5679 is an alias of 5678 but keeps its own pairing-ID flag.
            Assert.Equal("5678", WizardData.ModelGetActualNumber("5679"));
            Assert.False(WizardData.ModelGetPairingId("1234"));
            Assert.True(WizardData.ModelGetPairingId("5679"));
            WizardData.SettingModelNumber = "5679";
            WizardData.SettingSerialNumber = "SN1";
            // The website is built from the actual model 5678, not the chosen 5679, plus the
            // serial number.
            Assert.Equal("http://app.example/5678/key5678?m=s5678&sn=SN1", WizardData.ApplicationWebsite);

            Assert.Contains(WizardData.WizardSection.Documentation, WizardData.RemovedSections);
            Assert.True(WizardData.InstalledCopy);
            Assert.Equal("Velneto", WizardData.Publisher);
        }

        [Fact]
        public void InstallWriteDataIsReadBack()
        {
            string file = Path.Combine(Media.NewFolder("write"), "setupwizard.xml");
            File.WriteAllText(file, Media.Xml.Replace("<install><removesection><id>Documentation</id><id>NoSuchPage</id></removesection></install>", ""));
            Assert.False(WizardXml.SectionExist(file, "install", false));

            // Writing twice must still leave exactly one install section, holding the removed
            // pages in order, with the info title unchanged.
            Assert.True(WizardData.InstallWriteData(file));
            Assert.True(WizardData.InstallWriteData(file));

            List<string> ids = WizardXml.ReadValues(file, "removesection", "install", false, "id");
            Assert.Equal(WizardData.RemovedSections.ConvertAll(section => section.ToString()), ids);
            Assert.Single(File.ReadAllText(file).Split(new[] { "<install>" }, System.StringSplitOptions.None), text => text.Contains("</install>"));
            Assert.Equal("Test Scanner", WizardXml.ReadAttributes(file, "info", new[] { "title" }, false, "info")[0]);
        }

        [Fact]
        public void RunExeMapsExitCodes()
        {
            int exitCode;
            Assert.Equal(WizardData.WizardError.Codes.NoError, Helper.RunExe("/bin/sh", "-c \"exit 0\"", out exitCode));
            // Exit 78 maps to Reboot, and the raw code is still returned through exitCode.
            Assert.Equal(WizardData.WizardError.Codes.Reboot, Helper.RunExe("/bin/sh", "-c \"exit 78\"", out exitCode));
            Assert.Equal(78, exitCode);
            Assert.Equal(WizardData.WizardError.Codes.Unexpected, Helper.RunExe("/bin/sh", "-c \"exit 9\"", out exitCode));
            // Listing 9 as an accepted exit code turns what would be Unexpected into NoError.
            Assert.Equal(WizardData.WizardError.Codes.NoError, Helper.RunExe("/bin/sh", "-c \"exit 9\"", out exitCode, new List<int> { 9 }));
            // Passing 3 as the last argument makes exit 3 count as NoError.
            Assert.Equal(WizardData.WizardError.Codes.NoError, Helper.RunExe("/bin/sh", "-c \"exit 3\"", out exitCode, null, 3));
            // A program that does not exist gives MissingFile, not an exception.
            Assert.Equal(WizardData.WizardError.Codes.MissingFile, Helper.RunExe("/no/such/program", "", out exitCode));
        }
    }
}
