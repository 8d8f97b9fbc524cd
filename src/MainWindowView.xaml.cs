/*
 * Builds the main window after the first-start dialogs, in order: language selector, then
 * agreement, then a one-time notice and desktop shortcut. It adds a tray icon: a double-click
 * restores the window and the Exit item closes it. Minimising hides the window to the tray, and a
 * Silent command-line argument starts it hidden. Closing asks TTCCmd.Instance to stop.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using ESOTradeDesktop.Properties;
using ESOTradeDesktop.Resources;

namespace ESOTradeDesktop
{
	/// <summary>
	/// Interaction logic for MainWindowView.xaml
	/// </summary>
	public partial class MainWindowView : Window
	{
		#region Constructor

		public MainWindowView()
		{
			// The language is chosen on the first start, before the agreement.
			if (Settings.Default.ShowLanguageSelector)
			{
				var languageSelectorView = new LanguageSelectorView();
				languageSelectorView.ShowDialog();
			}

			if (!Settings.Default.HasAgreedToAgreement)
			{
				var agreementView = new AgreementView();
				agreementView.ShowDialog();

				// The dialog's result is ignored; only the saved setting decides, so AgreementView
				// must set HasAgreedToAgreement itself or the process exits.
				if (!Settings.Default.HasAgreedToAgreement)
					Environment.Exit(0);
			}

			if (Settings.Default.IsFirstExecute)
			{
				MessageBox.Show(StringResource.MsgUpdateNotRealTime, string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);

				// Saved before the shortcut is created, so an exception from CreateShortCut does
				// not bring the notice back on the next start.
				Settings.Default.IsFirstExecute = false;
				Settings.Default.Save();

				Util.CreateShortCut(Environment.SpecialFolder.Desktop);
			}

			InitializeComponent();

			var ni = new System.Windows.Forms.NotifyIcon
			{
				Icon = new Icon("Client.ico"),
				Visible = true
			};
			ni.DoubleClick +=
				delegate(object sender, EventArgs args)
				{
					Show();
					WindowState = WindowState.Normal;
				};

			var mi = new System.Windows.Forms.MenuItem();
			mi.Text = StringResource.Exit;
			mi.Click += delegate(object sender, EventArgs args)
			{
				Close();
			};
			ni.ContextMenu = new System.Windows.Forms.ContextMenu();
			ni.ContextMenu.MenuItems.Add(mi);
			// Closing the window, by its X or by Exit, takes the tray icon away with it.
			Closed += delegate(object sender, EventArgs args)
			{
				ni.Dispose();
			};

			var commandLineArgs = Environment.GetCommandLineArgs();
			// Contains matches whole arguments case-sensitively, so only the exact argument Silent
			// hides the window.
			if (commandLineArgs.Contains("Silent"))
			{
				Hide();
			}
		}

		#endregion

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			TTCCmd.Instance.RequestStop();
		}

		private void Window_StateChanged(object sender, EventArgs e)
		{
			// Once hidden, the window is not in the taskbar; only a double-click on the tray icon
			// shows it again.
			if (WindowState == WindowState.Minimized)
			{
				Hide();
			}
		}
	}
}
