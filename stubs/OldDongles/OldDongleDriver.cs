// Stand-in for the old dongles' driver, which these machines lack: each attached dongle is an XML file
// <serial>.xml in a folder, in the shape of an .iup update file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace OldDongles
{
    public class OldDongleDriver
    {
        readonly string m_Folder;

        /// <summary>
        /// Uses the folder named by OLD_DONGLE_STANDIN_DIR, else OldDongleStandIn under the local
        /// application data.
        /// </summary>
        public OldDongleDriver()
            : this(DefaultFolder())
        {
        }

        public OldDongleDriver(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentNullException(nameof(folder));
            }

            m_Folder = folder;
        }

        public string Folder
        {
            get
            {
                return m_Folder;
            }
        }

        public IList<string> ListAttached()
        {
            if (!Directory.Exists(m_Folder))
            {
                return new List<string>();
            }

            return Directory.GetFiles(m_Folder, "*.xml")
                .Select(Path.GetFileNameWithoutExtension)
                .OrderBy(serial => serial, StringComparer.Ordinal)
                .ToList();
        }

        public IList<OldDongleLicense> ReadLicenses(string serial)
        {
            string file = AttachedFile(serial);
            XElement root = Parse(File.ReadAllBytes(file), "Old dongle " + serial);
            return root.Elements("License").Select(ElementToLicense).ToList();
        }

        /// <summary>
        /// The XML text of the single attached dongle.
        /// </summary>
        public string ReadState()
        {
            IList<string> attached = ListAttached();
            if (attached.Count == 0)
            {
                throw new OldDongleException("No old dongle is attached");
            }

            if (attached.Count > 1)
            {
                throw new OldDongleException("Several old dongles are attached");
            }

            return File.ReadAllText(AttachedFile(attached[0]));
        }

        /// <summary>
        /// Replaces the state of the attached dongle that the update names by the update's content.
        /// </summary>
        public void ApplyUpdate(string iupFile)
        {
            byte[] content;
            try
            {
                content = File.ReadAllBytes(iupFile);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                throw new OldDongleException("The update " + iupFile + " is not readable: " + ex.Message);
            }

            XElement root = Parse(content, "The update " + iupFile);
            string serial = (string)root.Attribute("Serial");
            if (string.IsNullOrEmpty(serial))
            {
                throw new OldDongleException("The update " + iupFile + " names no dongle serial");
            }

            File.WriteAllBytes(AttachedFile(serial), content);
        }

        static string DefaultFolder()
        {
            string folder = Environment.GetEnvironmentVariable("OLD_DONGLE_STANDIN_DIR");
            if (!string.IsNullOrEmpty(folder))
            {
                return folder;
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OldDongleStandIn");
        }

        string AttachedFile(string serial)
        {
            // A serial that is not a plain file name cannot name a dongle in the folder.
            if (string.IsNullOrEmpty(serial) || Path.GetFileName(serial) != serial)
            {
                throw new OldDongleException("Old dongle " + serial + " is not attached");
            }

            string file = Path.Combine(m_Folder, serial + ".xml");
            if (!File.Exists(file))
            {
                throw new OldDongleException("Old dongle " + serial + " is not attached");
            }

            return file;
        }

        static XElement Parse(byte[] content, string what)
        {
            XElement root;
            try
            {
                using (var stream = new MemoryStream(content))
                {
                    root = XDocument.Load(stream).Root;
                }
            }
            catch (XmlException ex)
            {
                throw new OldDongleException(what + " is not readable: " + ex.Message);
            }

            if (root.Name != "Dongle")
            {
                throw new OldDongleException(what + " has the root element " + root.Name + ", not Dongle");
            }

            return root;
        }

        static OldDongleLicense ElementToLicense(XElement element)
        {
            return new OldDongleLicense
            {
                ProductName = (string)element.Attribute("ProductName"),
                MaxVersion = (string)element.Attribute("MaxVersion"),
                Expiration = (string)element.Attribute("Expiration"),
                Counters = (string)element.Attribute("Counters"),
                LicenseID = (string)element.Attribute("LicenseID"),
            };
        }
    }
}
