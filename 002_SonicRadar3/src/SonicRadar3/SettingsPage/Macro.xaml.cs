using System.Windows;
using System.Windows.Controls;

namespace SonicRadar3.SettingsPage
{
    /// <summary>
    /// Interaction logic for Macro.xaml
    /// </summary>
    public partial class Macro : UserControl
    {
        /// <summary>
        /// Settings page; the main window shows it only while IsSettingsView is true.
        /// </summary>
        public Macro()
        {
            InitializeComponent();
        }
    }
}
