/*
 * Hosts the main tabbed page and exposes its last constructed instance through a static field.
 * GetSingleton constructs a page only when none exists; the constructor itself stores the
 * instance, which is why the new object is never assigned. The initial tab follows the App flags,
 * with audio taking priority over recording.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : UserControl
    {
        #region VARIABLES

        public static MainPage Instance = null;

        #endregion

        #region CONSTRUCTOR & DESTRUCTOR

        public static MainPage GetSingleton()
        {
            if (Instance == null)
            {
                //bypass compile warning CS0219
                MainPage dummy = new MainPage();
            }
            return Instance;
        }

        public MainPage()
        {
            Instance = this;
            InitializeComponent();

            if (App.ShowAudio)
            {
                this.Tabs.SelectedItem = this.SonicStudioTabItem;
            }
            else if(App.ShowRec)
            {
                this.Tabs.SelectedItem = this.RecordStudioTabItem;
            }
        }

        #endregion

    }//Class 

}//Namespace
