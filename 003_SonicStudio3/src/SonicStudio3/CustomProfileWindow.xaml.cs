/*
 * Shows one profile in a dialog and publishes itself through a static field so other code can
 * reach the open window. The profile id is a dependency property whose wrapper also raises
 * PropertyChanged, and the name is read live from the stored profile.
 */
using NahimicSettingsControlExpertLib;
using NahimicSettingsWPFControls.ProfileControls;
using NAudio.CoreAudioApi;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using NahimicSettingsWPFControls;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for CustomProfileWindow.xaml
    /// </summary>
    public partial class CustomProfileWindow : AutoCloseDialog, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each new window overwrites this, so it points to the most recently constructed one.
        /// </summary>
        public static CustomProfileWindow CurrentCustomProfileWindow = null;

        public static CustomProfileWindow GetCurrentCustomProfileWindow()
        {
            return CustomProfileWindow.CurrentCustomProfileWindow;
        }

        /// <summary>
        /// Until the constructor sets it, the id is SettingsUserControl.DefaultProfileId.
        /// </summary>
        public static readonly DependencyProperty CurrentProfileIdProperty = DependencyProperty.Register("CurrentProfileId", typeof(Guid), typeof(CustomProfileWindow), new PropertyMetadata(SettingsUserControl.DefaultProfileId));

        public NSProfile NSProfile
        {
            get;
            set;
        }

        public Guid CurrentProfileId
        {
            get
            {
                return (Guid)this.GetValue(CurrentProfileIdProperty);
            }
            set
            {
                this.SetValue(CurrentProfileIdProperty, value);
                // Only this setter raises PropertyChanged; a SetValue made directly, as by a
                // binding, does not.
                this.NotifyPropertyChanged("CurrentProfileId");
            }
        }

        public string CurrentProfileName
        {
            get
            {
                // Read from the profile on each access, with no change notification of its own.
                return this.NSProfile.Name;
            }
        }

        public CustomProfileWindow(NSProfile profile, UIElement owner) : base(owner)
        {
            this.NSProfile = profile;
            InitializeComponent();
            CurrentCustomProfileWindow = this;
            // Set after InitializeComponent, so elements bound to the id see the change from the
            // default.
            this.CurrentProfileId = this.NSProfile.ID;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
