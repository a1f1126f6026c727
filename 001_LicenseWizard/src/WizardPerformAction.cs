/*
 * Shows a wait page for one LongAction while the caller runs the action, and reports how the
 * action ended. The busy flag lives in the WizardManager, so it follows whatever outer indicator
 * the manager forwards to. On failure the error text is shown and a Close button appears; on
 * success only the busy flag is cleared. WaitForCloseAsync completes when the user presses Close,
 * which is enabled only while the page is not busy.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    public class WizardPerformAction : LicWizardBaseVm
    {
        readonly TaskCompletionSource<bool> m_TaskCompleter;
        readonly LongAction m_LongAction;
        readonly IBusyIndicator m_BusyIndicator;
        readonly ICommand m_CloseCommand;
        bool m_Failed;

        public WizardPerformAction(WizardManager wizardManager, IMainData mainData, LongAction longAction)
            : base(wizardManager, mainData)
        {
            if (longAction == null)
            {
                throw new ArgumentNullException(nameof(longAction));
            }

            m_TaskCompleter = new TaskCompletionSource<bool>();
            Header.Text = "Please Wait...";
            m_LongAction = longAction;
            m_BusyIndicator = wizardManager;
            m_Failed = false;
            m_CloseCommand = new RelayCommand(Close, CanExecuteCommand);
        }

        public bool IsBusy
        {
            get
            {
                return m_BusyIndicator.IsBusy;
            }
            set
            {
                // The check avoids raising notifications and querying commands again when the
                // value is already set.
                if (m_BusyIndicator.IsBusy == value)
                {
                    return;
                }

                m_BusyIndicator.IsBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                // Querying again lets the Close command's enabled state follow the busy flag.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        protected bool Failed
        {
            get
            {
                return m_Failed;
            }
            set
            {
                if (m_Failed == value)
                {
                    return;
                }

                m_Failed = value;
                OnPropertyChanged(nameof(CloseCommandVisibility));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string SubHeader => m_LongAction.SubHeader;

        public string ShortName => m_LongAction.ShortName;

        public string Description => m_LongAction.Description;

        public ICommand CloseCommand => m_CloseCommand;

        public Visibility CloseCommandVisibility
        {
            get
            {
                return m_Failed ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void SetActionSucceeded()
        {
            // Does not complete the close task, so a caller waiting on WaitForCloseAsync keeps
            // waiting until Close is pressed.
            IsBusy = false;
        }

        public void SetActionFailed(Exception ex)
        {
            IsBusy = false;

            try
            {
                // Set before the messages are shown, so the Close button appears even if showing
                // one of them throws.
                Failed = true;

                if (ex is AggregateException agg)
                {
                    // Handle passes each inner exception to DisplayException; returning true marks
                    // all of them as handled, so Handle does not throw again.
                    agg.Handle(e => { DisplayException(e); return true; });
                }

                else
                {
                    DisplayException(ex);
                }
            }

            catch (Exception exh)
            {
                // An exception raised while showing the error is itself shown in its place.
                DisplayException(exh);
            }
        }

        public async Task WaitForCloseAsync()
        {
            await m_TaskCompleter.Task;
        }

        /// <summary>
        /// The message is the short name plus " failed: " plus the exception message, for example
        /// "Applying the license update failed: access denied".
        /// </summary>
        void DisplayException(Exception ex)
        {
            ((IErrorDisplay)this).SetError(ShortName + " failed: " + ex.Message);
        }

        void Close(object obj)
        {
            m_TaskCompleter.TrySetResult(true);
        }

        bool CanExecuteCommand(object arg)
        {
            return !IsBusy;
        }
    }
}
