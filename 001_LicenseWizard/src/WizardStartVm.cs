/*
 * Shows the welcome page with a single Start button; pressing it completes the task awaited by
 * WaitForUserAsync. HideNextTime is a bindable flag that raises its change through SetProperty and
 * is not read in this class.
 */
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardStartVm : LicWizardBaseVm
    {
        private bool m_HideNextTime;
        readonly TaskCompletionSource<bool> m_TaskCompleter;

        public WizardStartVm(WizardManager manager, IMainData mainData)
            : base(manager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();
            Button1Visibility = Visibility.Collapsed;
            Button2Text = "Start";
            Button2Visibility = Visibility.Visible;
            // Only the second button is shown, and it only completes the start task; repeated
            // presses have no further effect.
            Button2Command = new RelayCommand(x => Next(), null);
            var start =
                "Welcome to the Syverio Digital License Wizard." + "\r\n" +
                "The wizard helps you manage the licenses for the Syverio Digital applications." + "\r\n" +
                "Press \"Start\" to continue.";
            Header.Text = "Welcome!";
            Content = new WizConSimpleVm()
            {
                Text1 = start
            };
        }

        public bool HideNextTime
        {
            get
            {
                return m_HideNextTime;
            }
            set
            {
                SetProperty(ref m_HideNextTime, value);
            }
        }

        void Next()
        {
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
            await m_TaskCompleter.Task;
        }
    }
}
