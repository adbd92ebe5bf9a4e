/*
 * A WPF check box that shows and switches the audio capture notification feature as a whole. It
 * uses the same COM controller type as the popup check box, but calls IsEnabled and Enable. Loaded
 * copies the current state into IsChecked, and later Checked or Unchecked events write it back.
 */
using System.Windows;
using System.Windows.Controls;

namespace AudioCaptureNotificationWPFControls
{
    public class AudioCaptureNotificationStateCheckBox : CheckBox
    {
        private AudioCaptureNotificationControlCOMDllLib.AudioCaptureNotificationControlCOM _controller;

        public AudioCaptureNotificationStateCheckBox()
        {
            this._controller = new AudioCaptureNotificationControlCOMDllLib.AudioCaptureNotificationControlCOMClass();

            this.Loaded += new RoutedEventHandler(AudioCaptureNotificationStateCheckBox_Loaded);
            this.Checked += new RoutedEventHandler(AudioCaptureNotificationStateCheckBox_Checked);
            this.Unchecked += new RoutedEventHandler(AudioCaptureNotificationStateCheckBox_Unchecked);
        }

        void AudioCaptureNotificationStateCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            bool isEnable;
            this._controller.IsEnabled(out isEnable);

            // An enabled state raises Checked here, which calls Enable(true) again with the value
            // just read.
            this.IsChecked = isEnable;
        }

        void AudioCaptureNotificationStateCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this._controller.Enable(true);
        }

        void AudioCaptureNotificationStateCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this._controller.Enable(false);
        }

    }
}
