/*
 * Lets the user pick a dongle upgrade request file and hands its path to whoever awaits
 * WaitForUserAsync. Both wizard buttons are hidden, so a file can be chosen only through
 * SelectFileCommand.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    public class WizardPromptDongleRequestFile : LicWizardBaseVm
    {
        readonly TaskCompletionSource<string> m_TaskCompleter;
        readonly ICommand m_SelectFileCommand;

        public WizardPromptDongleRequestFile(WizardManager wizardManager, IMainData mainData)
            : base(wizardManager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<string>();
            Header.Text = "Choose Request File";
            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;
            Content = new WizConSimpleVm();
            m_SelectFileCommand = new RelayCommand(SelectFile, null);
        }

        public ICommand SelectFileCommand => m_SelectFileCommand;

        void SelectFile(object obj)
        {
            try
            {
                var file = MainData.PromptForDongleUpgradeRequestFile(this);

                // An empty result, such as a cancelled dialog, leaves the task pending, so the
                // user can pick again.
                if (string.IsNullOrEmpty(file))
                {
                    return;
                }

                // Only the first chosen file completes the task; TrySetResult ignores any later
                // selection.
                m_TaskCompleter.TrySetResult(file);
            }

            catch (Exception ex)
            {
                ((IErrorDisplay)this).SetError(ex.Message);
            }
        }

        public async Task<string> WaitForUserAsync()
        {
            return await m_TaskCompleter.Task;
        }
    }
}
