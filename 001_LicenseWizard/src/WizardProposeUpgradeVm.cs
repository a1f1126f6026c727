/*
 * Shows the page that asks whether to upgrade old licenses. Both wizard buttons are hidden and the
 * question and answer come from the inner content view model. WaitForUserAsync returns its boolean
 * answer unchanged.
 */
using System;
using System.Windows;
using System.Threading.Tasks;

namespace LicenseWizard
{
    public class WizardProposeUpgradeVm : LicWizardBaseVm
    {
        readonly WizConProposeUpgradeVm m_UpgradeProposal;

        public WizardProposeUpgradeVm(WizardManager wizardManager, IMainData mainData)
            : base(wizardManager, mainData)
        {
            Header.Text = "Upgrade Old Licenses?";
            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;
            m_UpgradeProposal = new WizConProposeUpgradeVm(wizardManager, mainData);
            Content = m_UpgradeProposal;
        }

        public async Task<bool> WaitForUserAsync()
        {
            return await m_UpgradeProposal.WaitForUserAsync();
        }
    }
}
