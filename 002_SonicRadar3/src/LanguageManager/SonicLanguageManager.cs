using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LanguageManager
{
    /// <summary>
    /// Wraps one ENhLanguage value with the culture code used in resource file names and the
    /// display name shown in the picker.
    /// </summary>
    public class Language
    {
        private LanguageManagerCOMLib.ENhLanguage _ELang;
        public LanguageManagerCOMLib.ENhLanguage ELang
        {
            get { return _ELang; }
            set
            {
                // Fill runs on every assignment, so CodeName and FriendlyName always follow the
                // last value set.
                _ELang = value;
                Fill();
            }
        }

        public string FriendlyName { get; private set; }
        public string CodeName { get; private set; }

        /// <summary>
        /// Fill does not run here, so CodeName and FriendlyName stay null until ELang is assigned.
        /// </summary>
        public Language() { }

        public Language(LanguageManagerCOMLib.ENhLanguage elang)
        {
            ELang = elang;
        }

        private void Fill()
        {
            // A value with no case leaves CodeName and FriendlyName unchanged, which is null on a
            // fresh instance.
            switch (_ELang)
            {
                case LanguageManagerCOMLib.ENhLanguage.NH_FRE_LANG: CodeName = "fr-fr"; FriendlyName = "Français"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_GER_LANG: CodeName = "de-DE"; FriendlyName = "Deutsch"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_CHS_LANG: CodeName = "zh-CN"; FriendlyName = "简体中文"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_CHT_LANG: CodeName = "zh-TW"; FriendlyName = "繁體中文"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_ITA_LANG: CodeName = "it-IT"; FriendlyName = "Italiano"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_JPN_LANG: CodeName = "ja-JP"; FriendlyName = "日本語"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_KOR_LANG: CodeName = "ko-KR"; FriendlyName = "한국어"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_RUS_LANG: CodeName = "ru-RU"; FriendlyName = "Русский"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_POL_LANG: CodeName = "pl-PL"; FriendlyName = "Polski"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_POR_LANG: CodeName = "pt-PT"; FriendlyName = "Português"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_SPA_LANG: CodeName = "es-ES"; FriendlyName = "Español"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_ENG_LANG: CodeName = "en-US"; FriendlyName = "English"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_DAN_LANG: CodeName = "da-DK"; FriendlyName = "Dansk"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_DUT_LANG: CodeName = "nl-NL"; FriendlyName = "Nederlands"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_HUN_LANG: CodeName = "hu-HU"; FriendlyName = "Magyar"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_ROM_LANG: CodeName = "ro-RO"; FriendlyName = "Română"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_SLO_LANG: CodeName = "sl-SI"; FriendlyName = "Slovenščina"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_SWE_LANG: CodeName = "sv-SE"; FriendlyName = "Svenska"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_TUR_LANG: CodeName = "tr-TR"; FriendlyName = "Türkçe"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_UKR_LANG: CodeName = "uk-UA"; FriendlyName = "Українська"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_ARA_LANG: CodeName = "ar-AE"; FriendlyName = "العربية"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_CSY_LANG: CodeName = "cs-CZ"; FriendlyName = "čeština"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_IND_LANG: CodeName = "id-ID"; FriendlyName = "Indonesia"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_THA_LANG: CodeName = "th-TH"; FriendlyName = "Thailand"; break;
                case LanguageManagerCOMLib.ENhLanguage.NH_VIE_LANG: CodeName = "vi-VN"; FriendlyName = "Việt nam"; break;
                default: break;
            }
        }

        /// <summary>
        /// The combo box shows this text for each item.
        /// </summary>
        public override string ToString()
        {
            return FriendlyName;
        }

        /// <summary>
        /// Equality goes by ELang only, so a freshly built Language matches the list item holding
        /// the same value. obj must be a Language or null, because the cast throws for any other
        /// type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (null != obj)
            {
                Language lang = (Language)obj;
                return (lang.ELang == ELang);
            }
            return false;
        }

        /// <summary>
        /// Hashes the same enum value that Equals compares, so equal items hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)ELang;
        }
    }

    public class LanguageList : ObservableCollection<Language>
    {
        public LanguageList() : base() { }
    }

    /// <summary>
    /// an extension of combobox to display and manage language
    /// </summary>
    public class LanguageComboBox : ComboBox, LanguageManagerCOMLib.ILanguageNotificationClient
    {
        public static readonly DependencyProperty LanguageListProperty
            = DependencyProperty.Register("LanguageList", typeof(LanguageList), typeof(LanguageComboBox), new FrameworkPropertyMetadata(null, OnLanguageListChanged));

        public LanguageList LanguageList
        {
            get { return (LanguageList)GetValue(LanguageListProperty); }
            set { SetValue(LanguageListProperty, value); }
        }

        /// <summary>
        /// Replacing the list rebuilds the items first, then selects the current language among
        /// them.
        /// </summary>
        private static void OnLanguageListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LanguageComboBox)d).UpdateItemSource();
            ((LanguageComboBox)d).UpdateSelectedItem();
        }

        private LanguageManagerCOMLib.ILanguageManager _languageManagerCOM;

        public LanguageComboBox() : base()
        {
            // Becoming visible again also refreshes the items and the selection, so they match the
            // shared language service.
            Loaded += LanguageComboBox_Loaded;
            Unloaded += LanguageComboBox_Unloaded;
            SelectionChanged += LanguageComboBox_SelectionChanged;
            IsVisibleChanged += LanguageComboBox_IsVisibleChanged;
        }

        private void LanguageComboBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateItemSource();
            UpdateSelectedItem();
        }

        private void LanguageComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again after Unloaded, which dropped the manager, so it is created
            // again here.
            if (_languageManagerCOM == null)
                CreateManagerCOM();
            UpdateItemSource();
            UpdateSelectedItem();
        }

        private void LanguageComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregisters so the language service stops calling back into a control that left the
            // tree.
            if (_languageManagerCOM != null)
                CleanManagerCOM();
        }

        private void CreateManagerCOM()
        {
            _languageManagerCOM = new LanguageManagerCOMLib.LanguageManagerCOMClass();
            _languageManagerCOM.RegisterNotificationClient(this); //register to the language dll
        }

        private void CleanManagerCOM()
        {
            _languageManagerCOM.UnregisterNotificationClient(this);
            _languageManagerCOM = null;
        }

        /// <summary>
        /// la callback qui notifie le combobox que la lanque a changé
        /// </summary>
        public void LanguageChanged(LanguageManagerCOMLib.ENhLanguage eLanguage)
        {
            // Queues the update on the application dispatcher at DataBind priority, so
            // SelectedItem is not set inside the notification call.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)delegate
            {
                UpdateSelectedItem();
            });
        }

        /// <summary>
        /// met à jour les items du combo box 
        /// </summary>
        private void UpdateItemSource()
        {
            if (_languageManagerCOM == null)
                CreateManagerCOM();

            // An explicitly set LanguageList takes precedence over the languages reported by the
            // manager.
            if (LanguageList != null)
            {
                ItemsSource = LanguageList;
                return;
            }

            List<Language> lslang = new List<Language>();

            int nbrLanguages;
            _languageManagerCOM.GetSupportedLanguagesCount(out nbrLanguages);

            LanguageManagerCOMLib.ILanguageInfo LangInfo = null;
            LanguageManagerCOMLib.ENhLanguage ELang = default(LanguageManagerCOMLib.ENhLanguage);
            for (int i = 0; i < nbrLanguages; i++)
            {
                // LangInfo and ELang are reused through ref on every pass; each Language copies
                // the enum value, so earlier items are not changed.
                _languageManagerCOM.GetSupportedlanguage(i, ref LangInfo);
                LangInfo.GetType(ref ELang);
                lslang.Add(new Language(ELang));
            }
            ItemsSource = lslang;
        }

        /// <summary>
        /// met à jour l'item sélectionné du combo avec la langue courante via la dll langage
        /// </summary>
        private void UpdateSelectedItem()
        {
            // Reads the current language from a new manager instance, so it does not depend on
            // _languageManagerCOM.
            LanguageManagerCOMLib.ENhLanguage ELang = default(LanguageManagerCOMLib.ENhLanguage);
            (new LanguageManagerCOMLib.LanguageManagerCOMClass() as LanguageManagerCOMLib.ILanguageManager).GetNhLanguage(ref ELang);
            // This new instance becomes the selected item because Equals matches it by ELang to
            // the item already in ItemsSource.
            SelectedItem = new Language(ELang);
        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection adds no item, so nothing is sent to the manager.
            if (e.AddedItems.Count > 0)
            {
                // Setting SelectedItem in UpdateSelectedItem also ends up here and writes back the
                // language it just read.
                LanguageManagerCOMLib.ENhLanguage ELang = ((Language)e.AddedItems[0]).ELang;
                (new LanguageManagerCOMLib.LanguageManagerCOMClass() as LanguageManagerCOMLib.ILanguageManager).SetNhLanguage(ELang);
            }
        }

    }

    /// <summary>
    /// the WPF localization manager
    /// </summary>
    public class Manager : LanguageManagerCOMLib.ILanguageNotificationClient
    {
        /// <summary>
        /// Type of resource files to be used for Localization
        /// </summary>
        public enum LocalizationResourceType
        {
            /// <summary>
            /// localisation is a file like "Localization/Localization.[lang code name].xaml"
            /// </summary>
            LocalizationFileGenerated,

            /// <summary>
            /// use default localization files from WELSAVEX SW with path like "Localization/[lang code name]/LocalizationDictionary.[lang code name].xaml"
            /// </summary>
            DefaultWELSAVEXLocalizationFiles
        }

        private ResourceDictionary resources;
        private LanguageManagerCOMLib.ILanguageManager languageManagerCOM;
        private bool isInitialized = false;
        private ResourceDictionary languageResources;

        private LocalizationResourceType locType = LocalizationResourceType.LocalizationFileGenerated;

        /// <summary>
        /// constructor using the <seealso cref="LocalizationResourceType.LocalizationFileGenerated"/> as the default <seealso cref="LocalizationResourceType"/>
        /// </summary>
        public Manager() : base() { }

        /// <summary>
        /// constructor having possibility to define the <paramref name="locType"/>.
        /// </summary>
        /// <param name="locType">type of resource files to be used for Localization</param>
        public Manager(LocalizationResourceType locType) : base() { this.locType = locType; }

        /// <summary>
        /// Initialize the localization for the given <paramref name="resources"/>
        /// </summary>
        /// <param name="resources"><seealso cref="ResourceDictionary"/> for which we need localization.</param>
        public void InitializeUILanguage(ResourceDictionary resources)
        {
            // Calling this a second time throws, so the COM client is registered only once per
            // instance.
            if (isInitialized)
                throw new Exception("LanguageManager Already iniatialized!");
            
            this.resources = resources;

            //Register to language manager Event
            languageManagerCOM = new LanguageManagerCOMLib.LanguageManagerCOMClass();
            languageManagerCOM.RegisterNotificationClient(this);

            LanguageManagerCOMLib.ENhLanguage eLang = default(LanguageManagerCOMLib.ENhLanguage);
            languageManagerCOM.GetNhLanguage(ref eLang);

            // English is merged first and the current language is merged after it. WPF looks up
            // the last merged dictionary first, so keys missing from a translation fall back to
            // English.
            this.LoadResources(resources, LanguageManagerCOMLib.ENhLanguage.NH_ENG_LANG); //to have a default (English)

            //if needed load current language
            if (eLang != LanguageManagerCOMLib.ENhLanguage.NH_ENG_LANG)
                LoadResources(resources, eLang);

            // The flag is set only after every step above has succeeded.
            isInitialized = true;
        }

        /// <summary>
        /// Free memory about <seealso cref="ResourceDictionary"/>
        /// </summary>
        public void UninitializeUILanguage()
        {
            // Dictionaries already merged stay in resources after unregistering.
            languageManagerCOM.UnregisterNotificationClient(this);
            isInitialized = false;
        }

        /// <summary>
        /// Change the lnguage to the wanted one <paramref name="lang"/>.
        /// </summary>
        /// <param name="lang">Target language</param>
        public void SetNhLanguage(LanguageManagerCOMLib.ENhLanguage lang)
        {
            // Does nothing before InitializeUILanguage. The texts change only when the manager
            // calls LanguageChanged.
            if (languageManagerCOM != null)
                languageManagerCOM.SetNhLanguage(lang);
        }

        /// <summary>
        /// the callback given to language lib to notify us of any change
        /// </summary>
        public void LanguageChanged(LanguageManagerCOMLib.ENhLanguage eLanguage)
        {
            // The previous language's dictionary is dropped and the new one merged on top of
            // English, so keys missing from the new translation fall back to English.
            resources.MergedDictionaries.Remove(languageResources);
            if (eLanguage != LanguageManagerCOMLib.ENhLanguage.NH_ENG_LANG)
                LoadResources(resources, eLanguage);
            // Raised after loading, so handlers see the new texts.
            if (LanguageChangedEvent != null)
                LanguageChangedEvent(this, new EventArgs());
        }

        /// <summary>
        /// the event raised to notify of a language change
        /// </summary>
        public event EventHandler LanguageChangedEvent;

        /// <summary>
        /// load XAML dictionnaries based on the current <seealso cref="LanguageManagerCOMLib.ENhLanguage"/>
        /// </summary>
        /// <param name="destResources">dictionnary in which localized data have to be loaded</param>
        /// <param name="eLang">language to be used to load XAML of the currently selected language</param>
        private void LoadResources(ResourceDictionary destResources, LanguageManagerCOMLib.ENhLanguage eLang)
        {
            ResourceDictionary dico = new ResourceDictionary();
            Language lang = new Language(eLang);

            string resFileName = null;
            switch (locType)
            {
                case LocalizationResourceType.LocalizationFileGenerated:
                    // Example: NH_GER_LANG gives "Localization\Localization.de-DE.xaml".
                    resFileName = "Localization\\Localization." + lang.CodeName + ".xaml";
                    break;
                case LocalizationResourceType.DefaultWELSAVEXLocalizationFiles:
                    resFileName = "Localization\\" + lang.CodeName + "\\" + "LocalizationDictionary." + lang.CodeName + ".xaml";
                    break;
                default:
                    break;
            }

            Uri uri = new Uri("pack://application:,,,/" + typeof(Manager).Assembly.GetName().Name + ";component/" + resFileName);

            try
            {
                // Setting Source loads the file. If loading throws, the dictionary is never added
                // and the texts already in place stay in effect.
                dico.Source = uri;
                destResources.MergedDictionaries.Add(dico);
                if (eLang != LanguageManagerCOMLib.ENhLanguage.NH_ENG_LANG)
                    languageResources = dico;
            }
            catch (Exception)
            {
            }
        }
    }
}
