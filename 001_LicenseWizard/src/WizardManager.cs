/*
 * Holds the wizard's current step, raises StepChanged when it is replaced, and passes the busy
 * state through to an optional outer indicator. Without that indicator, IsBusy always reads false,
 * setting it has no effect, and IsBusyChanged is never raised. Other code can queue a step change
 * on the WPF dispatcher through DispatchCurrentStepChange.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace LicenseWizard
{
    public class WizardManager : IBusyIndicator
    {

        WizardBaseVm m_CurrentStep;
        readonly IBusyIndicator m_ForwardedIndicator;

        public WizardManager()
            : this(null)
        {
        }

        /// <summary>
        /// The default first step is a NullWizardStep, which CurrentStep holds until a real step is
        /// set.
        /// </summary>
        public WizardManager(IBusyIndicator forwardedIndicator)
            : this(forwardedIndicator, mgr => new NullWizardStep(mgr))
        {
        }

        public WizardManager(IBusyIndicator forwardedIndicator, Func<WizardManager, WizardBaseVm> initialStepCreator)
        {
            if (initialStepCreator == null)
            {
                throw new ArgumentNullException(nameof(initialStepCreator));
            }

            m_ForwardedIndicator = forwardedIndicator;
            // The creator receives this manager, so the initial step can refer back to it before
            // the constructor finishes.
            m_CurrentStep = initialStepCreator(this);

            if (m_ForwardedIndicator != null)
            {
                // Busy changes of the outer indicator are raised again with this manager as the
                // sender.
                m_ForwardedIndicator.IsBusyChanged += ForwardBusyChanged;
            }
        }

        public WizardBaseVm CurrentStep
        {
            get
            {
                return m_CurrentStep;
            }
            set
            {
                // Setting the same instance again raises no StepChanged event.
                if (ReferenceEquals(value, m_CurrentStep))
                {
                    return;
                }

                m_CurrentStep = value;
                StepChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsBusy
        {
            get
            {
                return m_ForwardedIndicator?.IsBusy ?? false;
            }
            set
            {
                if (m_ForwardedIndicator != null)
                {
                    m_ForwardedIndicator.IsBusy = value;
                }
            }
        }

        public event EventHandler StepChanged;

        public event EventHandler<BusyChangedEventArgs> IsBusyChanged;

        /// <summary>
        /// The argument is checked at once, but the assignment runs later on the UI thread, so
        /// CurrentStep still holds the old step when this method returns.
        /// </summary>
        public void DispatchCurrentStepChange(WizardBaseVm newCurrentStep)
        {
            if (newCurrentStep == null)
            {
                throw new ArgumentNullException(nameof(newCurrentStep));
            }

            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(
                    () =>
                    CurrentStep = newCurrentStep));
        }

        protected virtual void OnBusyChanged(BusyChangedEventArgs args)
        {
            IsBusyChanged?.Invoke(this, args);
        }

        void ForwardBusyChanged(object sender, BusyChangedEventArgs e)
        {
            OnBusyChanged(e);
        }
    }
}
