using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AudioDeviceManager;
using Common;
using System.Windows.Threading;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for DeviceItemListBox.xaml
    /// </summary>
    public partial class DeviceItemListBox : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every instance shows the same shared collection from the service rather than its own
        /// copy.
        /// </summary>
        public CObservableSortedSet<AudioDevice> DeviceItemList
        {
            get
            {
                return SonicStudio.AudioDevicesService.AudioDevices;
            }
        }

        bool isInitialized = false;

        public DeviceItemListBox()
        {
            InitializeComponent();
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            // Init is also called here in case Loaded does not fire. Init and Uninit only toggle a
            // flag, so repeated calls are harmless.
            Init(); // If listbox present at startup... OnLoad event may not be triggered ?
        }

        void Init()
        {
            if (!isInitialized)
            {
                isInitialized = true;
            }
        }

        void Uninit()
        {
            if (isInitialized)
            {
                isInitialized = false;
            }
        }

        // Code where TabContent enters view
        private void DeviceItemListBoxInstance_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
            // Removed first, so a handler added by the constructor is not doubled.
            this.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        // Code where TabContent leaves view
        private void DeviceItemListBoxInstance_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninit();
            // The long-lived dispatcher keeps no reference to a control that has left the view.
            this.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
        }

        /// <summary>
        /// Application shutdown also runs Uninit, because Unloaded may not fire then.
        /// </summary>
        void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Uninit();
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
