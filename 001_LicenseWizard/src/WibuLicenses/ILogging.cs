/*
 * Logging sink for raw bytes written under a file extension for a container, or for a text
 * message.
 */
namespace LicenseWizard.WibuLicenses
{
    public interface ILogging
    {
        void WriteFile(string fileExtension, byte[] content, CmContainer cmContainer);
        void WriteEntry(string message);
    }
}
