/*
 * Wraps a dongle license for display as five strings. Each value is copied once at construction,
 * and a missing license or a missing value becomes an empty string. The parameterless constructor
 * takes the same path with a null license, so all fields start empty. The setters keep the same
 * rule by turning null into an empty string.
 */
using LicenseWizard.LicenseLog;
using LicenseWizard.Tools;
using LicenseWizard.WibuLicenses;
using System;

namespace LicenseWizard
{
    public class DongleLicenseVm : ViewModelBase
    {
        private string m_ProductName;
        private string m_Expiration;
        private string m_MaxVersion;
        private string m_Counters;
        private string m_LicenseId;

        public DongleLicenseVm()
            : this(null)
        {
        }

        /// <summary>
        /// Values are read from the license only here, so later changes to the license object are
        /// not reflected in this view model.
        /// </summary>
        public DongleLicenseVm(IDongleLicense license)
        {
            m_ProductName = license?.ProductName ?? string.Empty;
            m_Expiration = license?.Expiration ?? string.Empty;
            string info = license?.MaxVersion ?? string.Empty;

            // A maximum version ending in ".9999.9999" loses those ten characters, so
            // "3.1.9999.9999" is shown as "3.1". Any other value, including an empty one, stays
            // unchanged.
            if (info.EndsWith(".9999.9999"))
            {
                info = info.Substring(0, info.Length - 10);
            }

            m_MaxVersion = info;

            m_Counters = license?.Counters ?? string.Empty;
            m_LicenseId = license?.LicenseID ?? string.Empty;
        }

        public string ProductName
        {
            get { return m_ProductName; }
            // Null is stored as an empty string, so every getter returns a non-null string.
            set { m_ProductName = value ?? string.Empty; }
        }

        public string Expiration
        {
            get { return m_Expiration; }
            set { m_Expiration = value ?? string.Empty; }
        }

        public string MaxVersion
        {
            get { return m_MaxVersion; }
            set { m_MaxVersion = value ?? string.Empty; }
        }

        public string Counters
        {
            get { return m_Counters; }
            set { m_Counters = value ?? string.Empty; }
        }

        public string LicenseId
        {
            get { return m_LicenseId; }
            set { m_LicenseId = value ?? string.Empty; }
        }
    }
}
