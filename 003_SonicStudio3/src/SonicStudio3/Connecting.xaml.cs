/*
 * Code-behind for a connecting view whose cancel button asks the App's shared CloudStorage to
 * abandon the login in progress.
 */
using System.Windows;
using System.Windows.Controls;


namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for Connecting.xaml
    /// </summary>
    public partial class Connecting : UserControl
    {
        public Connecting()
        {
            InitializeComponent();
        }
        // Event Handling
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            App app = (Application.Current as App);
            app.CloudStorage.CancelLogin();
        }
    }

}
