using System.Diagnostics;
using System.IO;
using System.Linq;
using LicenseWizard;
using LicenseWizard.LicenseLog;
using LicenseWizard.Tools;
using LicenseWizard.WibuLicenses;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The licence jobs through MainData as the wizard makes it, over the CodeMeter stand-in.
    /// </summary>
    public class CodeMeterTests : StandInFolders
    {
        [Fact]
        public void MissingRuntimeIsInstalledByTheLocalInstaller()
        {
            var mainData = new MainData();
            Assert.False(mainData.IsCodeMeterRuntimeInstalled());

            var installer = mainData.GetLocalCodeMeterInstaller();
            using (var process = Process.Start(installer))
            {
                process.WaitForExit();
            }

            Assert.True(mainData.IsCodeMeterRuntimeInstalled());
        }

        [Fact]
        public void LicencesOfLocalAndNetworkContainersAreListed()
        {
            AddContainer(130, 1, null, "42:Tool:2");
            AddContainer(3, 5, null, "1010:Suite (Main):1", "1015:MV:4");
            AddContainer(3, 9, "srv1", "43:Shared:10");
            File.WriteAllText(Path.Combine(CodeMeterDir, "130-2.xml"), "<CmContainer Mask=\"130\" Serial=\"2\"><Product FirmCode=\"1\" ProductCode=\"7\"/></CmContainer>");

            var licenses = new MainData().LicenseManager.ListAllLicenses(true, true, null)
                .Select(license => (LicenseVm)new LicenseVmFromCmLicense(license)).ToList();
            var shown = new FileReader().MergeEntries(licenses).Select(l => $"{l.Server} {l.Container} {l.Name} {l.Total}");

            Assert.Equal(new[] { "localhost 130-1 Tool 2", "localhost 3-5 Suite 1", "srv1 3-9 Shared 10" }, shown.OrderBy(s => s, System.StringComparer.Ordinal));
        }

        [Fact]
        public void RequestForANewContainerCreatesItAndPacksItsRequest()
        {
            AddContainer(130, 1);
            var mainData = new MainData();
            var choice = mainData.LicenseManager.ListAllCmContainers(true, new[] { "-999" }).First();
            var request = PathOf("request.zip");

            var container = mainData.HandleContainerAutoCreation(choice, new AdditionalLicenseInfo { Name = "Ann" });
            mainData.CreateLicenseRequest(container, new AdditionalLicenseInfo { Name = "Ann", Company = "ACME", Other = "urgent" }, request);

            Assert.Equal("130-2", container.ToString());
            Assert.True(File.Exists(Path.Combine(CodeMeterDir, "130-2.xml")));
            Assert.Contains("Serial=\"2\"", ReadEntry(request, "130-2.WibuCmRaC"));
            Assert.Equal("<RequestInfo Name=\"Ann\" Company=\"ACME\" Remarks=\"urgent\" />", ReadEntry(request, "RequestInfo.xml"));

            var second = mainData.HandleContainerAutoCreation(choice, new AdditionalLicenseInfo { Name = "Bob" });
            mainData.CreateLicenseRequest(second, new AdditionalLicenseInfo { Name = "Bob" }, request);
            Assert.Contains("Serial=\"3\"", ReadEntry(request, "130-3.WibuCmRaC"));
        }

        [Fact]
        public void UpdateIsListedThenImportedIntoItsContainer()
        {
            AddContainer(130, 1, null, "42:Tool:2");
            var update = MakeUpdate("130-1", "24.0", Products("42:Tool:5", "44:Viewer:1"));
            var mainData = new MainData();

            var listed = mainData.GetLicenseLogEntries(update, this);
            mainData.ImportLicensesFromFile(update);

            Assert.Equal(new[] { "Tool 5", "Viewer 1" }, listed.Select(l => $"{l.Name} {l.Total}"));
            Assert.Equal(new[] { "Tool 5", "Viewer 1" }, mainData.LicenseManager.ListAllLicenses(true, false).Select(l => $"{l.Name} {l.Quantity}"));
            Assert.Null(Error);
        }

        [Fact]
        public void UnreadableOrTooNewUpdatesAreReportedAndUnknownContainersThrow()
        {
            AddContainer(130, 1);
            var mainData = new MainData();
            var notAnArchive = PathOf("plain.zip");
            File.WriteAllText(notAnArchive, "not a zip");

            Assert.Null(mainData.GetLicenseLogEntries(MakeUpdate("130-1", "99.0", Products("42:Tool:5")), this));
            Assert.Contains("99.0", Error);
            Assert.Null(mainData.GetLicenseContainerSerial(notAnArchive, this));
            Assert.StartsWith("There was a problem", Error);
            var ex = Assert.ThrowsAny<System.Exception>(() => mainData.ImportLicensesFromFile(MakeUpdate("130-7", "", Products("42:Tool:5"))));
            Assert.Contains("130-7 not found", ex.Message);
        }

        [Fact]
        public void ContainerChoiceFiltersByKindAndOffersANewContainerFirst()
        {
            AddContainer(130, 1);
            AddContainer(3, 5);
            AddContainer(128, 2, "srv1");
            var mainData = new MainData();

            ContainerNames(mainData, false, LicenseKind.Software | LicenseKind.Cloud, out var software);
            Assert.Equal(new[] { "new", "Box 1 (130-1)", "Box 2 (128-2)" }, software);
            ContainerNames(mainData, true, LicenseKind.Dongle, out var dongles);
            Assert.Equal(new[] { "Box 5 (3-5)" }, dongles);

            File.Delete(Path.Combine(CodeMeterDir, "3-5.xml"));
            ContainerNames(mainData, true, LicenseKind.Dongle, out var none);
            Assert.Empty(none);
            Assert.Equal("No suitable license container was found.", Error);
        }

        private void ContainerNames(MainData mainData, bool onlyShowExisting, LicenseKind kind, out string[] names)
        {
            var choice = new WizConContainersVm(mainData.LicenseManager, mainData.UpgradeTools, this, onlyShowExisting, kind);
            names = choice.Containers.Select(c => c.Container.CreateAutomatically ? "new" : c.ContainerName).ToArray();
        }
    }
}
