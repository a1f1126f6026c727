/*
 * Shows the final page, which tells the user to send the saved request file to the support address
 * and offers only a Close button. The class derives from the plain WizardBaseVm and takes no main
 * data. Pressing Close completes the task awaited by WaitForUserAsync.
 */
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardSendFileVm : WizardBaseVm
    {
        readonly TaskCompletionSource<bool> m_TaskCompleter;

        public WizardSendFileVm(WizardManager manager)
            : base(manager)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();
            Header.Text = "Almost Done";
            Button1Visibility = Visibility.Collapsed;
            Button2Text = "Close";
            Button2Visibility = Visibility.Visible;
            Button2Command = new RelayCommand(x => Close(), null);
            Content = new WizConSimpleVm()
            {
                Text1 = "Please send the saved DALRIREX License Request File to",
                LinkText1 = "support@vendor.example",
                LinkUrl1 = "mailto:support@vendor.example"
            };
        }

        void Close()
        {
            // TrySetResult ignores repeated presses once the task has completed.
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
            await m_TaskCompleter.Task;
        }
    }
}
