// Stand-in for the CodeMeter runtime, which these machines lack: one container, read from an XML file in a folder.
using System.Collections.Generic;

namespace WibuCmNET
{
    public class CmBox
    {
        public uint Mask { get; set; }

        public uint Serial { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Null for a container of this computer, else the name of the network server that holds it.
        /// </summary>
        public string Server { get; set; }

        public List<CmProduct> Products { get; set; } = new List<CmProduct>();
    }
}
