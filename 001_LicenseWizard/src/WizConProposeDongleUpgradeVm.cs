using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LicenseWizard
{
    /// <summary>
    /// Offers the upgrade of the attached old dongles: Upgrade completes with true, Not Now with
    /// false.
    /// </summary>
    public class WizConProposeDongleUpgradeVm : ViewModelBase
    {
        private readonly TaskCompletionSource<bool> m_TaskCompleter;

        public WizConProposeDongleUpgradeVm(WizardManager manager, IMainData mainData, IList<string> oldSerials)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();
            OldSerials = oldSerials;
            UpgradeCommand = new RelayCommand(x => m_TaskCompleter.TrySetResult(true));
            NotNowCommand = new RelayCommand(x => m_TaskCompleter.TrySetResult(false));
        }

        public IList<string> OldSerials { get; }

        public ICommand UpgradeCommand { get; }

        public ICommand NotNowCommand { get; }

        public async Task<bool> WaitForUserAsync()
        {
            return await m_TaskCompleter.Task;
        }
    }
}
