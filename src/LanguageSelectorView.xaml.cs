/*
 * Language choice window: Confirm takes the culture at the selected index of the view model's
 * supported languages, makes it the default culture for threads, saves it with
 * ShowLanguageSelector turned off, and closes.
 */
using System.Globalization;
using System.Windows;
using ESOTradeDesktop.Properties;

namespace ESOTradeDesktop
{
	/// <summary>
	/// Interaction logic for LanguageSelectorView.xaml
	/// </summary>
	public partial class LanguageSelectorView : Window
	{
		public LanguageSelectorView()
		{
			InitializeComponent();
		}

		private void ConfirmButton_Click(object sender, RoutedEventArgs e)
		{
			var viewModel = (LanguageSelectorViewModel)DataContext;
			var culture = viewModel.SupportedLanguages[viewModel.LanguageSelectedIndex].Item2;

			// The sync thread's log follows the choice too.
			CultureInfo.DefaultThreadCurrentUICulture = culture;
			CultureInfo.DefaultThreadCurrentCulture = culture;

			Settings.Default.Culture = culture;
			Settings.Default.ShowLanguageSelector = false;
			Settings.Default.Save();
			Close();
		}
	}
}
