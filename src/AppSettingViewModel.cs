/*
 * Loads the app's stored settings into bindable properties when constructed, lets the user pick
 * the game path through a file dialog, and writes everything back when SaveSetting is called.
 * SaveSetting also adds or removes a Startup-folder shortcut, but only when the auto-start choice
 * differs from the stored one.
 */
using ESOTradeDesktop.WPF;
using ESOTradeDesktop.WPF.MVVM;
using Microsoft.Win32;
using System;

namespace ESOTradeDesktop
{
    public class AppSettingViewModel : ViewModelBase
    {
        private string _esoPath;
        private AutoStartMethod _autoStartMethod;

        /// <summary>
        /// Plain auto-property with no change notification, so the UI sees only the value read in
        /// the constructor or one set through a binding.
        /// </summary>
        public bool EnableItemPriceUpdate { get; set; }
        public RelayCommand BrowseESOPathCommand { get; private set; }

        public AppSettingViewModel()
        {
            EnableItemPriceUpdate = Properties.Settings.Default.EnableItemPriceUpdate;
            this.ESOPath = Properties.Settings.Default.ESOPath;
            // The setting is stored as an int, so this cast depends on the member order of
            // AutoStartMethod.
            this.AutoStartMethod = (AutoStartMethod)Properties.Settings.Default.AutoStartMethod;

            BrowseESOPathCommand = new RelayCommand(param => this.BrowseESOPath());
        }

        public string ESOPath
        {
            get { return _esoPath; }
            set
            {
                _esoPath = value;
                OnPropertyChanged("ESOPath");
            }
        }

        public AutoStartMethod AutoStartMethod
        {
            get { return _autoStartMethod; }
            set
            {
                _autoStartMethod = value;
                OnPropertyChanged("AutoStartMethod");
            }
        }

        private void BrowseESOPath()
        {
            OpenFileDialog dialog = new OpenFileDialog();

            // A picked .lnk file comes back as the shortcut's own path rather than being resolved
            // to its target.
            dialog.DereferenceLinks = false;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            dialog.Filter = "(*.*)|*.*";

            // A cancelled or closed dialog leaves ESOPath unchanged.
            if (dialog.ShowDialog() != true)
                return;

            this.ESOPath = dialog.FileName;
        }

        public void SaveSetting()
        {
            Properties.Settings.Default.EnableItemPriceUpdate = this.EnableItemPriceUpdate;

            // This comparison has to run before the stored value is overwritten below. For
            // example, stored 0 (None) with the current value StartWithWindows creates the
            // shortcut, while saving the same value again touches nothing.
            if (Properties.Settings.Default.AutoStartMethod != (int)this.AutoStartMethod)
            {
                if (this.AutoStartMethod == AutoStartMethod.StartWithWindows)
                {
                    Util.CreateShortCut(Environment.SpecialFolder.Startup, "Silent");
                }
                else
                {
                    // Both None and StartESO remove the Startup shortcut.
                    Util.RemoveShortCut(Environment.SpecialFolder.Startup);
                }
            }

            Properties.Settings.Default.AutoStartMethod = (int)this.AutoStartMethod;

            Properties.Settings.Default.ESOPath = this.ESOPath;
            Properties.Settings.Default.Save();
        }
    }
}
