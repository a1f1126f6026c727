using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LicenseWizard.Tools
{
    /// <summary>
    /// The upgrade records: one small file per record in the "License Wizard" folder of the data
    /// folder (DALRIREX_DATA_DIR, by default CommonApplicationData/DALRIREX).
    /// </summary>
    internal class UpgradeRecords
    {
        private readonly string m_Folder;

        public UpgradeRecords()
        {
            DataFolder = Environment.GetEnvironmentVariable("DALRIREX_DATA_DIR");
            if (string.IsNullOrEmpty(DataFolder))
            {
                DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DALRIREX");
            }

            m_Folder = Path.Combine(DataFolder, "License Wizard");
        }

        public string DataFolder { get; }

        public bool Has(string record)
        {
            return File.Exists(Path.Combine(m_Folder, record));
        }

        /// <summary>
        /// Writes the record with its text and the time it was written.
        /// </summary>
        public void Set(string record, string text)
        {
            Directory.CreateDirectory(m_Folder);
            File.WriteAllText(Path.Combine(m_Folder, record), text + Environment.NewLine + DateTime.UtcNow.ToString("o"));
        }

        /// <summary>
        /// Returns whether there was such a record.
        /// </summary>
        public bool Remove(string record)
        {
            var file = Path.Combine(m_Folder, record);
            if (!File.Exists(file))
            {
                return false;
            }

            File.Delete(file);
            return true;
        }

        /// <summary>
        /// The names of the records that end in the suffix, without it.
        /// </summary>
        public IList<string> List(string suffix)
        {
            if (!Directory.Exists(m_Folder))
            {
                return new List<string>();
            }

            return Directory.GetFiles(m_Folder, "*" + suffix)
                .Select(file => Path.GetFileName(file))
                .Select(name => name.Substring(0, name.Length - suffix.Length))
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToList();
        }
    }
}
