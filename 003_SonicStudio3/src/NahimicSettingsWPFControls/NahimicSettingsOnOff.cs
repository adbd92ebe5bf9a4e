/*
 * Keeps a check box and a bool setting in step both ways. Notify copies the stored value into the
 * box on load and whenever the setting is written, and the box's change handler writes the value
 * back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// A switch over a bool setting. Switching it writes the setting and raises Checked or
    /// Unchecked.
    /// </summary>
    public class NahimicSettingsOnOff : SettingsUserControl
    {
        private readonly CheckBox _checkBox = new CheckBox();
        private bool _isUpdating;

        public event EventHandler Checked;

        public event EventHandler Unchecked;

        public bool State
        {
            get { return _checkBox.IsChecked == true; }
        }

        public NahimicSettingsOnOff()
        {
            Content = _checkBox;
            _checkBox.Checked += CheckBox_Changed;
            _checkBox.Unchecked += CheckBox_Changed;
            Loaded += (sender, e) => Notify(NSetting);
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            bool value;
            SettingsHandler.NSSetting.GetBoolSetting(out value);
            // The flag makes CheckBox_Changed ignore the Checked or Unchecked that setting
            // IsChecked raises, so reading the value neither writes it back nor raises this
            // control's events.
            _isUpdating = true;
            _checkBox.IsChecked = value;
            _isUpdating = false;
        }

        private void CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (_isUpdating)
            {
                return;
            }
            SettingsHandler.NSSetting.SetBoolSetting(State);
            // State is read after the write, so the event matches the box; a box with IsChecked
            // null counts as unchecked and raises Unchecked.
            EventHandler handler = State ? Checked : Unchecked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
