/*
 * Merges localized WPF resource dictionaries into an application ResourceDictionary and follows
 * language changes reported by a COM language manager. InitializeUILanguage must run once first:
 * it registers this object for notifications, merges English, then merges the current language on
 * top. LanguageChanged replaces that top dictionary and raises LanguageChangedEvent. FindResource
 * reads one key from a language file without touching the merged set. Both loaders build pack URIs
 * into this assembly, with the file layout chosen by locType.
 */
using System;
using System.Reflection;
using System.Windows;

namespace LanguageManager
{
    #region Class Manager

    public class Manager : LanguageManagerCOMLib.ILanguageNotificationClient
    {
        //*********************************************************************
        #region Variable

        public enum LocalizationResourceType : int
        {
            /// <summary>
            /// Files named Localization.&lt;code&gt;.xaml directly inside the Localization folder.
            /// </summary>
            LocalizationFileGenerated = 0,
            /// <summary>
            /// One folder per language,
            /// Localization\&lt;code&gt;\LocalizationDictionary.&lt;code&gt;.xaml.
            /// </summary>
            DefaultMVSLocalizationFiles = 1
        }

        public event EventHandler LanguageChangedEvent;

        private ResourceDictionary resources = null;

        private LanguageManagerCOMLib.ILanguageManager languageManagerCOM = null;

        private bool isInitialized = false;

        /// <summary>
        /// Left at LocalizationFileGenerated (0) when the parameterless constructor is used.
        /// </summary>
        private LocalizationResourceType locType;

        /// <summary>
        /// Only non-English dictionaries are recorded here; English stays merged as the permanent
        /// base.
        /// </summary>
        private ResourceDictionary languageResources = null;

        #endregion

        //*********************************************************************
        #region Overrides and Constructor


        public Manager()
        {
        }

        public Manager(LocalizationResourceType locType)
        {
            this.locType = locType;
        }
        #endregion

        //*********************************************************************
        #region Public Method

        /// <summary>
        /// Initializes the UI language.
        /// </summary>
        /// <param name="resources">The resources.</param>
        public void InitializeUILanguage(ResourceDictionary resources)
        {

            // A second call before UninitializeUILanguage throws.
            if (isInitialized == true)
            {
                throw new Exception("LanguageManager Already iniatialized!");
            }

            this.resources = resources;

            //
            // Open Language Manager
            //
            languageManagerCOM = new LanguageManagerCOMLib.LanguageManagerCOMClass();
            languageManagerCOM.RegisterNotificationClient(this);

            // EN is preset because the argument is passed by ref; GetNhLanguage overwrites it with
            // the registered language.
            LanguageManagerCOMLib.ENhLanguage eRegLanguage = LanguageManagerCOMLib.ENhLanguage.EN;
            languageManagerCOM.GetNhLanguage(ref eRegLanguage);
            // English is always merged first. WPF searches merged dictionaries from last to first,
            // so a language added later wins, and keys it lacks fall back to English.
            LoadResources(resources, LanguageManagerCOMLib.ENhLanguage.EN);

            //
            // Load current language
            //
            if( eRegLanguage != LanguageManagerCOMLib.ENhLanguage.EN)
            {
                LoadResources(resources, eRegLanguage);
            }

            isInitialized = true;
        }

        /// <summary>
        /// Uninitialize language
        /// </summary>
        public void UninitializeUILanguage()
        {
            // Requires InitializeUILanguage to have run. The merged dictionaries are left in
            // place.
            languageManagerCOM.UnregisterNotificationClient(this);

            isInitialized = false;
		}

        /// <summary>
        /// Sets the nh language.
        /// </summary>
        /// <param name="lang">Lang.</param>
        public void SetNhLanguage(LanguageManagerCOMLib.ENhLanguage lang)
        {
            // Does nothing before InitializeUILanguage has created the COM object.
            if (languageManagerCOM != null)
            {
                languageManagerCOM.SetNhLanguage(lang);
            }
        }

        /// <summary>
        /// Language changed notification
        /// </summary>
        /// <param name="eLanguage"></param>
        public void LanguageChanged(LanguageManagerCOMLib.ENhLanguage eLanguage)
        {
            // The previous language's dictionary is dropped and the new one merged on top of
            // English, so keys missing from the new translation fall back to English.
            resources.MergedDictionaries.Remove(languageResources);
            if (eLanguage != LanguageManagerCOMLib.ENhLanguage.EN)
                LoadResources(resources, eLanguage);
            // Subscribers are notified only after the dictionaries have been swapped.
            if (LanguageChangedEvent != null)
            {
                LanguageChangedEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Find a ressource in the resource dictionary according the language given
        /// </summary>
        /// <param name="codeLang">Language of the ressource file</param>
        /// <param name="key">key of the sting wanted</param>
        /// <returns>a string object</returns>
        public object FindResource(string codeLang, string key)
        {
            object result = null;
            ResourceDictionary dictionary = new ResourceDictionary();
            string languagePath = null;

            // codeLang is lower-cased, so "DE" and "de" both map to
            // Localization\Localization.de.xaml in the generated layout.
            if (locType == LocalizationResourceType.LocalizationFileGenerated)
            {
                languagePath = "Localization" + "\\" + "Localization." + codeLang.ToLower() + ".xaml";
            }
            else if (locType == LocalizationResourceType.DefaultMVSLocalizationFiles)
            {
                languagePath = "Localization" + "\\" + codeLang.ToLower() + "\\" + "LocalizationDictionary." + codeLang.ToLower() + ".xaml";
            }
            
            // The files must be compiled as resources into the assembly that defines Manager.
            Uri file_uri = new Uri("pack://application:,,,/" + typeof(Manager).Assembly.GetName().Name + ";component/" + languagePath);

            // Returns null when the file cannot be loaded or the key is absent. A new dictionary
            // is loaded on every call.
            try
            {
                dictionary.Source = file_uri;

                result = dictionary[key];
            }
            catch (Exception)
            { }


            return result;
        }

        #endregion

        //*********************************************************************
        #region Private Method

        /// <summary>
        /// Loads the resources.
        /// </summary>
        /// <param name="destResources">The dest resources.</param>
        /// <param name="eLang">The language.</param>
        private void LoadResources(ResourceDictionary destResources, LanguageManagerCOMLib.ENhLanguage eLang)
        {
            ResourceDictionary rdTmp = new ResourceDictionary();
            Language LangItem = new Language(eLang);
            string languagePath = null;
            
            // The language code comes from Language.CodeName unchanged, with no lower-casing as in
            // FindResource.
            if (locType == LocalizationResourceType.LocalizationFileGenerated)
            {
                languagePath = "Localization" + "\\" + "Localization." + LangItem.CodeName + ".xaml";
            }
            else if(locType == LocalizationResourceType.DefaultMVSLocalizationFiles)
            {
                languagePath = "Localization" + "\\" + LangItem.CodeName + "\\" + "LocalizationDictionary." + LangItem.CodeName + ".xaml";
            }

            Uri file_uri = new Uri("pack://application:,,,/" + typeof(Manager).Assembly.GetName().Name + ";component/" + languagePath);

            try
            {
                //
                // Load localization
                //
                rdTmp.Source = file_uri;

                // The dictionary is merged only when loading Source succeeds; on failure both
                // destResources and languageResources are left unchanged.
                destResources.MergedDictionaries.Add(rdTmp);
                // English is never recorded, so LanguageChanged never removes the base dictionary.
                if (eLang != LanguageManagerCOMLib.ENhLanguage.EN)
                    languageResources = rdTmp;
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }

    #endregion
}
