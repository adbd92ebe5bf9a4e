/*
 * Code-behind for the recording page's echo-cancellation controls. The saved AEC setting lives in
 * AppSettings and is exposed as IsAECEnable. The effect object from AECFactory may be null, and
 * every handler checks it before use. The enable and disable handlers act only while the capture
 * switch is on: they push the state to the effect and save it. The capture-state handlers switch
 * the effect off or back on without changing the saved setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using NahimicSettingsWPFControls;
using AudioCaptureNotificationWPFControls;

namespace SonicStudio3
{
    public partial class RecordStudio : UserControl, INotifyPropertyChanged
    {
        private IAECFx _aecFx;

        public RecordStudio()
        {
            InitializeComponent();
            _aecFx = AECFactory.getAECFXImpl();
            // No echo cancellation without a capture device of a known vendor.
            if (_aecFx != null)
                _aecFx.PropertyChanged += AEC_PropertyChanged;

        }
        /// <summary>
        /// Any property change on the effect re-announces IsAECEnable, so bindings re-read the
        /// saved setting.
        /// </summary>
        private void AEC_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("IsAECEnable");
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// When capture is turned off, AEC is turned off on the effect, but the saved setting stays
        /// true so EnableCaptureState can restore it.
        /// </summary>
        private void DisableCaptureState(object sender, EventArgs e)
        {
            if (_aecFx != null && IsAECEnable)
            {
                _aecFx.SetAECState(false);
            }
        }

        private void EnableCaptureState(object sender, EventArgs e)
        {            
            if(_aecFx != null && IsAECEnable)
            {
                _aecFx.SetAECState(IsAECEnable);
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion

        /// <summary>
        /// The setter writes AppSettings before notifying, so handlers read the new value.
        /// </summary>
        public bool IsAECEnable
        {
            set
            {
                AppSettings.AECState = value;
                OnPropertyChanged("IsAECEnable");
            }
            get
            {
                return AppSettings.AECState;
            }
        }

        /// <summary>
        /// Does nothing while the capture switch is off; the effect and the saved setting then stay
        /// unchanged.
        /// </summary>
        private void EnableAEC(object sender, RoutedEventArgs e)
        {
            if (CaptureOnOff.State && _aecFx != null)
            {
                _aecFx.SetAECState(true);
                IsAECEnable = true;
            }
        }

        private void DisableAEC(object sender, RoutedEventArgs e)
        {
            if (CaptureOnOff.State && _aecFx != null)
            {
                _aecFx.SetAECState(false);
                IsAECEnable = false;
            }
        }
    }
}
