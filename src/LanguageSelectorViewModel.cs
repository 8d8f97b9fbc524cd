/*
 * Backs a language-picker dialog that offers English and Simplified Chinese. Each selection
 * switches the current thread's cultures and re-raises the text properties, so bound labels reload
 * from the resource strings in the new language.
 */
using ESOTradeDesktop.Resources;
using ESOTradeDesktop.WPF.MVVM;
using System;
using System.Globalization;
using System.Threading;

namespace ESOTradeDesktop
{
    internal class LanguageSelectorViewModel : ViewModelBase
    {
        private Int32 _languageSelectedIndex;

        public LanguageSelectorViewModel()
        {
            SupportedLanguages = new Tuple<String, CultureInfo>[]
            {
            new Tuple<string, CultureInfo>("English", new CultureInfo("en-US")),
            new Tuple<string, CultureInfo>("简体中文", new CultureInfo("zh-CN"))
            };

            // Set on the field rather than the property, so constructing the model does not change
            // the thread's culture.
            _languageSelectedIndex = 0;
        }

        public Tuple<String, CultureInfo>[] SupportedLanguages
        { get; private set; }
        public String TitleText
        {
            get
            {
                return StringResource.LanguageSelectorTitle;
            }
        }

        public String SelectLanguageLabelText
        {
            get { return StringResource.Language; }
        }

        public String ConfirmButtonText
        {
            get { return StringResource.Confirm; }
        }

        public Int32 LanguageSelectedIndex
        {
            get { return _languageSelectedIndex; }
            set
            {
                _languageSelectedIndex = value;

                // Only the current thread changes. Any index other than 0 or 1 throws here, after
                // the field has already been updated.
                Thread.CurrentThread.CurrentUICulture = SupportedLanguages[value].Item2;
                Thread.CurrentThread.CurrentCulture = SupportedLanguages[value].Item2;

                // Each resource-backed text property is announced so that bindings fetch its
                // localized value again.
                OnPropertyChanged("TitleText");
                OnPropertyChanged("ConfirmButtonText");
                OnPropertyChanged("SelectLanguageLabelText");
                OnPropertyChanged("SelectedLanguage");
            }
        }
    }
}
