/*
 * Wizard page that lists the certificates a CertificateChecker reports as missing, then waits for
 * the user to go on. Only the second button is set up. Pressing it completes a
 * TaskCompletionSource with true, which resumes whoever awaits WaitForUserSelectionAsync. Later
 * presses have no effect because TrySetResult takes effect only once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardCertificateDownloadsVm : LicWizardBaseVm
    {
        private readonly TaskCompletionSource<bool> m_TaskCompleter;
        private IList<CertData> m_Items = new List<CertData>();

        public WizardCertificateDownloadsVm(WizardManager wizardManager, IMainData mainData, CertificateChecker cert)
            : base(wizardManager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();

            Header.Text = "Missing certificates";

            Button1Visibility = Visibility.Collapsed;
            Button2Command = new RelayCommand(x => Next());

            // The list is taken from cert.Missing once, at construction; this page never asks the
            // checker again.
            Items = cert.Missing;
        }

        public IList<CertData> Items
        {
            get { return m_Items; }
            set { SetProperty(ref m_Items, value); }
        }

        private void Next()
        {
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task<bool> WaitForUserSelectionAsync()
        {
#pragma warning disable IDE0067 // Dispose objects before losing scope
            return await m_TaskCompleter.Task;
#pragma warning restore IDE0067 // Dispose objects before losing scope
        }
    }
}
