using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using ESOTradeDesktop.LuaModels;
using Lua;
using MarketPortal;

// The tests share the current directory, the settings, TTCCmd.Instance and the site's port.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ESOTradeDesktop.Tests
{
	/// <summary>
	/// The game's folders in a temporary folder, with the client's folder as the current directory
	/// before anything touches Constants, and the site stand-in at the SiteUri of App.config.
	/// </summary>
	internal static class TestEnvironment
	{
		public static readonly string UserSettingsPath;
		private static MarketPortalServer _site;

		static TestEnvironment()
		{
			string live = Path.Combine(Path.GetTempPath(), "esotrade-" + Guid.NewGuid().ToString("N"), "live");
			string client = Path.Combine(live, "AddOns", "TamrielTradeCentre", "Client");
			Directory.CreateDirectory(client);
			Directory.CreateDirectory(Path.Combine(live, "SavedVariables"));
			UserSettingsPath = Path.Combine(live, "UserSettings.txt");
			File.WriteAllText(UserSettingsPath, "SET LastPlatform \"Live\"\n");
			Environment.CurrentDirectory = client;
		}

		public static void Setup()
		{
		}

		public static void StartSite()
		{
			StopSite();
			_site = new MarketPortalServer(Constants.SiteUri.AbsoluteUri, 100, null, null);
			_site.Start();
		}

		public static void StopSite()
		{
			if (_site != null)
				_site.Dispose();
			_site = null;
		}

		/// <summary>
		/// Signs in at the stand-in as the embedded browser does, and leaves the session cookie
		/// where the client's wininet reads it.
		/// </summary>
		public static void SignIn(string user, bool setGameUID)
		{
			var request = (HttpWebRequest)WebRequest.Create(new Uri(Constants.SiteUri, "Account/Login?returnUrl=Account%2FSetGameUID&user=" + user));
			request.AllowAutoRedirect = false;
			string cookie;
			using (var response = request.GetResponse())
				cookie = response.Headers["Set-Cookie"].Split(';')[0];
			if (setGameUID)
			{
				using (var client = new WebClient())
				{
					client.Headers[HttpRequestHeader.Cookie] = cookie;
					client.DownloadString(new Uri(Constants.SiteUri, "Account/SetGameUID?platform=pc&uid=@" + user));
				}
			}
			Environment.SetEnvironmentVariable("WININET_COOKIES", cookie);
		}

		/// <summary>
		/// Writes the test's saved-variables file, stamped relative to now, where the game keeps it,
		/// and reads it as TTCCmd.ParseAndUpload does.
		/// </summary>
		public static SavedVarModel ParseSavedVariables()
		{
			string data = Path.Combine(Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location), "Data", "TamrielTradeCentre.lua");
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			string path = Path.Combine(Constants.SavedVariableDirectory, Constants.SavedVariableFileName);
			File.WriteAllText(path, Regex.Replace(File.ReadAllText(data), @"NOW([+-]\d+)", m => (now + long.Parse(m.Groups[1].Value)).ToString()));

			string text = Util.ReadFile(path);
			return new LuaSerializer().Deserialize<SavedVarModel>(text.Substring(text.IndexOf("{")));
		}
	}
}
