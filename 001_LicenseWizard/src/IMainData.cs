/*
 * Declares the enums and interfaces through which the wizard's main logic is reached. IMainData
 * gathers CodeMeter runtime checks, upgrade state, license request creation and license import
 * behind one contract. IBusyIndicator, IErrorDisplay and IShippingAddress describe what the UI
 * side supplies. Several IMainData methods that read license files take an IErrorDisplay, so
 * callers hand in the place those methods can report problems to through SetError.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LicenseWizard.LicenseLog;
using LicenseWizard.Tools;
using LicenseWizard.WibuLicenses;

namespace LicenseWizard
{
    public enum CertActions
    {
        InstallCerts,
        ShowCerts,
        SkipCerts
    };

    
    /// <summary>
    /// Each value is a distinct bit, so kinds combine. For example, Software | Cloud is 0x05, and
    /// All is 0x07 with every defined bit set.
    /// </summary>
    [Flags]
    public enum LicenseKind
    {
        Software = 0x01,
        Dongle = 0x02,
        Cloud = 0x04,
        All = Software | Dongle | Cloud
    };

    public enum MainActions
    {
        ViewLicenses,
        CreateRequest,
        ImportLicense
    }

    public interface IMainData
    {
        bool IsCodeMeterRuntimeInstalled();
        string GetLocalCodeMeterInstaller();
        bool CanInitiateUpgrade();
        bool IsUpgradeInProgress();
        bool IsDongleUpgradeInProgress();

        WibuLicenseManager LicenseManager { get; }
        IUpgradeTools UpgradeTools { get; }
        IDongleUpgradeTools DongleUpgradeTools { get; }
        DongleUpgradeDetails DongleUpgrade { get; set; }

        IList<string> GetUpgradableDongles();
        string PromptForRequestFile(CmContainer chosenCmContainer);

        CmContainer
            HandleContainerAutoCreation(CmContainer chosenCmContainer,
                AdditionalLicenseInfo moreInfo);

        /// <summary>
        /// Takes the container, the extra info and the request file name, and returns nothing; any
        /// outcome beyond completing normally has to surface through other means.
        /// </summary>
        void CreateLicenseRequest(CmContainer chosenCmContainer,
            AdditionalLicenseInfo moreInfo,
            string incaReqFileName);

        string PromptForDongleUpgradeRequestFile(IErrorDisplay errorDisplay);
        void PackageDongleUpdateRequest(DongleUpgradeDetails dongleUpgrade, string incaReqFile);
        string GetLicenseContainerSerial(string incaLicFile,
            IErrorDisplay errorDisplay);
        IList<LicenseVm> GetLicenseLogEntries(string incaLicFile,
            IErrorDisplay errorDisplay);
        /// <summary>
        /// Besides the list of entries, this hands back the container serial through an out string
        /// and an optional expiration; a null DateTime? means no expiration value was given back.
        /// </summary>
        IList<DongleLicenseVm> GetOldDongleLogEntries(string incaLicFile,
            IErrorDisplay errorDisplay,
            out string serial,
            out DateTime? dongleExpiration);
        void ImportLicensesFromFile(string zipPath);
    }

    public interface IBusyIndicator
    {
        /// <summary>
        /// Settable as well as readable, so either side can switch the busy state.
        /// </summary>
        bool IsBusy { get; set; }
        /// <summary>
        /// Carries BusyChangedEventArgs, so listeners learn of IsBusy changes without polling the
        /// property.
        /// </summary>
        event EventHandler<BusyChangedEventArgs> IsBusyChanged;
    }

    public enum QuantityType
    {
        Total,
        Used,
        Free
    }

    public interface IErrorDisplay
    {
        void SetError(string errorMessage);
    }

    public interface IShippingAddress
    {
        string Name { get; set; }
        string Company { get; set; }
        string Country { get; set; }
        string Address1 { get; set; }
        string Address2 { get; set; }
        string Address3 { get; set; }
        string PostalCode { get; set; }
        string City { get; set; }
        string Province { get; set; }
        bool ResidentialAddress { get; set; }
        string PhoneCountry { get; set; }
        string PhoneNumber { get; set; }
        string PhoneExtension { get; set; }
    }
}
