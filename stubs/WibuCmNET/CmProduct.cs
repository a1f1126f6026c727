// Stand-in for the CodeMeter runtime, which these machines lack: one product (licence) in a container file.
using System;

namespace WibuCmNET
{
    public class CmProduct
    {
        public uint FirmCode { get; set; }

        public uint ProductCode { get; set; }

        public string Text { get; set; }

        public DateTime? ExpirationUtc { get; set; }

        public DateTime? MinMaintenanceUtc { get; set; }

        public DateTime? MaxMaintenanceUtc { get; set; }

        public uint Quantity { get; set; }

        public uint Used { get; set; }

        public string TokenId { get; set; }

        public bool NetworkAllowed { get; set; }
    }
}
