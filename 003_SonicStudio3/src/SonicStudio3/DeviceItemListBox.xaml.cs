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
        }

        // Code where TabContent leaves view
        private void DeviceItemListBoxInstance_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninit();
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
