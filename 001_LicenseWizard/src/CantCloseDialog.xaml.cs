using System.Windows;

namespace LicenseWizard
{
    /// <summary>
    /// Tells the user that the wizard cannot be closed while it is busy.
    /// </summary>
    public partial class CantCloseDialog : Window
    {
        public CantCloseDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
