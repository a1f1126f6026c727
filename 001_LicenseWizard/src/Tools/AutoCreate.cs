/*
 * Passed to GetLocalCmActContainers to choose whether a missing file container gets added.
 */
namespace LicenseWizard.Tools
{
    public enum AutoCreate
    {
        None,
        FileContainer
    }
}
