/*
 * Preview page for the licenses on the new dongle after an upgrade, reusing the base page's lazy,
 * name-sorted loading of the given file. ContinueUpgradeCommand completes the task awaited by
 * WaitForUserAsync. Unlike the import page, its command has no enable check.
 */
using LicenseWizard.Tools;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    public class WizardInspectNewUpgradeLicenses : WizardInspectLicensesToImportBase
    {
        private readonly TaskCompletionSource<bool> m_TaskCompleter;

        private readonly string m_IncaLicFile;
        private readonly ICommand m_ContinueUpgradeCommand;

        public WizardInspectNewUpgradeLicenses(WizardManager wizardManager, IMainData mainData, string fileName)
        : base(wizardManager, mainData, fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            m_TaskCompleter = new TaskCompletionSource<bool>();

            // Set after the base constructor has run, so it replaces the base header.
            Header.Text = "New Dongle After Upgrade";

            // Keeps the name as passed, before the base made it absolute; FullPath holds the
            // resolved one.
            m_IncaLicFile = fileName;
            m_ContinueUpgradeCommand = new RelayCommand(ContinueUpgrade);
        }

        public ICommand ContinueUpgradeCommand => m_ContinueUpgradeCommand;

        protected void ContinueUpgrade(object param)
        {
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
            _ = await m_TaskCompleter.Task;
        }
    }
}
