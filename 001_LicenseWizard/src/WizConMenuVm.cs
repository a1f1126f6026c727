using System.Threading.Tasks;
using System.Windows.Input;

namespace LicenseWizard
{
    /// <summary>
    /// The main menu: the first action chosen completes the wait.
    /// </summary>
    public class WizConMenuVm : ViewModelBase
    {
        private readonly TaskCompletionSource<MainActions> m_TaskCompleter;

        public WizConMenuVm(WizardManager manager, IMainData mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<MainActions>();
            // TrySetResult keeps the first choice, so later clicks change nothing.
            ViewLicensesCommand = new RelayCommand(x => m_TaskCompleter.TrySetResult(MainActions.ViewLicenses));
            CreateRequestCommand = new RelayCommand(x => m_TaskCompleter.TrySetResult(MainActions.CreateRequest));
            ImportLicenseCommand = new RelayCommand(x => m_TaskCompleter.TrySetResult(MainActions.ImportLicense));
        }

        public ICommand ViewLicensesCommand { get; }

        public ICommand CreateRequestCommand { get; }

        public ICommand ImportLicenseCommand { get; }

        public async Task<MainActions> WaitForUserSelectionAsync()
        {
            // Every caller gets that same first choice, and the task is never reset, so one
            // instance serves one selection.
            return await m_TaskCompleter.Task;
        }
    }
}
