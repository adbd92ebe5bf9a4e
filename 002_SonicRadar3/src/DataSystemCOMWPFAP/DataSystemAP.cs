/*
 * Binds WPF controls to items of a data system through attached properties set on the control.
 * Setting any of the seven properties runs DataSystemAttached, which registers the control in a
 * static table and waits for its Loaded event. Init then opens the named data system and store
 * through CommonDataSystemAP and wraps the control in an adapter chosen by control type: a toggle
 * button, a plain button, or a control with a UInt32 or Double Value property. Each adapter writes
 * control changes into the store and, as a store monitor, pushes store changes back to the control
 * on its dispatcher. Unloaded and dispatcher shutdown tear the adapters down through
 * IAttachedControl.Detached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using DataSystem;

namespace DataSystemCOMWPFAP
{
    #region ValueList
    /// <summary>
    /// Observable list of value names given through the ValueList attached property;
    /// CommonDataSystemAP resolves each entry to a store item, in list order.
    /// </summary>
    public class DataSystemValueList : ObservableCollection<DataSystemValue>
    {
        public DataSystemValueList()
        {
        }
    }

    /// <summary>
    /// One entry of DataSystemValueList; ValueName is looked up in the store, and the parameterless
    /// constructor leaves it empty so the object can be filled through its property setter.
    /// </summary>
    public class DataSystemValue
    {
        public string ValueName { get; set; }

        public DataSystemValue()
        {
            this.ValueName = "";
        }

        public DataSystemValue(string valueName)
        {
            this.ValueName = valueName;
        }
    }
    #endregion

    class DataSystemExt
    {
        /// <summary>
        /// Every attached property below shares DataSystemAttached as its change callback, so
        /// changing any one of them on a bound control rebuilds the whole binding from the current
        /// values of all seven.
        /// </summary>
        public static readonly DependencyProperty DSNameProperty =
            DependencyProperty.RegisterAttached("DSName", typeof(string), typeof(DataSystemExt), new PropertyMetadata(null, DataSystemAttached));

        public static string GetDSName(DependencyObject obj)
        {
            return (string)obj.GetValue(DSNameProperty);
        }

        public static void SetDSName(DependencyObject obj, string value)
        {
            obj.SetValue(DSNameProperty, value);
        }

        public static readonly DependencyProperty StoreNameProperty =
            DependencyProperty.RegisterAttached("StoreName", typeof(string), typeof(DataSystemExt), new PropertyMetadata(null, DataSystemAttached));

        public static string GetStoreName(DependencyObject obj)
        {
            return (string)obj.GetValue(StoreNameProperty);
        }

        public static void SetStoreName(DependencyObject obj, string value)
        {
            obj.SetValue(StoreNameProperty, value);
        }

        public static readonly DependencyProperty ValueNameProperty =
            DependencyProperty.RegisterAttached("ValueName", typeof(string), typeof(DataSystemExt), new PropertyMetadata(null, DataSystemAttached));

        public static string GetValueName(DependencyObject obj)
        {
            return (string)obj.GetValue(ValueNameProperty);
        }

        public static void SetValueName(DependencyObject obj, string value)
        {
            obj.SetValue(ValueNameProperty, value);
        }

        /// <summary>
        /// Names several store values; together with ValueName it decides the item order in
        /// CommonDataSystemAP.ValueList.
        /// </summary>
        public static readonly DependencyProperty ValueListProperty =
            DependencyProperty.RegisterAttached("ValueList", typeof(DataSystemValueList), typeof(DataSystemExt), new PropertyMetadata(null, DataSystemAttached));

        public static DataSystemValueList GetValueList(DependencyObject obj)
        {
            return (DataSystemValueList)obj.GetValue(ValueListProperty);
        }

        public static void SetValueList(DependencyObject obj, DataSystemValueList value)
        {
            obj.SetValue(ValueListProperty, value);
        }

        /// <summary>
        /// When set, a ToggleButton compares the store's UInt32 value with it; it takes precedence
        /// over FloatSelectedValue and BoolSelectedValue.
        /// </summary>
        public static readonly DependencyProperty UIntSelectedValueProperty =
            DependencyProperty.RegisterAttached("UIntSelectedValue", typeof(uint?), typeof(DataSystemExt), new PropertyMetadata(null, DataSystemAttached));

        public static uint? GetUIntSelectedValue(DependencyObject obj)
        {
            return (uint?)obj.GetValue(UIntSelectedValueProperty);
        }

        public static void SetUIntSelectedValue(DependencyObject obj, uint? value)
        {
            obj.SetValue(UIntSelectedValueProperty, value);
        }

        /// <summary>
        /// Used by a ToggleButton only when UIntSelectedValue is null; a match is tested within a
        /// tolerance of 0.0001.
        /// </summary>
        public static readonly DependencyProperty FloatSelectedValueProperty =
            DependencyProperty.RegisterAttached("FloatSelectedValue", typeof(float?), typeof(DataSystemExt), new PropertyMetadata(null, DataSystemAttached));

        public static float? GetFloatSelectedValue(DependencyObject obj)
        {
            return (float?)obj.GetValue(FloatSelectedValueProperty);
        }

        public static void SetFloatSelectedValue(DependencyObject obj, float? value)
        {
            obj.SetValue(FloatSelectedValueProperty, value);
        }

        /// <summary>
        /// Defaults to true, so a ToggleButton with neither numeric selected value is checked when
        /// the store's bool is true.
        /// </summary>
        public static readonly DependencyProperty BoolSelectedValueProperty =
            DependencyProperty.RegisterAttached("BoolSelectedValue", typeof(bool), typeof(DataSystemExt), new PropertyMetadata(true, DataSystemAttached));

        public static bool GetBoolSelectedValue(DependencyObject obj)
        {
            return (bool)obj.GetValue(BoolSelectedValueProperty);
        }

        public static void SetBoolSelectedValue(DependencyObject obj, bool value)
        {
            obj.SetValue(BoolSelectedValueProperty, value);
        }

        /// <summary>
        /// Picks one of three paths. If the control is already bound, the adapter is torn down and
        /// rebuilt so the new value takes effect. If the control is loaded but unbound, for example
        /// because its parameters were incomplete until now, binding is tried. Otherwise it is
        /// registered and waits for Loaded. Example: DSName, StoreName and ValueName are set in
        /// that order before load; the first call attaches, the next two fall through every branch,
        /// and fE_Loaded binds with all three values present.
        /// </summary>
        private static void DataSystemAttached(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Elements that are not FrameworkElements are ignored, because binding relies on
            // Loaded and Unloaded.
            FrameworkElement fe = d as FrameworkElement;
            if (fe != null)
            {
                if (IsInit(fe))
                {
                    Uninit(fe);
                    Init(fe);
                }
                else if (IsLoaded(fe))
                {
                    Init(fe);
                }
                else if (!IsAttached(fe))
                {
                    Attach(fe);
                }
            }
        }

        #region //AttachedControl
        /// <summary>
        /// A key whose value is null means the control is attached but not bound: its parameters
        /// are missing or init failed. These lists are static; an entry stays until the control
        /// is unloaded, Detach or dispatcher shutdown.
        /// </summary>
        static private Dictionary<FrameworkElement, IAttachedControl> DSAttachedControls = new Dictionary<FrameworkElement, IAttachedControl>();
        /// <summary>
        /// Controls that have received Loaded and not yet Unloaded; IsLoaded checks membership here
        /// rather than the element's own IsLoaded property.
        /// </summary>
        static private List<FrameworkElement> DSLoadedControls = new List<FrameworkElement>();

        /// <summary>
        /// Registers obj with a null adapter; Dictionary.Add throws if obj is already a key, which
        /// DataSystemAttached avoids by checking IsAttached first.
        /// </summary>
        private static void Attach(FrameworkElement obj)
        {
            DSAttachedControls.Add(obj, null);
            // Removed first, so a control attached again after Unloaded gets each handler once.
            obj.Loaded -= new RoutedEventHandler(fE_Loaded);
            obj.Unloaded -= new RoutedEventHandler(fE_Unloaded);
            obj.Dispatcher.ShutdownStarted -= new EventHandler(fE_Dispatcher_ShutdownStarted);
            obj.Loaded += new RoutedEventHandler(fE_Loaded);
            obj.Unloaded += new RoutedEventHandler(fE_Unloaded);
            obj.Dispatcher.ShutdownStarted += new EventHandler(fE_Dispatcher_ShutdownStarted);
        }

        /// <summary>
        /// Fully removes a control: its event handlers and its table entry, then lets its adapter
        /// release store monitoring and control events.
        /// </summary>
        private static void Detach(FrameworkElement obj)
        {
            if (IsAttached(obj))
            {
                obj.Loaded -= new RoutedEventHandler(fE_Loaded);
                obj.Unloaded -= new RoutedEventHandler(fE_Unloaded);
                obj.Dispatcher.ShutdownStarted -= new EventHandler(fE_Dispatcher_ShutdownStarted);
                // The adapter is read before Remove because the entry is gone afterwards.
                IAttachedControl ac = DSAttachedControls[obj];
                DSAttachedControls.Remove(obj);
                if (ac != null)
                {
                    ac.Detached();
                }
            }
        }

        /// <summary>
        /// Builds the adapter only for a registered control that has none yet. Missing parameters
        /// return early and leave the entry null; so does any exception from CommonDataSystemAP or
        /// an adapter constructor, such as an unknown data system or store name, or a value item of
        /// the wrong interface. A later property change or Loaded can retry.
        /// </summary>
        private static void Init(FrameworkElement obj)
        {
            if (IsAttached(obj) && !IsInit(obj))
            {
                // Obtains the initial parameters
                string dsName = GetDSName(obj);
                string storeName = GetStoreName(obj);
                string valueName = GetValueName(obj);
                DataSystemValueList valueList = GetValueList(obj);
                uint? uintSelectedValue = GetUIntSelectedValue(obj);
                bool boolSelectedValue = GetBoolSelectedValue(obj);
                float? floatSelectedValue = GetFloatSelectedValue(obj);

                // Verify initial parameters
                if (dsName == null || storeName == null)
                    return;
                // A store name is required, plus at least ValueName or ValueList to say which
                // values to use.
                if (valueName == null && valueList == null)
                    return;

                try
                {
                    CommonDataSystemAP commonAP =
                        new CommonDataSystemAP(dsName, storeName, valueName, valueList);

                    IAttachedControl ac = null;
                    // Any ToggleButton, including CheckBox and RadioButton which derive from it,
                    // gets the toggle adapter; a Button gets the reset adapter.
                    if (obj is System.Windows.Controls.Primitives.ToggleButton)
                    {
                        ac = new ToggleButtonDataSystemAP((System.Windows.Controls.Primitives.ToggleButton)obj, commonAP,
                            floatSelectedValue, uintSelectedValue, boolSelectedValue);
                    }
                    else if (obj is Button)
                    {
                        ac = new ResetButtonDataSystemAP((Button)obj, commonAP);
                    }
                    else
                    {
                        // Other controls are matched by the type of a public property named Value:
                        // UInt32, as on ShortcutInput, or Double, as on a Slider through
                        // RangeBase. Any other type, or no such property, leaves ac null, so the
                        // control stays registered but unbound.
                        System.Reflection.PropertyInfo pi = obj.GetType().GetProperty("Value");
                        if (pi != null)
                        {
                            if (pi.PropertyType == typeof(System.UInt32))
                                ac = new UIntValueDataSystemAP(obj, commonAP);
                            else if (pi.PropertyType == typeof(System.Double))
                                ac = new FloatValueDataSystemAP(obj, commonAP);
                        }
                    }

                    // Reached only when construction succeeded; a null ac here still marks the
                    // control as registered but unbound.
                    DSAttachedControls[obj] = ac;
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Bound means registered with a non-null adapter; the IsAttached check keeps the indexer
        /// from throwing KeyNotFoundException.
        /// </summary>
        private static bool IsInit(FrameworkElement obj)
        {
            return IsAttached(obj) && DSAttachedControls[obj] != null;
        }

        /// <summary>
        /// Detached releases monitoring and control events; the entry is kept with a null adapter,
        /// so the control stays registered and Init can rebuild it.
        /// </summary>
        private static void Uninit(FrameworkElement obj)
        {
            if (IsInit(obj))
            {
                DSAttachedControls[obj].Detached();
                DSAttachedControls[obj] = null;
            }
        }

        /// <summary>
        /// Follows the same checks, construction and table update as Init.
        /// </summary>
        private static void CreateAttachedControl(FrameworkElement obj)
        {
            if (IsAttached(obj) && !IsInit(obj))
            {
                // Obtains the initial parameters
                string dsName = GetDSName(obj);
                string storeName = GetStoreName(obj);
                string valueName = GetValueName(obj);
                DataSystemValueList valueList = GetValueList(obj);
                uint? uintSelectedValue = GetUIntSelectedValue(obj);
                bool boolSelectedValue = GetBoolSelectedValue(obj);
                float? floatSelectedValue = GetFloatSelectedValue(obj);

                // Verify initial parameters
                if (dsName == null || storeName == null)
                    return;
                if (valueName == null && valueList == null)
                    return;

                try
                {
                    CommonDataSystemAP commonAP =
                        new CommonDataSystemAP(dsName, storeName, valueName, valueList);

                    IAttachedControl ac = null;
                    if (obj is System.Windows.Controls.Primitives.ToggleButton)
                    {
                        ac = new ToggleButtonDataSystemAP((System.Windows.Controls.Primitives.ToggleButton)obj, commonAP,
                            floatSelectedValue, uintSelectedValue, boolSelectedValue);
                    }
                    else if (obj is Button)
                    {
                        ac = new ResetButtonDataSystemAP((Button)obj, commonAP);
                    }
                    else
                    {
                        System.Reflection.PropertyInfo pi = obj.GetType().GetProperty("Value");
                        if (pi != null)
                        {
                            if (pi.PropertyType == typeof(System.UInt32))
                                ac = new UIntValueDataSystemAP(obj, commonAP);
                            else if (pi.PropertyType == typeof(System.Double))
                                ac = new FloatValueDataSystemAP(obj, commonAP);
                        }
                    }

                    DSAttachedControls[obj] = ac;
                }
                catch
                {
                    return;
                }
            }
        }

        private static bool IsAttached(FrameworkElement obj)
        {
            return DSAttachedControls.ContainsKey(obj);
        }

        private static void fE_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            // Recorded as loaded so later property changes through DataSystemAttached bind at once
            // instead of waiting.
            DSLoadedControls.Add(frameworkElement);
            if (frameworkElement != null)
            {
                // Unloaded dropped the entry; it is made again, so the control binds again.
                if (!IsAttached(frameworkElement))
                    DSAttachedControls.Add(frameworkElement, null);
                if (!IsInit(frameworkElement))
                {
                    Init(frameworkElement);
                }
            }
        }

        private static void fE_Unloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            // Removed from the loaded list first, so IsLoaded is false for this control from here
            // on.
            DSLoadedControls.Remove(frameworkElement);
            if (frameworkElement != null)
            {
                // The adapter is released before the entry is dropped, so its store monitor and
                // control handlers are undone.
                if (IsInit(frameworkElement))
                {
                    Uninit(frameworkElement);
                }
                // The static list no longer holds a control that left the tree; its Loaded
                // handler stays and attaches it again.
                DSAttachedControls.Remove(frameworkElement);
            }
        }

        private static bool IsLoaded(FrameworkElement obj)
        {
            return DSLoadedControls.Contains(obj);
        }

        /// <summary>
        /// Releases every bound adapter, so their store monitors are unregistered, then empties the
        /// table.
        /// </summary>
        private static void fE_Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {

            // The keys are copied so the loop does not enumerate the dictionary while Uninit
            // writes into it.
            List<FrameworkElement> keys = new List<FrameworkElement>(DSAttachedControls.Keys);

            foreach (FrameworkElement key in keys)
            {
                Uninit(key);
            }

            DSAttachedControls.Clear();
        }
        #endregion

        #region //AttachedPropertyPolicy
        
        /// <summary>
        /// Lets the registry release any adapter without knowing its type; Detached undoes the
        /// adapter's control event handlers and, where it registered one, its store monitor.
        /// </summary>
        private interface IAttachedControl
        {
            void Detached();
        }

        //共通処理
        class CommonDataSystemAP
        {
            //システム
            private DataSystemEnumerator _dataSystemEnum;
            //ストア
            private IStore _dataSystemStore;
            IStore _storeItem;
            //単一値アイテム
            List<IItem> _valueItemList;
            //受信用変数
            IStoreMonitorCom _monitorObj;

            /// <summary>
            /// Items in resolution order: every ValueList entry first, then ValueName last.
            /// Example: ValueList {A, B} with ValueName C gives [A, B, C]; the adapters that use
            /// one value take index 0, here A, and the reset button resets all three.
            /// </summary>
            public List<DataSystem.IItem> ValueList
            {
                get { return _valueItemList; }
            }

            //コンストラクタ
            public CommonDataSystemAP(string dsName, string storeName, string valueName, DataSystemValueList valueList)
            {
                // Opens dsName through the COM enumerator, fetches storeName from it as an IStore,
                // and resolves each requested value name to an item. Any missing piece throws
                // InvalidOperationException, which Init catches, so a half-resolved configuration
                // leaves the control unbound.
                _dataSystemEnum = new DataSystemEnumeratorClass();
                //引数チェック
                if (dsName == null || storeName == null || (valueName == null && valueList == null))
                {
                    throw new System.InvalidOperationException("invalid parameter ! ");
                }
                //データシステムを開く
                IDataSystemEnumerator iDataSystemEnum = _dataSystemEnum;
                // The store comes back through the ref argument; null means the data system could
                // not be opened.
                iDataSystemEnum.OpenDataSystem(dsName, ref _dataSystemStore);
                //値の取得
                if (_dataSystemStore == null)
                {
                    throw new System.InvalidOperationException("invalid parameter ! ");
                }
                try
                {
                    IItem item = null;
                    // A failed lookup or an item that is not an IStore surfaces as the same
                    // InvalidOperationException; a null item passes the cast and is caught by the
                    // check below.
                    _dataSystemStore.GetStoreItem(storeName, out item);
                    _storeItem = (IStore)item;
                }
                catch
                {
                    throw new System.InvalidOperationException("invalid parameter ! ");
                }
                if (_storeItem == null)
                {
                    throw new System.InvalidOperationException("invalid parameter ! ");
                }
                //
                _valueItemList = new List<IItem>();
                // Every listed name must resolve; one unknown name aborts the whole construction.
                if (valueList != null)
                {
                    foreach (DataSystemValue dataSystemValue in valueList)
                    {
                        IItem item = null;
                        _storeItem.GetValueItem(dataSystemValue.ValueName, out item);
                        if (item == null)
                        {
                            throw new System.InvalidOperationException("invalid parameter ! ");
                        }
                        _valueItemList.Add(item);
                    }
                }
                if (valueName != null)
                {
                    IItem valueItem = null;
                    _storeItem.GetValueItem(valueName, out valueItem);
                    if (valueItem == null)
                    {
                        throw new System.InvalidOperationException("invalid parameter ! ");
                    }
                    _valueItemList.Add(valueItem);
                }
            }
            //監視登録
            public void Register(DataSystem.IStoreMonitorCom monitorObj)
            {
                // The monitor is registered on the store item, not on single value items; the
                // toggle adapter therefore compares paths in its OnValueChanged.
                if (_storeItem != null)
                {
                    _storeItem.RegisterMonitor(ref monitorObj);
                    // Kept after the call because RegisterMonitor takes the argument by ref and
                    // may change it; Unregister passes this same reference back.
                    _monitorObj = monitorObj;
                }
            }
            //監視解除
            public void Unregister()
            {
                // Does nothing if Register never stored a monitor, for example when the store item
                // was null.
                if (_monitorObj != null)
                {
                    _storeItem.UnregisterMonitor(ref _monitorObj);
                }
            }
        }

        //ToggleButton
        class ToggleButtonDataSystemAP : IStoreMonitorCom, IAttachedControl
        {
            /// <summary>
            /// At most one of the three typed items is set by the constructor, chosen by which
            /// selected value is given; the bool one can be null after a failed read, which
            /// disables the adapter.
            /// </summary>
            System.Windows.Controls.Primitives.ToggleButton _tbObj;
            IValueBool _itemBool;
            IValueU32 _itemU32;
            IValueFloat _itemFloat;
            CommonDataSystemAP _commonAP;
            uint? _uintSelectedValue;
            float? _floatSelectedValue;
            bool _boolSelectedValue = true;

            //コンストラクタ
            public ToggleButtonDataSystemAP(System.Windows.Controls.Primitives.ToggleButton tbObj, CommonDataSystemAP commonAP,
                float? floatSelectedValue, uint? uintSelectedValue, bool boolSelectedValue)
            {
                _tbObj = tbObj;
                _commonAP = commonAP;
                _boolSelectedValue = boolSelectedValue;
                _floatSelectedValue = floatSelectedValue;
                _uintSelectedValue = uintSelectedValue;

                // Precedence is UIntSelectedValue, then FloatSelectedValue, then the bool mode;
                // each mode reads ValueList[0] once to set the initial check state.
                if (_uintSelectedValue != null)
                {
                    // A cast to the wrong interface throws InvalidCastException; that or the null
                    // check below ends construction, and Init leaves the control unbound.
                    _itemU32 = (IValueU32)_commonAP.ValueList[0];
                    if (_itemU32 == null)
                    {
                        throw new System.InvalidOperationException("invalid parameter ! ");
                    }
                    uint current = 0;
                    _itemU32.Get(out current);
                    // Example: with UIntSelectedValue 2, a stored 2 checks the button and a stored
                    // 3 unchecks it.
                    _tbObj.IsChecked = current == _uintSelectedValue;
                }
                else if (_floatSelectedValue != null)
                {
                    _itemFloat = (IValueFloat)_commonAP.ValueList[0];
                    if (_itemFloat == null)
                    {
                        throw new System.InvalidOperationException("invalid parameter ! ");
                    }
                    float current = 0;
                    _itemFloat.Get(out current);
                    // Floats are matched within 0.0001. Example: selected 1.5 and stored 1.50005
                    // differ by 0.00005, so the button is checked; stored 1.5002 differs by
                    // 0.0002, so it is not.
                    double d = 0.0001;
                    _tbObj.IsChecked = Math.Abs(current - (float)_floatSelectedValue) < d;
                }
                else
                {
                    // The bool item is cast without a null check; a failed Get sets _itemBool to
                    // null, after which StateChanged writes nothing and OnValueChanged returns at
                    // once.
                    _itemBool = (IValueBool)_commonAP.ValueList[0];
                    try
                    {
                        bool current = false;
                        _itemBool.Get(out current);
                        // Checked means the store equals BoolSelectedValue. Example: with
                        // BoolSelectedValue false, a stored false checks the button.
                        _tbObj.IsChecked = (current == _boolSelectedValue);
                    }
                    catch
                    {
                        _itemBool = null;
                    }
                }
                // Handlers are added only after the initial IsChecked assignment, so setting the
                // starting state does not write back to the store.
                _tbObj.Checked += new RoutedEventHandler(StateChanged);
                _tbObj.Unchecked += new RoutedEventHandler(StateChanged);

                // Registered last, once the typed item and handlers are in place.
                commonAP.Register(this);
            }

            private void StateChanged(object sender, RoutedEventArgs e)
            {
                System.Windows.Controls.Primitives.ToggleButton tbObj =
                    sender as System.Windows.Controls.Primitives.ToggleButton;

                // In the numeric modes only checking writes the selected value; unchecking leaves
                // the store as it is. Example: with UIntSelectedValue 3, checking writes 3 and
                // unchecking writes nothing.
                if (_itemU32 != null) 
                {
                    if (tbObj.IsChecked == true)
                    {
                        _itemU32.Set((uint)_uintSelectedValue);
                    }
                }
                else if (_itemFloat != null) 
                {
                    if (tbObj.IsChecked == true)
                    {
                        _itemFloat.Set((float)_floatSelectedValue);
                    }
                }
                else if (_itemBool != null)
                {
                    // The bool mode writes both ways: checking writes BoolSelectedValue,
                    // unchecking writes its negation.
                    if (tbObj.IsChecked == true)
                    {
                        _itemBool.Set(_boolSelectedValue);
                    }
                    else
                    {
                        _itemBool.Set(!_boolSelectedValue);
                    }
                }
            }
            //データシステムからのメッセージ受信時処理
            void IStoreMonitorCom.OnValueChanged(string path)
            {
                // An adapter whose bool read failed ignores notifications.
                if (_itemBool == null && _itemFloat == null && _itemU32 == null)
                {
                    return;
                }

                bool isChecked = false;
                string szPath = "";
                if (_itemBool != null)
                {
                    // Notifications for other paths are ignored; only a change at this item's path
                    // updates the button.
                    _itemBool.GetPath(ref szPath);
                    if (szPath != path)
                        return;

                    bool current;
                    _itemBool.Get(out current);
                    isChecked = (current == _boolSelectedValue);
                }
                else if (_itemFloat != null)
                {
                    _itemFloat.GetPath(ref szPath);
                    if (szPath != path)
                        return;

                    float current;
                    _itemFloat.Get(out current);
                    isChecked = Math.Abs(current - (float)_floatSelectedValue) < 0.0001;
                }
                else if (_itemU32 != null)
                {
                    _itemU32.GetPath(ref szPath);
                    if (szPath != path)
                        return;

                    uint current;
                    _itemU32.Get(out current);
                    isChecked = current == _uintSelectedValue;
                }

                // The store value is read before this call, and only the IsChecked assignment is
                // posted to the control's dispatcher at DataBind priority. Assigning IsChecked
                // raises Checked or Unchecked, so StateChanged may write the value just read back
                // to the store.
                _tbObj.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
                {
                    _tbObj.IsChecked = isChecked;
                }));
            }

            void IStoreMonitorCom.OnItemDeleted(string path)
            {
            }

            void IStoreMonitorCom.OnItemAdded(string path)
            {
            }

            /// <summary>
            /// Removing the same handler method undoes both subscriptions from the constructor,
            /// then the store monitor is unregistered.
            /// </summary>
            public void Detached()
            {
                _tbObj.Checked -= new RoutedEventHandler(StateChanged);
                _tbObj.Unchecked -= new RoutedEventHandler(StateChanged);

                _commonAP.Unregister();
            }
        }


        //Reset
        class ResetButtonDataSystemAP : IAttachedControl
        {
            Button _bObj;
            CommonDataSystemAP _commonAP;

            /// <summary>
            /// Resets every item of ValueList on each click; this adapter does not monitor the
            /// store.
            /// </summary>
            public ResetButtonDataSystemAP(Button bObj, CommonDataSystemAP commonAP)
            {
                _bObj = bObj;
                _commonAP = commonAP;
                _bObj.Click += new RoutedEventHandler(Reset); 
            }

            private void Reset(object sender, RoutedEventArgs e)
            {
                if (_commonAP.ValueList != null)
                {
                    foreach (IItem item in _commonAP.ValueList)
                    {
                        item.Reset();
                    }
                }
            }

            public void Detached()
            {
                _bObj.Click -= new RoutedEventHandler(Reset);
            }    
        }

        //UIntValue
        class UIntValueDataSystemAP : IStoreMonitorCom, IAttachedControl
        {
            /// <summary>
            /// The bound control, reached only through reflection on its Value property and
            /// ValueChanged event.
            /// </summary>
            DependencyObject _Obj;
            CommonDataSystemAP _commonAP;
            /// <summary>
            /// Kept so Detached removes the exact delegate instance that was added.
            /// </summary>
            Delegate _valueChangedHandler;

            /// <summary>
            /// Reads and writes ValueList[0] as an IValueU32 on each access; no value is cached.
            /// </summary>
            public UInt32 Value
            {
                get
                {
                    uint value;
                    (_commonAP.ValueList[0] as IValueU32).Get(out value);
                    return value;
                }
                set
                {
                    (_commonAP.ValueList[0] as IValueU32).Set(value);
                }
            }

            /// <summary>
            /// The limit is read from the store item on each access.
            /// </summary>
            public UInt32 Min
            {
                get
                {
                    uint value;
                    (_commonAP.ValueList[0] as IValueU32).GetMin(out value);
                    return value;
                }
            }

            public UInt32 Max
            {
                get
                {
                    uint value;
                    (_commonAP.ValueList[0] as IValueU32).GetMax(out value);
                    return value;
                }
            }

            /// <summary>
            /// Copies the stored value into the control's Value property, hooks the control's
            /// ValueChanged event so user edits reach the store, and registers for store
            /// notifications. The control must expose a ValueChanged event of type
            /// RoutedPropertyChangedEventHandler&lt;uint&gt;, as ShortcutInput does; otherwise
            /// hooking it throws and Init leaves the control unbound.
            /// </summary>
            public UIntValueDataSystemAP(DependencyObject obj, CommonDataSystemAP commonAP)
            {
                //前準備
                _Obj = obj;
                _commonAP = commonAP;
                //値を設定する
                _Obj.GetType().GetProperty("Value").SetValue(_Obj, this.Value, null);
                _Obj.GetType().GetProperty("Min");
                _Obj.GetType().GetProperty("Max");
                //イベント登録
                System.Reflection.EventInfo ei = _Obj.GetType().GetEvent("ValueChanged");
                // Writes e.NewValue to the store. For a control that raises ValueChanged from a
                // dependency property callback, such as ShortcutInput, the later refresh from the
                // store sets an equal value, WPF raises no change, and the round trip stops there.
                RoutedPropertyChangedEventHandler<uint> hd =
                    (sender, e) =>
                    {
                        this.Value = e.NewValue;
                    };
                ei.AddEventHandler(_Obj, hd);
                _valueChangedHandler = hd;
                //監視の登録
                commonAP.Register(this);
            }
 
            /// <summary>
            /// Any store notification, whatever its path, re-reads ValueList[0] and sets it on the
            /// control; the read happens inside the posted action, on the control's dispatcher.
            /// </summary>
            public void OnValueChanged(string szPath)
            {
                _Obj.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
                {
                    _Obj.GetType().GetProperty("Value").SetValue(_Obj, this.Value, null);
                }));
            }

            void IStoreMonitorCom.OnItemDeleted(string path)
            {
            }

            void IStoreMonitorCom.OnItemAdded(string path)
            {
            }

            //解放時
            public void Detached()
            {
                // Unregisters first, then removes the delegate kept in _valueChangedHandler.
                _commonAP.Unregister();
                _Obj.GetType().GetEvent("ValueChanged").RemoveEventHandler(_Obj, _valueChangedHandler);
            }
        }

        //FloatValue
        class FloatValueDataSystemAP : IStoreMonitorCom, IAttachedControl
        {
            DependencyObject _Obj;
            CommonDataSystemAP _commonAP;
            Delegate _valueChangedHandler;

            Dictionary<Type, Type> _dsTypeMap = new Dictionary<Type, Type>()
            {
                {typeof(float), typeof(IValueFloat)},
            };

            /// <summary>
            /// Same access pattern as the UInt32 adapter, through IValueFloat.
            /// </summary>
            public float Value
            {
                get
                {
                    float value;
                    (_commonAP.ValueList[0] as IValueFloat).Get(out value);
                    return value;
                }
                set
                {
                    (_commonAP.ValueList[0] as IValueFloat).Set(value);
                }
            }

            public float Min
            {
                get
                {
                    float value;
                    (_commonAP.ValueList[0] as IValueFloat).GetMin(out value);
                    return value;
                }
            }

            public float Max
            {
                get
                {
                    float value;
                    (_commonAP.ValueList[0] as IValueFloat).GetMax(out value);
                    return value;
                }
            }

            /// <summary>
            /// Controls report double; the value is narrowed to float before it is written.
            /// Example: 0.1 as a double becomes the nearest float, about 0.100000001.
            /// </summary>
            public void OnControlValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                this.Value = (float)e.NewValue;
            }

            /// <summary>
            /// Copies value and limits into the control, hooks ValueChanged with a
            /// RoutedPropertyChangedEventHandler&lt;double&gt;, and registers for store
            /// notifications. Limits go to whichever of Min, Max, Minimum and Maximum the control
            /// has; a RangeBase control such as Slider takes Minimum and Maximum.
            /// </summary>
            public FloatValueDataSystemAP(DependencyObject obj, CommonDataSystemAP commonAP)
            {
                //前準備
                _Obj = obj;
                _commonAP = commonAP;
                //値を設定する
                _Obj.GetType().GetProperty("Value").SetValue(_Obj, this.Value, null);
                System.Reflection.PropertyInfo pi = _Obj.GetType().GetProperty("Min");
                if (pi != null)
                {
                    pi.SetValue(_Obj, this.Min, null);
                }
                pi = _Obj.GetType().GetProperty("Max");
                if (pi != null)
                {
                    pi.SetValue(_Obj, this.Max, null);
                }
                pi = _Obj.GetType().GetProperty("Minimum");
                if (pi != null)
                {
                    pi.SetValue(_Obj, this.Min, null);
                }
                pi = _Obj.GetType().GetProperty("Maximum");
                if (pi != null)
                {
                    pi.SetValue(_Obj, this.Max, null);
                }
                //イベント登録
                System.Reflection.EventInfo ei = _Obj.GetType().GetEvent("ValueChanged");
                // Kept as a field so Detached can remove the same delegate.
                _valueChangedHandler = new RoutedPropertyChangedEventHandler<double>(OnControlValueChanged);
                ei.AddEventHandler(_Obj, _valueChangedHandler);
                //監視の登録
                commonAP.Register(this);
            }

            /// <summary>
            /// As in the UInt32 adapter, any notification refreshes Value from the store on the
            /// control's dispatcher.
            /// </summary>
            public void OnValueChanged(string szPath)
            {
                _Obj.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
                {
                    _Obj.GetType().GetProperty("Value").SetValue(_Obj, this.Value, null);
                }));
            }

            void IStoreMonitorCom.OnItemDeleted(string path)
            {
            }

            void IStoreMonitorCom.OnItemAdded(string path)
            {
            }

            //解放時
            public void Detached()
            {
                //監視の解除
                _commonAP.Unregister();
                //イベント解除
                _Obj.GetType().GetEvent("ValueChanged").RemoveEventHandler(_Obj, _valueChangedHandler);
            }
        }

        #endregion
    }
}
