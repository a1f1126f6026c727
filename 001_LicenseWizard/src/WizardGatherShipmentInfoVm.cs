/*
 * Wizard page that collects a shipping address and returns it once it validates. Both standard
 * buttons are hidden, and the form's own view drives ContinueCommand. That command validates every
 * field and completes the task awaited by WaitForUserAsync only when no errors remain.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    public class WizardGatherShipmentInfoVm : LicWizardBaseVm
    {
        private readonly TaskCompletionSource<IShippingAddress> m_TaskCompleter;
        private readonly WizConGatherShippingInfoVm m_Content;
        private readonly ICommand m_ContinueCommand;

        public WizardGatherShipmentInfoVm(WizardManager manager, IMainData mainData)
            : base(manager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<IShippingAddress>();

            Header.Text = "Provide Shipping Address";

            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;

            m_ContinueCommand = new RelayCommand(Continue);

            m_Content = new WizConGatherShippingInfoVm();
            Content = m_Content;
        }

        public ICommand ContinueCommand => m_ContinueCommand;

        private void Continue(object param)
        {
            // Validating all fields first means fields the user never touched are checked too and
            // count toward HasErrors. With any error, the task stays pending.
            m_Content.ValidateAll();

            if (m_Content.HasErrors)
            {
                return;
            }

            // The form view model itself is returned as the address, not a copy, so later changes
            // to the form show through the returned value.
            IShippingAddress addr = m_Content;

            m_TaskCompleter.TrySetResult(addr);
        }

        public async Task<IShippingAddress> WaitForUserAsync()
        {
#pragma warning disable IDE0067 // Dispose objects before losing scope
            return await m_TaskCompleter.Task;
#pragma warning restore IDE0067 // Dispose objects before losing scope
        }
    }
}
