/*
 * xUnit tests of client helpers: the server region read from the user settings file, error
 * logging, settings saved by the settings view model, language texts, the main window view model's
 * message list and status, and the embedded updater resources. xUnit builds a new instance for
 * each test, so TestEnvironment.Setup runs before every one. The one test that needs the site
 * starts it through TestEnvironment and stops it in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ESOTradeDesktop.Properties;
using ESOTradeDesktop.Resources;
using Xunit;

namespace ESOTradeDesktop.Tests
{
	public class ClientTests
	{
		public ClientTests()
		{
			TestEnvironment.Setup();
		}

		[Fact]
		public void ServerRegionComesFromTheFirstRecognisedSetting()
		{
			// The finally step writes a LastPlatform Live line back, so the file exists again even
			// after the delete below or a failed assert.
			try
			{
				Assert.Equal(ServerRegion.NA, RegionOf("SET LastPlatform \"Live\""));
				Assert.Equal(ServerRegion.EU, RegionOf("SET LastPlatform \"Live-EU\""));
				Assert.Equal(ServerRegion.NA, RegionOf("SET LastRealm \"NA Megaserver\""));
				// The lastplatform PTS line is not recognised, so the EU realm line, which comes
				// ahead of the Live platform line, decides the region.
				Assert.Equal(ServerRegion.EU, RegionOf("SET lastplatform \"PTS\"\nSET LastRealm \"EU Megaserver\"\nSET LastPlatform \"Live\""));
				// Values match case-sensitively: lowercase live gives Unknown, not NA.
				Assert.Equal(ServerRegion.Unknown, RegionOf("SET LastPlatform \"live\""));
				File.Delete(TestEnvironment.UserSettingsPath);
				// With no user settings file at all, the region is Unknown rather than an error.
				Assert.Equal(ServerRegion.Unknown, Util.GetServerRegion());
			}
			finally
			{
				File.WriteAllText(TestEnvironment.UserSettingsPath, "SET LastPlatform \"Live\"\n");
			}
		}

		private static ServerRegion RegionOf(string userSettings)
		{
			File.WriteAllText(TestEnvironment.UserSettingsPath, userSettings);
			return Util.GetServerRegion();
		}

		[Fact]
		public void LogErrorAppendsToTheDaysLog()
		{
			Util.LogError(new InvalidOperationException("first failure"));
			Util.LogError(new InvalidOperationException("second failure"));

			// Both failures land in one file named for today's local date under ErrorLog, relative
			// to the working directory, so the second call appends rather than overwrites.
			string log = File.ReadAllText(Path.Combine("ErrorLog", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
			Assert.Contains("System.InvalidOperationException: first failure", log);
			Assert.Contains("System.InvalidOperationException: second failure", log);
		}

		[Fact]
		public void SaveSettingWritesTheChosenSettings()
		{
			var viewModel = new AppSettingViewModel();
			viewModel.EnableItemPriceUpdate = false;
			viewModel.ESOPath = "/games/eso64.exe";
			viewModel.AutoStartMethod = AutoStartMethod.StartESO;
			viewModel.SaveSetting();

			Assert.False(Settings.Default.EnableItemPriceUpdate);
			Assert.Equal("/games/eso64.exe", Settings.Default.ESOPath);
			// The setting stores the enum's int value, not its name.
			Assert.Equal((int)AutoStartMethod.StartESO, Settings.Default.AutoStartMethod);
		}

		[Fact]
		public void LanguageChoiceSwitchesTheTexts()
		{
			var viewModel = new LanguageSelectorViewModel();

			// The texts change as soon as the index is set, without confirming; index 1 gives the
			// Chinese texts and index 0 the English ones.
			viewModel.LanguageSelectedIndex = 1;
			Assert.Equal("语言选择", viewModel.TitleText);
			Assert.Equal("确认", viewModel.ConfirmButtonText);

			viewModel.LanguageSelectedIndex = 0;
			Assert.Equal("Language Selector", viewModel.TitleText);
			Assert.Equal("Confirm", viewModel.ConfirmButtonText);
		}

		[Fact]
		public void MainWindowShowsTheSyncThreadsLogAndStatus()
		{
			TestEnvironment.StartSite();
			try
			{
				TestEnvironment.SignIn("carol", setGameUID: true);
				// The success message is sent before the view model exists; Single checks that the
				// new view model replays it exactly once.
				TTCCmd.Instance.ReadBuffer();
				TTCCmd.Instance.AttemptLogin();
				var viewModel = new MainWindowViewModel();
				var replayed = viewModel.ConsoleMessages.Single(m => m.Text == StringResource.MsgLoginSuccessful);

				ConsoleMessage latest = null;
				TTCCmd.Instance.MessageReceived += (sender, message) => latest = message;
				bool wasBusy = false;
				// Records whether the progress bar was indeterminate at any property change, since
				// it is false again once the logins finish.
				viewModel.PropertyChanged += (sender, e) => wasBusy |= viewModel.ProgressBarIsIndeterminate;
				// MessageListMaxCount more messages push the replayed one out: the list stays at
				// the cap and its last item is the latest message sent.
				for (int i = 0; i < Constants.MessageListMaxCount; i++)
					TTCCmd.Instance.AttemptLogin();

				Assert.Equal(Constants.MessageListMaxCount, viewModel.ConsoleMessages.Count);
				Assert.DoesNotContain(replayed, viewModel.ConsoleMessages);
				Assert.Same(latest, viewModel.ConsoleMessages.Last());
				Assert.True(wasBusy);
				Assert.False(viewModel.ProgressBarIsIndeterminate);
				Assert.Equal(StringResource.Ready, viewModel.StatusText);
			}
			finally
			{
				TestEnvironment.StopSite();
			}
		}

		[Fact]
		public void TheUpdaterIsEmbeddedWhereTheUpdateCheckReadsIt()
		{
			foreach (var file in new[] { "AutoUpdate.exe", "AutoUpdate.exe.config" })
			{
				// GetManifestResourceStream gives null for a name that is not embedded, which the
				// NotNull assert catches; an empty resource fails the length check.
				using (var resource = typeof(TTCCmd).Assembly.GetManifestResourceStream("ESOTradeDesktop.Updater." + file))
				{
					Assert.NotNull(resource);
					Assert.True(resource.Length > 0);
				}
			}
		}
	}
}
