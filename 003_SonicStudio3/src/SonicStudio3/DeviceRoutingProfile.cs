/*
 * Represents one application's output-routing entry read from a DeviceRoutingDataSystem store
 * path. The constructor reads the entry's flags and paths, resolves a display name and an icon,
 * and builds the selectable output options. Those options are rebuilt from the active render
 * endpoints when a device changes state, when an active device is added, or when the language
 * changes. Each rebuild is posted to the application dispatcher, so the bound collection and the
 * PropertyChanged events change on the UI thread. ApplyRoute writes the chosen device id and state
 * back to the store, and Dispose releases both registrations made by the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using AudioDeviceManager;
using DataSystem;
using LanguageManagerCOMLib;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using SonicStudio3.Tools;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace SonicStudio3
{
	public class DeviceRoutingProfile : IEquatable<DeviceRoutingProfile>, INotifyPropertyChanged, IComparable, IMMNotificationClient, IDisposable, ILanguageNotificationClient
	{
		/// <summary>
		/// GetWindowColorizationColor reads only ColorizationColor, as alpha, red, green and blue
		/// bytes from high to low.
		/// </summary>
		public struct DWMCOLORIZATIONPARAMS
		{
			public uint ColorizationColor;

			public uint ColorizationAfterglow;

			public uint ColorizationColorBalance;

			public uint ColorizationAfterglowBalance;

			public uint ColorizationBlurBalance;

			public uint ColorizationGlassReflectionIntensity;

			public uint ColorizationOpaqueBlend;
		}

		private string _exeName;

		private string _exeFullPath;

		private string _packagePath;

		private string _packageName;

		private string _displayName;

		/// <summary>
		/// The store path with the "DeviceRoutingDataSystem." prefix removed; it is the identity
		/// used by Equals and GetHashCode.
		/// </summary>
		private string _storePath;

		private bool _isCreated;

		/// <summary>
		/// This becomes false only when neither the exe name nor the package name can be opened.
		/// </summary>
		private bool _isAvailable = true;

		private bool _isRoutingImpossible;

		private bool _isDuplicate;

		private ImageSource _icon;

		private IStore _profileStore;

		private ObservableCollection<DeviceRoutingOption> _deviceRoutingOptionsList;

		/// <summary>
		/// This stays null for entries that are not created or not available.
		/// </summary>
		private DeviceRoutingOption _currentDeviceRoutingOption;

		private static readonly Size _iconBestSize = new Size(16, 16);

		/// <summary>
		/// One scanning instance is shared by all profiles and used only in the display-name
		/// fallback.
		/// </summary>
		private static readonly ApplicationScanningCOMDllLib.ApplicationScanningCOM s_appScan = new ApplicationScanningCOMDllLib.ApplicationScanningCOMClass();

		private MMDeviceEnumerator _mmEnumerator;

		private LanguageManagerCOM _languageManagerCOM;

		private bool _routingWarningTextBlockVisibility;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Returns early when bIsCreated is false or when no name can be opened; in both cases no
		/// enumerator is registered, no options are built and CurrentDeviceRoutingOption stays
		/// null.
		/// </summary>
		public DeviceRoutingProfile(string path)
		{
			_deviceRoutingOptionsList = new ObservableCollection<DeviceRoutingOption>();
			// Subscribed before any option is added, so every change to the list raises
			// PropertyChanged for DeviceRoutingOptionsList.
			_deviceRoutingOptionsList.CollectionChanged += DeviceRoutingOptionsList_CollectionChanged;
			_languageManagerCOM = new LanguageManagerCOMClass();
			_languageManagerCOM.RegisterNotificationClient(this);
			string prefix = "DeviceRoutingDataSystem.";
			// The prefix is cut by length without checking the text, so
			// "DeviceRoutingDataSystem.A.B" gives "A.B"; a shorter path throws.
			_storePath = path.Substring(prefix.Length);
			DeviceRoutingDataSystem.GetMainStore().GetStoreItem(_storePath, out IItem item);
			_profileStore = (IStore)item;
			_profileStore.GetValueItem("bIsCreated", out var isCreatedItem);
			((IValueBool)isCreatedItem).Get(out _isCreated);
			if (!_isCreated)
			{
				return;
			}
			_profileStore.GetValueItem("szExeName", out var exeNameItem);
			((IValueString)exeNameItem).Get(out _exeName);
			string packagePath = null;
			// The package path item is optional; a missing item leaves packagePath null.
			try
			{
				_profileStore.GetValueItem("szPckgPath", out var packagePathItem);
				((IValueString)packagePathItem).Get(out packagePath);
			}
			catch
			{
			}
			try
			{
				NahimicSettingsControl.s_NahimicSettings.OpenApplication(_exeName, out var _);
			}
			catch
			{
				// The package name is the text after the last backslash, so "X\\Y\\Pkg" gives
				// "Pkg", and with no backslash LastIndexOf is -1 and the whole string is used; a
				// null packagePath throws into the catch.
				try
				{
					_packageName = packagePath.Substring(packagePath.LastIndexOf("\\") + 1);
					NahimicSettingsControl.s_NahimicSettings.OpenApplication(_packageName, out var _);
				}
				catch
				{
					_isAvailable = false;
					return;
				}
			}
			_profileStore.GetValueItem("szExeFullPath", out var exeFullPathItem);
			((IValueString)exeFullPathItem).Get(out _exeFullPath);
			if (_exeFullPath != null)
			{
				// The executable icon comes first. A package with no matching logo file sets the
				// icon to null, while an exception from FindPackageIcon keeps the executable icon.
				_icon = ExeDataHelper.IconImageSourceFromExe(_exeFullPath);
			}
			if (StoreAppsHelper.IsSupported() && packagePath != null && packagePath != "")
			{
				_packagePath = packagePath;
				_displayName = StoreAppsHelper.FindPackageDisplayName(packagePath);
				try
				{
					_icon = FindPackageIcon(packagePath);
				}
				catch
				{
				}
			}
			// The fallback order is package display name, then the scanning name, then the
			// executable's name, then the bare exe name; each is tried only while the name is
			// still empty.
			if (string.IsNullOrEmpty(_displayName))
			{
				s_appScan.GetApplicationName(_exeFullPath, out _displayName);
				if (string.IsNullOrEmpty(_displayName))
				{
					_displayName = ExeDataHelper.GetDisplayName(_exeFullPath);
				}
				if (string.IsNullOrEmpty(_displayName))
				{
					_displayName = _exeName;
				}
			}
			_profileStore.GetValueItem("szMMDeviceId", out var deviceIdItem);
			IValueString valueString = (IValueString)deviceIdItem;
			string deviceId = null;
			valueString.Get(out deviceId);
			_profileStore.GetValueItem("bState", out var stateItem);
			bool state = false;
			((IValueBool)stateItem).Get(out state);
			// When bState is false, the user default option is created with a null id.
			if (state)
			{
				_currentDeviceRoutingOption = new DeviceRoutingOption(deviceId);
			}
			else
			{
				_currentDeviceRoutingOption = new DeviceRoutingOption(null, IsDefaultFromUser: true);
			}
			// The order matters: UpdateDeviceRoutingOptionsList skips enumeration while
			// _mmEnumerator is null and dereferences _currentDeviceRoutingOption, so both must be
			// set first.
			InitMMDeviceEnumerator();
			UpdateDeviceRoutingOptionsList();
			NotifyPropertyChanged("CurrentDeviceRoutingOption");
		}

		private void DeviceRoutingOptionsList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged("DeviceRoutingOptionsList");
		}

		[DllImport("dwmapi.dll", EntryPoint = "#127")]
		internal static extern void DwmGetColorizationParameters(ref DWMCOLORIZATIONPARAMS colorParams);

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// The colour is unpacked by shifts: 0x80FF8000 gives A=0x80, R=0xFF, G=0x80, B=0x00, and
		/// opaque forces alpha to 255.
		/// </summary>
		private static Color GetWindowColorizationColor(bool opaque)
		{
			DWMCOLORIZATIONPARAMS colorParams = default(DWMCOLORIZATIONPARAMS);
			DwmGetColorizationParameters(ref colorParams);
			return Color.FromArgb((byte)((!opaque) ? (colorParams.ColorizationColor >> 24) : 255u), (byte)(colorParams.ColorizationColor >> 16), (byte)(colorParams.ColorizationColor >> 8), (byte)colorParams.ColorizationColor);
		}

		private ImageSource FindPackageIcon(string packagePath)
		{
			string manifestPath = Path.Combine(packagePath, "AppxManifest.xml");
			// "Assets\\Logo.png" becomes "Assets\\Logo*.png", so files with extra text before .png
			// also match; only the first match is used.
			string logoPattern = GetIconPathFromXMLFile(manifestPath).Replace(".png", "*.png");
			string[] files = Directory.GetFiles(packagePath, logoPattern);
			if (files.Length != 0)
			{
				using (Image image = Image.FromFile(files[0], true))
				using (Bitmap bitmap = AddWindowsThemeColorBackground(image))
				{
					// GetHbitmap creates a GDI bitmap that the caller must release; the finally
					// deletes it even if the conversion throws.
					IntPtr hBitmap = bitmap.GetHbitmap();
					try
					{
						return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
					}
					finally
					{
						DeleteObject(hBitmap);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Draws the icon over a rectangle filled with the colorization colour, keeping its alpha,
		/// so transparent icon pixels show the theme colour. The caller owns the returned bitmap.
		/// </summary>
		private Bitmap AddWindowsThemeColorBackground(Image packageIcon)
		{
			Color windowColorizationColor = GetWindowColorizationColor(opaque: false);
			Bitmap background = new Bitmap(packageIcon.Width, packageIcon.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			Bitmap composed = new Bitmap(packageIcon.Width, packageIcon.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			using (Graphics backgroundGraphics = Graphics.FromImage(background))
			{
				using (SolidBrush brush = new SolidBrush(windowColorizationColor))
				{
					backgroundGraphics.FillRectangle(brush, 0, 0, background.Width, background.Height);
				}
			}
			using (Graphics composedGraphics = Graphics.FromImage(composed))
			{
				composedGraphics.DrawImage(background, new Rectangle(new Point(0, 0), background.Size), new Rectangle(new Point(0, 0), background.Size), GraphicsUnit.Pixel);
				composedGraphics.DrawImage(packageIcon, new Rectangle(new Point(0, 0), packageIcon.Size), new Rectangle(new Point(0, 0), packageIcon.Size), GraphicsUnit.Pixel);
			}
			background.Dispose();
			return composed;
		}

		/// <summary>
		/// Returns the text of the first Logo element anywhere in the file, taken from the node
		/// after the start tag, or "" when there is none.
		/// </summary>
		private string GetIconPathFromXMLFile(string filePath)
		{
			using (XmlReader xmlReader = XmlReader.Create(filePath))
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Logo")
					{
						xmlReader.Read();
						return xmlReader.Value;
					}
				}
			}
			return "";
		}

		~DeviceRoutingProfile()
		{
			// Runs on the finalizer thread, where the endpoint callback and the language
			// registration are released.
			Dispose();
		}

		/// <summary>
		/// Each release nulls its field, so a second call, such as the finalizer's, does nothing.
		/// </summary>
		public void Dispose()
		{
			UninitMMDeviceEnumerator();
			if (_languageManagerCOM != null)
			{
				_languageManagerCOM.UnregisterNotificationClient(this);
				_languageManagerCOM = null;
			}
		}

		private void InitMMDeviceEnumerator()
		{
			_mmEnumerator = new MMDeviceEnumerator();
			if (_mmEnumerator != null)
			{
				_mmEnumerator.RegisterEndpointNotificationCallback(this);
			}
		}

		private void UninitMMDeviceEnumerator()
		{
			if (_mmEnumerator != null)
			{
				_mmEnumerator.UnregisterEndpointNotificationCallback(this);
				_mmEnumerator = null;
			}
		}

		private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
		{
			UninitMMDeviceEnumerator();
		}

		/// <summary>
		/// Returns the package name only when opening by exe name failed.
		/// </summary>
		public string Name
		{
			get
			{
				if (_packageName != null)
				{
					return _packageName;
				}
				return _exeName;
			}
		}

		public string ExeName => _exeName;

		public string FullPath => _exeFullPath;

		public string PackagePath => _packagePath;

		public string DisplayName => _displayName;

		public bool IsCreated => _isCreated;

		public bool IsAvailable => _isAvailable;

		public bool IsRoutingImpossible
		{
			get
			{
				return _isRoutingImpossible;
			}
			set
			{
				_isRoutingImpossible = value;
				NotifyPropertyChanged("IsRoutingImpossible");
			}
		}

		public ImageSource Icon => _icon;

		public string StorePath => _storePath;

		public ObservableCollection<DeviceRoutingOption> DeviceRoutingOptionsList => _deviceRoutingOptionsList;

		public DeviceRoutingOption CurrentDeviceRoutingOption => _currentDeviceRoutingOption;

		/// <summary>
		/// Hidden rather than Collapsed, so the warning's layout space stays reserved.
		/// </summary>
		public Visibility RoutingWarningTextBlockVisibility
		{
			get
			{
				if (_routingWarningTextBlockVisibility)
				{
					return Visibility.Visible;
				}
				return Visibility.Hidden;
			}
		}

		public bool IsDuplicate
		{
			get
			{
				return _isDuplicate;
			}
			set
			{
				_isDuplicate = value;
				NotifyPropertyChanged("IsDuplicate");
			}
		}

		/// <summary>
		/// Each call starts its own 7-second timer and every tick hides the warning, so calls at 0
		/// s and 5 s hide it at 7 s.
		/// </summary>
		public void ActiveRoutingWarningTextBlockVisibility()
		{
			_routingWarningTextBlockVisibility = true;
			NotifyPropertyChanged("RoutingWarningTextBlockVisibility");
			DispatcherTimer dispatcherTimer = new DispatcherTimer();
			dispatcherTimer.Tick += dispatcherTimer_Tick;
			dispatcherTimer.Interval = new TimeSpan(0, 0, 7);
			dispatcherTimer.Start();
		}

		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			(sender as DispatcherTimer).Stop();
			_routingWarningTextBlockVisibility = false;
			NotifyPropertyChanged("RoutingWarningTextBlockVisibility");
		}

		/// <summary>
		/// Fallback options are ignored. Otherwise the device id is written only when State is
		/// true, so turning routing off keeps the old id; bState is always written.
		/// </summary>
		public void ApplyRoute(DeviceRoutingOption routingDeviceOption)
		{
			if (!routingDeviceOption.IsFallbackDefault)
			{
				if (routingDeviceOption.State)
				{
					_profileStore.GetValueItem("szMMDeviceId", out var deviceIdItem);
					((IValueString)deviceIdItem)?.Set(routingDeviceOption.MMDeviceID);
				}
				_profileStore.GetValueItem("bState", out var stateItem);
				((IValueBool)stateItem)?.Set(routingDeviceOption.State);
				UpdateCurrentDeviceRoutingOptions(routingDeviceOption);
			}
		}

		private void UpdateCurrentDeviceRoutingOptions(DeviceRoutingOption routingDeviceOption)
		{
			_currentDeviceRoutingOption = routingDeviceOption;
			NotifyPropertyChanged("CurrentDeviceRoutingOption");
		}

		/// <summary>
		/// Rebuilds the list in this order: one option per active render endpoint, then a fallback
		/// entry if the routed device is inactive, then a user default entry unless the current
		/// option is a fallback.
		/// </summary>
		private void UpdateDeviceRoutingOptionsList()
		{
			DeviceRoutingOptionsList.Clear();
			bool deviceNotFound = false;
			if (_mmEnumerator != null)
			{
				foreach (MMDevice endpoint in _mmEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
				{
					DeviceRoutingOptionsList.Add(new DeviceRoutingOption(endpoint.ID));
				}
				// Only a specific device choice is re-checked; if GetDevice throws, the user
				// default is selected below.
				if (_currentDeviceRoutingOption.State && !_currentDeviceRoutingOption.IsDefaultFromUser)
				{
					try
					{
						MMDevice device = _mmEnumerator.GetDevice(_currentDeviceRoutingOption.MMDeviceID);
						if (device.State != DeviceState.Active)
						{
							// An inactive routed device keeps its id in a fallback option, which
							// becomes current and suppresses the user default entry.
							DeviceRoutingOption fallbackOption = new DeviceRoutingOption(_currentDeviceRoutingOption.MMDeviceID, IsDefaultFromUser: false, IsFallbackDefault: true);
							DeviceRoutingOptionsList.Add(fallbackOption);
							UpdateCurrentDeviceRoutingOptions(fallbackOption);
						}
						if (device.State == DeviceState.Active)
						{
							DeviceRoutingOption routingDeviceOption = new DeviceRoutingOption(_currentDeviceRoutingOption.MMDeviceID);
							UpdateCurrentDeviceRoutingOptions(routingDeviceOption);
						}
					}
					catch
					{
						deviceNotFound = true;
					}
				}
			}
			if (_currentDeviceRoutingOption != null && !_currentDeviceRoutingOption.IsFallbackDefault)
			{
				// This user default entry carries an empty id, unlike the null id the constructor
				// uses.
				DeviceRoutingOption userDefaultOption = new DeviceRoutingOption("", IsDefaultFromUser: true);
				DeviceRoutingOptionsList.Add(userDefaultOption);
				// The non-short-circuit or means either flag selects the user default.
				if (_currentDeviceRoutingOption.IsDefaultFromUser | deviceNotFound)
				{
					UpdateCurrentDeviceRoutingOptions(userDefaultOption);
				}
			}
			NotifyPropertyChanged("DeviceRoutingOptionsList");
		}

		/// <summary>
		/// The store paths are compared case-insensitively through ToLower.
		/// </summary>
		public bool Equals(DeviceRoutingProfile appInfo)
		{
			if (appInfo != null)
			{
				return appInfo.StorePath.ToLower().Equals(StorePath.ToLower());
			}
			return false;
		}

		/// <summary>
		/// Null sorts first, the same store path compares as 0, and otherwise DisplayName decides
		/// the order; any other type throws.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null)
			{
				return 1;
			}
			DeviceRoutingProfile deviceRoutingProfile = obj as DeviceRoutingProfile;
			if (deviceRoutingProfile != null)
			{
				if (Equals(deviceRoutingProfile))
				{
					return 0;
				}
			}
			else
			{
				throw new ArgumentException("Object is not a DeviceRoutingProfile");
			}
			return DisplayName.CompareTo(deviceRoutingProfile.DisplayName);
		}

		/// <summary>
		/// Requires a non-null Name and equal hash codes before the store path comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			DeviceRoutingProfile deviceRoutingProfile = obj as DeviceRoutingProfile;
			if (deviceRoutingProfile == null || deviceRoutingProfile.Name == null)
			{
				return false;
			}
			if (GetHashCode() != deviceRoutingProfile.GetHashCode())
			{
				return false;
			}
			return Equals(deviceRoutingProfile);
		}

		public override int GetHashCode()
		{
			return StorePath.GetHashCode();
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// deviceId and newState are ignored; any state change posts a full rebuild from a worker
		/// thread.
		/// </summary>
		public void OnDeviceStateChanged(string deviceId, DeviceState newState)
		{
			Thread thread = new Thread((ThreadStart)delegate
			{
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				{
					UpdateDeviceRoutingOptionsList();
				});
			});
			thread.Start();
		}

		/// <summary>
		/// The device is queried on the worker thread through a separate enumerator, and only an
		/// active device triggers a rebuild.
		/// </summary>
		public void OnDeviceAdded(string deviceId)
		{
			Thread thread = new Thread((ThreadStart)delegate
			{
				MMDevice device = new MMDeviceEnumerator().GetDevice(deviceId);
				if (device.State == DeviceState.Active)
				{
					Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
					{
						UpdateDeviceRoutingOptionsList();
					});
				}
			});
			thread.Start();
		}

		/// <summary>
		/// Removal, default-device and property changes do not rebuild the list.
		/// </summary>
		public void OnDeviceRemoved(string deviceId)
		{
		}

		public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
		{
		}

		public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
		{
		}

		/// <summary>
		/// After the rebuild, a default or fallback current option is replaced by a new instance
		/// with the same id and flags, so bindings read it again.
		/// </summary>
		public void LanguageChanged(ENhLanguage eLanguage)
		{
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
			{
				UpdateDeviceRoutingOptionsList();
				if (_currentDeviceRoutingOption != null && (_currentDeviceRoutingOption.IsDefaultFromUser || _currentDeviceRoutingOption.IsFallbackDefault))
				{
					_currentDeviceRoutingOption = new DeviceRoutingOption(_currentDeviceRoutingOption.MMDeviceID, _currentDeviceRoutingOption.IsDefaultFromUser, _currentDeviceRoutingOption.IsFallbackDefault);
				}
				NotifyPropertyChanged("CurrentDeviceRoutingOption");
			});
		}
	}
}
