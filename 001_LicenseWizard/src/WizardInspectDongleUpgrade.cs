/*
 * Wizard page that shows the licenses left on the old dongle after an update, as read by a
 * function the caller supplies, and then returns that dongle's serial and expiration. The licenses
 * are loaded lazily on the first read of Licenses, and that same load stores the serial and
 * expiration. InspectNewLicensesCommand is enabled only while no error is shown. Running it
 * completes the task awaited by GetOldDonglePreviewAsync with the stored pair.
 */
using LicenseWizard.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    public class WizardInspectDongleUpgrade : LicWizardBaseVm
    {
        private readonly TaskCompletionSource<Tuple<string, DateTime?>> m_TaskCompleter;
        private readonly Lazy<ObservableCollection<DongleLicenseVm>> m_LazyLicenses;

        private readonly Func<IErrorDisplay, Tuple<IList<DongleLicenseVm>, string, DateTime?>> m_CollectLicensesFunc;
        private readonly string m_FullFileName;

        private string m_OldDongleSerial;
        private DateTime? m_OldDongleExpiration;

        private readonly ICommand m_InspectNewLicensesCommand;

        public WizardInspectDongleUpgrade(WizardManager wizardManager, IMainData mainData, string fileName,
                                          Func<IErrorDisplay, Tuple<IList<DongleLicenseVm>, string, DateTime?>> collectLicensesFunc)
        : base(wizardManager, mainData)
        {
            // Both inputs are required, and an empty file name is rejected the same way as null.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (collectLicensesFunc == null)
            {
                throw new ArgumentNullException(nameof(collectLicensesFunc));
            }

            m_TaskCompleter = new TaskCompletionSource<Tuple<string, DateTime?>>();
            m_CollectLicensesFunc = collectLicensesFunc;

            if (!Path.IsPathRooted(fileName))
            {
                fileName = Path.Combine(Directory.GetCurrentDirectory(), fileName);
            }

            m_FullFileName = fileName;

            Header.Text = "Old Dongle After Update";

            // Lazy runs CollectOldLicenses once and caches the outcome, a null list included, so
            // this page does not retry a failed read.
            m_LazyLicenses = new Lazy<ObservableCollection<DongleLicenseVm>>(CollectOldLicenses);
            m_InspectNewLicensesCommand = new RelayCommand(InspectNewLicenses, CanInspectNewLicenses);
        }

        public string FullPath => m_FullFileName;

        public string FileNameOnly => Path.GetFileName(m_FullFileName);

        public ICommand InspectNewLicensesCommand => m_InspectNewLicensesCommand;

        public IList<DongleLicenseVm> Licenses => m_LazyLicenses.Value;

        /// <summary>
        /// The function receives this page as its IErrorDisplay, so it can report problems here. A
        /// null list means the read failed, and serial and expiration are then left null.
        /// </summary>
        private ObservableCollection<DongleLicenseVm> CollectOldLicenses()
        {
            (IList<DongleLicenseVm> licenses,
             string serial,
             DateTime? expiration) = m_CollectLicensesFunc(this);

            if (licenses == null)
            {
                return null;
            }

            m_OldDongleSerial = serial;
            m_OldDongleExpiration = expiration;
            return new ObservableCollection<DongleLicenseVm>(licenses);
        }

        /// <summary>
        /// Returns whatever the load stored. If Licenses has not been read yet, or the read failed,
        /// both parts are null.
        /// </summary>
        private void InspectNewLicenses(object obj)
        {
            var result = Tuple.Create(m_OldDongleSerial, m_OldDongleExpiration);
            m_TaskCompleter.TrySetResult(result);
        }

        public async Task<Tuple<string, DateTime?>> GetOldDonglePreviewAsync()
        {
            return await m_TaskCompleter.Task;
        }

        /// <summary>
        /// Reading Licenses first runs the lazy load, so the error check comes after any error the
        /// load reports to this page.
        /// </summary>
        private bool CanInspectNewLicenses(object arg)
        {
            _ = Licenses;

            return !Error.HasError;
        }
    }
}
