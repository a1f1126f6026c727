/*
 * Wizard page for choosing the new dongle in an upgrade. It lists existing dongle containers only
 * and returns the chosen CmContainer through a TaskCompletionSource awaited by WaitForDongleAsync.
 * The first button rescans, and the second goes on once a container is selected. The constructor
 * calls Rescan, so the content exists before the Next button's enable check reads it.
 */
using LicenseWizard.Tools;
using LicenseWizard.WibuLicenses;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace LicenseWizard
{
    public class WizardDonglesVm : LicWizardBaseVm
    {
        private readonly TaskCompletionSource<CmContainer> m_TaskCompleter;
        private WizConContainersVm m_Content;

        public WizardDonglesVm(WizardManager manager, IMainData mainData)
            : base(manager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<CmContainer>();

            Header.Text = "Select New Dongle Container";

            Button1Text = "Rescan";
            Button1Visibility = Visibility.Visible;
            Button1Command = new RelayCommand(x => Rescan());

            Button2Text = "Next";
            Button2Visibility = Visibility.Visible;
            Button2Command = new RelayCommand(x => Next(), CanExecuteNext);

            Rescan();
        }

        /// <summary>
        /// Each rescan builds a fresh container list and replaces the content. Any earlier
        /// selection is dropped, and Next stays disabled until the user selects again. This
        /// replacement is why m_Content is not readonly.
        /// </summary>
        private void Rescan()
        {
            m_Content = new WizConContainersVm(LicenseManager, MainData.UpgradeTools, this, true, LicenseKind.Dongle);
            Content = m_Content;
        }

        private bool CanExecuteNext(object parameter)
        {
            return m_Content.SelectedContainer != null;
        }

        private void Next()
        {
            if (m_Content.SelectedContainer == null)
            {
                return;
            }

            // Without upgrade data in MainData, the press is ignored silently and the task stays
            // pending.
            if (MainData.DongleUpgrade == null)
            {
                return;
            }

            // A failure while reading the container shows its message and leaves the task open for
            // another try.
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

        public async Task<CmContainer> WaitForDongleAsync()
        {
            return await m_TaskCompleter.Task;
        }
    }
}
