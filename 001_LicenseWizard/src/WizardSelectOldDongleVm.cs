/*
 * Lists the licenses held in one old dongle at a time and lets the user step through the old
 * dongle serials, refresh the list or continue. A refresh edits the passed-in serial list in
 * place, and the selected index wraps around when stepping past the end. Continuing creates a
 * temporary intermediate file. It then completes WaitForUserAsync with the chosen serial, the
 * first license id and that file's path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LicenseWizard.Tools;
using System.Windows;

namespace LicenseWizard
{
    public class WizardSelectOldDongleVm : LicWizardBaseVm
    {
        readonly TaskCompletionSource<DongleUpgradeDetails> m_TaskCompleter;
        /// <summary>
        /// The caller's list is used as is, not copied: RefreshList clears and refills this same
        /// instance.
        /// </summary>
        readonly IList<string> m_OldSerials;
        int m_SelectedIndex;
        readonly ObservableCollection<DongleLicenseVm> m_LicenseInSelectedDongle;
        readonly ICommand m_ContinueCommand;
        readonly ICommand m_OtherDongleCommand;
        readonly ICommand m_RefreshListCommand;

        public WizardSelectOldDongleVm(WizardManager manager, IMainData mainData, IList<string> oldSerials)
            : base(manager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<DongleUpgradeDetails>();
            Header.Text = "Licenses in Old Dongle";
            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;
            m_ContinueCommand = new RelayCommand(Continue, CanContinue);
            m_OtherDongleCommand = new RelayCommand(SelectNextDongle, null);
            m_RefreshListCommand = new RelayCommand(RefreshList, null);
            m_OldSerials = oldSerials;
            m_LicenseInSelectedDongle = new ObservableCollection<DongleLicenseVm>();
            SetSelection(0);
            Content = new WizConSimpleVm();
        }

        public IList<DongleLicenseVm> LicensesInDongle => m_LicenseInSelectedDongle;

        /// <summary>
        /// Empty when fewer than two dongles exist; with three dongles and the second selected, it
        /// reads " 2 of 3".
        /// </summary>
        public string IndexText
        {
            get
            {
                if (m_OldSerials == null || m_OldSerials.Count < 2)
                {
                    return string.Empty;
                }

                return string.Format(" {0} of {1}", m_SelectedIndex + 1, m_OldSerials.Count);
            }
        }

        void SetSelection(int index)
        {
            // With no serials, the license list is emptied and the selected index is left
            // unchanged.
            if (m_OldSerials == null || m_OldSerials.Count < 1)
            {
                m_LicenseInSelectedDongle.Clear();
                OnPropertyChanged(nameof(LicensesInDongle));
                OnPropertyChanged(nameof(IndexText));
                CommandManager.InvalidateRequerySuggested();
                return;
            }

            // Wraps any index into range: with three serials, 3 becomes 0; -1 stays -1 after the
            // remainder and becomes 2 once the count is added.
            index %= m_OldSerials.Count;

            if (index < 0)
            {
                index += m_OldSerials.Count;
            }

            m_SelectedIndex = index;

            var selectedSerial = m_OldSerials[index];
            // The licenses are read from the dongle tools on every selection, so stepping back to
            // a dongle reads it again.
            var licsInSelectedDongle = MainData.DongleUpgradeTools.GetLicensesInDongle(selectedSerial);

            m_LicenseInSelectedDongle.Clear();

            foreach (var lic in licsInSelectedDongle)
            {
                m_LicenseInSelectedDongle.Add(new DongleLicenseVm(lic));
            }

            OnPropertyChanged(nameof(IndexText));
            CommandManager.InvalidateRequerySuggested();
        }

        public ICommand ContinueCommand => m_ContinueCommand;

        public ICommand OtherDongleCommand => m_OtherDongleCommand;

        public ICommand RefreshListCommand => m_RefreshListCommand;

        public Visibility OtherDongleVisibility
        {
            get { return m_OldSerials.Count > 1 ? Visibility.Visible : Visibility.Collapsed; }
        }

        void Continue(object param)
        {
            // The id of the first listed license, or null when the selected dongle shows no
            // licenses.
            var licId = m_LicenseInSelectedDongle.FirstOrDefault()?.LicenseId;

            // The temp file exists before CreateDurFile runs and is deleted if it fails.
            var durFile = System.IO.Path.GetTempFileName();

            if (!MainData.DongleUpgradeTools.CreateDurFile(durFile, out var error))
            {
                System.IO.File.Delete(durFile);
                ((IErrorDisplay)this).SetError("Could not create an intermediate file that is required for the dongle upgrade: " + error);
                return;
            }

            // The temporary file goes to the caller in the result and is not deleted here.
            var cfg = new DongleUpgradeDetails()
            {
                SerialToUpgrade = m_OldSerials[m_SelectedIndex],
                ExistingLicenseId = licId,
                TempDurFile = durFile
            };

            m_TaskCompleter.TrySetResult(cfg);
        }

        bool CanContinue(object param)
        {
            // Continuing is allowed only when exactly one old dongle is listed; with several, the
            // command stays disabled.
            return m_OldSerials.Count == 1;
        }

        protected void SelectNextDongle(object obj)
        {
            SetSelection(m_SelectedIndex + 1);
        }

        protected void RefreshList(object obj)
        {
            // Refills the list from the dongles that are currently upgradable.
            var olds = MainData.GetUpgradableDongles();
            m_OldSerials.Clear();

            foreach (var old in olds)
            {
                m_OldSerials.Add(old);
            }

            if (m_OldSerials.Count == 0)
            {
                // -1 marks an empty list; SetSelection then only clears the license list.
                m_SelectedIndex = -1;
            }

            else
            {
                // The index is kept while it is still in range; otherwise it restarts at 0.
                if (m_SelectedIndex >= m_OldSerials.Count)
                {
                    m_SelectedIndex = 0;
                }
            }

            // A null name signals that all properties changed, including OtherDongleVisibility.
            OnPropertyChanged(null);
            CommandManager.InvalidateRequerySuggested();
            SetSelection(m_SelectedIndex);
        }

        public async Task<DongleUpgradeDetails> WaitForUserAsync()
        {
            return await m_TaskCompleter.Task;
        }
    }
}
