/*
 * Shows the agreement window; confirming records HasAgreedToAgreement in the user settings, saves
 * them at once and closes the window.
 */
using System.Windows;
using ESOTradeDesktop.Properties;

namespace ESOTradeDesktop
{
	/// <summary>
	/// Interaction logic for AgreementView.xaml
	/// </summary>
	public partial class AgreementView : Window
	{
		public AgreementView()
		{
			InitializeComponent();
		}

		private void ConfirmButton_Click(object sender, RoutedEventArgs e)
		{
			Settings.Default.HasAgreedToAgreement = true;
			Settings.Default.Save();
			Close();
		}
	}
}
