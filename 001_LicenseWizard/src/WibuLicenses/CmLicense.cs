using System;

namespace LicenseWizard.WibuLicenses
{
    /// <summary>
    /// One product in a CodeMeter container.
    /// </summary>
    public class CmLicense
    {
        public CmContainer Container { get; set; }
        public uint FirmCode { get; set; }
        public uint ProductCode { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null means the licence has no such date.
        /// </summary>
        public DateTime? ExpirationUtc { get; set; }
        public DateTime? MinMaintenanceUtc { get; set; }
        public DateTime? MaxMaintenanceUtc { get; set; }
        /// <summary>
        /// The total count. Nothing here keeps Used at or below it.
        /// </summary>
        public uint Quantity { get; set; }
        public uint Used { get; set; }
        public string TokenId { get; set; }
        public bool NetworkAllowed { get; set; }
    }
}
