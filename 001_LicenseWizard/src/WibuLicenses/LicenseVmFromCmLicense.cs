using LicenseWizard.LicenseLog;

namespace LicenseWizard.WibuLicenses
{
    /// <summary>
    /// The view model of an installed licence, filled from the container's product.
    /// </summary>
    public class LicenseVmFromCmLicense : LicenseEntry
    {
        public LicenseVmFromCmLicense(CmLicense license)
            : base(license.ProductCode)
        {
            Name = license.Name;
            ExpirationUtc = license.ExpirationUtc;
            MinMaintenanceUtc = license.MinMaintenanceUtc;
            MaxMaintenanceUtc = license.MaxMaintenanceUtc;
            Total = license.Quantity;
            Used = license.Used;
            // Clamped because the counts are unsigned: 3 used of 2 would wrap to 4294967295
            // instead of 0.
            Free = license.Quantity > license.Used ? license.Quantity - license.Used : 0;
            TokenId = license.TokenId;
            // The licence's Container and its Server must be set, or construction throws.
            Server = license.Container.Server.IpAddress;
            Container = license.Container.ToString();
            NetworkAllowed = license.NetworkAllowed;
        }
    }
}
