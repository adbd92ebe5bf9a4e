/*
 * Attached properties bind a WPF element to value items in a COM data system store. A change to
 * any of the seven attached properties runs DataSystemAttached, which drops the element's existing
 * binding and calls Init. Init opens the data system and store through CommonDataSystemAP, then
 * picks an adapter by element kind: ToggleButton, Button for reset, or a control whose Value
 * property is uint or double. Each adapter copies the store value into the control and forwards
 * control changes into the store. All adapters except the reset button also register as store
 * monitors, so store changes come back through the element's dispatcher. The static
 * DSAttachedControls map holds each bound element's adapter until Unloaded, dispatcher shutdown or
 * a property change removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DataSystemCOMWPFAP
{
	class DataSystemExt
	{
		/// <summary>
		/// Opens the named data system, resolves the store and collects the value items, throwing
		/// InvalidOperationException on every failure. Items from valueList come first, in list
		/// order, and the valueName item comes last. So ValueList[0] is the first list entry when a
		/// list is given, and otherwise the valueName item. The toggle and value adapters use only
		/// ValueList[0]; the reset button uses all items.
		/// </summary>
		private class CommonDataSystemAP
		{
			#region private

			private DataSystem.IStore _dataSystemStore;

			private DataSystem.IStore _storeItem;

			private List<DataSystem.IItem> _valueItemList;

			private DataSystem.IStoreMonitorCom _monitorObj;

			#endregion

			#region public

			public List<DataSystem.IItem> ValueList
			{
				get
				{
					return _valueItemList;				
				}
			}

			public CommonDataSystemAP(string dsName, string storeName, string valueName, DataSystemValueList valueList)
			{
				this._dataSystemEnum = new DataSystem.DataSystemEnumeratorClass();
				// A data system name and a store name are required, plus at least one of valueName
				// or valueList. Init checks the same conditions first, so in practice this throw
				// only guards direct construction.
				if( (dsName == null) || (storeName == null) || ((valueName == null) && (valueList == null)))
				{
					throw new InvalidOperationException("invalid parameter ! ");
				}
				// OpenDataSystem fills the store through the ref argument; a null result means the
				// data system could not be opened.
				_dataSystemEnum.OpenDataSystem(dsName, ref _dataSystemStore);				
				if((_dataSystemStore == null) )
				{
					throw new InvalidOperationException("invalid parameter ! ");				
				}

				DataSystem.IItem item = null;
				// Any exception from GetStoreItem becomes the same InvalidOperationException. An
				// item that is not an IStore is rejected by the null check below.
				try
				{              
					_dataSystemStore.GetStoreItem(storeName,out item);
					_storeItem = item as DataSystem.IStore;
				}
				catch
				{
					throw new InvalidOperationException("invalid parameter ! ");	
				}
				if((_storeItem == null))
				{
					throw new InvalidOperationException("invalid parameter ! ");				
				}

				_valueItemList = new List<DataSystem.IItem>();
				// Example: a list [A, B] with valueName C gives ValueList [A, B, C]; an unknown
				// name anywhere aborts the whole construction.
				if(valueList != null)
				{
					foreach(var eachItem in valueList)
					{
						DataSystem.IItem valueItem = null;
						_storeItem.GetValueItem(eachItem.ValueName, out valueItem);					
						if(valueItem == null)
						{
							throw new InvalidOperationException("invalid parameter ! ");	
						}
						_valueItemList.Add(valueItem);	
					}
				}
				
				if(valueName != null)
				{
					DataSystem.IItem valueItem = null;
					_storeItem.GetValueItem(valueName, out valueItem);					
					if(valueItem == null)
					{
						throw new InvalidOperationException("invalid parameter ! ");	
					}
					_valueItemList.Add(valueItem);		
				}

			}

			#endregion

			#region private
			private DataSystem.DataSystemEnumerator _dataSystemEnum;

			#endregion

			#region public
			/// <summary>
			/// The monitor is kept so Unregister can pass the same object back. Init creates a new
			/// instance for each element, so each instance serves one adapter's monitor.
			/// </summary>
			public void Register(DataSystem.IStoreMonitorCom monitorObj)
			{
				if(_storeItem != null)
				{
					_storeItem.RegisterMonitor(ref monitorObj);
					_monitorObj = monitorObj;
				}
			}

			/// <summary>
			/// Does nothing when Register was never called, as with the reset button.
			/// </summary>
			public void Unregister()
			{
				if(_monitorObj != null)
				{
					_storeItem.UnregisterMonitor(ref _monitorObj);
				}	
			}

			#endregion
		}

		/// <summary>
		/// Binds a toggle button to one value item. The value type is chosen by which selected
		/// value is set: uint if UIntSelectedValue is set, otherwise float if FloatSelectedValue is
		/// set, otherwise bool. The button is checked when the store value equals the selected
		/// value. For uint and float only checking writes to the store; for bool, unchecking writes
		/// the inverse value.
		/// </summary>
		private class ToggleButtonDataSystemAP :
			DataSystem.IStoreMonitorCom,
			IAttachedControl
		{
			#region private

			private ToggleButton _tbObj;

			private DataSystem.IValueBool _itemBool;

			private DataSystem.IValueU32 _itemU32;

			private DataSystem.IValueFloat _itemFloat;

			/// <summary>
			/// Matches the default of BoolSelectedValueProperty.
			/// </summary>
			private bool _boolSelectedValue = true;

			private uint? _uintSelectedValue;

			private float? _floatSelectedValue;

			private CommonDataSystemAP _commonAP;

			#endregion

			#region Public

			public ToggleButtonDataSystemAP(ToggleButton tbObj, CommonDataSystemAP commonAP, float? floatSelectedValue, uint? uintSelectedValue, bool boolSelectedValue)
			{
				_tbObj = tbObj;
				_commonAP = commonAP;

				_boolSelectedValue = boolSelectedValue;
				_floatSelectedValue = floatSelectedValue;
				_uintSelectedValue = uintSelectedValue;

				if (_uintSelectedValue != null)
				{
					// Example: with UIntSelectedValue 2, a store value of 2 checks the button and
					// 3 leaves it unchecked.
					_itemU32 = _commonAP.ValueList[0] as DataSystem.IValueU32;
					if (_itemU32 == null)
					{
						throw new InvalidOperationException("invalid parameter ! ");
					}

					UInt32 value = 0;
					_itemU32.Get(out value);
					_tbObj.IsChecked = (value == _uintSelectedValue);
				}
				else if (_floatSelectedValue != null)
				{
					_itemFloat = _commonAP.ValueList[0] as DataSystem.IValueFloat;
					if (_itemFloat == null)
					{
						throw new InvalidOperationException("invalid parameter ! ");
					}

					float value = 0f;
					_itemFloat.Get(out value);
					// The float check uses a tolerance, here at load as in OnValueChanged.
					const double EPSILON = 0.0001; // Use an appropriate value of epsilon. 
					_tbObj.IsChecked = (Math.Abs(value - _floatSelectedValue.Value) < EPSILON);
				}
				else
				{
					// This is a direct cast, so an item that is not IValueBool throws
					// InvalidCastException out of the constructor; Init's catch absorbs it.
					_itemBool = (DataSystem.IValueBool)_commonAP.ValueList[0];
					try
					{
						bool value = false;
						_itemBool.Get(out value);
						_tbObj.IsChecked = value == _boolSelectedValue;
					}
					catch (Exception e)
					{
						// After a failed read the bool item is cleared, so StateChanged and
						// OnValueChanged ignore this button. The monitor below is still
						// registered.
						_itemBool = null;
					}
				}

				// Handlers are attached only after the initial IsChecked is set, so the first sync
				// does not write back to the store.
				_tbObj.Checked += new RoutedEventHandler(StateChanged);
				_tbObj.Unchecked += new RoutedEventHandler(StateChanged);

				commonAP.Register(this);
			}

			#endregion

			#region private

			void StateChanged(object sender, RoutedEventArgs e)
			{
				ToggleButton tb = sender as ToggleButton;

				// Exactly one item field is non-null, so the order of these branches does not
				// matter. Example: with UIntSelectedValue 2, checking stores 2, and unchecking
				// leaves the store unchanged.
				if (_itemU32 != null)
				{
					if (tb.IsChecked == true)
					{
						_itemU32.Set((uint)_uintSelectedValue);
					}
				}
				else if (_itemFloat != null)
				{
					if (tb.IsChecked == true)
					{
						_itemFloat.Set((float)_floatSelectedValue);
					}
				}
				else if (_itemBool != null)
				{
					if (tb.IsChecked == true)
					{
						_itemBool.Set(_boolSelectedValue);
					}
					else
					{
						_itemBool.Set(!_boolSelectedValue);
					}
				}
			}

			#endregion

			#region IStoreMonitorCOM
			void DataSystem.IStoreMonitorCom.OnValueChanged(string path)
			{
				// True when the bool read failed in the constructor; every notification is then
				// ignored.
				if (_itemBool == null && _itemFloat == null && _itemU32 == null)
				{
					return;
				}

				bool isChecked = false;
				string itemPath = "";
				if (_itemBool != null)
				{
					_itemBool.GetPath(ref itemPath);
					if (itemPath != path)
					{
						//アイテムパスが異なったら無関係
						return;
					}
					bool newValue;
					_itemBool.Get(out newValue);
					isChecked = (newValue == _boolSelectedValue);
				}
				else if (_itemFloat != null)
				{
					_itemFloat.GetPath(ref itemPath);
					if (itemPath != path)
					{
						//アイテムパスが異なったら無関係
						return;
					}
					float newValue;
					_itemFloat.Get(out newValue);
					// This is the same tolerance as in the constructor. Example: selected 0.5 with
					// a store value of 0.50005 gives a difference of 0.00005, so the button is
					// checked.
					isChecked = (Math.Abs(newValue - _floatSelectedValue.Value) < 0.0001);
				}
				else if (_itemU32 != null)
				{
					_itemU32.GetPath(ref itemPath);
					if (itemPath != path)
					{
						//アイテムパスが異なったら無関係
						return;
					}
					uint newValue;
					_itemU32.Get(out newValue);
					isChecked = (newValue == _uintSelectedValue);
				}

				// BeginInvoke queues the update on the element's UI thread and returns at once;
				// isChecked is captured by the closure. Setting IsChecked raises Checked or
				// Unchecked, so StateChanged runs again and may write the selected value back.
				_tbObj.Dispatcher.BeginInvoke(
					System.Windows.Threading.DispatcherPriority.DataBind,
					new Action(() =>
						{
							_tbObj.IsChecked = isChecked;
						}));
			}

			void DataSystem.IStoreMonitorCom.OnItemDeleted(string path)
			{
			}

			void DataSystem.IStoreMonitorCom.OnItemAdded(string path)
			{
			}
			#endregion

			#region IAttachedControl
			/// <summary>
			/// Removing a new delegate works because delegates to the same instance method compare
			/// equal.
			/// </summary>
			public void Detached()
			{
				_commonAP.Unregister();
				_tbObj.Checked -= new RoutedEventHandler(StateChanged);
				_tbObj.Unchecked -= new RoutedEventHandler(StateChanged);
			}
			#endregion
		}

		/// <summary>
		/// Button that resets every bound value item to its default on click; it registers no
		/// monitor, so only its click handler is released.
		/// </summary>
		private class ResetButtonDataSystemAP :
			IAttachedControl
		{
			#region private

			private Button _bObj;

			private CommonDataSystemAP _commonAP;

			#endregion

			#region public

			public ResetButtonDataSystemAP(Button bObj, CommonDataSystemAP commonAP)
			{
				_bObj = bObj;
				_commonAP = commonAP;

				_bObj.Click += new RoutedEventHandler(Reset);
			}

			#endregion

			#region private

			/// <summary>
			/// Calls Reset on every collected item, including the valueName item that follows the
			/// list entries.
			/// </summary>
			void Reset(object sender, RoutedEventArgs e)
			{
				if (_commonAP.ValueList != null)
				{
					foreach (var valueItem in _commonAP.ValueList)
					{
						valueItem.Reset();
					}
				}
			}
			#endregion

			#region IAttachedControl
			public void Detached()
			{
				_bObj.Click -= new RoutedEventHandler(Reset);
			}
			#endregion

		}

		/// <summary>
		/// All seven attached properties share DataSystemAttached, so a change to any of them
		/// rebuilds the element's binding. The callback does not run while a property only holds
		/// its default value.
		/// </summary>
		public static readonly DependencyProperty DSNameProperty =
			DependencyProperty.RegisterAttached(
				"DSName",
				typeof(string),
				typeof(DataSystemExt),
				new PropertyMetadata(null,DataSystemAttached));

		public static readonly DependencyProperty StoreNameProperty =
			DependencyProperty.RegisterAttached(
				"StoreName",
				typeof(string),
				typeof(DataSystemExt),
				new PropertyMetadata(null, DataSystemAttached));

		public static readonly DependencyProperty ValueNameProperty =
			DependencyProperty.RegisterAttached(
				"ValueName",
				typeof(string),
				typeof(DataSystemExt),
				new PropertyMetadata(null, DataSystemAttached));

		public static readonly DependencyProperty ValueListProperty =
			DependencyProperty.RegisterAttached(
				"ValueList",
				typeof(DataSystemValueList),
				typeof(DataSystemExt),
				new PropertyMetadata(null, DataSystemAttached));

		public static readonly DependencyProperty UIntSelectedValueProperty =
			DependencyProperty.RegisterAttached(
				"UIntSelectedValue",
				typeof(uint?),
				typeof(DataSystemExt),
				new PropertyMetadata(null, DataSystemAttached));

		public static readonly DependencyProperty FloatSelectedValueProperty =
			DependencyProperty.RegisterAttached(
				"FloatSelectedValue",
				typeof(float?),
				typeof(DataSystemExt),
				new PropertyMetadata(null, DataSystemAttached));

		/// <summary>
		/// Defaults to true, so a toggle button given no selected value is checked when the bool
		/// item is true.
		/// </summary>
		public static readonly DependencyProperty BoolSelectedValueProperty =
			DependencyProperty.RegisterAttached(
				"BoolSelectedValue",
				typeof(bool),
				typeof(DataSystemExt),
				new PropertyMetadata(true, DataSystemAttached));

		public static string GetDSName(DependencyObject obj)
		{
			return (string)obj.GetValue(DSNameProperty);
		}

		public static void SetDSName(DependencyObject obj, string value)
		{
			obj.SetValue(DSNameProperty, value);
		}

		public static string GetStoreName(DependencyObject obj)
		{
			return (string)obj.GetValue(StoreNameProperty);
		}

		public static void SetStoreName(DependencyObject obj, string value)
		{
			obj.SetValue(StoreNameProperty, value);
		}

		public static string GetValueName(DependencyObject obj)
		{
			return (string)obj.GetValue(ValueNameProperty);
		}

		public static void SetValueName(DependencyObject obj, string value)
		{
			obj.SetValue(ValueNameProperty, value);
		}

		public static DataSystemValueList GetValueList(DependencyObject obj)
		{
			return (DataSystemValueList)obj.GetValue(ValueListProperty);
		}

		public static void SetValueList(DependencyObject obj, DataSystemValueList value)
		{
			obj.SetValue(ValueListProperty, value);
		}

		public static uint? GetUIntSelectedValue(DependencyObject obj)
		{
			return (uint?)obj.GetValue(UIntSelectedValueProperty);
		}

		public static void SetUIntSelectedValue(DependencyObject obj, uint? value)
		{
			obj.SetValue(UIntSelectedValueProperty, value);
		}

		public static float? GetFloatSelectedValue(DependencyObject obj)
		{
			return (float?)obj.GetValue(FloatSelectedValueProperty);
		}

		public static void SetFloatSelectedValue(DependencyObject obj, float? value)
		{
			obj.SetValue(FloatSelectedValueProperty, value);
		}

		public static bool GetBoolSelectedValue(DependencyObject obj)
		{
			return (bool)obj.GetValue(BoolSelectedValueProperty);
		}

		public static void SetBoolSelectedValue(DependencyObject obj, bool value)
		{
			obj.SetValue(BoolSelectedValueProperty, value);
		}

		/// <summary>
		/// Binds a control whose Value property is uint, using reflection. The control must have a
		/// ValueChanged event that takes RoutedPropertyChangedEventHandler&lt;uint&gt;. Value, Min
		/// and Max go to ValueList[0] on every access and cache nothing.
		/// </summary>
		private class UIntValueDataSystemAP :
			DataSystem.IStoreMonitorCom,
			IAttachedControl
		{
			#region private

			private DependencyObject _Obj;

			private CommonDataSystemAP _commonAP;

			private Delegate _valueChangedHandler;

			#endregion

			#region Public
			public uint Value
			{
				set
				{
					((DataSystem.IValueU32)_commonAP.ValueList[0]).Set(value);
				}
				get
				{
					uint value;
					((DataSystem.IValueU32)_commonAP.ValueList[0]).Get(out value);
					return value;
				}
			}
			public uint Min
			{
				get
				{
					uint min;
					((DataSystem.IValueU32)_commonAP.ValueList[0]).GetMin(out min);
					return min;
				}
			}
			public uint Max
			{
				get
				{
					uint max;
					((DataSystem.IValueU32)_commonAP.ValueList[0]).GetMax(out max);
					return max;
				}
			}

			public UIntValueDataSystemAP(DependencyObject obj, CommonDataSystemAP commonAP)
			{
				_Obj = obj;
				_commonAP = commonAP;
				// Look for a "Value" property
				_Obj.GetType().GetProperty("Value").SetValue(_Obj, this.Value, null);
				_Obj.GetType().GetProperty("Min");
				_Obj.GetType().GetProperty("Max");

				// Look for a "ValueChanged" event in which the EventCallback is a RoutedPropertyChangedEventHandler<uint>
				EventInfo valChanged = _Obj.GetType().GetEvent("ValueChanged");
				// If the event is missing or its handler type differs, AddEventHandler throws and
				// Init's catch absorbs it, so the element stays unbound.
				RoutedPropertyChangedEventHandler<uint> callback =
					((sender, e) =>
					{
						this.Value = e.NewValue;
					});

				valChanged.AddEventHandler(_Obj, callback);
				// The same delegate instance is kept, because a new lambda in Detached would not
				// compare equal and could not be removed.
				_valueChangedHandler = callback;

				commonAP.Register(this);
			}
			#endregion

			#region IStoreMonitorCOM
			/// <summary>
			/// This public method implements the interface member. It ignores the path and re-reads
			/// the item. Setting the control's Value raises ValueChanged, which stores the same
			/// value again.
			/// </summary>
			public void OnValueChanged(string szPath)
			{
				_Obj.Dispatcher.BeginInvoke(
					System.Windows.Threading.DispatcherPriority.DataBind,
					new Action(() =>
				{
					_Obj.GetType().GetProperty("Value").SetValue(_Obj, this.Value, null);
				}));
			}

			void DataSystem.IStoreMonitorCom.OnItemDeleted(string path)
			{
			}

			void DataSystem.IStoreMonitorCom.OnItemAdded(string path)
			{
			}
			#endregion

			#region IAttachedControl
			public void Detached()
			{
				_commonAP.Unregister();
				_Obj.GetType().GetEvent("ValueChanged").RemoveEventHandler(_Obj, _valueChangedHandler);
			}
			#endregion

		}

		/// <summary>
		/// Binds a control whose Value property is double to a float item. The item's minimum and
		/// maximum are copied to whichever of Min/Max and Minimum/Maximum the control has. Control
		/// changes are narrowed to float before they are stored.
		/// </summary>
		private class FloatValueDataSystemAP :
			DataSystem.IStoreMonitorCom,
			IAttachedControl
		{
			#region private

			private DependencyObject _Obj;

			private CommonDataSystemAP _commonAP;

			private Dictionary<Type, Type> _dsTypeMap = new Dictionary<Type, Type>
			{
				{ typeof(float), typeof(DataSystem.IValueFloat)}
			};

			//コールバック用デリゲートを保持(消去用)
			private Delegate _valueChangedHandler;

			#endregion

			#region Public
			public float Value
			{
				set
				{
					((DataSystem.IValueFloat)_commonAP.ValueList[0]).Set(value);
				}
				get
				{
					float value;
					((DataSystem.IValueFloat)_commonAP.ValueList[0]).Get(out value);
					return value;
				}
			}

			public float Min
			{
				get
				{
					float value;
					((DataSystem.IValueFloat)_commonAP.ValueList[0]).GetMin(out value);
					return value;
				}
			}

			public float Max
			{
				get
				{
					float value;
					((DataSystem.IValueFloat)_commonAP.ValueList[0]).GetMax(out value);
					return value;
				}
			}

			//コールバックの実装
			public void OnControlValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e)
			{
				// The double is narrowed to float, so 0.1 is stored as the nearest float.
				this.Value = (float)e.NewValue;
			}

			public FloatValueDataSystemAP(DependencyObject obj, CommonDataSystemAP commonAP)
			{
				_Obj = obj;
				_commonAP = commonAP;

				PropertyInfo info = _Obj.GetType().GetProperty("Value");
				info.SetValue(_Obj, this.Value, null);

				PropertyInfo infoMin = _Obj.GetType().GetProperty("Min");
				if (infoMin != null)
					infoMin.SetValue(_Obj, this.Min, null);

				PropertyInfo infoMax = _Obj.GetType().GetProperty("Max");
				if (infoMax != null)
					infoMax.SetValue(_Obj, this.Max, null);

				// Example: a RangeBase control such as Slider has Minimum and Maximum but no Min
				// or Max, so only this pair is set.
				infoMin = _Obj.GetType().GetProperty("Minimum");
				if (infoMin != null)
					infoMin.SetValue(_Obj, this.Min, null);

				infoMax = _Obj.GetType().GetProperty("Maximum");
				if (infoMax != null)
					infoMax.SetValue(_Obj, this.Max, null);

				// Look for a "ValueChanged" event in which the EventCallback is a RoutedPropertyChangedEventHandler<double>
				EventInfo valChanged = _Obj.GetType().GetEvent("ValueChanged");
				// Stored in a field so Detached removes exactly this delegate.
				_valueChangedHandler = new RoutedPropertyChangedEventHandler<double>(OnControlValueChanged);

				valChanged.AddEventHandler(_Obj, _valueChangedHandler);

				commonAP.Register(this);
			}

			#endregion

			#region IStoreMonitorCOM

			/// <summary>
			/// Ignores the path and re-reads the first item on the UI thread.
			/// </summary>
			public void OnValueChanged(string szPath)
			{
				_Obj.Dispatcher.BeginInvoke(
					System.Windows.Threading.DispatcherPriority.DataBind,
					new Action(() =>
					{
						{
							_Obj.GetType().GetProperty("Value").SetValue(_Obj, this.Value, null);
						}
					}));
			}

			void DataSystem.IStoreMonitorCom.OnItemDeleted(string path)
			{ }

			void DataSystem.IStoreMonitorCom.OnItemAdded(string path)
			{ }
			#endregion

			#region IAttachedControl
			public void Detached()
			{
				_commonAP.Unregister();
				_Obj.GetType().GetEvent("ValueChanged").RemoveEventHandler(_Obj, _valueChangedHandler);
			}
			#endregion

		}

		/// <summary>
		/// Each adapter releases its event handlers and, where it has one, its monitor in Detached.
		/// </summary>
		private interface IAttachedControl
		{
			void Detached();
		}

		/// <summary>
		/// A static map holding strong references to bound elements. An entry stays until Uninit
		/// runs. The value is null when no adapter matched the element's type, and Uninit allows
		/// for that.
		/// </summary>
		private static Dictionary<FrameworkElement, IAttachedControl> DSAttachedControls
			= new Dictionary<FrameworkElement, IAttachedControl>();

		/// <summary>
		/// Attached properties set one by one in XAML each trigger this callback. Init returns
		/// early until the names it needs are present, and later changes rebuild the binding.
		/// </summary>
		private static void DataSystemAttached(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			if (d is FrameworkElement)
			{
				FrameworkElement fe = d as FrameworkElement;
				if (IsInit(fe))
				{
					Uninit(fe);
				}
				Init(fe);
			}
		}

		/// <summary>
		/// If required names are missing, Init returns without adding the element to the map or
		/// hooking any events.
		/// </summary>
		private static void Init(FrameworkElement obj)
		{
			string dsName = GetDSName(obj);
			string storeName = GetStoreName(obj);
			string valueName = GetValueName(obj);
			DataSystemValueList valueList = GetValueList(obj);
			uint? uintSelectedValue = GetUIntSelectedValue(obj);
			bool boolSelectedValue = GetBoolSelectedValue(obj);
			float? floatSelectedValue = GetFloatSelectedValue(obj);

			if (dsName == null)
			{
				return;
			}
			if (storeName == null)
			{
				return;
			}
			if (valueName == null && valueList == null)
			{
				return;
			}

			// Uninit has already removed an existing entry, so this is normally true. Any failure
			// below is swallowed, and the element then has no map entry and no hooks.
			if (DSAttachedControls.ContainsKey(obj) == false)
			{
				try
				{
					CommonDataSystemAP commonAP = new CommonDataSystemAP(
						dsName, storeName, valueName, valueList);

					IAttachedControl attachedControl = null;

					ToggleButton tb = obj as ToggleButton;
					Button bt = obj as Button;
					// ToggleButton and Button both derive from ButtonBase but not from each other,
					// so at most one of these casts succeeds.
					PropertyInfo info = obj.GetType().GetProperty("Value");
					if (tb != null)
					{
						attachedControl = new ToggleButtonDataSystemAP(tb, commonAP,
							floatSelectedValue, uintSelectedValue, boolSelectedValue);
					}
					else if (bt != null)
					{
						attachedControl = new ResetButtonDataSystemAP(bt, commonAP);
					}
					else if (info != null)
					{
						// Only uint and double Value types get an adapter. Any other type still
						// adds the element with a null adapter, so later changes go through
						// Uninit.
						if (info.PropertyType == typeof(UInt32))
						{
							attachedControl = new UIntValueDataSystemAP(obj, commonAP);
						}
						else if (info.PropertyType == typeof(double))
						{
							attachedControl = new FloatValueDataSystemAP(obj, commonAP);
						}
					}

					DSAttachedControls.Add(obj, attachedControl);

					// 予防線
					obj.Unloaded += new RoutedEventHandler(fE_Unloaded);
					// The handler is a static method added once for each bound element, so it can
					// be subscribed several times. The first run clears the whole map, and later
					// runs find nothing to do.
					obj.Dispatcher.ShutdownStarted += new EventHandler(fE_Dispatcher_ShutdownStarted);
				}
				catch( Exception e)
				{
				}
			}

		}

		/// <summary>
		/// Hooks are removed before Detached. Because the handlers are static methods, each -=
		/// removes one matching subscription.
		/// </summary>
		private static void Uninit(FrameworkElement obj)
		{
			if (DSAttachedControls.ContainsKey(obj))
			{

				//　予防線の解除
				obj.Unloaded -= new RoutedEventHandler(fE_Unloaded);
				obj.Dispatcher.ShutdownStarted -= new EventHandler(fE_Dispatcher_ShutdownStarted);

				IAttachedControl attachedControl = DSAttachedControls[obj];
				DSAttachedControls.Remove(obj);
				if (attachedControl != null)
				{
					attachedControl.Detached();
				}
			}
		}

		private static bool IsInit(FrameworkElement obj)
		{
			return DSAttachedControls.ContainsKey(obj);
		}

		static void fE_Unloaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;

			if (fe != null)
			{
				// Only the adapter is dropped; the attached property values stay on the element,
				// so Init can rebuild the binding from them.
				Uninit(fe);
				// Bound again when the element comes back, e.g. on a tab switch.
				fe.Loaded += new RoutedEventHandler(fE_Loaded);
			}
		}

		static void fE_Loaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;

			// Unsubscribes first so the rebuild happens once per unload; Init adds the Unloaded
			// hook again.
			fe.Loaded -= new RoutedEventHandler(fE_Loaded);
			Init(fe);
		}

		static void fE_Dispatcher_ShutdownStarted(object sender, EventArgs e)
		{
			// Iterates over a copy of the keys, because Uninit removes entries and changing a
			// Dictionary during enumeration throws.
			foreach (var fe in new List<FrameworkElement>(DSAttachedControls.Keys))
			{
				Uninit(fe);
			}
			DSAttachedControls.Clear();
		}

	}
}
