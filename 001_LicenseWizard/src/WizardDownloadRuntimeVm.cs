/*
 * Wizard page telling the user that a runtime must be installed first, with a link to its download
 * page and a Close button. NavigateCommand opens the link through NavigationTools. Close completes
 * a TaskCompletionSource so that WaitForUserAsync returns. Unlike the license pages, it derives
 * from WizardBaseVm and takes no main data.
 */
using LicenseWizard.Tools;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseWizard
{
    public class WizardDownloadRuntimeVm : WizardBaseVm
    {
        private readonly ICommand m_NavigateCommand;
        private readonly TaskCompletionSource<bool> m_TaskCompleter;

        public WizardDownloadRuntimeVm(WizardManager manager) : base(manager)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();
            // The navigate command is enabled only while HaveVendorWebSite finds a link on the
            // current content.
            m_NavigateCommand = new RelayCommand(x => NavigateToVendorWebSite(), x => HaveVendorWebSite());

            Header.Text = "Install CodeMeter Runtime";

            Button1Visibility = Visibility.Collapsed;

            Button2Text = "Close";
            Button2Visibility = Visibility.Visible;
            Button2Command = new RelayCommand(x => Close());

            const string url = "https://www.wibu.com/support/user/user-software/file/download/11013.html";

            Content = new WizConSimpleVm
            {
                Text1 = "CodeMeter User Runtime needs to be installed to handle DALRIREX Licenses.  Please install CodeMeter User Runtime first. \nYou can download the software from",
                LinkText1 = "here",
                LinkUrl1 = url,
            };
        }

        public ICommand NavigateCommand => m_NavigateCommand;

        /// <summary>
        /// Reads the link from Content each time rather than from the constant. Replacing Content
        /// with something other than a WizConSimpleVm, or clearing LinkUrl1, therefore disables
        /// navigation.
        /// </summary>
        private bool HaveVendorWebSite()
        {
            var vm = Content as WizConSimpleVm;

            string linkUrl = vm?.LinkUrl1;
            return !string.IsNullOrEmpty(linkUrl);


        }

        private void NavigateToVendorWebSite()
        {
            var vm = Content as WizConSimpleVm;
            string linkUrl = vm?.LinkUrl1;

            // The same check is repeated, so a direct call with no link returns before anything is
            // passed to NavigationTools.
            if (string.IsNullOrEmpty(linkUrl))
            {
                return;
            }

            NavigationTools.NavigateToUrl(linkUrl);
        }

        private void Close()
        {
            // Only the first Close completes the task; TrySetResult ignores the rest.
            m_TaskCompleter.TrySetResult(true);
        }

        public async Task WaitForUserAsync()
        {
            _ = await m_TaskCompleter.Task;
        }
    }
}
