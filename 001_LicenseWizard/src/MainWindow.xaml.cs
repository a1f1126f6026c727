using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Runtime.InteropServices;
using LicenseWizard.Tools;

namespace LicenseWizard
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
			MainVm vm = new MainVm();
			DataContext = vm;
			// Not awaited, so the constructor returns and the window appears while the wizard
			// runs.
			StartAndForget(vm);
		}

		/// <summary>
		/// This is async void; an exception escaping here would reach the dispatcher. The catch
		/// shows the error, ends the run and leaves the window open.
		/// </summary>
		protected async void StartAndForget(MainVm mainVm)
		{
			try
			{
				var args = Environment.GetCommandLineArgs();

				await mainVm.RunAsync(args);
			}
			catch (Exception ex)
			{
				// Note: Only expected exceptions are handled in the vm.
				MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void HandleClosing(object sender, CancelEventArgs e) 
		{
			var busyInd = DataContext as IBusyIndicator;
			// Closing is refused while the view model reports busy.
			if (busyInd != null && busyInd.IsBusy) 
			{
				// Note: This is safety only. DO NOT CALL for every click on close"
				// We could cancel the task if still busy ...
				CantCloseDialog cantClose= new CantCloseDialog { Owner = this};
				cantClose.ShowDialog();
				e.Cancel = true;
				return;
			}
		}
		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri)
			{
				UseShellExecute = true
			});
			e.Handled = true;
		}

		private void ShieldIcon_OnLoaded(object sender, RoutedEventArgs e)
		{
			Image imgE = sender as Image;
			if (imgE == null)
			{
				return;
			}
			int w = (int)SystemParameters.SmallIconWidth;
			int h = (int)SystemParameters.SmallIconHeight;

			// Loads an icon at the system small-icon size, with no module handle.
			var icon = LoadImage(IntPtr.Zero, @"#106", 1, w, h, 0);
			var bitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
				icon,
				System.Windows.Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());
			// The bitmap holds a copy, so the icon, loaded without LR_SHARED, is released here.
			DestroyIcon(icon);

			imgE.Source = bitmap;
			imgE.Width = w;
			imgE.Height = h;
			// The right margin of half the icon width keeps a gap before the adjacent content.
			imgE.Margin = new Thickness(0, 0, w / 2, 0);
		}

		[DllImport("user32.dll")]
		static extern IntPtr LoadImage(IntPtr hinst, string lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

		[DllImport("user32.dll")]
		static extern bool DestroyIcon(IntPtr hIcon);
	}
}
