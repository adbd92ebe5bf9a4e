/*
 * Code-behind for the preferences page. It exposes the App's shared CloudStorage and a constant
 * version string for binding, and it records the most recently constructed page in the static
 * Instance.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for PreferencesPage.xaml
    /// </summary>
    public partial class PreferencesPage : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Overwritten by each constructor call, so it always refers to the most recently created
        /// page.
        /// </summary>
        public static PreferencesPage Instance;

        // Class to facilitate data binding.
        private CloudStorage _cloudStorage = (Application.Current as App).CloudStorage;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public CloudStorage cloudStorage
        {
            get
            {
                return _cloudStorage;
            }
            private set
            {
                _cloudStorage = value;
                NotifyPropertyChanged("cloudStorage");
            }
        }

        /// <summary>
        /// Returns a fixed string; nothing reads it from the assembly.
        /// </summary>
        public string VersionText
        {
            get
            {
                return "3.6.20.45572";
            }
        }

        public PreferencesPage()
        {
            InitializeComponent();

            Instance = this;
        }
    }
}
