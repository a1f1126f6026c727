/*
 * Wizard page that asks the user to pick a license update file. Its Browse button opens a file
 * dialog, and the chosen path completes the task awaited by WaitForFileNameAsync.
 */
using System.Resources;
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardImportLicenseVm : LicWizardBaseVm
    {
        private readonly TaskCompletionSource<string> m_TaskCompleter;

        public WizardImportLicenseVm(WizardManager manager, IMainData mainData)
            : base(manager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<string>();

            Header.Text = "Select License Update File";

            Button1Visibility = Visibility.Collapsed;

            Button2Text = "Browse";
            Button2Visibility = Visibility.Visible;
            Button2Command = new RelayCommand(SelectLicense);

            Content = new WizConSimpleVm
            {
                Text1 = "Please select the DALRIREX License Update File."
            };
        }

        private void SelectLicense(object parameter)
        {
            // The file type filter comes from the resource string importFilterContext.
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = Resources.importFilterContext
            };

            // ShowDialog returns a nullable bool, and both cancel and null count as false. In that
            // case nothing is returned, and the task stays pending so the user can browse again.
            if (!dlg.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            string fileName = dlg.FileName;
            // The first chosen path wins; any later Browse result is ignored by TrySetResult.
            m_TaskCompleter.TrySetResult(fileName);
        }

        public async Task<string> WaitForFileNameAsync()
        {
#pragma warning disable IDE0067 // Dispose objects before losing scope
            return await m_TaskCompleter.Task;
#pragma warning restore IDE0067 // Dispose objects before losing scope
        }
    }
}
