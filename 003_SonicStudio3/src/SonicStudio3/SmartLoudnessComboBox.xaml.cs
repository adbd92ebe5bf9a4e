/*
 * Offers three modes, each defined as one set of target values for the six settings in _NSIds.
 * Selecting a mode writes only the values that differ; Loaded and Notify read the settings back
 * and select the mode whose values all match, if any. The orders of _modeNames, MODE and the value
 * blocks must stay aligned.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;

namespace SonicStudio3
{
	[TemplatePart(Name = "_SmartLoudnessComboBox", Type = typeof(ComboBox))]
	public partial class SmartLoudnessComboBox : SettingsUserControl
	{
		private enum MODE
		{
			EXTREME,
			BALANCED,
			SOFT,
			COUNT
		}

		private ObservableCollection<string> _modes;

		private string[] _modeNames = new string[]
		{
			"Extreme",
			"Balanced",
			"Soft"
		};

		private ENahimicSetting[] _NSIds = new ENahimicSetting[]{
			ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREME,ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREMEUPPER,
			ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCED,ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCEDUPPER,
			ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFT,ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFTUPPER
		};

		/// <summary>
		/// Holds one block of six values per mode, indexed at mode * 6 + setting index; BALANCED
		/// with the third id gives 1 * 6 + 2 = 8, which is -36.
		/// </summary>
		private float[] _NSValues = new float[]{
			-18f, 0f,
			-18f, -3f,
			-18f, -6f,
			-36f, -12f,
			-36f, -12f,
			-36f, -12f,
			-54f, -24f,
			-54f,-21f,
			-54f, -18f
		};

		public SmartLoudnessComboBox()
		{
			InitializeComponent();
		}

		private void SettingsUserControl_Loaded(object sender, RoutedEventArgs e)
		{
			_modes = new ObservableCollection<string>();
			_modes.Add(_modeNames[0]);
			_modes.Add(_modeNames[1]);
			_modes.Add(_modeNames[2]);
			_SmartLoudnessComboBox.ItemsSource = _modes;

			int currentMode = GetCurrentMode();
			if (currentMode != -1)
			{
				_SmartLoudnessComboBox.SelectedIndex = currentMode;
			}
			else
			{
				// The handler is detached so that showing EXTREME for unmatched values does not
				// overwrite the settings.
				_SmartLoudnessComboBox.SelectionChanged -= SmartLoudnessComboBox_SelectionChanged;
				_SmartLoudnessComboBox.SelectedIndex = (int)MODE.EXTREME;
				_SmartLoudnessComboBox.SelectionChanged += SmartLoudnessComboBox_SelectionChanged;
			}
		}

		#region OVERRIDE_METHODS

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			if (GetTemplateChild("_SmartLoudnessComboBox") is ComboBox combobox)
			{
				_SmartLoudnessComboBox = combobox;
				_SmartLoudnessComboBox.SelectionChanged += SmartLoudnessComboBox_SelectionChanged;
			}
		}

		#endregion OVERRIDE_METHODS

		#region METHODS

		/// <summary>
		/// Returns the first mode whose values all match exactly, or -1. A mismatch resets
		/// settingIdx to 0, so the check after the inner loop fails.
		/// </summary>
		private int GetCurrentMode()
		{
			int mode, settingIdx;
			for (mode = (int)MODE.EXTREME; mode < (int)MODE.COUNT; mode++)
			{
				for (settingIdx = 0; settingIdx < _NSIds.Length; settingIdx++)
				{
					NSetting = _NSIds[settingIdx];
					float settingValue;
					SettingsHandler.NSSetting.GetFloatSetting(out settingValue);

					int index = mode * _NSIds.Length + settingIdx;
					if (settingValue != _NSValues[index])
					{
						settingIdx = 0;
						break;
					}
				}
				if (settingIdx == _NSIds.Length)
				{
					break;
				}
			}

			return mode == (int)MODE.COUNT ? -1 : mode;
		}

		private void SmartLoudnessComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
			ComboBox comboBox = (ComboBox)sender;
			// An index of -1, which UpdateComboBox sets when no mode matches, writes nothing.
			if (comboBox.SelectedIndex < 0)
			{
				return;
			}
			for (int index = 0; index < _NSIds.Length; index++)
			{
				NSetting = _NSIds[index];
				float settingValue;
				SettingsHandler.NSSetting.GetFloatSetting(out settingValue);

				int newIndex = comboBox.SelectedIndex * _NSIds.Length + index;
				if (settingValue != _NSValues[newIndex])
				{
					SettingsHandler.NSSetting.SetFloatSetting(_NSValues[newIndex]);
				}
			}
		}


		public override void Notify(ENahimicSetting eSetting)
		{
			UpdateComboBox();
		}

		private void UpdateComboBox()
		{
			int currentIndex = _SmartLoudnessComboBox.SelectedIndex;
			int newIndex = GetCurrentMode();
			// A matched index re-enters SelectionChanged, which writes nothing because every value
			// already matches.
			if (currentIndex != newIndex)
			{
				_SmartLoudnessComboBox.SelectedIndex = newIndex;
			}
		}

		#endregion METHODS
	}
}
