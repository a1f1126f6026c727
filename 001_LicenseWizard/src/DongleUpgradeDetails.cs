using LicenseWizard.WibuLicenses;

namespace LicenseWizard
{
    /// <summary>
    /// Everything gathered for an old dongle's upgrade request. Either NewDongle or
    /// ShippingAddress is set.
    /// </summary>
    public class DongleUpgradeDetails
    {
        public string SerialToUpgrade { get; set; }
        public string ExistingLicenseId { get; set; }
        public string TempDurFile { get; set; }
        public CmContainer NewDongle { get; set; }
        public IShippingAddress ShippingAddress { get; set; }
        public AdditionalLicenseInfo AdditionalInfo { get; set; }
        public string RequestFile { get; set; }
    }
}
