using System.Collections.Generic;

namespace LicenseWizard
{
    /// <summary>
    /// Offers the upgrade of the attached old dongles: Upgrade completes with true, Not Now with
    /// false.
    /// </summary>
    public class WizConProposeDongleUpgradeVm : WizConProposeUpgradeVm
    {
        public WizConProposeDongleUpgradeVm(WizardManager manager, IMainData mainData, IList<string> oldSerials)
            : base(manager, mainData)
        {
            OldSerials = oldSerials;
        }

        public IList<string> OldSerials { get; }
    }
}
