namespace LicenseWizard
{
    public static class Constants
    {
        /// <summary>
        /// The vendor's CodeMeter firm code; only licences of this firm are listed.
        /// </summary>
        public const uint FirmCode = 6000352;

        /// <summary>
        /// Containers and licences shared by network servers are listed too.
        /// </summary>
        public const bool IncludeRemoteServers = true;
    }
}
