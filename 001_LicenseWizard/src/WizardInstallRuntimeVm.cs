using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace LicenseWizard
{
    /// <summary>
    /// Wizard step that runs the runtime installer and lets the user continue only once the runtime
    /// is reported installed and no installer is running.
    /// </summary>
    public class WizardInstallRuntimeVm : LicWizardBaseVm
    {

        readonly TaskCompletionSource<bool> m_TaskCompleter;
        readonly string m_InstallerFile;
        readonly ICommand m_InstallCommand;
        readonly ICommand m_ContinueCommand;

        Process m_InstallerProcess;
        bool m_InstallerRunning;

        public WizardInstallRuntimeVm(WizardManager manager, IMainData mainData, string installerFile)
            : base(manager, mainData)
        {
            if (string.IsNullOrEmpty(installerFile))
            {
                throw new ArgumentException("Invalid installer file name", nameof(installerFile));
            }

            m_TaskCompleter = new TaskCompletionSource<bool>();
            m_InstallCommand = new RelayCommand(InstallRuntime, CanInstallRuntime);
            m_ContinueCommand = new RelayCommand(Continue, CanContinue);
            m_InstallerFile = installerFile;
            m_InstallerProcess = null;
            m_InstallerRunning = false;
        }

        public ICommand InstallCommand => m_InstallCommand;

        public ICommand ContinueCommand => m_ContinueCommand;

        /// <summary>
        /// Repeated clicks while an installer is running are ignored, so at most one installer
        /// process is tracked at a time.
        /// </summary>
        protected void InstallRuntime(object parameter)
        {
            if (m_InstallerRunning)
            {
                return;
            }

            try
            {
                m_InstallerRunning = true;
                ((IErrorDisplay)this).SetError(null);

                var installerStart = new ProcessStartInfo()
                {
                    FileName = m_InstallerFile,
                    UseShellExecute = true
                };

                // With UseShellExecute, Process.Start may return null when no new process is
                // started; the dereference below then throws and the catch resets the state.
                m_InstallerProcess = Process.Start(installerStart);
                // Disables the install button and the continue button while the installer runs.
                CommandManager.InvalidateRequerySuggested();

                // The handler is attached before EnableRaisingEvents so an exit right after
                // enabling is not missed.
                m_InstallerProcess.Exited += HandleInstallerDone;
                m_InstallerProcess.EnableRaisingEvents = true;

                // A process that exited before events were enabled may never raise Exited, so
                // completion is checked once by hand.
                if (m_InstallerProcess.HasExited)
                {
                    HandleInstallerDone();
                }
            }
            catch (Exception ex)
            {
                // Any failure to start or watch the installer is shown and returns the step to its
                // idle state so the user can retry.
                ((IErrorDisplay)this).SetError("Could not run the runtime installer: " + ex.Message);
                if (m_InstallerProcess != null)
                {
                    m_InstallerProcess.Dispose();
                    m_InstallerProcess = null;
                }

                m_InstallerRunning = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        protected bool CanInstallRuntime(object parameter)
        {
            return !m_InstallerRunning && !MainData.IsCodeMeterRuntimeInstalled();
        }

        /// <summary>
        /// The Exited event comes on a worker thread; the handling is queued on the UI dispatcher,
        /// so it never runs at once with the check in InstallRuntime.
        /// </summary>
        void HandleInstallerDone(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(HandleInstallerDone));
        }

        /// <summary>
        /// Runs on the UI thread, from the Exited event or directly from InstallRuntime; only the
        /// call that sees an exited process clears the state.
        /// </summary>
        void HandleInstallerDone()
        {
            if (m_InstallerProcess == null)
            {
                //The other call, from the Exited event or from InstallRuntime, already cleared the state
                m_InstallerRunning = false;
                return;
            }

            if (!m_InstallerProcess.HasExited)
            {
                //Probably one of a single, asny call still waiting for the process to exit
                return;
            }

            m_InstallerRunning = false;
            m_InstallerProcess.Exited -= HandleInstallerDone;
            m_InstallerProcess.Dispose();
            m_InstallerProcess = null;
            // Asks WPF to re-evaluate CanInstallRuntime and CanContinue now that the installer has
            // finished.
            CommandManager.InvalidateRequerySuggested();
        }

        protected void Continue(object parameter)
        {
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
            await m_TaskCompleter.Task;
        }

        /// <summary>
        /// Continuing needs both a finished installer and an installed runtime, so a cancelled
        /// install keeps the user on this step.
        /// </summary>
        protected bool CanContinue(object paramter)
        {
            return !m_InstallerRunning && MainData.IsCodeMeterRuntimeInstalled();
        }
    }
}
