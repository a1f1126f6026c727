/*
 * Shared base for pages that preview the licenses in a file, plus a derived page for a plain
 * import. The base turns the file name into an absolute path. On the first read of Licenses it
 * asks MainData for the file's license entries, passing itself to receive errors, and caches them
 * sorted by name. The derived page adds ImportLicenseCommand, enabled only while no error is
 * shown, which completes the task awaited by WaitForUserAsync.
 */
using LicenseWizard.LicenseLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    public class WizardInspectLicensesToImportBase : LicWizardBaseVm
    {
        private readonly Lazy<ObservableCollection<LicenseVm>> m_LazyLicenses;

        private readonly string m_FullFileName;

        protected WizardInspectLicensesToImportBase(WizardManager wizardManager, IMainData mainData, string fileName)
            : base(wizardManager, mainData)
        {
            // Empty names are refused. Relative names are resolved against the working directory
            // at construction, so FullPath is absolute.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (!Path.IsPathRooted(fileName))
            {
                fileName = Path.Combine(Directory.GetCurrentDirectory(), fileName);
            }

            m_FullFileName = fileName;

            Header.Text = "Licenses to Import";

            // Loading waits until Licenses is first read and is then cached, a null result from a
            // failed read included.
            m_LazyLicenses = new Lazy<ObservableCollection<LicenseVm>>(CollectLicenses);
        }

        public string FullPath => m_FullFileName;

        public string FileNameOnly => Path.GetFileName(m_FullFileName);

        public IList<LicenseVm> Licenses => m_LazyLicenses.Value;

        private ObservableCollection<LicenseVm> CollectLicenses()
        {
            // The entries come from MainData with this page as the error display. A null result is
            // passed on, so readers of Licenses see null on failure.
            IList<LicenseVm> licenses = MainData.GetLicenseLogEntries(m_FullFileName, this);

            if (licenses == null)
            {
                return null;
            }

            // try to do a first sort to have same ordering as for the "installed lines" group
            // do some advance sorting at the UI level if needed
            IEnumerable<LicenseVm> sortedLicenses = licenses.OrderBy(lic => lic.Name.ToLowerInvariant());

            // OrderBy is stable, so names that differ only in case, such as "Beta" and "beta",
            // keep their incoming order, and "alpha" sorts before "Beta".
            return new ObservableCollection<LicenseVm>(sortedLicenses);
        }

    }


    /// <summary>
    /// Header text, path handling and loading come from the base; this class adds only the import
    /// step.
    /// </summary>
    public class WizardInspectLicensesToImport : WizardInspectLicensesToImportBase
    {
        private readonly TaskCompletionSource<bool> m_TaskCompleter;
        private readonly ICommand m_ImportLicensesCommand;

        public WizardInspectLicensesToImport(WizardManager wizardManager, IMainData mainData, string fileName)
            : base(wizardManager, mainData, fileName)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();

            m_ImportLicensesCommand = new RelayCommand(ImportLicenses, CanImportLicenses);
        }

        public ICommand ImportLicenseCommand => m_ImportLicensesCommand;

        protected void ImportLicenses(object parameter)
        {
            m_TaskCompleter.TrySetResult(true);
        }

        /// <summary>
        /// Touching Licenses first triggers the lazy load, so the error check sees the result of
        /// reading the file.
        /// </summary>
        protected bool CanImportLicenses(object parameter)
        {
            _ = Licenses;

            return !Error.HasError;
        }

        public async Task WaitForUserAsync()
        {
            _ = await m_TaskCompleter.Task;
        }
    }
}
