/*
 * Loads the license containers for a selection list, wrapping each in a ContainerVm that supplies
 * display text. Loading happens once in the constructor: containers are fetched from the license
 * manager, optionally filtered by kind through the upgrade tools, and any failure or empty result
 * is reported through the error display rather than thrown. SelectedContainer starts as null, so
 * nothing is preselected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using LicenseWizard.WibuLicenses;
using LicenseWizard.Tools;

namespace LicenseWizard {
	public class WizConContainersVm : ViewModelBase {
		private readonly WibuLicenseManager m_LicenseManager;
		private readonly IUpgradeTools m_UpgradeTools;
		private readonly IErrorDisplay m_ErrorDisplay;
		private readonly IList<ContainerVm> m_Containers;
		private readonly bool m_OnlyShowExisting;
		private readonly LicenseKind m_KindFilter;
		private ContainerVm m_SelectedContainer;

		public IList<ContainerVm> Containers => m_Containers;

		public ContainerVm SelectedContainer {
			get {
				return m_SelectedContainer;
			}
			set {
				SetProperty(ref m_SelectedContainer, value);
			}
		}

		public WizConContainersVm(WibuLicenseManager licenseManager, IUpgradeTools upgradeTools, IErrorDisplay errorDisplay, bool onlyShowExisting, LicenseKind kindFilter) {
			m_LicenseManager = licenseManager;
			m_UpgradeTools = upgradeTools;
			m_ErrorDisplay = errorDisplay;
			m_OnlyShowExisting = onlyShowExisting;
			m_KindFilter = kindFilter;
			m_Containers = new List<ContainerVm>();
			LoadContainers();
			SelectedContainer = null;
		}

		private void LoadContainers() {
			try {
				// Unless only existing containers are wanted, one extra code is passed in
				// addFirstCodes; with onlyShowExisting none is.
				string[] extraCodes = m_OnlyShowExisting ? new string[0] : new[] {"-999"};
				var allContainers = m_LicenseManager.ListAllCmContainers(include: Constants.IncludeRemoteServers, addFirstCodes: extraCodes);
				// LicenseKind.All skips filtering; any other kind keeps only containers for which
				// CheckKind returns true.
				if (m_KindFilter != LicenseKind.All) {
					allContainers = allContainers.Where(container => m_UpgradeTools.CheckKind(container, m_KindFilter)).ToArray();
				}
				// An empty result, after filtering, sets the not-found error and leaves Containers
				// empty.
				if (allContainers.Length == 0) {
					m_ErrorDisplay.SetError(Resources.noCmContainerFound);
					return;
				}
				foreach (var container in allContainers) {
					var cVm = new ContainerVm(container);
					m_Containers.Add(cVm);
				}
			}
			catch (Exception ex) {
				m_ErrorDisplay.SetError(ex.Message);
			}
		}

		public class ContainerVm {
			public string ContainerName { get; }
			public string ServerName { get; }
			public CmContainer Container { get; }

			public ContainerVm(CmContainer cmContainer) {
				Container = cmContainer;
				// A named container shows as its name followed by its own ToString in parentheses;
				// an automatically created one shows the create-new resource text instead, and a
				// container without a server gets an empty server name.
				ContainerName = cmContainer.ContainerName != null ? $"{cmContainer.ContainerName} ({cmContainer})" : cmContainer.ToString();
				if (cmContainer.CreateAutomatically) {
					ContainerName = Resources.createNewCmContainer;
				}
				ServerName = cmContainer.Server != null ? cmContainer.Server.IpAddress : "";
			}
		}
	}
}
