/*
 * Login window: it opens the site's login page with a returnUrl of Account/SetGameUID, and after
 * every navigation asks TTCCmd.Instance to try logging in again. Once logged in, it closes with
 * DialogResult true if a game UID is set. Otherwise it sends the browser to
 * SetGameUID?platform=pc, unless it is already on that path.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ESOTradeDesktop
{
	/// <summary>
	/// Interaction logic for WebLoginView.xaml
	/// </summary>
	public partial class WebLoginView : Window
	{
		#region Const

		private const string loginPath = "Account/Login";
		private const string setGameUIDPath = "Account/SetGameUID";

		#endregion

		#region Constructor

		public WebLoginView()
		{
			InitializeComponent();
			System.UriBuilder uriBuilder = new System.UriBuilder(Constants.SiteUri);
			uriBuilder.Path = loginPath;
			// The return path is URL-encoded, so Account/SetGameUID becomes Account%2fSetGameUID.
			uriBuilder.Query = "returnUrl=" + HttpUtility.UrlEncode(setGameUIDPath);
			WebBrowser.Navigate(uriBuilder.Uri);
		}

		#endregion

		#region Event Handler

		private void WebBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{
			TTCCmd.Instance.AttemptLogin();

			if (TTCCmd.Instance.IsLoggedIn)
			{
				if (TTCCmd.Instance.IsGameUIDSet)
				{
					DialogResult = true;
					WebBrowser.Dispose();
					Close();
				}
				else
				{
					System.UriBuilder builder = new System.UriBuilder(Constants.SiteUri);
					builder.Path = setGameUIDPath;
					builder.Query = "platform=pc";
					var uri = builder.Uri;
					// Compares paths only, case-insensitively, so a SetGameUID page with any query
					// is not navigated to again, which would repeat on every Navigated event.
					if (System.Uri.Compare(e.Uri, uri, UriComponents.Path, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) != 0)
					{
						((WebBrowser)sender).Navigate(uri);
					}
				}
			}
		}

		#endregion
	}
}
