using System;
using System.Windows.Input;

namespace LicenseWizard
{
    /// <summary>
    /// Command that calls delegates; without a predicate it can always execute. WPF re-queries
    /// CanExecute through CommandManager.RequerySuggested.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> m_Execute;
        readonly Predicate<object> m_CanExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            // A null action fails here rather than on Execute.
            m_Execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go to the static WPF requery event, which holds them weakly.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }
    }
}
