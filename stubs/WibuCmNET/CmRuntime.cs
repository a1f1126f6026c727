// Stand-in for the CodeMeter runtime, which these machines lack: containers are XML files in a folder,
// those of this computer directly in it, those of a network server in a sub-folder named after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace WibuCmNET
{
    public class CmRuntime
    {
        const uint ActMask = 130;

        readonly string m_Folder;

        /// <summary>
        /// Uses the folder named by CODEMETER_STANDIN_DIR, else CodeMeterStandIn under the local
        /// application data.
        /// </summary>
        public CmRuntime()
            : this(DefaultFolder())
        {
        }

        public CmRuntime(string folder)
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

        public bool IsInstalled
        {
            get
            {
                return Directory.Exists(m_Folder);
            }
        }

        public IList<string> ListServers()
        {
            if (!Directory.Exists(m_Folder))
            {
                return new List<string>();
            }

            return Directory.GetDirectories(m_Folder)
                .Select(Path.GetFileName)
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// The containers of the given network server, or of this computer when server is null.
        /// </summary>
        public IList<CmBox> ListBoxes(string server)
        {
            string folder = server == null ? m_Folder : Path.Combine(m_Folder, server);
            if (!Directory.Exists(folder))
            {
                return new List<CmBox>();
            }

            return Directory.GetFiles(folder, "*.xml")
                .Select(file => ReadBox(file, server))
                .OrderBy(box => box.Mask)
                .ThenBy(box => box.Serial)
                .ToList();
        }

        public CmBox CreateActBox(string name)
        {
            uint serial = ListBoxes(null)
                .Where(box => box.Mask == ActMask)
                .Select(box => box.Serial)
                .DefaultIfEmpty(0u)
                .Max() + 1;

            var box = new CmBox { Mask = ActMask, Serial = serial, Name = name };
            Directory.CreateDirectory(m_Folder);
            WriteBox(box);
            return box;
        }

        public byte[] CreateRequest(uint mask, uint serial)
        {
            CmBox box = FindLocalBox(mask, serial);
            return ToBytes(BoxToElement("CmRequest", box));
        }

        /// <summary>
        /// Adds the update's products to its local container, each replacing the product with the
        /// same firm and product code.
        /// </summary>
        public void ApplyUpdate(byte[] update)
        {
            if (update == null)
            {
                throw new CmException("The update is empty");
            }

            XDocument doc;
            try
            {
                using (var stream = new MemoryStream(update))
                {
                    doc = XDocument.Load(stream);
                }
            }
            catch (XmlException ex)
            {
                throw new CmException("The update is not readable: " + ex.Message);
            }

            XElement root = doc.Root;
            if (root.Name != "CmUpdate")
            {
                throw new CmException("The update's root element is " + root.Name + ", not CmUpdate");
            }

            uint mask = ReadUInt(root, "Mask");
            uint serial = ReadUInt(root, "Serial");
            CmBox box = FindLocalBox(mask, serial);

            foreach (XElement element in root.Elements("Product"))
            {
                CmProduct product = ElementToProduct(element);
                int index = box.Products.FindIndex(p => p.FirmCode == product.FirmCode && p.ProductCode == product.ProductCode);
                if (index >= 0)
                {
                    box.Products[index] = product;
                }
                else
                {
                    box.Products.Add(product);
                }
            }

            WriteBox(box);
        }

        static string DefaultFolder()
        {
            string folder = Environment.GetEnvironmentVariable("CODEMETER_STANDIN_DIR");
            if (!string.IsNullOrEmpty(folder))
            {
                return folder;
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CodeMeterStandIn");
        }

        string LocalBoxPath(uint mask, uint serial)
        {
            return Path.Combine(m_Folder, mask.ToString(CultureInfo.InvariantCulture) + "-" + serial.ToString(CultureInfo.InvariantCulture) + ".xml");
        }

        CmBox FindLocalBox(uint mask, uint serial)
        {
            string file = LocalBoxPath(mask, serial);
            if (!File.Exists(file))
            {
                throw new CmException("Container " + mask + "-" + serial + " not found");
            }

            return ReadBox(file, null);
        }

        static CmBox ReadBox(string file, string server)
        {
            XElement root;
            try
            {
                root = XDocument.Load(file).Root;
            }
            catch (XmlException ex)
            {
                throw new CmException("Container file " + file + " is not readable: " + ex.Message);
            }

            if (root.Name != "CmContainer")
            {
                throw new CmException("Container file " + file + " has the root element " + root.Name + ", not CmContainer");
            }

            var box = new CmBox
            {
                Mask = ReadUInt(root, "Mask"),
                Serial = ReadUInt(root, "Serial"),
                Name = (string)root.Attribute("Name"),
                Server = server,
            };
            box.Products.AddRange(root.Elements("Product").Select(ElementToProduct));
            return box;
        }

        void WriteBox(CmBox box)
        {
            File.WriteAllBytes(LocalBoxPath(box.Mask, box.Serial), ToBytes(BoxToElement("CmContainer", box)));
        }

        static XElement BoxToElement(string rootName, CmBox box)
        {
            var element = new XElement(rootName,
                new XAttribute("Mask", box.Mask),
                new XAttribute("Serial", box.Serial));
            element.SetAttributeValue("Name", box.Name);
            element.Add(box.Products.Select(ProductToElement));
            return element;
        }

        static byte[] ToBytes(XElement root)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    new XDocument(root).Save(writer);
                }

                return stream.ToArray();
            }
        }

        static XElement ProductToElement(CmProduct product)
        {
            var element = new XElement("Product",
                new XAttribute("FirmCode", product.FirmCode),
                new XAttribute("ProductCode", product.ProductCode));
            element.SetAttributeValue("Text", product.Text);
            element.SetAttributeValue("ExpirationUtc", FormatDate(product.ExpirationUtc));
            element.SetAttributeValue("MinMaintenanceUtc", FormatDate(product.MinMaintenanceUtc));
            element.SetAttributeValue("MaxMaintenanceUtc", FormatDate(product.MaxMaintenanceUtc));
            element.SetAttributeValue("Quantity", product.Quantity);
            element.SetAttributeValue("Used", product.Used);
            element.SetAttributeValue("TokenId", product.TokenId);
            element.SetAttributeValue("NetworkAllowed", product.NetworkAllowed ? "true" : "false");
            return element;
        }

        static CmProduct ElementToProduct(XElement element)
        {
            return new CmProduct
            {
                FirmCode = ReadUInt(element, "FirmCode"),
                ProductCode = ReadUInt(element, "ProductCode"),
                Text = (string)element.Attribute("Text"),
                ExpirationUtc = ReadDate(element, "ExpirationUtc"),
                MinMaintenanceUtc = ReadDate(element, "MinMaintenanceUtc"),
                MaxMaintenanceUtc = ReadDate(element, "MaxMaintenanceUtc"),
                Quantity = ReadOptionalUInt(element, "Quantity"),
                Used = ReadOptionalUInt(element, "Used"),
                TokenId = (string)element.Attribute("TokenId"),
                NetworkAllowed = ReadBool(element, "NetworkAllowed"),
            };
        }

        static string FormatDate(DateTime? value)
        {
            if (value == null)
            {
                return null;
            }

            // A date of unspecified kind is taken as UTC, as the property names say.
            DateTime date = value.Value.Kind == DateTimeKind.Local
                ? value.Value.ToUniversalTime()
                : DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
            return date.ToString("o", CultureInfo.InvariantCulture);
        }

        static DateTime? ReadDate(XElement element, string name)
        {
            string text = (string)element.Attribute(name);
            if (text == null)
            {
                return null;
            }

            DateTime value;
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value))
            {
                throw new CmException(name + " \"" + text + "\" is not a date");
            }

            return value;
        }

        static uint ReadUInt(XElement element, string name)
        {
            if (element.Attribute(name) == null)
            {
                throw new CmException(element.Name + " lacks " + name);
            }

            return ReadOptionalUInt(element, name);
        }

        static uint ReadOptionalUInt(XElement element, string name)
        {
            string text = (string)element.Attribute(name);
            if (text == null)
            {
                return 0;
            }

            uint value;
            if (!uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                throw new CmException(name + " \"" + text + "\" is not a number");
            }

            return value;
        }

        static bool ReadBool(XElement element, string name)
        {
            string text = (string)element.Attribute(name);
            if (text == null)
            {
                return false;
            }

            bool value;
            if (!bool.TryParse(text, out value))
            {
                throw new CmException(name + " \"" + text + "\" is not true or false");
            }

            return value;
        }
    }
}
