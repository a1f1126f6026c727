/*
 * Collects a shipping address and phone details for the wizard and reports field errors through
 * INotifyDataErrorInfo. Setters for required fields validate right after storing the value, so
 * errors appear as the user types; ValidateAll runs every check so untouched fields also get
 * errors before submission. Errors live in one dictionary keyed by property name with at most one
 * message each; adding or removing an entry raises ErrorsChanged, and HasErrors is true whenever
 * the dictionary is non-empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace LicenseWizard {
	public class WizConGatherShippingInfoVm : ViewModelBase, IShippingAddress, INotifyDataErrorInfo {
		private string m_Name;
		private string m_Company;
		private string m_Country;
		private string m_Address1;
		private string m_Address2;
		private string m_Address3;
		private string m_PostalCode;
		private string m_City;
		private string m_Province;
		private bool m_ResidentialAddress;
		private string m_PhoneCountry;
		private string m_PhoneNumber;
		private string m_PhoneExtension;
		/// <summary>
		/// One message per property name, replaced on each failed check and removed on a passing
		/// one.
		/// </summary>
		private readonly IDictionary<string, string> m_Errors;
		/// <summary>
		/// The country prefix needs a plus and one or more digits, e.g. "+1" passes and "1" or ""
		/// fails; the number allows only digits, parentheses and hyphens, so a space fails; the
		/// extension allows only digits and also matches the empty string.
		/// </summary>
		private static readonly Regex c_ValidPhoneCountry = new Regex("^\\+[0-9]+$");
		private static readonly Regex c_ValidPhoneNumber = new Regex("^[0-9()-]+$");
		private static readonly Regex c_ValidPhoneExtension = new Regex("^[0-9]*$");

		public WizConGatherShippingInfoVm() {
			m_Errors = new Dictionary<string, string>();
		}

		public string Name {
			get {
				return m_Name;
			}
			set {
				SetProperty(ref m_Name, value);
				ValidateName();
			}
		}

		/// <summary>
		/// The property name is passed explicitly because CallerMemberName would otherwise supply
		/// the validator's own name, giving error keys that no field binds to.
		/// </summary>
		private void ValidateName() {
			if (CheckNotEmpty(Name, "Name")) {
				ClearError("Name");
			}
		}

		public string Company {
			get {
				return m_Company;
			}
			set {
				SetProperty(ref m_Company, value);
				ValidateCompany();
			}
		}

		private void ValidateCompany() {
			if (CheckNotEmpty(Company, "Company")) {
				ClearError("Company");
			}
		}

		public string Country {
			get {
				return m_Country;
			}
			set {
				SetProperty(ref m_Country, value);
				ValidateCountry();
			}
		}

		private void ValidateCountry() {
			if (CheckNotEmpty(Country, "Country")) {
				ClearError("Country");
			}
		}

		public string Address1 {
			get {
				return m_Address1;
			}
			set {
				SetProperty(ref m_Address1, value);
				ValidateAddress();
			}
		}

		private void ValidateAddress() {
			if (CheckNotEmpty(Address1, "Address1")) {
				ClearError("Address1");
			}
		}

		/// <summary>
		/// Address2, Address3, PostalCode, Province and ResidentialAddress are optional and never
		/// validated.
		/// </summary>
		public string Address2 {
			get {
				return m_Address2;
			}
			set {
				SetProperty(ref m_Address2, value);
			}
		}

		public string Address3 {
			get {
				return m_Address3;
			}
			set {
				SetProperty(ref m_Address3, value);
			}
		}

		public string PostalCode {
			get {
				return m_PostalCode;
			}
			set {
				SetProperty(ref m_PostalCode, value);
			}
		}

		public string City {
			get {
				return m_City;
			}
			set {
				SetProperty(ref m_City, value);
				ValidateCity();
			}
		}

		private void ValidateCity() {
			if (CheckNotEmpty(City, "City")) {
				ClearError("City");
			}
		}

		public string Province {
			get {
				return m_Province;
			}
			set {
				SetProperty(ref m_Province, value);
			}
		}

		public bool ResidentialAddress {
			get {
				return m_ResidentialAddress;
			}
			set {
				SetProperty(ref m_ResidentialAddress, value);
			}
		}

		public string PhoneCountry {
			get {
				return m_PhoneCountry;
			}
			set {
				SetProperty(ref m_PhoneCountry, value);
				ValidatePhoneCountry();
			}
		}

		private void ValidatePhoneCountry() {
			// A null value is stored as empty in the backing field without a change notification,
			// so the regex gets a string and a null entry fails with the prefix message.
			if (m_PhoneCountry == null) {
				m_PhoneCountry = string.Empty;
			}
			if (!c_ValidPhoneCountry.Match(PhoneCountry).Success) {
				m_Errors["PhoneCountry"] = "Country phone must be a \"+\" followed by one or more digits";
				OnErrorChanged("PhoneCountry");
			} else {
				ClearError("PhoneCountry");
			}
		}
		public string PhoneNumber {
			get {
				return m_PhoneNumber;
			}
			set {
				SetProperty(ref m_PhoneNumber, value);
				ValidatePhoneNumber();
			}
		}

		private void ValidatePhoneNumber() {
			// Empty is checked first to give its own message; otherwise "(555)-1234" passes and
			// "555 1234" fails on the space.
			if (string.IsNullOrEmpty(PhoneNumber)) {
				m_Errors["PhoneNumber"] = "Phone number must not be empty";
				OnErrorChanged("PhoneNumber");
			} else if (!c_ValidPhoneNumber.Match(PhoneNumber).Success) {
				m_Errors["PhoneNumber"] = "Phone number may only contain \"(\", \")\", \"-\" and digits";
				OnErrorChanged("PhoneNumber");
			} else {
				ClearError("PhoneNumber");
			}
		}

		public string PhoneExtension {
			get {
				return m_PhoneExtension;
			}
			set {
				SetProperty(ref m_PhoneExtension, value);
				ValidatePhoneExtension();
			}
		}

		private void ValidatePhoneExtension() {
			// Null becomes empty, which the pattern accepts, so a missing extension is valid while
			// "12a" fails.
			if (m_PhoneExtension == null) {
				m_PhoneExtension = string.Empty;
			}
			if (!c_ValidPhoneExtension.Match(PhoneExtension).Success) {
				m_Errors["PhoneExtension"] = "Phone extension may only contain digits";
				OnErrorChanged("PhoneExtension");
			} else {
				ClearError("PhoneExtension");
			}
		}

		/// <summary>
		/// Order only affects the sequence of ErrorsChanged events; each check touches only its own
		/// key.
		/// </summary>
		public void ValidateAll() {
			ValidateName();
			ValidateCompany();
			ValidateCountry();
			ValidateAddress();
			ValidateCity();
			ValidatePhoneCountry();
			ValidatePhoneNumber();
			ValidatePhoneExtension();
		}

		#region INotifyDataErrorInfo implementation

		/// <summary>
		/// Yields the single stored message or nothing, so bindings see at most one error per
		/// field.
		/// </summary>
		public IEnumerable GetErrors(string propertyName) {
			string t;
			if (m_Errors.TryGetValue(propertyName, out t)) {
				yield return t;
			}
		}

		public bool HasErrors => m_Errors.Any();

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		protected void OnErrorChanged([CallerMemberName] string propName = null) {
			OnErrorsChanged(new DataErrorsChangedEventArgs(propName));
		}
		protected void OnErrorsChanged(DataErrorsChangedEventArgs args) {
			ErrorsChanged?.Invoke(this, args);
		}

		/// <summary>
		/// Raises ErrorsChanged only when an error was actually removed, so passing checks on clean
		/// fields stay silent.
		/// </summary>
		protected void ClearError([CallerMemberName] string property = null) {
			if (property != null && m_Errors.Remove(property)) {
				OnErrorChanged(property);
			}
		}
		/// <summary>
		/// Returns true only for a non-empty value; on failure it stores "&lt;property&gt; must not
		/// be empty" and raises the event, and a null property name returns false without recording
		/// anything.
		/// </summary>
		protected bool CheckNotEmpty(string value, [CallerMemberName] string property = null) {
			if (property == null) {
				return false;
			}
			if (string.IsNullOrEmpty(value)) {
				m_Errors[property] = property + " must not be empty";
				OnErrorChanged(property);
				return false;
			}
			return true;
		}
		#endregion
	}
}
