namespace LicenseWizard.Tools
{
    /// <summary>
    /// One licence of an old dongle.
    /// </summary>
    public class DongleLicense : IDongleLicense
    {
        public string ProductName { get; set; }
        public string MaxVersion { get; set; }
        public string Expiration { get; set; }
        public string Counters { get; set; }
        public string LicenseID { get; set; }
    }
}
