/*
 * Last page of a dongle upgrade request. It shows where the request file is and which dongle the
 * user should use next, then waits for the first button. MoveNext completes a TaskCompletionSource
 * so that WaitForUserAsync returns; the bool result is discarded.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardDongleRequestWhatsNext : LicWizardBaseVm
    {
        private readonly TaskCompletionSource<bool> m_TaskCompleter;
        private readonly string m_NewDongleText;

        public WizardDongleRequestWhatsNext(WizardManager wizardManager, IMainData mainData)
            : base(wizardManager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();

            Header.Text = "Almost Done";

            Button1Visibility = Visibility.Visible;
            Button2Visibility = Visibility.Collapsed;

            Content = new WizConSimpleVm();
            Button1Command = new RelayCommand(MoveNext);

            // The wording is chosen once, at construction, from whether the upgrade data already
            // names a new dongle. Later changes to MainData do not update NewDongleText.
            if (mainData?.DongleUpgrade?.NewDongle != null)
            {
                m_NewDongleText = "the new dongle you used in this upgrade request";
            }
            else
            {
                m_NewDongleText = "the new dongle that was shipped to you";
            }
        }

        /// <summary>
        /// Read from MainData on each access, unlike NewDongleText. With no upgrade data both path
        /// properties are null, since Path.GetFileName returns null for null.
        /// </summary>
        public string FullPath => MainData.DongleUpgrade?.RequestFile;

        public string FileNameOnly => Path.GetFileName(FullPath);

        public string NewDongleText => m_NewDongleText;


        private void MoveNext(object obj)
        {
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
#pragma warning disable IDE0067 // Dispose objects before losing scope
            _ = await m_TaskCompleter.Task;
#pragma warning restore IDE0067 // Dispose objects before losing scope
        }
    }
}
