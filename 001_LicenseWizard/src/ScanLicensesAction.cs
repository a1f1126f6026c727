/*
 * Defines five LongAction subclasses that only pass fixed texts to the base constructor, so a wait
 * page can show what is running; none of them adds behavior. The third text, the short name,
 * becomes the prefix of the failure message in WizardPerformAction, for example "Creating the
 * license request failed: " followed by the exception message.
 */
namespace LicenseWizard
{
    public class ScanLicensesAction : LongAction
    {
        /// <summary>
        /// The sub header and the short name are the same text here, so a failure reads "Scanning
        /// for licenses failed: ..." followed by the message.
        /// </summary>
        public ScanLicensesAction()
            : base("Scanning for licenses", "Please wait while the available licenses are scanned. The scan considers licenses that are installed and available only on this computer as well as licenses on other computers that are shared over the network. This may take some time.", "Scanning for licenses")
        {
            
        }
    }

    public class CreateLicenseRequestAction : LongAction
    {
        public CreateLicenseRequestAction()
            : base("The License Request Is Created", "Please wait while your license request is created. This may take some time.", "Creating the license request")
        {

        }
    }

    public class CreateDongleUpgradeRequestAction : LongAction
    {
        public CreateDongleUpgradeRequestAction()
            : base("The Dongle Update Request Is Created", "Please wait while your dongle update request is created. This may take some time.", "Creating the dongle update request")
        {
        }
    }

    public class ImportLicenseUpdateAction : LongAction
    {
        public ImportLicenseUpdateAction()
            : base("The License Update Is Applied", "Please wait while your license update is applied. This may take some time.", "Applying the license update")
        {

        }
    }

    public class ApplyNewDongleUpgradeAction : LongAction
    {
        public ApplyNewDongleUpgradeAction()
            : base("The Update Is Applied To Your New Dongle", "Please wait while your license update is applied to your new dongle. This may take some time.", "Applying the dongle upgrade")
        {
        }
    }
}
