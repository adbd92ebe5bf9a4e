/*
 * A WPF check box that shows and switches whether the audio capture notification popup is enabled,
 * using a COM controller instance that each check box creates for itself. On Loaded the current
 * enabled state is read into IsChecked. From then on, each Checked or Unchecked event writes the
 * new state back with EnablePopup.
 */
using System.Windows;
using System.Windows.Controls;

namespace AudioCaptureNotificationWPFControls
{
    public class AudioCaptureNotificationPopupStateCheckBox : CheckBox
    {
        private AudioCaptureNotificationControlCOMDllLib.AudioCaptureNotificationControlCOM _controller;

        public AudioCaptureNotificationPopupStateCheckBox()
        {
            this._controller = new AudioCaptureNotificationControlCOMDllLib.AudioCaptureNotificationControlCOMClass();

            this.Loaded += new RoutedEventHandler(AudioCaptureNotificationPopupStateCheckBox_Loaded);
            this.Checked += new RoutedEventHandler(AudioCaptureNotificationPopupStateCheckBox_Checked);
            this.Unchecked += new RoutedEventHandler(AudioCaptureNotificationPopupStateCheckBox_Unchecked);
        }

        void AudioCaptureNotificationPopupStateCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            bool isEnable;
            this._controller.IsPopupEnabled(out isEnable);

            // IsChecked starts out false, so an enabled popup raises Checked here, and
            // EnablePopup(true) sends back the value that was just read.
            this.IsChecked = isEnable;
        }

        void AudioCaptureNotificationPopupStateCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this._controller.EnablePopup(true);
        }

        void AudioCaptureNotificationPopupStateCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this._controller.EnablePopup(false);
        }
    }
}
