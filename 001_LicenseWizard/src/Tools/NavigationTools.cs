using System.Diagnostics;

namespace LicenseWizard.Tools
{
    public static class NavigationTools
    {
        /// <summary>
        /// Opens the address with the program the system has for it, e.g. the browser.
        /// </summary>
        public static void NavigateToUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
