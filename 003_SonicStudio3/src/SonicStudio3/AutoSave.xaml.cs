/*
 * Shows and edits the auto-save settings of the shared AutoSaveEngine, which it reaches through
 * the App's CloudStorage. On load, the check box and the interval combo box are filled from the
 * stored settings. User changes to them are written back to the engine. The engine's "Interval"
 * change notification moves the combo box selection back in step. Setting the selection fires
 * SelectionChanged, which writes the same interval again and restarts the engine's timer.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for AutoSave.xaml
    /// </summary>
    public partial class AutoSave : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Read through Application.Current on every access, so each use sees whatever engine the
        /// App's CloudStorage holds at that moment.
        /// </summary>
        public AutoSaveEngine AutoSaveEngine
        {
            get { return (Application.Current as App).CloudStorage.AutoSaveEngine; }
        }

        public AutoSave()
        {
            InitializeComponent();

            if(null!=AutoSaveEngine)
            {
                // Removing this instance's handler before adding it keeps this control subscribed
                // at most once.
                AutoSaveEngine.PropertyChanged -= AutoSave_PropertyChanged;
                AutoSaveEngine.PropertyChanged += AutoSave_PropertyChanged;
            }
        }
        
        // Event Handling
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked raises Checked or Unchecked, which assigns State; the State setter
            // does nothing further when the value is unchanged.
            CheckBoxAutoSave.IsChecked = AppSettings.AWS_AutoSave;
            ComboBoxSavingInterval.SelectedIndex = AutoSaveEngine.getIntervalIndex(AutoSaveEngine.Interval);
        }

        private void AutoSave_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Interval")
            {
                // Interval values not in Intervals map to index 0, so an unexpected stored value
                // selects the first entry.
                ComboBoxSavingInterval.SelectedIndex = AutoSaveEngine.getIntervalIndex(AutoSaveEngine.Interval);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        private void CheckBoxAutoSave_Checked(object sender, RoutedEventArgs e)
        {
            AutoSaveEngine.State = true;
        }
        private void CheckBoxAutoSave_Unchecked(object sender, RoutedEventArgs e)
        {
            AutoSaveEngine.State = false;
        }

        private void ComboBoxSavingInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection event is marked handled here, so it stops at this combo box.
            e.Handled = true;
            ComboBox comboBox = ((ComboBox)sender);
            // Only indexes inside Intervals are written back; the Interval setter restarts the
            // timer, and Update then saves at once if a save is already due.
            if (comboBox.SelectedIndex < AutoSaveEngine.Intervals.Length)
            {
                AutoSaveEngine.Interval = AutoSaveEngine.getIntervalValue(comboBox.SelectedIndex);
                AutoSaveEngine.Update();
            }
        }
    }

}
