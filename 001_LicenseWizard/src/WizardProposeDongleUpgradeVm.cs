/*
 * Shows the page that asks whether to upgrade an old dongle. Both wizard buttons are hidden and
 * the list of old serials is passed to the inner content view model. WaitForUserAsync returns that
 * view model's answer unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardProposeDongleUpgradeVm : LicWizardBaseVm
    {
        readonly WizConProposeDongleUpgradeVm m_DongleUpgrade;

        public WizardProposeDongleUpgradeVm(WizardManager wizardManager, IMainData mainData, IList<string> oldSerials)
            : base(wizardManager, mainData)
        {
            Header.Text = "Upgrade Old Dongle?";
            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;
            m_DongleUpgrade = new WizConProposeDongleUpgradeVm(wizardManager, mainData, oldSerials);
            Content = m_DongleUpgrade;
        }

        public async Task<bool> WaitForUserAsync()
        {
            return await m_DongleUpgrade.WaitForUserAsync();
        }
    }
}
