/*
 * Declares dongle-specific upgrade operations: listing serials and dongle containers, tracking
 * started and done state per dongle serial, reading the licenses in a dongle, and handling the
 * files behind CreateDurFile, ExtractIupFile and ApplyIupFile. The file operations report success
 * as a bool, and some add an out error string.
 */
using System.Collections.Generic;
using LicenseWizard.WibuLicenses;

namespace LicenseWizard.Tools
{
    /// <summary>
    /// Every member is a string, including expiration and counters, so callers receive text rather
    /// than typed dates or numbers.
    /// </summary>
    public interface IDongleLicense
    {
        string ProductName { get; }
        string MaxVersion { get; }
        string Expiration { get; }
        string Counters { get; }
        string LicenseID { get; }
    }

    public interface IDongleUpgradeTools
    {
        IList<string> GetOldDongleSerials();
        IEnumerable<CmContainer> GetLocalCmDongles(WibuLicenseManager licMgr);
        IList<string> GetStartedUpgrades();
        bool HasUpgradeStarted(string dongleSerial);
        void SetUpgradeStarted(string dongleSerial);
        bool CancelUpgrade(string dongleSerial);

        bool IsUpgradeDone(string dongleSerial);

        void SetUpgradeDone(string dongleSerial, string extraInfo);

        IList<IDongleLicense> GetLicensesInDongle(string serial);

        bool CreateDurFile(string fileName, out string error);
        bool IsDongleUpgrade(string incaLicFile);
        bool ExtractIupFile(string incaLicFile, string targetFile);
        bool ApplyIupFile(string iupFile, out string error);
    }
}
