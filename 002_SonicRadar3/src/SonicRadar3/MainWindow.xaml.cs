/*
 * Main window: it opens the SonicMapperChannelsDataSystem store, watches its CommonGraphics
 * sub-store as a monitor, and keeps the bTestMode item linked to the selected view. Three bool
 * dependency properties act like radio buttons. Setting one of them to true sets CurrentView and
 * clears the other two. CurrentView writes test mode as true only in the edit view. When the store
 * reports that test mode has gone false, the window goes back to the preview view unless settings
 * are open. The reset button reads default skin values from an XML file and writes them into the
 * selected skin's stores.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Xml;
using System.Xml.XPath;

namespace SonicRadar3
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, DataSystem.IStoreMonitorCom, INotifyPropertyChanged
    {
        //======================================================================
        #region TYPE DECLARATION
        
        public enum SonicRadarViews
        {
            SonicRadarPreviewView = 0,
            SonicRadarEditView,
            SonicRadarSettingsView
        }

        #endregion

        //======================================================================
        #region PRIVATE VAR

        private string _textWarning;

        /// <summary>
        /// Root data-system store. The reset code looks up "Skins" and the per-skin paths from
        /// here.
        /// </summary>
        private DataSystem.IStore _dataSystemStore;
        private DataSystem.IItem _commonGraphicsStoreItem;
        private DataSystem.IStore _commonGraphicsStore;
        /// <summary>
        /// The bTestMode value item is cached once in the constructor. The CurrentView setter and
        /// OnValueChanged cast it to IValueBool.
        /// </summary>
        private DataSystem.IItem _testModeItem;

        private SonicRadarViews _currentView;

        #endregion

        //======================================================================
        #region PUBLIC VAR

        public static readonly DependencyProperty IsPreviewViewProperty =
            DependencyProperty.Register("IsPreviewView", typeof(bool), typeof(MainWindow), new UIPropertyMetadata(true, OnIsPreviewViewChanged));

        public static readonly DependencyProperty IsEditViewProperty =
            DependencyProperty.Register("IsEditView", typeof(bool), typeof(MainWindow), new UIPropertyMetadata(false, OnIsEditViewChanged));

        public static readonly DependencyProperty IsSettingsViewProperty =
            DependencyProperty.Register("IsSettingsView", typeof(bool), typeof(MainWindow), new UIPropertyMetadata(false, OnIsSettingsViewChanged));

        #endregion

        //======================================================================
        #region CALLBACK

        private static void OnIsPreviewViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This and the next early return matter because clearing the other two flags calls
            // their callbacks with false. Those callbacks return at once, so the flags never loop
            // into each other.
            if (!(d is MainWindow))
            {
                return;
            }

            if ((Boolean)e.NewValue == false)
            {
                return;
            }

            //d is MainWindow SonicRadarEditor
            (d as MainWindow).CurrentView = SonicRadarViews.SonicRadarPreviewView;
            (d as MainWindow).IsEditView = false;
            (d as MainWindow).IsSettingsView = false;
        }

        /// <summary>
        /// Entering the edit view stops audio playback in RadarPlayer. CurrentView then turns test
        /// mode on.
        /// </summary>
        private static void OnIsEditViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is MainWindow))
            {
                return;
            }

            if ((Boolean)e.NewValue == false)
            {
                return;
            }

            (d as MainWindow).CurrentView = SonicRadarViews.SonicRadarEditView;
            (d as MainWindow).IsPreviewView = false;
            (d as MainWindow).IsSettingsView = false;
            (d as MainWindow).RadarPlayer.StopAudioPlayer();
        }

        /// <summary>
        /// The settings view also stops playback. Because CurrentView is not the edit view here,
        /// test mode is written as false.
        /// </summary>
        private static void OnIsSettingsViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is MainWindow))
            {
                return;
            }
            
            if ((Boolean)e.NewValue == false)
            {
                return;
            }

            (d as MainWindow).CurrentView = SonicRadarViews.SonicRadarSettingsView;
            (d as MainWindow).IsPreviewView = false;
            (d as MainWindow).IsEditView = false;
            (d as MainWindow).RadarPlayer.StopAudioPlayer();
        }
        
        #endregion

        //======================================================================
        #region PROPERTIES DECLARATION

        public SonicRadarViews CurrentView
        {
            get { return _currentView; }
            // Every set writes through to the store, not only real changes. It writes true for the
            // edit view and false for preview and settings.
            set
            {
                _currentView = value;
                ((DataSystem.IValueBool)_testModeItem).Set(_currentView == SonicRadarViews.SonicRadarEditView);
            }
        }

        public bool IsSettingsView
        {
            get { return (bool)GetValue(IsSettingsViewProperty); }
            set { SetValue(IsSettingsViewProperty, value); }
        }

        public bool IsPreviewView
        {
            get { return (bool)GetValue(IsPreviewViewProperty); }
            set { SetValue(IsPreviewViewProperty, value); }
        }

        public bool IsEditView
        {
            get { return (bool)GetValue(IsEditViewProperty); }
            set { SetValue(IsEditViewProperty, value); }
        }

        public string TextWarning
        {
            get { return _textWarning; }
            // IsDegradedMode is derived from TextWarning, so both notifications are raised on
            // every set.
            set { _textWarning = value; NotifyPropertyChanged("TextWarning"); NotifyPropertyChanged("IsDegradedMode"); }
        }

        public bool IsDegradedMode
        {
            get { return (TextWarning != null); }
        }


        #endregion

        //======================================================================
        #region CONSTRUCTOR

        public MainWindow()
        {
            // The steps must run in this order: the store and _testModeItem have to exist before
            // CurrentView is set, because its setter casts _testModeItem.
            InitializeComponent();

            //Se connecter à SonicMapper
            DataSystem.IDataSystemEnumerator dataSystemEnumerator = new DataSystem.DataSystemEnumeratorClass();
            dataSystemEnumerator.OpenDataSystem("SonicMapperChannelsDataSystem", ref _dataSystemStore);
            _dataSystemStore.GetStoreItem("CommonGraphics", out _commonGraphicsStoreItem);
            _commonGraphicsStore = (DataSystem.IStore)_commonGraphicsStoreItem;

            // Set onstore monitor
            DataSystem.IStoreMonitorCom monitor = this;
            // Registering as a monitor is what sends OnValueChanged calls to this window.
            // MainWindow_Closing unregisters it.
            _commonGraphicsStore.RegisterMonitor(ref monitor);

            //Recuperation du data item du test mode
            _commonGraphicsStore.GetValueItem("bTestMode", out _testModeItem);

            // Set directly because IsPreviewView defaults to true, and WPF does not run the
            // changed callback for a default value, so test mode would otherwise never be written
            // at startup.
            CurrentView = SonicRadarViews.SonicRadarPreviewView;

            //If app not available
            App currentApp = System.Windows.Application.Current as App;
            TextWarning = currentApp.TextWarning;
        }
        #endregion

        //======================================================================
        #region WINDOW EVENT HANDLER
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            DataSystem.IStoreMonitorCom monitor = this;
            // Unregisters the same monitor that the constructor registered, then releases the
            // radar player before the window goes away.
            _commonGraphicsStore.UnregisterMonitor(ref monitor);
            RadarPlayer.Uninit();
        }

        private void HeaderGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        #region Help Button Function
        public void OpenHelp(Object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so both null and false hide the overlay.
            if (HelpButton.IsChecked == true)
            {
                HelpOverlay.Visibility = Visibility.Visible;
            }
            else
            {
                HelpOverlay.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
        #endregion
        //======================================================================
        #region ONSTORE MONITOR

        public void OnValueChanged(string szPath)
        {
            // Matches any path that contains "bTestMode". Other value changes in CommonGraphics
            // are ignored.
            if (szPath.Contains("bTestMode"))
            {
                DataSystem.IValueBool testModeValue = (DataSystem.IValueBool)_testModeItem;
                bool testModeBool;

                testModeValue.Get(out testModeBool);

                // Test mode switching off while in the edit view or the preview view brings the
                // window back to preview. The settings view is left alone.
                if (testModeBool == false && CurrentView != SonicRadarViews.SonicRadarSettingsView)
                {
                    // Dependency properties must be set on the window's thread, so the switch is
                    // queued on its dispatcher at DataBind priority. Setting IsPreviewView to true
                    // also clears the edit and settings flags through its callback.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        CurrentView = SonicRadarViews.SonicRadarPreviewView;
                        IsPreviewView = true;
                    }), DispatcherPriority.DataBind);
                }
            }
        }

        public void OnItemDeleted(string szPath)
        {

        }

        public void OnItemAdded(string szPath)
        {

        }

        #endregion

        //======================================================================
        #region FUNCTIONS

        private void RenameSkinButton_Click(object sender, RoutedEventArgs e)
        {
            RenameSkinPopUp renameSkinPopup = new RenameSkinPopUp(this, SkinComboBox.SkinList, SkinComboBox.SelectedSkin);
            renameSkinPopup.Show();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Resets the selected skin to the defaults in SonicMapperChannels.xml. The path is
        /// relative, so it is resolved against the process working directory. Only the Radar,
        /// Enhancer and Cursor3D channels are reset.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DataSystem.IItem skinsStoreItem;
            _dataSystemStore.GetStoreItem("Skins", out skinsStoreItem);

            DataSystem.IStore skinsStore = (DataSystem.IStore)skinsStoreItem;

            XmlDocument doc = new XmlDocument();
            // A null resolver keeps XmlDocument from fetching external resources such as DTDs
            // while loading.
            doc.XmlResolver = null;
            doc.Load(@"..\Sonic Radar 3\SonicMapperConfigurator\SonicMapperChannels.xml");
            XmlElement root = doc.DocumentElement;
            String query = "/SonicMapperChannels/SonicMapperChannelsDataSystem/Skins/Skin/ID[@Value='{";
            Guid guid = SkinComboBox.SelectedSkin.GuidID;
            // The XPath matches an ID element whose Value attribute is the GUID in upper case
            // inside braces, such as "{1A2B...}". The "/.." then steps up to the enclosing Skin
            // element. If no skin matches, the loop does nothing.
            foreach (XmlNode skinElement in root.SelectNodes(query + guid.ToString().ToUpper() + "}']/.."))
            {
                for (XmlNode channelElement = skinElement.FirstChild; channelElement != null; channelElement = channelElement.NextSibling)
                {
                    switch (channelElement.Name)
                    {
                        case "Radar":
                        case "Enhancer":
                        case "Cursor3D":
                            {
                                ResetChannel(channelElement.Name, skinsStore, channelElement);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Only the Render and Design categories of a channel are handled. The other child nodes
        /// are skipped.
        /// </summary>
        private void ResetChannel(string name, DataSystem.IStore skinsStore, XmlNode channelElement)
        {
            for (XmlNode categoryElement = channelElement.FirstChild; categoryElement != null; categoryElement = categoryElement.NextSibling)
            {
                switch (categoryElement.Name)
                {
                    case "Render":
                    case "Design":
                        {
                            DataSystem.IItem currentItem;
                            // Store path has the form "<skin store path>.<channel>.<category>",
                            // for example "Skins.Skin[2].Radar.Render".
                            _dataSystemStore.GetStoreItem(SkinComboBox.SelectedSkin.StorePath + "." + name + "." + categoryElement.Name, out   currentItem);
                            DataSystem.IStore store = (DataSystem.IStore)currentItem;
                            // The whole category store is reset first. The values from the XML
                            // file are then written on top of it, so the XML values win for every
                            // element they list.
                            currentItem.Reset();
                            ResetElements(store, categoryElement);
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        private void ResetElements(DataSystem.IStore store, XmlNode categoryElement)
        {
            // Every element child with a Value attribute is taken as a float value item named
            // after the element; other nodes are skipped.
            for (XmlNode element = categoryElement.FirstChild; element != null; element = element.NextSibling)
            {
                if (element.Attributes == null || element.Attributes.GetNamedItem("Value") == null)
                    continue;
                DataSystem.IItem currentItem;
                store.GetValueItem(element.Name, out currentItem);
                DataSystem.IValueFloat valueFloat = (DataSystem.IValueFloat)currentItem;
                string value = element.Attributes.GetNamedItem("Value").Value;

                // The invariant format makes "0.5" parse the same way under locales that use a
                // decimal comma. A value that is not a number makes float.Parse throw and ends the
                // reset partway.
                valueFloat.Set(float.Parse(value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            }
        }
        #endregion
    }
}
