using LanguageManagerCOMLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanguageManager
{
    /// <summary>
    /// Language ComboBox manager
    /// You need to define the item source of the ComboBox, create a LanguageList and init the value of the combobox's LanguageList.
    /// If you want that combobox update as soon as the setting change, you need to handle COM-based event of Language Manager.
    /// In any case, if the COM throw an exception, the combobox will not change and its content won't be updated.
    /// </summary>
    /// <example>
    /// myLanguageComboBox.LanguageList = new LanguageList();
    /// </example>
    public class LanguageComboBox : ComboBox , ILanguageNotificationClient
    {
        public LanguageList LanguageList
        {
            get { return (LanguageList)GetValue(LanguageListProperty); }
            set { SetValue(LanguageListProperty, value); }
        }

        /// <summary>
        /// Setting a new list refreshes both the items and the selection through
        /// OnLanguageListChanged.
        /// </summary>
        public static readonly DependencyProperty LanguageListProperty = DependencyProperty.Register("LanguageList",
                                                                                                    typeof(LanguageList),
                                                                                                    typeof(LanguageComboBox),
                                                                                                    new FrameworkPropertyMetadata(null,
                                                                                                                                  new PropertyChangedCallback(OnLanguageListChanged)));

        private LanguageManagerCOMLib.ILanguageManager _languageManagerCOM;

        private static void OnLanguageListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LanguageComboBox cbLanguage = (LanguageComboBox)d;
            cbLanguage.UpdateItemSource();
            cbLanguage.UpdateSelectedItem();
        }

        public LanguageComboBox()
        {
            Loaded += new RoutedEventHandler(LanguageComboBox_Loaded);
            Unloaded += new RoutedEventHandler(LanguageComboBox_Unloaded);
            SelectionChanged += new SelectionChangedEventHandler(LanguageComboBox_SelectionChanged);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(LanguageComboBox_IsVisibleChanged);
        }

        void LanguageComboBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateItemSource();
            UpdateSelectedItem();
        }

        /// <summary>
        /// The COM manager is created only once per load; Unloaded releases it, so a reload
        /// registers again.
        /// </summary>
        void LanguageComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Language manager creation et everything
            if (_languageManagerCOM == null)
                CreateManagerCOM();

            UpdateItemSource();
            UpdateSelectedItem();
        }

        void LanguageComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_languageManagerCOM != null)
            {
                CleanManagerCOM();
            }
        }
        
        /// <summary>
        /// Registers this control so the manager can call LanguageChanged.
        /// </summary>
        private void CreateManagerCOM()
        {
            _languageManagerCOM = new LanguageManagerCOMClass();
            _languageManagerCOM.RegisterNotificationClient(this);
        }

        private void CleanManagerCOM()
        {
            _languageManagerCOM.UnregisterNotificationClient(this);
            _languageManagerCOM = null;
        }

        /// <summary>
        /// Language manager COM-called function.
        /// When the language manager COM asks to modify the language.
        /// </summary>
        /// <param name="eLanguage"></param>
        public void LanguageChanged(ENhLanguage eLanguage)
        {
            // The COM callback may come on another thread, so the selection update is queued on
            // the UI dispatcher at DataBind priority.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (Action)(() =>
            {
                UpdateSelectedItem();
            }));
        }

        /// <summary>
        /// Update the ItemSource of the combobox.
        /// </summary>
        private void UpdateItemSource()
        {
            // UpdateItemSource can run from visibility changes before Loaded, so it creates the
            // manager itself when needed.
            if (_languageManagerCOM == null)
                CreateManagerCOM();

            // A supplied LanguageList wins; otherwise the items are rebuilt from the manager's
            // supported languages each time.
            if (this.LanguageList != null)
            {
                this.ItemsSource = LanguageList;
            }
            else
            {
                List<Language> lst = new List<Language>();

                int count;
                _languageManagerCOM.GetSupportedLanguagesCount(out count);

                ILanguageInfo languageInfo = null;
                ENhLanguage eLanguage = default(ENhLanguage);
                for (int i = 0; i < count; ++i )
                {
                    _languageManagerCOM.GetSupportedlanguage(i, ref languageInfo);
                    languageInfo.GetType(ref eLanguage);

                    lst.Add(new Language(eLanguage));
                }

                this.ItemsSource = lst;
            }
        }

        private void UpdateSelectedItem()
        {          
            ENhLanguage eLanguage = default(ENhLanguage);
            // Reads the current language through a new COM instance, not the registered one, so
            // this works even after Unloaded.
            new LanguageManagerCOMClass().GetNhLanguage(ref eLanguage);
            // A new Language instance is assigned; selection works because Language.Equals
            // compares ELang.
            this.SelectedItem = new Language(eLanguage);
        }

        void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stops the event from bubbling to parent selectors.
            e.Handled = true;

            if (e.AddedItems.Count <= 0)
                return;

            ENhLanguage eLanguage = ((Language)e.AddedItems[0]).ELang;
            // Selecting an item writes the language straight back to the manager, including
            // selections set by UpdateSelectedItem.
            new LanguageManagerCOMClass().SetNhLanguage(eLanguage);
        }
    }
}
