/*
 * Backs the page that asks the user to insert the old dongle and then applies an update file to
 * it. The constructor extracts that update file from the given license file into a temporary file
 * and scans for old dongles. The upgrade command is enabled only when no error is shown and
 * exactly one old dongle with the expected serial is present. Applying the file deletes the
 * temporary file whether or not it succeeds, and success completes the task awaited by
 * WaitForUserAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    public class WizardApplyOldDongleUpdate : LicWizardBaseVm
    {
        readonly TaskCompletionSource<bool> m_TaskCompleter;
        readonly string m_IncaLicFile;
        readonly string m_OldDongleSerial;
        readonly DateTime? m_OldDongleExpiration;
        string m_TempIupFile;
        readonly ICommand m_RescanCommand;
        readonly ICommand m_UpgradeOldDongleCommand;
        private bool m_HaveOldDongle;

        public WizardApplyOldDongleUpdate(WizardManager wizardManager, IMainData mainData, string incaLicFile, string oldDongleSerial, DateTime? oldDongleExpiration)
            : base(wizardManager, mainData)
        {
            if (string.IsNullOrEmpty(incaLicFile))
            {
                throw new ArgumentNullException(nameof(incaLicFile));
            }

            if (string.IsNullOrEmpty(oldDongleSerial))
            {
                throw new ArgumentNullException(nameof(oldDongleSerial));
            }

            m_TaskCompleter = new TaskCompletionSource<bool>();
            Header.Text = "Insert Old Dongle";
            m_IncaLicFile = incaLicFile;
            m_OldDongleSerial = oldDongleSerial;
            m_OldDongleExpiration = oldDongleExpiration;
            // Extraction runs before the first Rescan. If it fails, the error it sets keeps the
            // upgrade command disabled until a later rescan extracts the file successfully.
            TryExtractIupFile();
            m_RescanCommand = new RelayCommand(Rescan, null);
            m_UpgradeOldDongleCommand = new RelayCommand(UpgradeOldDongle, CanUpgradeOldDongle);
            Rescan(null);
        }

        public ICommand RescanCommand => m_RescanCommand;

        public ICommand UpgradeOldDongleCommand => m_UpgradeOldDongleCommand;

        public string OldDongleSerial => m_OldDongleSerial;

        public Visibility NotFoundVisibility => m_HaveOldDongle ? Visibility.Collapsed : Visibility.Visible;

        public Visibility FoundVisibility => m_HaveOldDongle ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Returns early when a temporary file is already held, so repeated rescans extract only
        /// once. The path is stored only when extraction succeeds, and success also clears any
        /// error that is shown.
        /// </summary>
        void TryExtractIupFile()
        {
            if (!string.IsNullOrEmpty(m_TempIupFile))
            {
                return;
            }

            var dpy = (IErrorDisplay)this;
            var tempIupFile = System.IO.Path.GetTempFileName();

            if (MainData.DongleUpgradeTools.ExtractIupFile(m_IncaLicFile, tempIupFile))
            {
                m_TempIupFile = tempIupFile;
                dpy.SetError(null);
                return;
            }

            dpy.SetError("There was a problem creating a temporary file that is needed in the upgrade process. The upgrade cannot continue. The old dongle has not changed yet.");
        }

        void Rescan(object obj)
        {
            var olds = MainData.DongleUpgradeTools.GetOldDongleSerials();
            // Counts as found only when exactly one old dongle is present and its serial matches;
            // two attached dongles, or none, count as not found.
            m_HaveOldDongle = olds != null && olds.Count == 1 && string.Equals(olds[0], m_OldDongleSerial);
            // Retries extraction, which also creates a new file after a failed upgrade cleared the
            // old one. A successful retry clears the previous error and so enables the upgrade
            // command again.
            TryExtractIupFile();
            OnPropertyChanged(nameof(NotFoundVisibility));
            OnPropertyChanged(nameof(FoundVisibility));
            // Makes WPF query CanUpgradeOldDongle again, so the button follows the new scan
            // result.
            CommandManager.InvalidateRequerySuggested();
        }

        bool CanUpgradeOldDongle(object arg)
        {
            return !Error.HasError && m_HaveOldDongle;
        }

        /// <summary>
        /// Deletion errors are swallowed so that cleanup cannot replace the result of applying the
        /// update.
        /// </summary>
        static void SafeDelete(string file)
        {
            try
            {
                System.IO.File.Delete(file);
            }

            catch (Exception)
            {
                // We tried this -> who cares?
            }
        }

        void UpgradeOldDongle(object obj)
        {
            var dpy = (IErrorDisplay)this;

            // On failure the temporary file is deleted and the field is cleared, so the next
            // rescan must extract a new copy before another attempt is possible.
            if (!MainData.DongleUpgradeTools.ApplyIupFile(m_TempIupFile, out var error))
            {
                dpy.SetError("Could not apply dongle update: " + error);
                SafeDelete(m_TempIupFile);
                m_TempIupFile = null;
                return;
            }

            SafeDelete(m_TempIupFile);
            m_TempIupFile = null;
            dpy.SetError(null);
            // TrySetResult does nothing if the task has already been completed.
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
            await m_TaskCompleter.Task;
        }
    }
}
