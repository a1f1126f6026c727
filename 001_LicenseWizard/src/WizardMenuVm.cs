/*
 * Shows the main menu page: both wizard buttons are hidden and the content is a menu selector.
 * WaitForUserSelectionAsync returns the action chosen in that selector without further handling.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

using LicenseWizard.Tools;

namespace LicenseWizard
{
    public class WizardMenuVm : LicWizardBaseVm
    {
        readonly WizConMenuVm m_Selector;

        public WizardMenuVm(WizardManager manager, IMainData mainData)
            : base(manager, mainData)
        {
            Header.Text = "Main Menu";
            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;

            m_Selector = new WizConMenuVm(Manager, MainData);
            Content = m_Selector;
        }

        /// <summary>
        /// Completes only when the selector reports a choice.
        /// </summary>
        public async Task<MainActions> WaitForUserSelectionAsync()
        {
            return await m_Selector.WaitForUserSelectionAsync();
        }
    }
}
