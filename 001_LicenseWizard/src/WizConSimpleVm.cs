namespace LicenseWizard
{
    /// <summary>
    /// A text with an optional link below it.
    /// </summary>
    public class WizConSimpleVm : ViewModelBase
    {
        private string m_Text1;
        private string m_LinkText1;
        private string m_LinkUrl1;

        public string Text1
        {
            get { return m_Text1; }
            set { SetProperty(ref m_Text1, value); }
        }

        public string LinkText1
        {
            get { return m_LinkText1; }
            set { SetProperty(ref m_LinkText1, value); }
        }

        /// <summary>
        /// The three values are independent. Setting one neither clears nor checks the others.
        /// </summary>
        public string LinkUrl1
        {
            get { return m_LinkUrl1; }
            set { SetProperty(ref m_LinkUrl1, value); }
        }
    }
}
