using System.Windows;
using System.Windows.Input;
using LicenseWizard.WibuLicenses;

namespace LicenseWizard
{
    /// <summary>
    /// The header text of a wizard step.
    /// </summary>
    public class HeaderVm : ViewModelBase
    {
        private string m_Text;

        public string Text
        {
            get { return m_Text; }
            set { SetProperty(ref m_Text, value); }
        }
    }

    /// <summary>
    /// The error text of a wizard step; an empty or null text means no error.
    /// </summary>
    public class ErrorVm : ViewModelBase
    {
        private string m_Text;

        public string Text
        {
            get { return m_Text; }
            set
            {
                if (SetProperty(ref m_Text, value))
                {
                    OnPropertyChanged(nameof(HasError));
                }
            }
        }

        public bool HasError => !string.IsNullOrEmpty(m_Text);
    }

    /// <summary>
    /// One page of the wizard: header, error, content and the two footer buttons. A button is
    /// shown unless its step collapses it or gives it no command.
    /// </summary>
    public class WizardBaseVm : ViewModelBase
    {
        private ViewModelBase m_Content;
        private string m_Button1Text = "Close";
        private Visibility m_Button1Visibility;
        private ICommand m_Button1Command;
        private string m_Button2Text = "Next";
        private Visibility m_Button2Visibility;
        private ICommand m_Button2Command;

        public WizardBaseVm(WizardManager manager)
        {
            Manager = manager;
            Header = new HeaderVm();
            Error = new ErrorVm();
        }

        public WizardManager Manager { get; }

        public HeaderVm Header { get; }

        public ErrorVm Error { get; }

        public ViewModelBase Content
        {
            get { return m_Content; }
            set { SetProperty(ref m_Content, value); }
        }

        public string Button1Text
        {
            get { return m_Button1Text; }
            set { SetProperty(ref m_Button1Text, value); }
        }

        public Visibility Button1Visibility
        {
            get { return m_Button1Visibility; }
            set { SetProperty(ref m_Button1Visibility, value); }
        }

        public ICommand Button1Command
        {
            get { return m_Button1Command; }
            set { SetProperty(ref m_Button1Command, value); }
        }

        public string Button2Text
        {
            get { return m_Button2Text; }
            set { SetProperty(ref m_Button2Text, value); }
        }

        public Visibility Button2Visibility
        {
            get { return m_Button2Visibility; }
            set { SetProperty(ref m_Button2Visibility, value); }
        }

        public ICommand Button2Command
        {
            get { return m_Button2Command; }
            set { SetProperty(ref m_Button2Command, value); }
        }
    }

    /// <summary>
    /// A step that works on the main data and shows its errors itself.
    /// </summary>
    public class LicWizardBaseVm : WizardBaseVm, IErrorDisplay
    {
        public LicWizardBaseVm(WizardManager manager, IMainData mainData)
            : base(manager)
        {
            MainData = mainData;
        }

        public IMainData MainData { get; }

        public WibuLicenseManager LicenseManager => MainData.LicenseManager;

        /// <summary>
        /// Shows the message as this step's error; null or empty clears it.
        /// </summary>
        public void SetError(string errorMessage)
        {
            Error.Text = errorMessage;
        }
    }

    /// <summary>
    /// Empty step the wizard shows before the first real one.
    /// </summary>
    public class NullWizardStep : WizardBaseVm
    {
        public NullWizardStep(WizardManager manager)
            : base(manager)
        {
            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;
        }
    }
}
