/*
 * Wizard page that collects a name, a company and free text for a request, and returns them as an
 * AdditionalLicenseInfo through a TaskCompletionSource. An optional earlier answer pre-fills the
 * form. The Next button stays disabled until name and company are set, and pressing it completes
 * the task awaited by WaitForUserAsync.
 */
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardGatherInfoVm : LicWizardBaseVm
    {
        private readonly TaskCompletionSource<AdditionalLicenseInfo> m_TaskCompleter;
        private readonly WizConGatherInfoVm m_Content;

        public WizardGatherInfoVm(WizardManager manager, IMainData mainData, AdditionalLicenseInfo initInfo = null)
            : base(manager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<AdditionalLicenseInfo>();

            Header.Text = "Describe Request";

            Button1Visibility = Visibility.Collapsed;

            Button2Text = "Next";
            Button2Visibility = Visibility.Visible;
            Button2Command = new RelayCommand(x => Next(), CanExecuteNext);

            m_Content = new WizConGatherInfoVm();

            // Only Name and Company are pre-filled from an earlier answer; Other starts empty
            // every time.
            if (initInfo != null)
            {
                m_Content.Name = initInfo.Name;
                m_Content.Company = initInfo.Company;
            }

            Content = m_Content;
        }

        /// <summary>
        /// Other is optional. A null or empty Name or Company keeps Next disabled.
        /// </summary>
        private bool CanExecuteNext(object parameter)
        {
            if (string.IsNullOrEmpty(m_Content.Name))
            {
                return false;
            }

            if (string.IsNullOrEmpty(m_Content.Company))
            {
                return false;
            }

            return true;
        }

        public async Task<AdditionalLicenseInfo> WaitForUserAsync()
        {
#pragma warning disable IDE0067 // Dispose objects before losing scope
            return await m_TaskCompleter.Task;
#pragma warning restore IDE0067 // Dispose objects before losing scope
        }

        /// <summary>
        /// Copies the three fields into a new object, so edits to the form after this point do not
        /// change the returned info. A second press is ignored by TrySetResult.
        /// </summary>
        private void Next()
        {
            var info = new AdditionalLicenseInfo
            {
                Name = m_Content.Name,
                Company = m_Content.Company,
                Other = m_Content.Other
            };

            m_TaskCompleter.TrySetResult(info);
        }
    }
}
