/*
 * Builds a list of certificates that must be present in the Local Machine certificate stores,
 * looks each one up by exact simple subject name and thumbprint, and reports which are missing; it
 * also holds two wizard step view models. CertificateChecker is used in order:
 * CollectRequiredCertificateData fills the list, VerifyCertificates sets each entry's IsFound, and
 * Missing then filters on that flag. Each step view model owns a TaskCompletionSource that its
 * commands complete, so a caller awaiting WaitForUserAsync resumes with the first choice the user
 * makes; later clicks do not change the result because TrySetResult ignores them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LicenseWizard {
	/// <summary>
	/// Maps a store to a short code and a display label; TrustedPublisher and CertificateAuthority
	/// have their own values and every other StoreName falls through to the root labels, so for
	/// example StoreName.My yields code "Root".
	/// </summary>
	public class CertStore {
		public CertStore(StoreName storeName) {
			StoreName = storeName;
			Code = storeName == StoreName.TrustedPublisher ? "TrustedPublisher" : (storeName == StoreName.CertificateAuthority ? "CA" : "Root");
			DisplayName = storeName == StoreName.TrustedPublisher ? "Trusted Publishers" : (storeName == StoreName.CertificateAuthority ? "Intermediate Certification Authorities" : "Trusted Root Certification Authorities");
		}

		public StoreName StoreName { get; }

		public string Code { get; }

		public string DisplayName { get; }
	}

	public class CertData {
		public CertData(string name, string friendlyName, string thumbprint, string downloadPath, string filePath, StoreName storeName, StoreName? altStoreName = null) {
			Name = name;
			FriendlyName = friendlyName;
			Thumbprint = thumbprint;
			DownloadPath = downloadPath;
			// With no explicit file name, the last path segment of the download location is used,
			// e.g. "a/b/cert.crt" gives "cert.crt".
			FilePath = filePath ?? System.IO.Path.GetFileName(downloadPath);
			CertStore = new CertStore(storeName);
			// AltCertStore is null when no second store is given; VerifyCertificate only reads
			// CertStore, so this store does not affect IsFound.
			AltCertStore = altStoreName.HasValue ? new CertStore(altStoreName.Value) : null;
			IsFound = false;
		}

		public string Name { get; }

		public string FriendlyName { get; }

		public string Thumbprint { get; }

		public string DownloadPath { get; }

		public string FilePath { get; }

		public CertStore CertStore { get; }

		public CertStore AltCertStore { get; }

		/// <summary>
		/// Starts false; VerifyCertificate sets it and Missing reads it.
		/// </summary>
		public bool IsFound { get; set; }

		/// <summary>
		/// Always names the Local Machine location and the primary store, which is where
		/// GetCertificate searches.
		/// </summary>
		public string Instructions =>
			string.Format("needs to be installed on \"{0}\" in store \"{1}\".", "Local Machine", CertStore.DisplayName);
	}

	public class CertificateChecker {
		private readonly IList<CertData> m_CertificateData = new List<CertData>();

		private const bool c_SearchInAlternativeStores = false;

		public IList<CertData> AllCertificates => m_CertificateData;

		/// <summary>
		/// Builds a new list on each read, so it reflects IsFound at that moment and does not
		/// follow later changes.
		/// </summary>
		public IList<CertData> Missing => m_CertificateData.Where(cd => !cd.IsFound).ToList();

		/// <summary>
		/// Versions below 23.4 need nothing and return before anything is added; a null version
		/// adds all seven entries, while 23.4 or later adds five, skipping the two guarded by the
		/// null checks. For example Version(23, 3) returns at once and Version(24, 0) gives five
		/// entries. Entries are appended without clearing, so a second call lists each certificate
		/// twice.
		/// </summary>
		public void CollectRequiredCertificateData(Version incaVersion) {
			if (incaVersion != null && incaVersion < new Version(23, 4)) {
				return;
			}
			m_CertificateData.Add(new CertData("DigiCert EV Code Signing CA (SHA2)", null, "60ee3fc53d4bdfd1697ae5beae1cab1c0f3ad4e3", "https://cacerts.digicert.com/DigiCertEVCodeSigningCA-SHA2.crt", null, StoreName.TrustedPublisher, StoreName.CertificateAuthority));
			m_CertificateData.Add(new CertData("DigiCert High Assurance EV Root CA", null, "5fb7ee0633e259dbad0c4c9ae6d38f1a61c7dc25", "https://cacerts.digicert.com/DigiCertHighAssuranceEVRootCA.crt", null, StoreName.Root));
			if (incaVersion == null) {
				m_CertificateData.Add(new CertData("DigiCert Trusted G4 Code Signing RSA4096 SHA384 2021 CA1", null, "7b0f360b775f76c94a12ca48445aa2d2a875701c", "https://cacerts.digicert.com/DigiCertTrustedG4CodeSigningRSA4096SHA3842021CA1.crt", null, StoreName.TrustedPublisher, StoreName.CertificateAuthority));
			}
			if (incaVersion == null) {
				m_CertificateData.Add(new CertData("DigiCert Trusted G4 RSA4096 SHA256 TimeStamping CA", null, "b6c8af834d4e53b673c76872aa8c950c7c54df5f", "https://cacerts.digicert.com/DigiCertTrustedG4RSA4096SHA256TimeStampingCA.crt", null, StoreName.TrustedPublisher, StoreName.CertificateAuthority));
			}
			m_CertificateData.Add(new CertData("DigiCert Trusted Root G4", null, "ddfb16cd4931c973a2037d3fc83a4d7d775d05e4", "https://cacerts.digicert.com/DigiCertTrustedRootG4.crt", null, StoreName.Root));
			m_CertificateData.Add(new CertData("GlobalSign", "GlobalSign Root CA - R6", "8094640eb5a7a1ca119c1fddd59f810263a7fbd1", "https://secure.globalsign.net/cacert/root-r6.crt", "globalsign-root-r6.crt", StoreName.Root));
			m_CertificateData.Add(new CertData("VeriSign Universal Root Certification Authority", null, "3679ca35668772304d30a5fb873b0fa77bb70d54", "https://cacerts.digicert.com/universal-root.crt", null, StoreName.Root));
		}

		public void VerifyCertificates() {
			// An empty list, e.g. when the version check added nothing, leaves everything
			// untouched and Missing returns an empty list.
			if (m_CertificateData.Count == 0) {
				return;
			}
			foreach (CertData currData in m_CertificateData) {
				VerifyCertificate(currData);
			}
		}

		private void VerifyCertificate(CertData certData) {
			// Only the primary store is searched; a certificate present solely in AltCertStore
			// counts as not found.
			X509Certificate2 cert = GetCertificate(certData.CertStore.StoreName, certData.Name, certData.Thumbprint);
			certData.IsFound = cert != null;
		}

		private string GetShortSubjectName(X509Certificate2 cert) {
			return cert.GetNameInfo(X509NameType.SimpleName, false);
		}

		/// <summary>
		/// Returns the first certificate in the given Local Machine store whose simple subject name
		/// equals certName ignoring case and, when a thumbprint is supplied, whose thumbprint also
		/// matches ignoring case; null means no match.
		/// </summary>
		private X509Certificate2 GetCertificate(StoreName storeName, string certName, string thumbprint) {
			// Yes, Local Machine - that's where our certs are if they are found, and where 
			// customers should install the same.
			X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			var stringComparer = StringComparer.InvariantCultureIgnoreCase;
			// Searching by subject name is a loose match, so the next filter narrows it to an
			// exact, case-insensitive comparison of the simple name; passing false keeps
			// certificates that fail chain validation.
			var certCollection = store.Certificates.Find(X509FindType.FindBySubjectName, certName, false).OfType<X509Certificate2>();
			var matchBySubName = certCollection.Where(c => stringComparer.Equals(GetShortSubjectName(c), certName));
			// A null thumbprint skips this check, so any certificate with the matching name is
			// accepted.
			if (thumbprint != null) {
				matchBySubName = matchBySubName.Where(c => stringComparer.Equals(thumbprint, c.Thumbprint));
			}
			return matchBySubName.FirstOrDefault();
		}
	}

	/// <summary>
	/// Confirmation step: yes completes with true and moves the wizard to the new-dongle query
	/// step, no completes with false and leaves navigation to whoever awaits WaitForUserAsync.
	/// </summary>
	public class WizardVerifyDongleRequestVm : LicWizardBaseVm {
		private readonly TaskCompletionSource<bool?> m_TaskCompleter;

		public WizardVerifyDongleRequestVm(WizardManager wizardManager, IMainData mainData) : base(wizardManager, mainData) {
			m_TaskCompleter = new TaskCompletionSource<bool?>();
			Header.Text = "Please Confirm";
			// Both footer buttons are hidden because the choice is made through the yes/no content
			// commands.
			Button1Visibility = System.Windows.Visibility.Collapsed;
			Button2Visibility = System.Windows.Visibility.Collapsed;

			ICommand yesCommand = new RelayCommand(ProceedWithRequest);
			ICommand noCommand = new RelayCommand(ReturnToMainMenu);
			Content = new WizConYesNoCancelVm(yesCommand, noCommand);
		}

		private void ProceedWithRequest(object obj) {
			m_TaskCompleter.TrySetResult(true);
			Manager.DispatchCurrentStepChange(new WizardQueryNewDongleVm(Manager, MainData));
		}

		private void ReturnToMainMenu(object param) {
			m_TaskCompleter.TrySetResult(false);
		}


		public async Task<bool?> WaitForUserAsync() {
			return await m_TaskCompleter.Task;
		}
	}

	/// <summary>
	/// Welcome step for a resumed upgrade: ImportLicense completes the wait with true and
	/// GoToMainMenu with false, while the Start button navigates through Next without completing
	/// it.
	/// </summary>
	public class WizardWelcomeUpgradingVm : LicWizardBaseVm {
		private readonly TaskCompletionSource<bool> m_TaskCompleter;
		private readonly RelayCommand m_ImportLicenseCommand;
		private readonly RelayCommand m_CancelUpgradeCommand;
		private readonly RelayCommand m_GoToMainMenuCommand;


		public WizardWelcomeUpgradingVm(WizardManager manager, IMainData mainData) : base(manager, mainData) {
			m_TaskCompleter = new TaskCompletionSource<bool>();
			Header.Text = "Welcome Back!";
			m_ImportLicenseCommand = new RelayCommand(ImportLicense, CanImportLicense);
			m_CancelUpgradeCommand = new RelayCommand(CancelUpgrade, CanCancelUpgrade);
			m_GoToMainMenuCommand = new RelayCommand(GoToMainMenu);
			Button1Visibility = System.Windows.Visibility.Collapsed;
			Button2Text = "Start";
			Button2Visibility = System.Windows.Visibility.Visible;
			Button2Command = new RelayCommand(delegate {
				Next();
			});
			Content = new WizConSimpleVm {Text1 = "(Put instructions and links here)"};
		}

		private void GoToMainMenu(object obj) {
			m_TaskCompleter.TrySetResult(false);
		}

		public ICommand ImportLicenseCommand => m_ImportLicenseCommand;

		public ICommand CancelUpgradeCommand => m_CancelUpgradeCommand;

		public ICommand GoToMainMenuCommand => m_GoToMainMenuCommand;

		private void ImportLicense(object parameter) {
			m_TaskCompleter.TrySetResult(true);
		}

		public async Task<bool> WaitForUserAsync() {
			return await m_TaskCompleter.Task;
		}

		/// <summary>
		/// Import is offered only when at least one container is listed; an empty extra-code array
		/// is passed.
		/// </summary>
		private bool CanImportLicense(object parameter) {
			return MainData.LicenseManager.ListAllCmContainers(include: Constants.IncludeRemoteServers, addFirstCodes: new string[0]).Any();
		}

		private IList<string> GetIncompleteDongleUpgrades() {
			return MainData.DongleUpgradeTools.GetStartedUpgrades().Where(delegate(string serial) { return !MainData.DongleUpgradeTools.IsUpgradeDone(serial); }).ToList();
		}

		/// <summary>
		/// Counts incomplete dongle upgrades plus one for an unfinished general upgrade and
		/// succeeds only at exactly one, e.g. one open dongle serial alone gives 1 and enables
		/// Cancel, while that serial plus an unfinished general upgrade gives 2 and disables it.
		/// </summary>
		private bool HaveOneUpgrade() {
			int nOngoingUpgrades = GetIncompleteDongleUpgrades().Count;
			if (MainData.UpgradeTools.IsUpgradeStarted() && !MainData.UpgradeTools.IsUpgradeDone()) {
				nOngoingUpgrades++;
			}
			const int cTargetCnt = 1;
			return nOngoingUpgrades == cTargetCnt;
		}

		private void CancelUpgrade(object obj) {
			// A general upgrade in progress is cancelled first; otherwise the single open dongle
			// upgrade is. With CanCancelUpgrade requiring exactly one pending upgrade, this branch
			// sees one serial; SingleOrDefault would throw if it saw more.
			if (MainData.UpgradeTools.IsUpgradeStarted() && !MainData.UpgradeTools.IsUpgradeDone()) {
				MainData.UpgradeTools.CancelUpgradeInProgress();
			} else {
				string serial = GetIncompleteDongleUpgrades().SingleOrDefault();
				if (!string.IsNullOrEmpty(serial)) {
					MainData.DongleUpgradeTools.CancelUpgrade(serial);
				}
			}
			// Makes WPF re-query CanExecute so the Cancel and Import buttons reflect the new
			// upgrade state.
			CommandManager.InvalidateRequerySuggested();
		}

		private bool CanCancelUpgrade(object arg) {
			return HaveOneUpgrade();
		}

		/// <summary>
		/// Goes to the main menu when the runtime is installed, otherwise to the runtime download
		/// step, whose constructor takes no main data.
		/// </summary>
		private void Next() {
			if (MainData.IsCodeMeterRuntimeInstalled()) {
				Manager.DispatchCurrentStepChange(new WizardMenuVm(Manager, MainData));
			} else {
				Manager.DispatchCurrentStepChange(new WizardDownloadRuntimeVm(Manager));
			}
		}
	}
}
