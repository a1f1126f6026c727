/*
 * Holds the name, company and free-text entries of an info form as bindable properties with no
 * validation.
 */
namespace LicenseWizard {
	public class WizConGatherInfoVm : ViewModelBase {
		private string m_Name;
		private string m_Company;
		private string m_Other;

		public string Name {
			get {
				return m_Name;
			}
			set {
				SetProperty(ref m_Name, value);
			}
		}

		public string Company {
			get {
				return m_Company;
			}
			set {
				SetProperty(ref m_Company, value);
			}
		}

		public string Other {
			get {
				return m_Other;
			}
			set {
				SetProperty(ref m_Other, value);
			}
		}
	}
}
