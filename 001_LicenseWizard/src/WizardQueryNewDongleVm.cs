using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    /// <summary>
    /// Yes or no question about a new dongle, with no cancel command.
    /// </summary>
    public class WizardQueryNewDongleVm : LicWizardBaseVm
    {
        readonly TaskCompletionSource<bool> m_TaskCompleter;

        public WizardQueryNewDongleVm(WizardManager manager, IMainData mainData)
            : base(manager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();
            Header.Text = "Do You Have a New Dongle?";
            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;
            ICommand yesCommand = new RelayCommand(GotoShipmentDetails, null);
            ICommand noCommand = new RelayCommand(SkipShipmentDetails, null);
            Content = new WizConYesNoCancelVm(yesCommand, noCommand, null);
        }

        /// <summary>
        /// "Yes" completes with false and "No" with true, so callers must read the result as
        /// whether to skip shipment details.
        /// </summary>
        protected void GotoShipmentDetails(object param)
        {
            m_TaskCompleter.TrySetResult(false);
        }

        protected void SkipShipmentDetails(object param)
        {
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task<bool> WaitForUserAsync()
        {
            return await m_TaskCompleter.Task;
        }
    }
}
