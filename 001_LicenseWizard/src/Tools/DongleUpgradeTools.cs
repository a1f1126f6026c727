using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using LicenseWizard.WibuLicenses;
using OldDongles;

namespace LicenseWizard.Tools
{
    /// <summary>
    /// The upgrade of old dongles to CodeMeter, with one record per old dongle serial.
    /// </summary>
    public class DongleUpgradeTools : IDongleUpgradeTools
    {
        /// <summary>
        /// Each serial has separate started and done records, so cancelling removes only the
        /// started one and leaves done in place.
        /// </summary>
        private const string c_Started = ".started";
        private const string c_Done = ".done";

        private readonly UpgradeRecords m_Records = new UpgradeRecords();
        private readonly OldDongleDriver m_Driver = new OldDongleDriver();

        public IList<string> GetOldDongleSerials()
        {
            return m_Driver.ListAttached();
        }

        public IEnumerable<CmContainer> GetLocalCmDongles(WibuLicenseManager licMgr)
        {
            // Keeps only the containers whose mask maps to the dongle kind.
            return licMgr.ListAllCmContainers(false, new string[0])
                .Where(container => UpgradeTools.GetKind(container.Mask) == LicenseKind.Dongle);
        }

        public IList<string> GetStartedUpgrades()
        {
            return m_Records.List(c_Started);
        }

        public bool HasUpgradeStarted(string dongleSerial)
        {
            return m_Records.Has(dongleSerial + c_Started);
        }

        public void SetUpgradeStarted(string dongleSerial)
        {
            m_Records.Set(dongleSerial + c_Started, "Dongle upgrade started");
        }

        public bool CancelUpgrade(string dongleSerial)
        {
            return m_Records.Remove(dongleSerial + c_Started);
        }

        public bool IsUpgradeDone(string dongleSerial)
        {
            return m_Records.Has(dongleSerial + c_Done);
        }

        public void SetUpgradeDone(string dongleSerial, string extraInfo)
        {
            m_Records.Set(dongleSerial + c_Done, extraInfo);
        }

        public IList<IDongleLicense> GetLicensesInDongle(string serial)
        {
            return m_Driver.ReadLicenses(serial).Select(license => (IDongleLicense)new DongleLicense
            {
                ProductName = license.ProductName,
                MaxVersion = license.MaxVersion,
                Expiration = license.Expiration,
                Counters = license.Counters,
                LicenseID = license.LicenseID
            }).ToList();
        }

        /// <summary>
        /// Writes the state of the single attached old dongle.
        /// </summary>
        public bool CreateDurFile(string fileName, out string error)
        {
            try
            {
                // Every exception, including a failed write, becomes the error text and false.
                // Nothing is thrown.
                System.IO.File.WriteAllText(fileName, m_Driver.ReadState());
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// A dongle upgrade is an update archive that holds an old dongle's update (.iup).
        /// </summary>
        public bool IsDongleUpgrade(string incaLicFile)
        {
            // Any failure to open or read the archive counts as not a dongle upgrade.
            try
            {
                using (var archive = ZipFile.OpenRead(incaLicFile))
                {
                    return FindIupEntry(archive) != null;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool ExtractIupFile(string incaLicFile, string targetFile)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(incaLicFile))
                {
                    var entry = FindIupEntry(archive);
                    if (entry == null)
                    {
                        return false;
                    }

                    // An existing target file is overwritten.
                    entry.ExtractToFile(targetFile, true);
                    return true;
                }
            }
            catch
            {
                // Failures give false without a reason, unlike ApplyIupFile.
                return false;
            }
        }

        public bool ApplyIupFile(string iupFile, out string error)
        {
            try
            {
                m_Driver.ApplyUpdate(iupFile);
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        internal static ZipArchiveEntry FindIupEntry(ZipArchive archive)
        {
            // Matches the entry's file name, so an .iup in a subfolder is found. The first one in
            // archive order wins.
            return archive.Entries.FirstOrDefault(entry => entry.Name.EndsWith(".iup", StringComparison.OrdinalIgnoreCase));
        }
    }
}
