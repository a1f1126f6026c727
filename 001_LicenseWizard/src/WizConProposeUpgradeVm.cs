using System.Threading.Tasks;
using System.Windows.Input;

namespace LicenseWizard
{
    /// <summary>
    /// Offers the upgrade of the old licences: Upgrade completes with true, Not Now with false.
    /// </summary>
    public class WizConProposeUpgradeVm : ViewModelBase
    {
        private readonly TaskCompletionSource<bool> m_TaskCompleter;

        public WizConProposeUpgradeVm(WizardManager manager, IMainData mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();
            UpgradeCommand = new RelayCommand(x => m_TaskCompleter.TrySetResult(true));
            NotNowCommand = new RelayCommand(x => m_TaskCompleter.TrySetResult(false));
        }

        public ICommand UpgradeCommand { get; }

        public ICommand NotNowCommand { get; }

        public async Task<bool> WaitForUserAsync()
        {
            return await m_TaskCompleter.Task;
        }
    }
}
