/*
 * Wizard page for missing certificates that hides both of its own buttons and hands the whole
 * interaction to a WizConCertsVm shown as its content. WaitForUserSelectionAsync just forwards to
 * that selector, so the selector decides the CertActions result and when it arrives.
 */
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardCertificatesVm : LicWizardBaseVm
    {
        private readonly WizConCertsVm m_Selector;

        public WizardCertificatesVm(WizardManager wizardManager, IMainData mainData, CertificateChecker cert)
            : base(wizardManager, mainData)
        {
            Header.Text = "Missing certificates";

            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;

            m_Selector = new WizConCertsVm(Manager, cert);
            Content = m_Selector;
        }

        public async Task<CertActions> WaitForUserSelectionAsync()
        {
            return await m_Selector.WaitForUserSelectionAsync();
        }
    }
}
