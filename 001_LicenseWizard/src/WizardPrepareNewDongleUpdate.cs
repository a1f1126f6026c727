/*
 * Backs the page that asks the user to insert the new dongle. The expected serial is read once
 * from the license file, and each rescan compares it with the dongles attached to this computer.
 * The upgrade command is enabled only when a match is found and no error is shown. Pressing it
 * only completes the task awaited by WaitForUserAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    public class WizardPrepareNewDongleUpdate : LicWizardBaseVm
    {
        readonly TaskCompletionSource<bool> m_TaskCompletionSource;
        private bool m_HaveNewDongle;
        readonly string m_NewDongleSerial;
        readonly ICommand m_RescanCommand;
        readonly ICommand m_UpgradeNewDongleCommand;

        public WizardPrepareNewDongleUpdate(WizardManager wizardManager, IMainData mainData, string incaLicFile)
            : base(wizardManager, mainData)
        {
            if (string.IsNullOrEmpty(incaLicFile))
            {
                throw new ArgumentNullException(nameof(incaLicFile));
            }

            m_TaskCompletionSource = new TaskCompletionSource<bool>();
            Header.Text = "Insert New Dongle";
            // The serial is read once; rescans never read the license file again.
            m_NewDongleSerial = MainData.GetLicenseContainerSerial(incaLicFile, this);
            m_RescanCommand = new RelayCommand(Rescan, null);
            m_UpgradeNewDongleCommand = new RelayCommand(UpgradeNewDongle, CanUpgradeNewDongle);
            Rescan(null);
        }

        public ICommand RescanCommand => m_RescanCommand;

        public ICommand UpgradeNewDongleCommand => m_UpgradeNewDongleCommand;

        public string NewDongleSerial => m_NewDongleSerial;

        public Visibility NotFoundVisibility => m_HaveNewDongle ? Visibility.Collapsed : Visibility.Visible;

        public Visibility FoundVisibility => m_HaveNewDongle ? Visibility.Visible : Visibility.Collapsed;

        void Rescan(object obj)
        {
            var mgr = MainData.LicenseManager;
            var dongles = MainData.DongleUpgradeTools.GetLocalCmDongles(mgr);
            // Dongles are matched by the text "mask-serial": a dongle with Mask 3 and Serial
            // 1234567 matches only the expected value "3-1234567". A null expected serial matches
            // nothing.
            m_HaveNewDongle = dongles.Any(d => string.Equals(m_NewDongleSerial, $"{d.Mask}-{d.Serial}"));
            OnPropertyChanged(nameof(NotFoundVisibility));
            OnPropertyChanged(nameof(FoundVisibility));
            // Querying again makes the upgrade button follow the scan result.
            CommandManager.InvalidateRequerySuggested();
        }

        bool CanUpgradeNewDongle(object arg)
        {
            return !Error.HasError && m_HaveNewDongle;
        }

        void UpgradeNewDongle(object obj)
        {
            m_TaskCompletionSource.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
            await m_TaskCompletionSource.Task;
        }
    }
}
