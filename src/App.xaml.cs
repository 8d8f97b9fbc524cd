/*
 * Starts the application and checks that it can run. It registers a last-chance error handler,
 * deletes a per-user config file that fails to load, moves settings over from an earlier version,
 * and applies the saved culture. It then allows only one running instance by holding a lock file
 * open exclusively, and checks the game folder and the server region. Once every check passes, it
 * runs TTCCmd.Instance.Initialize on a background STA thread. The lock file stays open until
 * OnExit disposes it.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using ESOTradeDesktop.Properties;
using ESOTradeDesktop.Resources;

namespace ESOTradeDesktop
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		#region Private Fields

		/// <summary>
		/// Held open with FileShare.None for the whole run, so a second instance's File.Open of
		/// TTC_Lock fails.
		/// </summary>
		private System.IO.FileStream _lockedFS;

		#endregion

		#region Overrides

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			// Sets the base for the relative paths used below and elsewhere, such as TTC_Lock and
			// the ErrorLog folder.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			try
			{
				// The configuration is opened only to find out whether the user file is corrupt;
				// ex.Filename names that file, and it is deleted before Settings.Default is first
				// read below.
				ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
			}
			catch (ConfigurationErrorsException ex)
			{
				string filename = ex.Filename;

				Util.LogError(ex);
				if (File.Exists(filename))
					File.Delete(filename);
			}

			// UpgradeRequired defaults to True, so a new user.config copies values from the
			// previous version once, then saves false.
			if (Settings.Default.UpgradeRequired)
			{
				Settings.Default.Upgrade();
				Settings.Default.UpgradeRequired = false;
				Settings.Default.Save();
			}

			// The chosen language applies to every text from here on, and to the sync thread.
			CultureInfo.DefaultThreadCurrentUICulture = Settings.Default.Culture;
			CultureInfo.DefaultThreadCurrentCulture = Settings.Default.Culture;
			Thread.CurrentThread.CurrentUICulture = Settings.Default.Culture;
			Thread.CurrentThread.CurrentCulture = Settings.Default.Culture;

			try
			{
				// Any failure to open the file, not only a sharing violation, is reported as
				// already running and ends the process.
				_lockedFS = System.IO.File.Open("TTC_Lock", System.IO.FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			}
			catch (Exception ex)
			{
				Util.LogError(ex);
				MessageBox.Show(StringResource.ErrorApplicationIsAlreadyRunning);
				Environment.Exit(0);
			}

			if (!Directory.Exists(Constants.SavedVariableDirectory))
			{
				MessageBox.Show(StringResource.ErrorInvalidClientPath);
				Environment.Exit(0);
			}

			if (Constants.ServerRegion == ServerRegion.Unknown)
			{
				MessageBox.Show(StringResource.ErrorUnableToDetectServerRegion);
				Environment.Exit(0);
			}

			Thread t = new Thread(TTCCmd.Instance.Initialize);
			t.SetApartmentState(ApartmentState.STA);
			// A background thread does not keep the process alive after the last window closes.
			t.IsBackground = true;
			t.Start();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			_lockedFS.Dispose();
			base.OnExit(e);
		}

		#endregion

		/// <summary>
		/// Logs the exception, shows ErrorDisplay on the UI thread, and always exits with code 1.
		/// Failures while logging or showing the dialog are swallowed, so the exit still runs.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				Util.LogError((Exception)e.ExceptionObject);
				this.Dispatcher.Invoke(() =>
				{
					var errView = new ErrorDisplay((Exception)e.ExceptionObject);
					errView.ShowDialog();
				});
			}
			catch (Exception)
			{
			}

			Environment.Exit(1);
		}
	}
}
