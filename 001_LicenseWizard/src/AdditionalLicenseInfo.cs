namespace LicenseWizard
{
    /// <summary>
    /// What the user tells about a request; FileToInclude, when set, is packed into the request.
    /// </summary>
    public class AdditionalLicenseInfo
    {
        public string Name { get; set; }
        public string Company { get; set; }
        public string Other { get; set; }
        public string FileToInclude { get; set; }
    }
}
