using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LicenseWizard.LicenseLog;
using LicenseWizard.WibuLicenses;

namespace LicenseWizard.Tools
{
    /// <summary>
    /// The upgrade of the old software licences (OldLicenses.lic in the data folder) to a
    /// CmActLicense container.
    /// </summary>
    public class UpgradeTools : IUpgradeTools
    {
        private const string c_Started = "SoftwareUpgrade.started";
        private const string c_Done = "SoftwareUpgrade.done";

        private readonly UpgradeRecords m_Records = new UpgradeRecords();

        public string DalrirexOldLicensesFile => Path.Combine(m_Records.DataFolder, "OldLicenses.lic");

        public bool CanInitiateUpgrade(WibuLicenseManager licMgr)
        {
            return File.Exists(DalrirexOldLicensesFile) && !IsUpgradeStarted() && !IsUpgradeDone();
        }

        public bool IsUpgradeStarted()
        {
            return m_Records.Has(c_Started);
        }

        public bool IsUpgradeDone()
        {
            return m_Records.Has(c_Done);
        }

        public void SetUpgradeInProgress()
        {
            m_Records.Set(c_Started, "Software licence upgrade started");
        }

        public void SetUpgradeDone(string extraInfo)
        {
            m_Records.Set(c_Done, extraInfo);
        }

        public bool CancelUpgradeInProgress()
        {
            return m_Records.Remove(c_Started);
        }

        /// <summary>
        /// This computer's CmActLicense containers; with none and FileContainer asked, one that is
        /// created automatically.
        /// </summary>
        public IEnumerable<CmContainer> GetLocalCmActContainers(WibuLicenseManager licMgr, AutoCreate addIfMissing)
        {
            var all = licMgr.ListAllCmContainers(false, new[] { "-999" });
            var containers = all.Where(container => !container.CreateAutomatically && GetKind(container.Mask) == LicenseKind.Software).ToList();
            if (containers.Count == 0 && addIfMissing == AutoCreate.FileContainer)
            {
                containers.Add(all[0]);
            }

            return containers;
        }

        public bool CheckKind(CmContainer container, LicenseKind kind)
        {
            var containerKind = container.CreateAutomatically ? LicenseKind.Software : GetKind(container.Mask);
            return (kind & containerKind) != 0;
        }

        /// <summary>
        /// The kind of the container named by the Serial of the file's Licenses.xml.
        /// </summary>
        public LicenseKind? GuessTargetKind(string incaLicFile)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(incaLicFile))
                using (var stream = archive.GetEntry("Licenses.xml").Open())
                {
                    var serial = new FileReader().ReadContainerSerial(stream);
                    return GetKind(uint.Parse(serial.Split('-')[0]));
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Mask 130 is a CmActLicense (software) container, 128 a cloud one, any other a dongle.
        /// </summary>
        internal static LicenseKind GetKind(uint mask)
        {
            switch (mask)
            {
                case 130:
                    return LicenseKind.Software;
                case 128:
                    return LicenseKind.Cloud;
                default:
                    return LicenseKind.Dongle;
            }
        }
    }
}
