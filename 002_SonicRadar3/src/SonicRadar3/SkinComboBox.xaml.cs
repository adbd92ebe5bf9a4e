/*
 * Lists the skins stored under "Skins" in the SonicMapperChannelsDataSystem data system, and keeps
 * the combo box selection in step with that store's CurrentSkinId guid. The constructor opens the
 * store and registers this control as its monitor. It then fills the list through OnEnumeratedItem
 * callbacks and selects the skin whose guid matches. If any of these steps fails, the control is
 * disabled. Picking an item writes its guid back to the store, and change notifications for
 * CurrentSkinId re-read the selection on the UI thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using DataSystem;
using Common;
using System.Windows.Threading;

namespace SonicRadar3
{
    public partial class SkinComboBox : UserControl, IItemEnumTargetCom, IStoreMonitorCom, INotifyPropertyChanged 
    {
        /// <summary>
        /// OnSelectionChanged uses ElementAt(index), so the combo box's item order must match this
        /// set's enumeration order.
        /// </summary>
        public CObservableSortedSet<SkinInfo> SkinList 
        {
            get { return _skinList; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// SkinInfo's != compares StorePath case-insensitively, so another object for the same skin
        /// path raises no notification.
        /// </summary>
        public SkinInfo SelectedSkin 
        {
            set
            {
                if (value != _selectedSkin)
                {
                    _selectedSkin = value;
                    
                    if(PropertyChanged != null)
                        PropertyChanged(this,  new PropertyChangedEventArgs("SelectedSkin"));
                }
            }
            get{ return _selectedSkin;} 
        }
       
        public SkinComboBox() 
        {
            _skinList = new CObservableSortedSet<SkinInfo>();

            IItem pItem;

            InitializeComponent();

            try
            {
                IDataSystemEnumerator dataSystemEnumerator = new DataSystemEnumeratorClass();
                dataSystemEnumerator.OpenDataSystem("SonicMapperChannelsDataSystem", ref _dataSystemStore);
                _dataSystemStore.GetStoreItem("Skins", out pItem);
                _skinsStore = (DataSystem.IStore)pItem;

                IStoreMonitorCom storeMonitorCom = this;
                // Registration makes the store call OnValueChanged, OnItemAdded and OnItemDeleted.
                // It is undone in Dispatcher_ShutdownStarted.
                _skinsStore.RegisterMonitor(ref storeMonitorCom);

                UpdateSkinList();
                UpdateCurrentSkin();

                // Subscribed only when every step above succeeded, so the handler can rely on
                // _skinsStore being set.
                Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            }
            catch
            {
                // Any data-system failure leaves the control disabled, possibly with a partly
                // filled list.
                this.IsEnabled = false;
            }
          
            // Set outside the try so bindings still resolve when the control is disabled.
            SkinCBox.DataContext = this;
        }

        private DataSystem.IStore _dataSystemStore;
        private DataSystem.IStore _skinsStore;
        private CObservableSortedSet<SkinInfo> _skinList;
        private SkinInfo _selectedSkin;

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            IStoreMonitorCom storeMonitorCom = this;
            _skinsStore.UnregisterMonitor(ref storeMonitorCom);
        }

        private void UpdateSkinList()
        {
            IItem pItem = null;
            Guid guidKind;
            
            _dataSystemStore.GetStoreItem("Skins", out pItem);
            IStore pStore = (DataSystem.IStore)pItem;
            guidKind = new Guid();
            IItemEnumTargetCom enumTargetCom = this;
            // Each direct child of the Skins store is reported through
            // IItemEnumTargetCom.OnEnumeratedItem.
            pStore.EnumItems(ref enumTargetCom, EItemEnumDepth.kChildrenOnly, ref guidKind);
        }

        private void UpdateCurrentSkin()
        {
            IItem pItem = null;
            _skinsStore.GetValueItem("CurrentSkinId", out pItem);
            Guid currentSkinGuidId = new Guid();
            ((IValueGuid)pItem).Get(ref currentSkinGuidId);


             // SelectedSkin keeps its previous value when no listed skin has the stored guid.
             foreach(SkinInfo skinInfo in _skinList)
             {
               if(skinInfo.GuidID == currentSkinGuidId)
                   SelectedSkin = skinInfo;

             }

            
        }

        void IItemEnumTargetCom.OnEnumeratedItem(string path, out bool pvbStop)
        {

            try
            {
                // CurrentSkinId is a child of the Skins store but not a skin. A path that fails to
                // load as a SkinInfo is silently skipped.
                if(path != "SonicMapperChannelsDataSystem.Skins.CurrentSkinId")
                {
                SkinInfo newSkinInfo = new SkinInfo(path);

                _skinList.Add(newSkinInfo);
                }
            }
            catch{}
            // Always false, so enumeration continues through every child.
            pvbStop = false;

        }
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
  
            if (sender != null)
            {
                // The selected position is mapped back to a SkinInfo in _skinList.
                int index = (sender as ComboBox).SelectedIndex;
               SkinInfo selectedSkin = _skinList.ElementAt(index);

               IItem pItem;

               _skinsStore.GetValueItem("CurrentSkinId", out pItem);
               if(pItem != null)
               {
                   IValueGuid valueGuid = (IValueGuid)pItem;
                   if (valueGuid != null)
                   {
                       valueGuid.Set(selectedSkin.GuidID);
                   }
               }
            }
        }

       

        public void OnValueChanged(string szPath)
        {
             if(szPath == "SonicMapperChannelsDataSystem.Skins.CurrentSkinId")
             {
                // Posted to the dispatcher because UpdateCurrentSkin sets SelectedSkin, which the
                // combo box binds to.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action( () => { UpdateCurrentSkin(); }));
                 
             }
        }

        /// <summary>
        /// Additions and deletions in the store do not change the list after construction.
        /// </summary>
        public void OnItemDeleted(string path)
        {
          
        }

        public void OnItemAdded(string path)
        {
           
        }
     }
}
