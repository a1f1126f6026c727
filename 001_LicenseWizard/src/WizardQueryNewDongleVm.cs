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
            ICommand yesCommand = new RelayCommand(SkipShipmentDetails, null);
            ICommand noCommand = new RelayCommand(GotoShipmentDetails, null);
            Content = new WizConYesNoCancelVm(yesCommand, noCommand, null);
        }

        /// <summary>
        /// "Yes" (a new dongle is at hand) completes with true and skips the shipment details;
        /// "No" completes with false, so the shipping address is gathered.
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
