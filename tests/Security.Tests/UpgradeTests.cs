using System.IO;
using System.Linq;
using LicenseWizard;
using LicenseWizard.Tools;
using LicenseWizard.WibuLicenses;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The upgrade jobs through MainData and its tools, in the order MainVm calls them.
    /// </summary>
    public class UpgradeTests : StandInFolders
    {
        private const string c_OldLicenses = "<License Product=\"Old\"/>";
        private const string c_Iup = "<Dongle Serial=\"4711\" ExpirationUtc=\"2027-06-30T00:00:00Z\"><License ProductName=\"Suite\" MaxVersion=\"5.9999.9999\" Expiration=\"2027-06-30\" Counters=\"1\" LicenseID=\"L9\"/></Dongle>";

        [Fact]
        public void SoftwareUpgradeRequestsWithTheOldLicencesAndIsDoneAfterItsImport()
        {
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(Path.Combine(DataDir, "OldLicenses.lic"), c_OldLicenses);
            var mainData = new MainData();
            Assert.True(mainData.CanInitiateUpgrade());

            var container = mainData.UpgradeTools.GetLocalCmActContainers(mainData.LicenseManager, AutoCreate.FileContainer).SingleOrDefault();
            var info = new AdditionalLicenseInfo { Name = "Ann", Company = "ACME", FileToInclude = mainData.UpgradeTools.DalrirexOldLicensesFile };
            container = mainData.HandleContainerAutoCreation(container, info);
            var request = PathOf("request.zip");
            mainData.CreateLicenseRequest(container, info, request);
            mainData.UpgradeTools.SetUpgradeInProgress();

            Assert.Equal(c_OldLicenses, ReadEntry(request, "OldLicenses.lic"));
            Assert.True(mainData.IsUpgradeInProgress());
            Assert.False(mainData.CanInitiateUpgrade());
            Assert.True(mainData.UpgradeTools.CancelUpgradeInProgress());
            Assert.False(mainData.UpgradeTools.CancelUpgradeInProgress());
            Assert.True(mainData.CanInitiateUpgrade());

            mainData.UpgradeTools.SetUpgradeInProgress();
            var update = MakeUpdate(container.ToString(), "", Products("42:Tool:1"));
            mainData.ImportLicensesFromFile(update);
            Assert.Equal(LicenseKind.Software, mainData.UpgradeTools.GuessTargetKind(update));
            mainData.UpgradeTools.SetUpgradeDone("imported");

            var later = new MainData();
            Assert.False(later.IsUpgradeInProgress());
            Assert.False(later.CanInitiateUpgrade());
        }

        [Fact]
        public void DongleUpgradeRequestPacksTheOldDongleStateWithANewDongleOrAnAddress()
        {
            AttachOldDongle("4711", "<License ProductName=\"Suite\" MaxVersion=\"4.9999.9999\" LicenseID=\"L1\"/>");
            AddContainer(130, 1);
            AddContainer(3, 5);
            var mainData = new MainData();
            Assert.Equal(new[] { "4711" }, mainData.GetUpgradableDongles());
            Assert.Equal("L1", mainData.DongleUpgradeTools.GetLicensesInDongle("4711").Single().LicenseID);

            var durFile = PathOf("state.dur");
            Assert.True(mainData.DongleUpgradeTools.CreateDurFile(durFile, out _));
            var newDongle = mainData.DongleUpgradeTools.GetLocalCmDongles(mainData.LicenseManager).Single();
            mainData.DongleUpgrade = new DongleUpgradeDetails
            {
                SerialToUpgrade = "4711", ExistingLicenseId = "L1", TempDurFile = durFile, NewDongle = newDongle,
                AdditionalInfo = new AdditionalLicenseInfo { Name = "Ann", Company = "ACME" }
            };
            var request = PathOf("request.zip");
            mainData.PackageDongleUpdateRequest(mainData.DongleUpgrade, request);

            Assert.Contains("Serial=\"4711\"", ReadEntry(request, "4711.dur"));
            Assert.Contains("Serial=\"5\"", ReadEntry(request, "3-5.WibuCmRaC"));
            Assert.Contains("OldDongleSerial=\"4711\" ExistingLicenseId=\"L1\"", ReadEntry(request, "RequestInfo.xml"));
            Assert.DoesNotContain("ShippingAddress", ReadEntry(request, "RequestInfo.xml"));

            mainData.DongleUpgrade.NewDongle = null;
            mainData.DongleUpgrade.ShippingAddress = new WizConGatherShippingInfoVm { Name = "Ann", City = "Bern" };
            mainData.PackageDongleUpdateRequest(mainData.DongleUpgrade, request);
            mainData.DongleUpgradeTools.SetUpgradeStarted("4711");

            Assert.Contains("City=\"Bern\"", ReadEntry(request, "RequestInfo.xml"));
            Assert.True(mainData.IsDongleUpgradeInProgress());
            Assert.Empty(mainData.GetUpgradableDongles());
        }

        [Fact]
        public void DongleUpgradeImportUpdatesTheOldAndTheNewDongle()
        {
            AttachOldDongle("4711", "<License ProductName=\"Suite\" LicenseID=\"L1\"/>");
            AddContainer(3, 5);
            var mainData = new MainData();
            mainData.DongleUpgradeTools.SetUpgradeStarted("4711");
            var update = MakeUpdate("3-5", "", Products("1010:Suite:1"), ("4711.iup", c_Iup));
            Assert.True(mainData.DongleUpgradeTools.IsDongleUpgrade(update));

            var preview = mainData.GetOldDongleLogEntries(update, this, out var serial, out var expiration);
            Assert.Equal(("4711", new System.DateTime(2027, 6, 30)), (serial, expiration?.Date));
            Assert.Equal("Suite 5 L9", string.Join(";", preview.Select(l => $"{l.ProductName} {l.MaxVersion} {l.LicenseId}")));

            var iup = PathOf("old.iup");
            Assert.True(mainData.DongleUpgradeTools.ExtractIupFile(update, iup));
            Assert.True(mainData.DongleUpgradeTools.ApplyIupFile(iup, out _));
            Assert.Equal("L9", mainData.DongleUpgradeTools.GetLicensesInDongle("4711").Single().LicenseID);

            var newSerial = mainData.GetLicenseContainerSerial(update, this);
            Assert.Contains(mainData.DongleUpgradeTools.GetLocalCmDongles(mainData.LicenseManager), d => $"{d.Mask}-{d.Serial}" == newSerial);
            mainData.ImportLicensesFromFile(update);
            mainData.DongleUpgradeTools.SetUpgradeDone(serial, "done");

            Assert.Equal("Suite", mainData.LicenseManager.ListAllLicenses(true, false).Single().Name);
            Assert.False(mainData.IsDongleUpgradeInProgress());
        }

        [Fact]
        public void ToolsReportAbsentDonglesUnreadableFilesAndCombinedKinds()
        {
            var tools = new DongleUpgradeTools();
            var iup = PathOf("old.iup");
            File.WriteAllText(iup, c_Iup);

            Assert.False(tools.ApplyIupFile(iup, out var applyError));
            Assert.Contains("4711", applyError);
            Assert.False(tools.CreateDurFile(PathOf("state.dur"), out var durError));
            Assert.NotEmpty(durError);
            Assert.False(tools.IsDongleUpgrade(iup));

            var upgradeTools = new UpgradeTools();
            Assert.Null(upgradeTools.GuessTargetKind(iup));
            Assert.True(upgradeTools.CheckKind(new CmContainer { Mask = 3 }, LicenseKind.Software | LicenseKind.Dongle));
            Assert.False(upgradeTools.CheckKind(new CmContainer { Mask = 128 }, LicenseKind.Software | LicenseKind.Dongle));
            Assert.True(upgradeTools.CheckKind(new CmContainer { Mask = 3, CreateAutomatically = true }, LicenseKind.Software));
        }
    }
}
