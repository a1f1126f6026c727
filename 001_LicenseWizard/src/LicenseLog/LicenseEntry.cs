/*
 * Holds one license's data as a bindable view model. Most overriding properties store into a
 * private backing field through SetProperty, and when SetProperty reports a real change they also
 * notify dependent display properties such as ExpirationDate, MinMaintenance or ServerText. Date
 * setters store their values converted to UTC, and the nullable quantity fields read back as 0
 * until they are set. CopyFrom pulls the values from another LicenseVm through these same setters.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using WibuCmNET;

namespace LicenseWizard.LicenseLog
{
    [DebuggerDisplay("Lic {ProductCode}: {Total}x{Name}")]
    public class LicenseEntry : LicenseVm
    {
        /// <summary>
        /// Starts with Server set to localhost and Container set to a fixed string; both can later
        /// be replaced through their setters or through CopyFrom.
        /// </summary>
        public LicenseEntry(uint initProductCode = 0)
        {
            m_ProductCode = initProductCode;
            m_Server = "localhost";
            m_Container = "130-123";
        }

        public void CopyFrom(LicenseVm toCopy)
        {
            // A null source leaves the entry untouched instead of throwing.
            if (toCopy == null) return;

            // Assigns through the properties rather than the fields, so every value that changes
            // raises its notifications. NetworkAllowed can be assigned here because its protected
            // setter is visible inside the class.
            ProductCode = toCopy.ProductCode;
            Name = toCopy.Name;
            ExpirationUtc = toCopy.ExpirationUtc;
            MinMaintenanceUtc = toCopy.MinMaintenanceUtc;
            MaxMaintenanceUtc = toCopy.MaxMaintenanceUtc;
            Total = toCopy.Total;
            Free = toCopy.Free;
            Used = toCopy.Used;
            TokenId = toCopy.TokenId;
            Server = toCopy.Server;
            Container = toCopy.Container;
            NetworkAllowed = toCopy.NetworkAllowed;
        }

        #region LicenseVm impl

        public override uint ProductCode { get => m_ProductCode;
            set => SetProperty(ref m_ProductCode, value);}

        public override string Name { get => m_Name;
            set => SetProperty(ref m_Name, value);}

        public override DateTime? ExpirationUtc { get => m_ExpirationUtc;
            set
            {
                // ToUniversalTime converts Local and Unspecified kinds and leaves Utc unchanged,
                // so the stored value is either UTC or null. The three dependent properties are
                // notified only when SetProperty returns true.
                if (SetProperty(ref m_ExpirationUtc, value?.ToUniversalTime()))
                {
                    OnPropertyChanged(nameof(HasExpiration));
                    OnPropertyChanged(nameof(ExpirationDate));
                    OnPropertyChanged(nameof(ExpirationTime));
                }
            }
        }

        public override DateTime? MinMaintenanceUtc { get => m_MinMaintenanceUtc;
            set
            {
                // Same UTC conversion as ExpirationUtc; only MinMaintenance depends on this value
                // and gets notified.
                if (SetProperty(ref m_MinMaintenanceUtc, value?.ToUniversalTime()))
                {
                    OnPropertyChanged(nameof(MinMaintenance));
                }
            }
        }

        public override DateTime? MaxMaintenanceUtc { get => m_MaxMaintenanceUtc;
            set
            {
                if (SetProperty(ref m_MaxMaintenanceUtc, value?.ToUniversalTime()))
                {
                    OnPropertyChanged(nameof(MaxMaintenance));
                }
            }
        }

        /// <summary>
        /// Reads 0 while the backing uint? is still null, so an unset quantity and an explicit 0
        /// look the same to callers.
        /// </summary>
        public override uint Total { get => m_Quantity ?? 0;
            set => SetProperty(ref m_Quantity, value);
        }

        public override string TokenId { get => m_TokenId;
            set
            {
                if (SetProperty(ref m_TokenId, value))
                {
                    OnPropertyChanged(nameof(TokenIdText));
                }
            }
        }

        /// <summary>
        /// True as soon as any token id is assigned, including an empty string.
        /// </summary>
        public bool HasTokenId => (m_TokenId != null);

        /// <summary>
        /// Not stored per entry: every instance reports the shared Constants.FirmCode.
        /// </summary>
        public override uint FirmCode => Constants.FirmCode;

        public override string Server { get => m_Server;
            set
            {
                if (SetProperty(ref m_Server, value))
                {
                    OnPropertyChanged(nameof(ServerText));
                }
            }
        }

        public override string Container { get => m_Container;
            set
            {
                if (SetProperty(ref m_Container, value))
                {
                    OnPropertyChanged(nameof(ContainerText));
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, Free and Used write their fields directly and raise no change
        /// notification.
        /// </summary>
        public override uint Free { get => m_Free ?? 0; set => m_Free = value; }
        public override uint Used { get => m_Used ?? 0; set => m_Used = value; }
        public override bool NetworkAllowed { get => m_NetworkAllowed;
            protected set => SetProperty(ref m_NetworkAllowed, value);
        }

        #endregion

        private uint m_ProductCode;
        private string m_Name;
        private DateTime? m_ExpirationUtc;
        private DateTime? m_MinMaintenanceUtc;
        private DateTime? m_MaxMaintenanceUtc;
        private uint? m_Quantity;
        private uint? m_Free;
        private uint? m_Used;
        private string m_TokenId;
        private string m_Server;
        private string m_Container;
        private bool m_NetworkAllowed;
    }
}
