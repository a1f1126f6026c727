/*
 * Closing page after a successful license update. It shows a short success text and a Close
 * button, and Close completes a TaskCompletionSource so that WaitForUserAsync returns.
 */
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardImportFinishedVm : WizardBaseVm
    {
        private readonly TaskCompletionSource<bool> m_TaskCompleter;

        public WizardImportFinishedVm(WizardManager manager)
            : base(manager)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();

            Header.Text = "License Update Succeeded";

            Button1Visibility = Visibility.Collapsed;

            Button2Text = "Close";
            Button2Visibility = Visibility.Visible;
            Button2Command = new RelayCommand(x => Close());

            Content = new WizConSimpleVm
            {
                Text1 = "License Update has succeeded.  You can now start using the license"
            };
        }

        private void Close()
        {
            // Only the first press counts; TrySetResult ignores later ones.
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
            _ = await m_TaskCompleter.Task;
        }
    }
}
