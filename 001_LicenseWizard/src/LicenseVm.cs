using System;

namespace LicenseWizard
{
    /// <summary>
    /// One licence as the wizard shows it. Dates are kept in UTC and shown in local time.
    /// </summary>
    public abstract class LicenseVm : ViewModelBase
    {
        protected QuantityExtVm m_TotalExtVm;
        protected QuantityExtVm m_UsedExtVm;
        protected QuantityExtVm m_FreeExtVm;

        public abstract uint ProductCode { get; set; }
        public abstract string Name { get; set; }
        public abstract DateTime? ExpirationUtc { get; set; }
        public abstract DateTime? MinMaintenanceUtc { get; set; }
        public abstract DateTime? MaxMaintenanceUtc { get; set; }
        public abstract uint Total { get; set; }
        public abstract uint Free { get; set; }
        public abstract uint Used { get; set; }
        public abstract string TokenId { get; set; }
        public abstract uint FirmCode { get; }
        public abstract string Server { get; set; }
        public abstract string Container { get; set; }
        /// <summary>
        /// Only derived types can change whether network use is allowed.
        /// </summary>
        public abstract bool NetworkAllowed { get; protected set; }

        public DateTime? Expiration
        {
            // A licence with no expiration stays null here instead of being converted.
            get => ExpirationUtc?.ToLocalTime();
            set => ExpirationUtc = value;
        }

        public DateTime? MinMaintenance
        {
            get => MinMaintenanceUtc?.ToLocalTime();
            set => MinMaintenanceUtc = value;
        }

        public DateTime? MaxMaintenance
        {
            get => MaxMaintenanceUtc?.ToLocalTime();
            set => MaxMaintenanceUtc = value;
        }

        public bool HasExpiration => ExpirationUtc.HasValue;
        /// <summary>
        /// Without an expiration these give empty text, not null.
        /// </summary>
        public string ExpirationDate => Expiration?.ToShortDateString() ?? string.Empty;
        public string ExpirationTime => Expiration?.ToShortTimeString() ?? string.Empty;

        /// <summary>
        /// Group headers of the licence list.
        /// </summary>
        public string ServerText => "Server: " + Server;
        public string ContainerText => "Container: " + Container;
        /// <summary>
        /// A missing token gives an empty header rather than the bare label. A null server or
        /// container still shows its label.
        /// </summary>
        public string TokenIdText => TokenId == null ? string.Empty : "Token: " + TokenId;

        /// <summary>
        /// The counts per quantity type, created on first use unless a derived entry made its own.
        /// </summary>
        public QuantityExtVm TotalExtVm => m_TotalExtVm ??= new QuantityExtVm(this, QuantityType.Total);
        public QuantityExtVm UsedExtVm => m_UsedExtVm ??= new QuantityExtVm(this, QuantityType.Used);
        public QuantityExtVm FreeExtVm => m_FreeExtVm ??= new QuantityExtVm(this, QuantityType.Free);

        /// <summary>
        /// Any value outside the three quantity types throws.
        /// </summary>
        public uint GetQuantity(QuantityType quantityType)
        {
            switch (quantityType)
            {
                case QuantityType.Total:
                    return Total;
                case QuantityType.Used:
                    return Used;
                case QuantityType.Free:
                    return Free;
                default:
                    throw new ArgumentOutOfRangeException(nameof(quantityType), quantityType, null);
            }
        }

        /// <summary>
        /// Each count is set alone. Setting Total or Used does not recompute Free.
        /// </summary>
        public void SetQuantity(QuantityType quantityType, uint value)
        {
            switch (quantityType)
            {
                case QuantityType.Total:
                    Total = value;
                    break;
                case QuantityType.Used:
                    Used = value;
                    break;
                case QuantityType.Free:
                    Free = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(quantityType), quantityType, null);
            }
        }
    }
}
