/*
 * Code-behind for local save and restore buttons. It creates its own LocalStorage when constructed
 * and passes each click straight to Save or Restore.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AsusWebStorage;
using System.Xml.Serialization;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for LocalSave.xaml
    /// </summary>
    public partial class LocalSave : UserControl
    {
        /// <summary>
        /// One LocalStorage per control instance, created when the field is initialized.
        /// </summary>
        private LocalStorage _storage = new LocalStorage();

        public LocalSave()
        {
            InitializeComponent();
        }
        
        // Event Handling
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            _storage.Save();
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            _storage.Restore();
        }

    }

}
