// Stand-in for the old dongles' driver, which these machines lack: one licence held by an old dongle.
namespace OldDongles
{
    public class OldDongleLicense
    {
        public string ProductName { get; set; }

        public string MaxVersion { get; set; }

        public string Expiration { get; set; }

        public string Counters { get; set; }

        public string LicenseID { get; set; }
    }
}
