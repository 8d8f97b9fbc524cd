/*
 * Settings window whose Save button has its AppSettingViewModel data context store the settings,
 * then closes; any other data context type throws.
 */
using System.Windows;

namespace ESOTradeDesktop
{
	/// <summary>
	/// Interaction logic for AppSettingView.xaml
	/// </summary>
	public partial class AppSettingView : Window
	{
		public AppSettingView()
		{
			InitializeComponent();
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			((AppSettingViewModel)DataContext).SaveSetting();
			Close();
		}
	}
}
