using System.Windows.Input;

namespace LicenseWizard
{
    /// <summary>
    /// Yes and No buttons, and Cancel only when a cancel command is given.
    /// </summary>
    public class WizConYesNoCancelVm : ViewModelBase
    {
        public WizConYesNoCancelVm(ICommand yesCommand, ICommand noCommand, ICommand cancelCommand = null)
        {
            YesCommand = yesCommand;
            NoCommand = noCommand;
            CancelCommand = cancelCommand;
        }

        public ICommand YesCommand { get; }

        public ICommand NoCommand { get; }

        public ICommand CancelCommand { get; }
    }
}
