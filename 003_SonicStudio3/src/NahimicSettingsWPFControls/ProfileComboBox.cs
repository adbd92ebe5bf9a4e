/*
 * Fills the combo box from the settings store and keeps its selection on the profile in use.
 * UpdateProfiles runs on load and whenever ApplicationName changes: it reads every profile, finds
 * the current one for the global store or the named application, and selects its match.
 * OnSelectionChanged works the other way, opening the chosen profile by id and setting it there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls.ProfileControls;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Lists the profiles of the settings store and shows the one in use: the profile of the
    /// application named by ApplicationName, or the global profile when none is named. Choosing a
    /// profile sets it there.
    /// </summary>
    public class ProfileComboBox : ComboBox
    {
        /// <summary>
        /// Defaults to null, which means the global profile; any change reloads the list.
        /// </summary>
        public static readonly DependencyProperty ApplicationNameProperty = DependencyProperty.Register(
            "ApplicationName", typeof(string), typeof(ProfileComboBox), new PropertyMetadata(null, OnApplicationNameChanged));

        /// <summary>
        /// Set while UpdateProfiles replaces ItemsSource and SelectedItem, so the selection changes
        /// this causes are not written back as user choices.
        /// </summary>
        private bool _isUpdating;

        public string ApplicationName
        {
            get { return (string)GetValue(ApplicationNameProperty); }
            set { SetValue(ApplicationNameProperty, value); }
        }

        public ProfileComboBox()
        {
            Loaded += (sender, e) => UpdateProfiles();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var profile = SelectedItem as NSProfile;
            // Also returns when the selection is cleared, so a null item never sets a profile.
            if (_isUpdating || profile == null)
            {
                return;
            }
            INSProfile nsProfile;
            Control.OpenProfile(profile.ID, out nsProfile);
            if (string.IsNullOrEmpty(ApplicationName))
            {
                Control.SetGlobalProfile(nsProfile);
            }
            else
            {
                INSApplication application;
                Control.OpenApplication(ApplicationName, out application);
                application.SetProfile(nsProfile);
            }
        }

        private static INSControl Control
        {
            get { return NahimicSettingsControl.s_NahimicSettings; }
        }

        private static void OnApplicationNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProfileComboBox)d).UpdateProfiles();
        }

        private void UpdateProfiles()
        {
            int count = 0;
            Control.GetProfileCount(ref count);
            var profiles = new List<NSProfile>();
            for (int i = 0; i < count; i++)
            {
                INSProfile profile = null;
                Control.GetProfile(i, ref profile);
                // Each NSProfile reads the profile's name, id and whether its store can be
                // modified when it is built.
                profiles.Add(new NSProfile(profile));
            }

            // ApplicationItem shows only applications the store opened (DeviceRoutingProfile).
            INSProfile current = null;
            if (string.IsNullOrEmpty(ApplicationName))
            {
                Control.GetGlobalProfile(out current);
            }
            else
            {
                INSApplication application;
                Control.OpenApplication(ApplicationName, out application);
                application.GetProfile(ref current);
            }
            Guid currentId = Guid.Empty;
            if (current != null)
            {
                current.GetId(ref currentId);
            }

            _isUpdating = true;
            ItemsSource = profiles;
            // Matching is by id because the list holds new NSProfile wrappers; with no current
            // profile, or no profile of that id, nothing is selected.
            SelectedItem = current == null ? null : profiles.FirstOrDefault(p => p.ID == currentId);
            _isUpdating = false;
        }
    }
}
