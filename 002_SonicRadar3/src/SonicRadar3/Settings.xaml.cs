/*
 * Lists applications from the SonicMapperDataSystem store in a sorted observable set for binding.
 * The constructor and the refresh button call UpdateApplications, which arms a stopped
 * System.Threading.Timer to fire once 500 ms later on a thread-pool thread. That run has the game
 * scanner add supported games and remove orphan games. It then opens the "Profiles" store, queues
 * a Clear of the list and enumerates the store's root items. The store calls back OnEnumeratedItem
 * with each path, and an Add is queued on the UI thread for each one. VersionText shows the
 * executing assembly's file version.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DataSystem;
using SonicMapperProfileCOMDllLib;
using System.Threading;
using System.Windows.Threading;
using System.Reflection;
using System.Diagnostics;

namespace SonicRadar3
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl, DataSystem.IItemEnumTargetCom
    {
        private System.Threading.Timer _updateApplicationsTimer;

        private Common.CObservableSortedSet<ApplicationInfo> _appList = new Common.CObservableSortedSet<ApplicationInfo>();

        public Settings()
        {
            InitializeComponent();
            // An infinite due time creates the timer stopped, so no scan runs until
            // UpdateApplications arms it.
            _updateApplicationsTimer = new System.Threading.Timer(OnUpdateApplicationsTimer, null, System.Threading.Timeout.Infinite, 0);
            UpdateApplications();
        }

        public Common.CObservableSortedSet<ApplicationInfo> AppList
        {
            get
            {
                return _appList;
            }
        }

        private void UpdateApplications()
        {
            // Change restarts the countdown, so refresh clicks less than 500 ms apart lead to a
            // single scan.
            _updateApplicationsTimer.Change(500, System.Threading.Timeout.Infinite);
        }

        private void OnUpdateApplicationsTimer(Object state)
        {
            SonicMapperProfileCOMDllLib.GameScanningCOMClass scanner = new SonicMapperProfileCOMDllLib.GameScanningCOMClass();
            ((SonicMapperProfileCOMDllLib.IGameScanningCOM)scanner).AddSupportedGames();
            ((SonicMapperProfileCOMDllLib.IGameScanningCOM)scanner).RemoveOrphanGames();
            DataSystem.DataSystemEnumeratorClass p_DataSystemManager = new DataSystem.DataSystemEnumeratorClass();
            DataSystem.IStore pDataSystemStore = null;
            ((DataSystem.IDataSystemEnumerator)p_DataSystemManager).OpenDataSystem("SonicMapperDataSystem", ref pDataSystemStore);
            DataSystem.IItem pUserProfilesItem = null;
            pDataSystemStore.GetStoreItem("Profiles", out pUserProfilesItem);

            DataSystem.IStore pUserProfilesStore = (DataSystem.IStore)pUserProfilesItem;
            
            System.Guid guidKind = System.Guid.Empty;
            // Passing this control as the target makes the store call OnEnumeratedItem for each
            // root item.
            DataSystem.IItemEnumTargetCom pEnumTarget = this;
            // The bound list is changed on the UI thread only, rebuilt from each scan.
            Dispatcher.BeginInvoke(new Action(() => _appList.Clear()));
            pUserProfilesStore.EnumItems(ref pEnumTarget, DataSystem.EItemEnumDepth.EItemEnumDepth_Root, ref guidKind);
        }

        void DataSystem.IItemEnumTargetCom.OnEnumeratedItem(string path, out bool pvbStop)
        {
            // Left false so the whole store is listed. An entry for this application's own exe is
            // skipped.
            pvbStop = false;
            ApplicationInfo app = new ApplicationInfo(path);
            if(app.ExeName != AppDomain.CurrentDomain.FriendlyName)
                Dispatcher.BeginInvoke(new Action(() => _appList.Add(app)));
        }

        private void ApplicationRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateApplications();
        }

        public string VersionText
        {
            get
            {
                // Read from the file version resource of the executing assembly's file on disk.
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
        }
    }
}
