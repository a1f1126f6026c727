using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using LicenseWizard.LicenseLog;
using LicenseWizard.Tools;
using LicenseWizard.WibuLicenses;
using Microsoft.Win32;

namespace LicenseWizard
{
    /// <summary>
    /// The wizard's services: the licence manager, the upgrade tools and the update and request
    /// archives (zip files).
    /// </summary>
    public class MainData : IMainData
    {
        private const string c_LicenseLogEntry = "Licenses.xml";
        private const string c_RequestInfoEntry = "RequestInfo.xml";
        private const string c_RequestExtension = ".WibuCmRaC";
        private const string c_UpdateExtension = ".WibuCmRaU";
        private const string c_ZipFilter = "License request files (*.zip)|*.zip";

        public MainData()
        {
            LicenseManager = new WibuLicenseManager();
            UpgradeTools = new UpgradeTools();
            DongleUpgradeTools = new DongleUpgradeTools();
        }

        public WibuLicenseManager LicenseManager { get; }

        public IUpgradeTools UpgradeTools { get; }

        public IDongleUpgradeTools DongleUpgradeTools { get; }

        public DongleUpgradeDetails DongleUpgrade { get; set; }

        public static Version GetCurrentVersion()
        {
            return typeof(MainData).Assembly.GetName().Version;
        }

        public bool IsCodeMeterRuntimeInstalled()
        {
            return LicenseManager.IsRuntimeInstalled;
        }

        /// <summary>
        /// The runtime installer beside the wizard's program, or null.
        /// </summary>
        public string GetLocalCodeMeterInstaller()
        {
            var installer = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "CodeMeterRuntimeSetup.exe" : "CodeMeterRuntimeSetup");
            return File.Exists(installer) ? installer : null;
        }

        public bool CanInitiateUpgrade()
        {
            return UpgradeTools.CanInitiateUpgrade(LicenseManager);
        }

        public bool IsUpgradeInProgress()
        {
            return UpgradeTools.IsUpgradeStarted() && !UpgradeTools.IsUpgradeDone();
        }

        public bool IsDongleUpgradeInProgress()
        {
            return DongleUpgradeTools.GetStartedUpgrades().Any(serial => !DongleUpgradeTools.IsUpgradeDone(serial));
        }

        /// <summary>
        /// The attached old dongles whose upgrade is neither started nor done.
        /// </summary>
        public IList<string> GetUpgradableDongles()
        {
            return DongleUpgradeTools.GetOldDongleSerials()
                .Where(serial => !DongleUpgradeTools.HasUpgradeStarted(serial) && !DongleUpgradeTools.IsUpgradeDone(serial))
                .ToList();
        }

        public string PromptForRequestFile(CmContainer chosenCmContainer)
        {
            return PromptForSaveFile("LicenseRequest.zip");
        }

        public string PromptForDongleUpgradeRequestFile(IErrorDisplay errorDisplay)
        {
            return PromptForSaveFile("DongleUpgradeRequest.zip");
        }

        /// <summary>
        /// Makes the new CmActLicense container that a CreateAutomatically choice stands for.
        /// </summary>
        public CmContainer HandleContainerAutoCreation(CmContainer chosenCmContainer, AdditionalLicenseInfo moreInfo)
        {
            if (chosenCmContainer == null || !chosenCmContainer.CreateAutomatically)
            {
                return chosenCmContainer;
            }

            return LicenseManager.CreateCmActContainer(moreInfo?.Name);
        }

        /// <summary>
        /// Writes the request archive: the container's request, RequestInfo.xml and the file to
        /// include, when there is one.
        /// </summary>
        public void CreateLicenseRequest(CmContainer chosenCmContainer, AdditionalLicenseInfo moreInfo, string incaReqFileName)
        {
            // The request is made before the file is created, so a failing request leaves no file.
            var request = LicenseManager.CreateRequest(chosenCmContainer);
            // File.Create overwrites an existing file. The archive is only complete once it is
            // disposed.
            using (var archive = new ZipArchive(File.Create(incaReqFileName), ZipArchiveMode.Create))
            {
                WriteEntry(archive, chosenCmContainer + c_RequestExtension, request);
                WriteEntry(archive, c_RequestInfoEntry, CreateRequestInfo(moreInfo));
                if (!string.IsNullOrEmpty(moreInfo?.FileToInclude))
                {
                    // Added at the archive root under its bare file name.
                    archive.CreateEntryFromFile(moreInfo.FileToInclude, Path.GetFileName(moreInfo.FileToInclude));
                }
            }
        }

