/*
 * Wizard page that lets the user pick a license container and returns the chosen CmContainer
 * through a TaskCompletionSource. The list lives in a WizConContainersVm built with the given
 * filters. The Next button is enabled only while that list has a selection, and Next completes the
 * task that WaitForUserAsync awaits. A caller creates the page, shows it, then awaits
 * WaitForUserAsync.
 */
using LicenseWizard.Tools;
using LicenseWizard.WibuLicenses;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardContainersVm : LicWizardBaseVm
    {
        private readonly TaskCompletionSource<CmContainer> m_TaskCompleter;
        private readonly WizConContainersVm m_Content;

        /// <summary>
        /// Default form: lists all containers, not only existing ones, filtered to software
        /// licenses, with the standard header text.
        /// </summary>
        public WizardContainersVm(WizardManager manager, IMainData mainData) : this(manager, mainData, false, LicenseKind.Software)
        {
        }

        public WizardContainersVm(WizardManager manager, IMainData mainData, bool onlyShowExisting, LicenseKind kindFilter,
                                  string text = null)
            : base(manager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<CmContainer>();

            // A null text keeps the default header.
            Header.Text = text ?? "Select License Container";

            Button1Visibility = Visibility.Collapsed;

            Button2Text = "Next";
            Button2Visibility = Visibility.Visible;
            Button2Command = new RelayCommand(x => Next(), CanExecuteNext);

            m_Content = new WizConContainersVm(LicenseManager, MainData.UpgradeTools, this, onlyShowExisting, kindFilter);
            Content = m_Content;
        }

        private bool CanExecuteNext(object parameter)
        {
            return m_Content.SelectedContainer != null;
        }

        private void Next()
        {
            // Checked again here, so a call without a selection does nothing.
            if (m_Content.SelectedContainer == null)
            {
                return;
            }

            // If reading the container throws, the message is shown through this page's error
            // display and the task stays pending, so the user can choose again and retry. After a
            // successful TrySetResult, later presses change nothing.
            try
            {
                CmContainer container = m_Content.SelectedContainer.Container;
                m_TaskCompleter.TrySetResult(container);
            }
            catch (Exception err)
            {
                ((IErrorDisplay)this).SetError(err.Message);
            }
        }

        public async Task<CmContainer> WaitForUserAsync()
        {
#pragma warning disable IDE0067 // Dispose objects before losing scope
            return await m_TaskCompleter.Task;
#pragma warning restore IDE0067 // Dispose objects before losing scope
        }
    }
}
