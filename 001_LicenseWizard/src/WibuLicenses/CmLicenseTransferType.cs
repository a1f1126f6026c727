/*
 * Explicit values fix each member's integer, so conversions from numbers stay stable.
 */
namespace LicenseWizard.WibuLicenses
{
    public enum CmLicenseTransferType
    {
        StandardLicense = 0,
        BorrowServer = 1,
        BorrowClient = 2,
        MoveSender = 3,
        MoveTarget = 4,
        MoveIntermediate = 5,
    }
}
