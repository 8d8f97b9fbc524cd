/*
 * Drives the main window: a message log, status text, last sync time and a busy indicator, all fed
 * by events from TTCCmd.Instance, plus commands to copy a message, open help, open settings or log
 * in. Messages buffered in TTCCmd.Instance are replayed into the log before the event handlers are
 * attached, and later ones arrive through OnMessageReceived. The log uses MTObservableCollection
 * so that additions made off the UI thread still reach bound views.
 */
using ESOTradeDesktop.Resources;
using ESOTradeDesktop.WPF.MVVM;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

namespace ESOTradeDesktop
{
    class MainWindowViewModel : ViewModelBase
    {
        private String _statusText;
        private String _lastSyncTimeString;
        private Boolean _progressBarIsIndeterminate;

        public MainWindowViewModel()
        {
            ConsoleMessages = new MTObservableCollection<ConsoleMessage>();

            CopyConsoleMessageCommand = new RelayCommand(
                param => CopySelectedConsoleMessage(),
                param => SelectedConsoleMessage != null);

            ViewHelpCommand = new RelayCommand(
                param => this.ShowWebPage(new Uri("http://market-portal.example/help/")));

            OpenSettingCommand = new RelayCommand(
                param => this.OpenSetting());

            LoginCommand = new RelayCommand(
                param => ShowLoginView(),
                param => TTCCmd.Instance.CanPostSelfTrade == false);

            // A null result means nothing is buffered, and the log starts empty.
            var messages = TTCCmd.Instance.ReadBuffer();

            if (messages != null)
            {
                foreach (var msg in messages)
                {
                    ConsoleMessages.Add(msg);
                }
            }

            // Subscribing after the replay keeps the buffered messages ahead of newly received
            // ones in the log.
            TTCCmd.Instance.DataSynced += OnDataSynced;
            TTCCmd.Instance.IsBusyChanged += OnIsBusyChanged;
            TTCCmd.Instance.StatusChanged += OnStatusChanged;
            TTCCmd.Instance.MessageReceived += OnMessageReceived;
        }

        public MTObservableCollection<ConsoleMessage> ConsoleMessages { get; private set; }

        /// <summary>
        /// Plain property without change notification. Bound views set it, and the copy command
        /// reads it.
        /// </summary>
        public ConsoleMessage SelectedConsoleMessage { get; set; }

        public RelayCommand CopyConsoleMessageCommand { get; private set; }

        public RelayCommand ViewHelpCommand { get; private set; }

        public RelayCommand LoginCommand { get; private set; }

        public RelayCommand OpenSettingCommand { get; private set; }

        public String StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        public String LastSyncTimeString
        {
            get { return _lastSyncTimeString; }
            set
            {
                _lastSyncTimeString = value;
                OnPropertyChanged("LastSyncTimeString");
            }
        }

        public Boolean ProgressBarIsIndeterminate
        {
            get { return _progressBarIsIndeterminate; }
            set
            {
                _progressBarIsIndeterminate = value;
                OnPropertyChanged("ProgressBarIsIndeterminate");
            }
        }

        private void OnStatusChanged(object sender, String e)
        {
            this.StatusText = e;
        }

        private void OnIsBusyChanged(object sender, Boolean e)
        {
            this.ProgressBarIsIndeterminate = e;
        }

        private void OnDataSynced(object sender, DateTime e)
        {
            // The event's DateTime argument is ignored, and the time shown is the local clock when
            // the handler runs.
            this.LastSyncTimeString = DateTime.Now.ToShortTimeString();
        }

        private void OnMessageReceived(object sender, ConsoleMessage e)
        {
            // Locking the collection's SyncRoot keeps each add and its trim together when messages
            // arrive from several threads at once.
            lock (((System.Collections.ICollection)ConsoleMessages).SyncRoot)
            {
                ConsoleMessages.Add(e);

                // The log keeps at most 100 entries, dropping the oldest.
                if (ConsoleMessages.Count > Constants.MessageListMaxCount)
                {
                    // Each call adds only one item, so one removal is enough. The 101st message
                    // makes Count 101, index 0 is dropped, and Count is back to 100.
                    ConsoleMessages.RemoveAt(0);
                }
            }
        }

        private void ShowLoginView()
        {
            WebLoginView loginView = new WebLoginView();
            // ShowDialog blocks until the login window closes.
            loginView.ShowDialog();
        }

        private void ShowWebPage(Uri uri)
        {
            Process.Start(uri.ToString());
        }

        private void OpenSetting()
        {
            AppSettingView settingsView = new AppSettingView();

            // Opens modally, with a new settings view created on each call.
            settingsView.ShowDialog();
        }

        private void CopySelectedConsoleMessage()
        {
            Clipboard.SetText(this.SelectedConsoleMessage.Text);
        }
    }
}