        /// <summary>
        /// Writes the dongle upgrade request archive: the old dongle's state (DUR), RequestInfo.xml
        /// and the new dongle's request, when a new dongle was chosen.
        /// </summary>
        public void PackageDongleUpdateRequest(DongleUpgradeDetails dongleUpgrade, string incaReqFile)
        {
            // Null values become empty attributes rather than missing ones.
            var info = CreateRequestInfo(dongleUpgrade.AdditionalInfo);
            info.Add(new XAttribute("OldDongleSerial", dongleUpgrade.SerialToUpgrade ?? string.Empty),
                new XAttribute("ExistingLicenseId", dongleUpgrade.ExistingLicenseId ?? string.Empty));
            var address = dongleUpgrade.ShippingAddress;
            if (address != null)
            {
                info.Add(new XElement("ShippingAddress",
                    typeof(IShippingAddress).GetProperties().Select(p => new XAttribute(p.Name, p.GetValue(address) ?? string.Empty))));
            }

            using (var archive = new ZipArchive(File.Create(incaReqFile), ZipArchiveMode.Create))
            {
                // The DUR file must already exist. It is copied in under the old serial's name.
                archive.CreateEntryFromFile(dongleUpgrade.TempDurFile, dongleUpgrade.SerialToUpgrade + ".dur");
                WriteEntry(archive, c_RequestInfoEntry, info);
                if (dongleUpgrade.NewDongle != null)
                {
                    // Unlike CreateLicenseRequest, this request is made after the archive file was
                    // created.
                    WriteEntry(archive, dongleUpgrade.NewDongle + c_RequestExtension, LicenseManager.CreateRequest(dongleUpgrade.NewDongle));
                }
            }
        }

        /// <summary>
        /// Gives null when the archive or its licence log cannot be read, and the error is already
        /// shown.
        /// </summary>
        public string GetLicenseContainerSerial(string incaLicFile, IErrorDisplay errorDisplay)
        {
            return ReadUpdate(incaLicFile, errorDisplay, archive =>
            {
                using (var stream = OpenEntry(archive, c_LicenseLogEntry))
                {
                    return new FileReader().ReadContainerSerial(stream);
                }
            });
        }

        /// <summary>
        /// The licences in the update's licence log, merged as in the licence list. An update
        /// that needs a newer wizard is reported as a failure.
        /// </summary>
        public IList<LicenseVm> GetLicenseLogEntries(string incaLicFile, IErrorDisplay errorDisplay)
        {
            return ReadUpdate<IList<LicenseVm>>(incaLicFile, errorDisplay, archive =>
            {
                var reader = new FileReader();
                List<LicenseEntry> entries;
                using (var stream = OpenEntry(archive, c_LicenseLogEntry))
                {
                    entries = reader.ReadLicenseEntries(stream, out var minWizardVersion);
                    if (minWizardVersion != null && minWizardVersion > GetCurrentVersion())
                    {
                        // Thrown inside ReadUpdate, so it ends on the error display and not at the
                        // caller.
                        throw new InvalidDataException($"The update needs License Wizard {minWizardVersion} or later; this is {GetCurrentVersion()}.");
                    }
                }

                return reader.MergeEntries(entries);
            });
        }

