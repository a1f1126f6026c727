using System;

namespace LicenseWizard
{
    /// <summary>
    /// Event data that carries only the busy flag and no earlier value.
    /// </summary>
    public class BusyChangedEventArgs : EventArgs
    {
        public bool NewIsBusy { get; set; }
    }
}
