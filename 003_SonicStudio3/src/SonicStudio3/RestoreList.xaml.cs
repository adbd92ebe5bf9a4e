using System.Windows;
using System.Windows.Controls;
using SonicStudio3.Storage;

namespace SonicStudio3
{
    /// <summary>
    /// The snapshots kept in the cloud storage; the chosen one is applied to the settings.
    /// </summary>
    public partial class RestoreList : UserControl
    {
        public RogAContainer RogaContainer
        {
            get { return (Application.Current as App).CloudStorage.RogaContainer; }
        }

        public RestoreList()
        {
            InitializeComponent();
        }

        private void ButtonRestore_Click(object sender, RoutedEventArgs e)
        {
            RogA roga = RogaListBox.SelectedItem as RogA;
            if (roga != null)
            {
                RogALoader.Load(roga);
            }
        }
    }
}
