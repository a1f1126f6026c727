using System.Collections.Generic;
using System.Linq;
using WibuCmNET;

namespace LicenseWizard.WibuLicenses
{
    /// <summary>
    /// The wizard's access to the CodeMeter runtime: containers and licences of this computer and
    /// of network servers, new containers, requests and updates.
    /// </summary>
    public class WibuLicenseManager
    {
        private const string c_LocalServer = "localhost";
        private const uint c_CmActLicenseMask = 130;

        private readonly CmRuntime m_Runtime = new CmRuntime();

        public bool IsRuntimeInstalled => m_Runtime.IsInstalled;

        /// <summary>
        /// The containers of this computer, and of the network servers when include is true,
        /// preceded by one container to be created automatically per code in addFirstCodes.
        /// </summary>
        public CmContainer[] ListAllCmContainers(bool include, string[] addFirstCodes)
        {
            var automatic = addFirstCodes.Select(code => new CmContainer { Mask = c_CmActLicenseMask, CreateAutomatically = true });
            return automatic.Concat(ListBoxes(true, include).Select(ToContainer)).ToArray();
        }

        /// <summary>
        /// The vendor's licences, of one container when it is given.
        /// </summary>
        public CmLicense[] ListAllLicenses(bool includeLocal, bool includeRemoteServers, CmContainer container = null)
        {
            var licenses = new List<CmLicense>();
            foreach (var box in ListBoxes(includeLocal, includeRemoteServers))
            {
                var cmContainer = ToContainer(box);
                if (container != null && (container.ToString() != cmContainer.ToString() || container.Server?.IpAddress != cmContainer.Server.IpAddress))
                {
                    continue;
                }

                licenses.AddRange(box.Products.Where(p => p.FirmCode == Constants.FirmCode).Select(p => new CmLicense
                {
                    Container = cmContainer,
                    FirmCode = p.FirmCode,
                    ProductCode = p.ProductCode,
                    Name = p.Text,
                    ExpirationUtc = p.ExpirationUtc,
                    MinMaintenanceUtc = p.MinMaintenanceUtc,
                    MaxMaintenanceUtc = p.MaxMaintenanceUtc,
                    Quantity = p.Quantity,
                    Used = p.Used,
                    TokenId = p.TokenId,
                    NetworkAllowed = p.NetworkAllowed
                }));
            }

            return licenses.ToArray();
        }

        /// <summary>
        /// Makes a new CmActLicense container on this computer.
        /// </summary>
        public CmContainer CreateCmActContainer(string name)
        {
            return ToContainer(m_Runtime.CreateActBox(name));
        }

        /// <summary>
        /// The request (RaC) of a container of this computer.
        /// </summary>
        public byte[] CreateRequest(CmContainer container)
        {
            return m_Runtime.CreateRequest(container.Mask, container.Serial);
        }

        /// <summary>
        /// Applies an update (RaU); throws with the reason when it cannot be applied.
        /// </summary>
        public void ApplyUpdate(byte[] update)
        {
            m_Runtime.ApplyUpdate(update);
        }

        private IEnumerable<CmBox> ListBoxes(bool includeLocal, bool includeRemoteServers)
        {
            var boxes = new List<CmBox>();
            if (includeLocal)
            {
                boxes.AddRange(m_Runtime.ListBoxes(null));
            }

            if (includeRemoteServers)
            {
                foreach (var server in m_Runtime.ListServers())
                {
                    boxes.AddRange(m_Runtime.ListBoxes(server));
                }
            }

            return boxes;
        }

        private static CmContainer ToContainer(CmBox box)
        {
            return new CmContainer
            {
                Mask = box.Mask,
                Serial = box.Serial,
                ContainerName = box.Name,
                Server = new CmServer { IpAddress = box.Server ?? c_LocalServer }
            };
        }
    }
}
