/*
 * Final wizard step after a dongle upgrade: shows a success message and an expiration paragraph,
 * and completes its wait when the Close button is pressed. WaitForUserAsync returns only after
 * Close, and only the first completion counts.
 */
using System;
using System.Threading.Tasks;

namespace LicenseWizard {
	public class WizardUpgradeFinishedVm : WizardBaseVm {
		private readonly TaskCompletionSource<bool> m_TaskCompleter;
		/// <summary>
		/// Null when the old dongle's expiration is unknown; it selects which paragraph
		/// ExpirationParagraph returns.
		/// </summary>
		private readonly DateTime? m_OldDongleExpiration;

		public WizardUpgradeFinishedVm(WizardManager manager, DateTime? oldDongleExpiration) : base(manager) {
			m_TaskCompleter = new TaskCompletionSource<bool>();
			Header.Text = "Dongle Upgrade Completed";
			Button1Visibility = System.Windows.Visibility.Collapsed;
			Button2Text = "Close";
			Button2Visibility = System.Windows.Visibility.Visible;
			Button2Command = new RelayCommand(delegate {
				Close();
			});
			m_OldDongleExpiration = oldDongleExpiration;
			Content = new WizConSimpleVm {Text1 = "License Update has succeeded.  You can now start using the license"};
		}

		public string UnknownExpirationParagraph => "The old dongle now contains licenses that are functional until the new expiration date of the old dongle. Make sure to complete the transition to the new version of the Syverio Digital applications before then.";

		/// <summary>
		/// Formats the date as year-month-day; the fallback date is only used if this is read
		/// directly while no expiration is set, since ExpirationParagraph picks the unknown text in
		/// that case.
		/// </summary>
		public string KnownExpirationParagraph =>
			string.Format("The old dongle now contains licenses that are functional until {0:yyyy-MM-dd}. Make sure to complete the transition to the new version of the Syverio Digital applications before then.", m_OldDongleExpiration ?? new DateTime(2000, 1, 1));

		public string ExpirationParagraph => m_OldDongleExpiration == null ? UnknownExpirationParagraph : KnownExpirationParagraph;

		private void Close() {
			m_TaskCompleter.TrySetResult(true);
		}

		public async Task WaitForUserAsync() {
			await m_TaskCompleter.Task;
		}
	}
}
