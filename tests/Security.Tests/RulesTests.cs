using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LicenseWizard;
using LicenseWizard.LicenseLog;
using LicenseWizard.Tools;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The rules of the first commit that need no host.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void FileReaderReadsSerialMinimumWizardAndSkipsProductsWithoutCode()
        {
            var xml = "<Licenses Serial=\"130-7\" MinimumWizard=\"23.4\">" +
                "<Product Code=\"1010\" Name=\"Main\" Quantity=\"3\" ExpirationUtc=\"2030-01-02T00:00:00Z\" TokenId=\"T1\"/>" +
                "<Product Name=\"No code\"/><Other Code=\"5\"/></Licenses>";
            var reader = new FileReader();

            var entries = reader.ReadLicenseEntries(new MemoryStream(Encoding.UTF8.GetBytes(xml)), out var minVersion);

            var entry = Assert.Single(entries);
            Assert.Equal(new Version(23, 4), minVersion);
            Assert.Equal((1010u, "Main", 3u, "130-7", "T1"), (entry.ProductCode, entry.Name, entry.Total, entry.Container, entry.TokenId));
            Assert.Equal(new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc), entry.ExpirationUtc);
            Assert.Equal("130-7", reader.ReadContainerSerial(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
        }

        [Fact]
        public void MergeEntriesGroupsCountsUnderTheirMainLicence()
        {
            LicenseVm Entry(uint code, string name, uint total, string container = "130-1") =>
                new LicenseEntry(code) { Name = name, Total = total, Container = container };

            var merged = new FileReader().MergeEntries(new List<LicenseVm>
            {
                Entry(1015, "MV", 4),
                Entry(1010, "Suite (Main)", 1),
                Entry(1011, "Hidden", 1),
                Entry(1016, "CV", 2),
                Entry(1017, "DV", 9, "130-2"),
                Entry(42, "Tool (main)", 5)
            });

            Assert.Equal(new[] { "Suite", "Tool" }, merged.Select(l => l.Name));
            var mpc = Assert.IsType<MpcLicenseEntry>(merged[0]);
            Assert.Equal(4u, mpc.MvCount.Total);
            Assert.Equal(2u, mpc.CvCount.Total);
            Assert.Null(mpc.DvCount);
            Assert.Equal(4u, ((MpcQuantityExtVm)mpc.TotalExtVm).MvCount);
        }

        [Fact]
        public void CertificatesAreRequiredFromVersion23Point4AndAllForNoVersion()
        {
            int Count(Version version)
            {
                var checker = new CertificateChecker();
                checker.CollectRequiredCertificateData(version);
                return checker.AllCertificates.Count;
            }

            Assert.Equal(0, Count(new Version(23, 3, 9)));
            Assert.Equal(5, Count(new Version(23, 4)));
            Assert.Equal(7, Count(null));
            Assert.Equal(5, Count(MainData.GetCurrentVersion()));
        }

        [Fact]
        public void ShippingAddressPhoneRules()
        {
            var address = new WizConGatherShippingInfoVm();

            address.PhoneCountry = "41";
            address.PhoneNumber = "12 34";
            address.PhoneExtension = "x1";
            Assert.Equal(3, new[] { "PhoneCountry", "PhoneNumber", "PhoneExtension" }.Count(p => address.GetErrors(p).Cast<string>().Any()));

            address.PhoneCountry = "+41";
            address.PhoneNumber = "(044)-123";
            address.PhoneExtension = null;
            Assert.False(address.HasErrors);

            address.PhoneNumber = "";
            Assert.Equal("Phone number must not be empty", address.GetErrors("PhoneNumber").Cast<string>().Single());
        }

        [Fact]
        public void ShippingAddressValidateAllFlagsUntouchedRequiredFields()
        {
            var address = new WizConGatherShippingInfoVm { Name = "N", PhoneCountry = "+1", PhoneNumber = "5" };
            Assert.False(address.HasErrors);

            address.ValidateAll();

            var flagged = new[] { "Name", "Company", "Country", "Address1", "City", "PostalCode", "PhoneExtension" }
                .Where(p => address.GetErrors(p).Cast<string>().Any());
            Assert.Equal(new[] { "Company", "Country", "Address1", "City" }, flagged);
        }

        [Fact]
        public void LongActionRefusesEmptyTexts()
        {
            Assert.Equal("subHeader", Assert.Throws<ArgumentException>(() => new LongAction("", "d", "s")).ParamName);
            Assert.Equal("description", Assert.Throws<ArgumentException>(() => new LongAction("h", null, "s")).ParamName);
            Assert.Equal("shortName", Assert.Throws<ArgumentException>(() => new LongAction("h", "d", "")).ParamName);
            Assert.Equal("Scanning for licenses", new ScanLicensesAction().ShortName);
        }

        [Fact]
        public void DongleLicenseMaxVersionLosesOnlyATrailingNines()
        {
            Assert.Equal("5", new DongleLicenseVm(new DongleLicense { MaxVersion = "5.9999.9999" }).MaxVersion);
            Assert.Equal("5.9999", new DongleLicenseVm(new DongleLicense { MaxVersion = "5.9999" }).MaxVersion);
            Assert.Equal(string.Empty, new DongleLicenseVm(null).LicenseId);
        }
    }
}