        /// <summary>
        /// The old dongle's licences, serial and expiration after its update (.iup) in the archive.
        /// </summary>
        public IList<DongleLicenseVm> GetOldDongleLogEntries(string incaLicFile, IErrorDisplay errorDisplay, out string serial, out DateTime? dongleExpiration)
        {
            XElement dongle = ReadUpdate(incaLicFile, errorDisplay, archive =>
            {
                // Only the first .iup entry is read. It may sit in any folder of the archive.
                var entry = Tools.DongleUpgradeTools.FindIupEntry(archive) ?? throw new InvalidDataException("The update holds no old dongle update (.iup).");
                using (var stream = entry.Open())
                {
                    // The root is taken before the entry stream closes.
                    return XDocument.Load(stream).Root;
                }
            });
            serial = dongle?.Attribute("Serial")?.Value;
            dongleExpiration = dongle.TryGetDateTimeUtc("ExpirationUtc");
            return dongle?.Elements("License").Select(license => new DongleLicenseVm(new DongleLicense
            {
                ProductName = license.Attribute("ProductName")?.Value,
                MaxVersion = license.Attribute("MaxVersion")?.Value,
                Expiration = license.Attribute("Expiration")?.Value,
                Counters = license.Attribute("Counters")?.Value,
                LicenseID = license.Attribute("LicenseID")?.Value
            })).ToList();
        }

        /// <summary>
        /// Applies every CodeMeter update (RaU) in the archive; throws with the reason on failure.
        /// </summary>
        public void ImportLicensesFromFile(string zipPath)
        {
            using (var archive = ZipFile.OpenRead(zipPath))
            {
                // Matched on the entry's file name, ignoring case, so updates in subfolders count
                // too.
                var updates = archive.Entries.Where(entry => entry.Name.EndsWith(c_UpdateExtension, StringComparison.OrdinalIgnoreCase)).ToList();
                if (updates.Count == 0)
                {
                    // An archive without updates is an error, not a no-op.
                    throw new InvalidDataException("The file holds no license update.");
                }

                // Applied in archive order. A failing update stops the rest, and nothing here
                // undoes those already applied.
                foreach (var update in updates)
                {
                    using (var stream = update.Open())
                    using (var bytes = new MemoryStream())
                    {
                        // Copied to memory because ApplyUpdate takes the whole update as one byte
                        // array.
                        stream.CopyTo(bytes);
                        LicenseManager.ApplyUpdate(bytes.ToArray());
                    }
                }
            }
        }

        private static string PromptForSaveFile(string fileName)
        {
            var dlg = new SaveFileDialog { Filter = c_ZipFilter, FileName = fileName, DefaultExt = ".zip" };
            // ShowDialog gives false or null on cancel, and both give null here.
            return dlg.ShowDialog().GetValueOrDefault() ? dlg.FileName : null;
        }

        /// <summary>
        /// Reads from the update archive; a failure goes to the error display and gives null.
        /// </summary>
        private static T ReadUpdate<T>(string incaLicFile, IErrorDisplay errorDisplay, Func<ZipArchive, T> read) where T : class
        {
            // T must be a class so that null can stand for failure. Every exception is reported by
            // its message only.
            try
            {
                using (var archive = ZipFile.OpenRead(incaLicFile))
                {
                    return read(archive);
                }
            }
            catch (Exception ex)
            {
                errorDisplay.SetError(string.Format(Properties.Resources.ProblemReadingUpdate, ex.Message));
                return null;
            }
        }

        private static Stream OpenEntry(ZipArchive archive, string name)
        {
            // GetEntry matches the full entry path exactly, so the entry must sit at the archive
            // root.
            var entry = archive.GetEntry(name) ?? throw new InvalidDataException($"The file holds no {name}.");
            return entry.Open();
        }

        private static XElement CreateRequestInfo(AdditionalLicenseInfo info)
        {
            // The Remarks attribute takes the Other field. All three attributes are always
            // present, empty when info is null.
            return new XElement("RequestInfo",
                new XAttribute("Name", info?.Name ?? string.Empty),
                new XAttribute("Company", info?.Company ?? string.Empty),
                new XAttribute("Remarks", info?.Other ?? string.Empty));
        }

        private static void WriteEntry(ZipArchive archive, string name, XElement content)
        {
            // XElement.ToString writes no XML declaration, and GetBytes adds no byte order mark.
            WriteEntry(archive, name, System.Text.Encoding.UTF8.GetBytes(content.ToString()));
        }

        private static void WriteEntry(ZipArchive archive, string name, byte[] content)
        {
            using (var stream = archive.CreateEntry(name).Open())
            {
                stream.Write(content, 0, content.Length);
            }
        }
    }
}
