/*
 * Shows the certificates a CertificateChecker reports as missing and waits for one of three user
 * actions. The item list is taken from Missing once, in the constructor, so it must be built after
 * VerifyCertificates has run; each command completes the shared TaskCompletionSource with its
 * CertActions value, and WaitForUserSelectionAsync returns the first action chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LicenseWizard {
	public class DummyCertData {
		public DummyCertData(string name) {
			Name = name;
		}

		public string Name { get; }
	}

	public class WizConCertsVm : ViewModelBase {
		private readonly TaskCompletionSource<CertActions> m_TaskCompleter;
		private readonly WizardManager m_Manager;
		private readonly IList<DummyCertData> m_Items;

		public WizConCertsVm(WizardManager manager, CertificateChecker cert) {
			if (manager == null) {
				throw new System.ArgumentNullException(nameof(manager));
			}

			m_TaskCompleter = new TaskCompletionSource<CertActions>();
			m_Manager = manager;
			// Each item is only a label, e.g. Name "A" with FriendlyName "B" shows "A [friendly
			// name: B]", and a null friendly name shows just the name.
			m_Items = cert.Missing.Select(cd => new DummyCertData(cd.FriendlyName != null ? cd.Name + " [friendly name: " + cd.FriendlyName + "]" : cd.Name)).ToList();
			InstallCertsCommand = new RelayCommand(InstallCerts, CanInstallCerts);
			ShowCertsCommand = new RelayCommand(ShowCerts, CanShowCerts);
			SkipCertsCommand = new RelayCommand(SkipCerts, CanSkipCerts);
		}

		public IList<DummyCertData> Items => m_Items;

		public ICommand InstallCertsCommand { get; }

		public ICommand ShowCertsCommand { get; }

		public ICommand SkipCertsCommand { get; }

		private void InstallCerts(object parameter) {
			m_TaskCompleter.TrySetResult(CertActions.InstallCerts);
		}

		/// <summary>
		/// All three commands are always enabled; after the first click later clicks leave the
		/// result unchanged.
		/// </summary>
		private bool CanInstallCerts(object parameter) {
			return true;
		}

		private void ShowCerts(object parameter) {
			m_TaskCompleter.TrySetResult(CertActions.ShowCerts);
		}

		private bool CanShowCerts(object parameter) {
			return true;
		}

		private void SkipCerts(object parameter) {
			m_TaskCompleter.TrySetResult(CertActions.SkipCerts);
		}

		private bool CanSkipCerts(object parameter) {
			return true;
		}

		public async Task<CertActions> WaitForUserSelectionAsync() {
			return await m_TaskCompleter.Task;
		}
	}
}
