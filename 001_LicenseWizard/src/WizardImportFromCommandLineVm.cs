/*
 * Wizard page for updating licenses from a file name given up front rather than picked in a
 * dialog. It keeps the name and exposes it both whole and as the bare file name for display. It
 * then waits until InspectLicenseCommand runs, which completes the task awaited by
 * WaitForUserAsync. The standard buttons are not configured here.
 */
using System.IO;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace LicenseWizard
{
    public class WizardImportFromCommandLineVm : LicWizardBaseVm
    {
        private readonly TaskCompletionSource<bool> m_TaskCompleter;
        private readonly string m_FileName;
        private readonly ICommand m_InspectCommand;

        public WizardImportFromCommandLineVm(WizardManager wizardManager, IMainData mainData,
                                             string fileToImport)
            : base(wizardManager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();

            Header.Text = "Update Licenses from File";

            // A null name becomes empty, so FullPath and FileNameOnly return empty strings instead
            // of null.
            if (fileToImport == null)
            {
                fileToImport = string.Empty;
            }

            m_FileName = fileToImport;

            m_InspectCommand = new RelayCommand(MoveToInspectLicense);
        }

        public string FileNameOnly => Path.GetFileName(m_FileName);

        public string FullPath => m_FileName;

        public ICommand InspectLicenseCommand => m_InspectCommand;

        private void MoveToInspectLicense(object obj)
        {
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
            _ = await m_TaskCompleter.Task;
        }
    }
}
