using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using LicenseWizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Fresh folders for the data and the two stand-ins, set through their environment variables.
    /// </summary>
    public class StandInFolders : IDisposable, IErrorDisplay
    {
        public const uint Firm = Constants.FirmCode;

        public StandInFolders()
        {
            Root = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("DALRIREX_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("CODEMETER_STANDIN_DIR", CodeMeterDir);
            Environment.SetEnvironmentVariable("OLD_DONGLE_STANDIN_DIR", OldDongleDir);
        }

        public string Root { get; }
        public string DataDir => Path.Combine(Root, "data");
        public string CodeMeterDir => Path.Combine(Root, "codemeter");
        public string OldDongleDir => Path.Combine(Root, "olddongles");

        /// <summary>
        /// The last error that a step would show.
        /// </summary>
        public string Error { get; private set; }

        public void SetError(string errorMessage)
        {
            Error = errorMessage;
        }

        public string PathOf(string name) => Path.Combine(Root, name);

        /// <summary>
        /// A container of this computer, or of the server when one is named; products are
        /// "code:text:quantity" of the vendor's firm code.
        /// </summary>
        public void AddContainer(uint mask, uint serial, string server = null, params string[] products)
        {
            var folder = server == null ? CodeMeterDir : Path.Combine(CodeMeterDir, server);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, $"{mask}-{serial}.xml"),
                $"<CmContainer Mask=\"{mask}\" Serial=\"{serial}\" Name=\"Box {serial}\">{Products(products)}</CmContainer>");
        }

        public static string Products(params string[] products)
        {
            var xml = new StringBuilder();
            foreach (var product in products)
            {
                var parts = product.Split(':');
                xml.Append($"<Product FirmCode=\"{Firm}\" ProductCode=\"{parts[0]}\" Text=\"{parts[1]}\" Quantity=\"{parts[2]}\"/>");
            }

            return xml.ToString();
        }

        public void AttachOldDongle(string serial, string licenses)
        {
            Directory.CreateDirectory(OldDongleDir);
            File.WriteAllText(Path.Combine(OldDongleDir, serial + ".xml"), $"<Dongle Serial=\"{serial}\" ExpirationUtc=\"2026-01-01T00:00:00Z\">{licenses}</Dongle>");
        }

        /// <summary>
        /// An update archive: its licence log for the target, the CodeMeter update and any other
        /// entries given.
        /// </summary>
        public string MakeUpdate(string target, string minimumWizard, string products, params (string Name, string Text)[] more)
        {
            var mask = target.Split('-')[0];
            var serial = target.Split('-')[1];
            var entries = new List<(string, string)>
            {
                ("Licenses.xml", $"<Licenses Serial=\"{target}\" MinimumWizard=\"{minimumWizard}\">{products.Replace("ProductCode", "Code").Replace("Text=", "Name=")}</Licenses>"),
                ("update.WibuCmRaU", $"<CmUpdate Mask=\"{mask}\" Serial=\"{serial}\">{products}</CmUpdate>")
            };
            entries.AddRange(more);
            var file = PathOf(Guid.NewGuid().ToString("N") + ".zip");
            using (var archive = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                foreach (var (name, text) in entries)
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    {
                        writer.Write(text);
                    }
                }
            }

            return file;
        }

        public static string ReadEntry(string zip, string name)
        {
            using (var archive = ZipFile.OpenRead(zip))
            using (var reader = new StreamReader(archive.GetEntry(name).Open()))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
