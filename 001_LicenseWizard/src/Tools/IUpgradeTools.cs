/*
 * Declares upgrade state (started, done, cancel) that is not keyed by a serial, unlike the dongle
 * interface. It also covers container lookup, checks against LicenseKind flags, and a guess of the
 * target kind from a license file, which is null when no kind is returned.
 */
using System.Collections.Generic;
using LicenseWizard.WibuLicenses;

namespace LicenseWizard.Tools
{
    public interface IUpgradeTools
    {
        bool CanInitiateUpgrade(WibuLicenseManager licMgr);
        bool IsUpgradeStarted();
        bool IsUpgradeDone();
        void SetUpgradeInProgress();
        void SetUpgradeDone(string extraInfo);
        bool CancelUpgradeInProgress();

        IEnumerable<CmContainer> GetLocalCmActContainers(
            WibuLicenseManager licMgr,
            AutoCreate addIfMissing);

        string DalrirexOldLicensesFile { get; }
        bool CheckKind(CmContainer container, LicenseKind kind);

        LicenseKind? GuessTargetKind(string incaLicFile);
    }
}
