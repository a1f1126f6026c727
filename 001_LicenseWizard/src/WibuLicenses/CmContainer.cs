namespace LicenseWizard.WibuLicenses
{
    /// <summary>
    /// The server that holds a container; this computer's is named "localhost".
    /// </summary>
    public class CmServer
    {
        public string IpAddress { get; set; }
    }

    /// <summary>
    /// A CodeMeter licence container, named "mask-serial". One with CreateAutomatically set does
    /// not exist yet: it stands for a new CmActLicense container, made when a request needs it.
    /// </summary>
    public class CmContainer
    {
        public uint Mask { get; set; }
        public uint Serial { get; set; }
        public string ContainerName { get; set; }
        public CmServer Server { get; set; }
        public bool CreateAutomatically { get; set; }

        public override string ToString()
        {
            return $"{Mask}-{Serial}";
        }
    }
}
