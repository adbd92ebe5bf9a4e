/*
 * Moves the whole audio configuration between the running components and a RogA snapshot.
 * RogALoader.Load pushes a snapshot into the settings engine, the profile switcher, the casting
 * enhancer, application settings, echo cancellation, autosave, device routing and device preset
 * files. RogASaver.Save reads the same areas back into a new RogA. Both reach the settings engine
 * through static instances held by NahimicSettingsControl and NahimicSettingsControlExpert. Load
 * catches any exception and returns false, so steps already applied stay in effect, while Save
 * lets exceptions reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NAudio.CoreAudioApi;

using NahimicSettingsWPFControls;
using NahimicSettingsControlLib;

using AudioDeviceManager;
using DevicePresetsController;

namespace SonicStudio3.Storage
{
    /// <summary>
    /// Applies snapshot data to the live components, one area per helper, all driven from Load in a
    /// fixed order.
    /// </summary>
    internal static class RogALoader
    {
        private static INSControl NSControl
        {
            // Read on every access, so the current static instance is used rather than one
            // captured earlier.
            get { return NahimicSettingsControl.s_NahimicSettings; }
        }

        private static NahimicSettingsControlExpertLib.INSControlExpert NSControlExpert
        {
            get { return NahimicSettingsControlExpert.s_NahimicSettings; }
        }

        /// <summary>
        /// Returns true once every step has run, and false on the first exception that no step
        /// catches itself. Nothing is rolled back, so a false result can leave profiles, routing or
        /// presets partly changed.
        /// </summary>
        public static bool Load(RogA rogA)
        {
            try
            {
				// Runs before SetProfilesSettings so the defaults it adds to each profile are
				// written to the engine along with the saved settings.
				PatchForBackwardCompatibility(rogA);
                SetProfilesSettings(rogA);
                SetGlobalSettings(rogA);
                SetApplications(rogA);
                AudioDeviceManager.AudioDevice defaultDevice;

                try
                {
                    // A null ProfileSwitcherData makes OuterXml throw, and any loader failure also
                    // lands in the catch. The catch falls back to making the saved basic profile
                    // the global one.
                    SetProfileSwitcherSettings(rogA);
                }
                catch
                {
                    INSProfile profile = null;
                    // If BasicProfileId cannot be opened here, the exception leaves this catch and
                    // Load returns false.
                    NSControl.OpenProfile(rogA.BasicProfileId, out profile);
                    NSControl.SetGlobalProfile(profile);
                }

                AudioCaptureNotificationControlCOMDllLib.AudioCaptureNotificationControlCOMClass audioCaptureNotificationControl =
                        new AudioCaptureNotificationControlCOMDllLib.AudioCaptureNotificationControlCOMClass();
                audioCaptureNotificationControl.Enable(rogA.CastingEnhancerEnabled);
                audioCaptureNotificationControl.EnablePopup(rogA.CastingEnhancerPopupEnabled);

                // The stored integer is cast straight to AppMode, so a value outside the enum is
                // kept as is.
                AppSettings.SonicStudioMode = (AppSettings.AppMode)rogA.AppCurrentMode;
                AppSettings.DeviceRoutingState = rogA.DeviceRoutingEnabled;
                // The mode and routing reach the settings engine and the data system as the tabs set them.
                NahimicSettingsControl.s_NahimicSettings.SetUseGlobalProfile(AppSettings.SonicStudioMode == AppSettings.AppMode.Basic);
                // Example: Advanced mode with routing enabled gives true. Basic mode gives false
                // even when DeviceRoutingEnabled is true, while AppSettings still keeps the saved
                // routing flag.
                DeviceRoutingDataSystem.GlobalState = AppSettings.SonicStudioMode == AppSettings.AppMode.Advanced && rogA.DeviceRoutingEnabled;

                //Realtek AEC - Need to set status before SetDeviceRoutingSettings() call to make it go thru properly.
                IAECFx iAEC = AECFactory.getAECFXImpl();
                // The setting is stored even when the factory returns null; only the call into the
                // AEC object is skipped in that case.
                AppSettings.AECState = rogA.RealtekAECEnabled;
                iAEC?.SetAECState(rogA.RealtekAECEnabled);

                ((App)System.Windows.Application.Current).CloudStorage.AutoSaveEngine.State = rogA.AutoSaveEnabled;
                ((App)System.Windows.Application.Current).CloudStorage.AutoSaveEngine.Interval = rogA.AutoSaveInterval;

                SetDeviceRoutingSettings(rogA);
                SetDevicesSettings(rogA);

                // A null default device makes the next line throw, which turns the whole result
                // into false after all earlier steps have taken effect.
                defaultDevice = SonicStudio.AudioDevicesService.DefaultDevice;
                DevicePresetsCombobox.AudioDeviceTypeToFormFactor(defaultDevice.NahimicType);
                // The selection source is built for the default device's ID, so the saved GUIDs
                // are applied to that device's selection.
                DevicePresetSelectionXmlSource devicePresetSelectionSrc = new DevicePresetSelectionXmlSource(App.GenericSelectionFilePath, App.SpecificSelectionFolderPath, defaultDevice.ID);
                DevicePresetSelection selection;
                // If Read throws, the saved GUIDs are applied to an empty DevicePresetSelection
                // instead.
                try
                {
                    selection = devicePresetSelectionSrc.Read();
                }
                catch
                {
                    selection = new DevicePresetSelection();
                }
                // A null GUID string keeps the entry already in the selection. A string Guid.Parse
                // cannot read throws FormatException, and Load returns false before the selection
                // is saved.
                if (rogA.HpDevicePresetGuid != null)
                {
                    selection[FormFactor.HEADPHONE] = Guid.Parse(rogA.HpDevicePresetGuid);
                }
                if (rogA.SpkDevicePresetGuid != null)
                {
                    selection[FormFactor.SPEAKER] = Guid.Parse(rogA.SpkDevicePresetGuid);
                }
                if (rogA.InternalDevicePresetGuid != null)
                {
                    selection[FormFactor.INTERNAL_SPEAKER] = Guid.Parse(rogA.InternalDevicePresetGuid);
                }
                devicePresetSelectionSrc.Save(selection);


                DevicePresetFilesEnumerator devicePresetsSrcEnum = new DevicePresetFilesEnumerator(App.DevicePresetsFolderPath);
                IEnumerable<IDevicePresetSource> devicePresetsSource = devicePresetsSrcEnum.GetDevicePresetSources();
                // The custom preset overwrites the existing preset source with the same ID. If no
                // source matches (e.g. the fallback of a form factor without an editable preset),
                // it is skipped; every source is read during the search.
                if (rogA.headphoneCustomDevicePreset != null)
                {
                    // The match compares the ID of each source's Read result with the snapshot
                    // preset; a source whose Read returns null never matches. Save is given the
                    // preset rebuilt by GetDevicePreset.
                    devicePresetsSource.FirstOrDefault((DevicePresetsController.IDevicePresetSource src) => src.Read()?.ID == rogA.headphoneCustomDevicePreset.ID)?.Save(rogA.headphoneCustomDevicePreset.GetDevicePreset());
                }
                if (rogA.speakerCustomDevicePreset != null)
                {
                    devicePresetsSource.FirstOrDefault((DevicePresetsController.IDevicePresetSource src) => src.Read()?.ID == rogA.speakerCustomDevicePreset.ID)?.Save(rogA.speakerCustomDevicePreset.GetDevicePreset());
                }
                if (rogA.internalCustomDevicePreset != null)
                {
                    devicePresetsSource.FirstOrDefault((DevicePresetsController.IDevicePresetSource src) => src.Read()?.ID == rogA.internalCustomDevicePreset.ID)?.Save(rogA.internalCustomDevicePreset.GetDevicePreset());
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Recreates each saved application's profile assignment. The application is opened by name
        /// or, failing that, added with its saved AppId; an application that can be neither opened
        /// nor added is skipped.
        /// </summary>
        private static void SetApplications(RogA roga)
        {
            INSApplication nsApp = null;
            foreach (NSApplication appSource in roga.NSApplications)
            {
                try
                {
                    NSControl.OpenApplication(appSource.Name, out nsApp);
                }
                catch
                {
                    try
                    {
                        NSControl.AddApplicationWithId(appSource.Name, appSource.AppId, ref nsApp);
                    }
                    catch
                    {
                        continue;
                    }
                }

                INSProfile profile;
                try
                {
                    // A saved ProfileId that no longer opens falls back to the profile with
                    // Guid.Empty. If that also fails, the exception ends Load.
                    NSControl.OpenProfile(appSource.ProfileId, out profile);
                }
                catch
                {
                    NSControl.OpenProfile(Guid.Empty, out profile);
                }
                nsApp.SetProfile(profile);
            }

        }

        /// <summary>
        /// Opens each saved profile by its Id or, when that fails, creates it with its saved name
        /// and Id. Its settings are then written to the profile's store through NSettings.Set.
        /// </summary>
        private static void SetProfilesSettings(RogA roga)
        {
            INSProfile nsProfile = null;
            string nsProfileName;
            INSStore nsStore = null;

            foreach (AudioProfile audioProfile in roga.AudioProfiles)
            {
                try
                {
                    NSControl.OpenProfile(audioProfile.Id, out nsProfile);
                }
                catch
                {
                    // If creating the profile fails as well, the exception leaves this method and
                    // Load returns false.
                    NSControl.AddProfileFromGUID(audioProfile.Name, audioProfile.Id, ref nsProfile);
                }
                nsProfile.GetName(out nsProfileName);

                if (audioProfile != null)
                {
                    nsProfile.OpenStore(ref nsStore);
                    NSettings.Set(nsStore, audioProfile.AudioSettings);
                }
            }
	    }

        /// <summary>
        /// Settings that older snapshots may lack; PatchForBackwardCompatibility inserts these into
        /// every profile that has no setting with the same Id.
        /// </summary>
        static List<AudioSetting> DefaultAudioSettings = new List<AudioSetting>() 
        { 
            new AudioSetting() 
            { 
                // Setting Ids are compared as the integer value of ENahimicSetting, so this entry
                // matches any saved setting with that Id, whatever its Name.
                Id = (int)ENahimicSetting.kNhSet_RenderAmbientNRState, Name = "kNhSet_RenderAmbientNRState", Value = false 
            } 
        };

		/// <summary>
		/// For each default, searches every profile for a setting with the same Id and appends the
		/// default only when none is found. Example: a profile holding Ids 3 and 8 gains the
		/// default's entry unless the default's Id is 3 or 8.
		/// </summary>
		private static void PatchForBackwardCompatibility(RogA rogA)
		{
            foreach (AudioSetting defaultSetting in DefaultAudioSettings)
            {
                foreach (AudioProfile audioProfile in rogA.AudioProfiles)
                {
                    bool contained = false;
                    foreach (AudioSetting setting in audioProfile.AudioSettings)
                    {
                        if (setting.Id == defaultSetting.Id)
                        {
                            contained = true;
                            break;
                        }   
                    }
                    if (!contained)
                    {
                        // Adding to AudioSettings changes the snapshot passed in, so the caller's
                        // RogA carries the defaults after Load.
                        audioProfile.AudioSettings.Add(defaultSetting);
                    }
                }
            }
		}

        /// <summary>
        /// Writes the global settings list into the engine's top-level store, separate from any
        /// profile store.
        /// </summary>
        private static void SetGlobalSettings(RogA roga)
        {
            INSStore store;
            NSControl.OpenStore(out store);
            NSettings.Set(store, roga.GlobalSettings);
        }

        /// <summary>
        /// Turns the saved XML element back into text with OuterXml and hands it to the profile
        /// switcher's loader. Save produces that element from the saver's XML.
        /// </summary>
        private static void SetProfileSwitcherSettings(RogA rogA)
        {
            string profileSwitcherXml = rogA.ProfileSwitcherData.OuterXml;

            ProfileSwitcherLib.ProfileSwitcherComClass profileSwitcher = new ProfileSwitcherLib.ProfileSwitcherComClass();
            ProfileSwitcherLib.ILoader loader = null;
            profileSwitcher.GetLoader(ref loader);
            loader.LoadFromXml(profileSwitcherXml);
        }

        private static void SetDeviceRoutingSettings(RogA roga)
        {
            // Clearing the store first makes the saved list replace the current entries instead of
            // merging with them; an empty list leaves no entries.
            DeviceRoutingLoadSave.DeleteProfilesDataSystemStore();
            foreach (DeviceRoutingSetting routingSetting in roga.DeviceRoutingSettings)
            {
                DeviceRoutingLoadSave.CreateDataSystemEntry(routingSetting);
            }
        }

        /// <summary>
        /// Matches devices by saved Id. A device that cannot be opened, or whose store cannot be
        /// opened, is skipped; a failure inside NExpertSettings.Set is outside the try and ends
        /// Load.
        /// </summary>
        private static void SetDevicesSettings(RogA roga)
        {
            Guid deviceGuid;
            NahimicSettingsControlExpertLib.INSDevice expertDevice = null;
            NahimicSettingsControlExpertLib.INSStore nsStore;
            foreach (DeviceProfile deviceProfile in roga.DeviceProfiles)
            {
                deviceGuid = deviceProfile.Id;
                try
                {
                    NSControlExpert.OpenDevice(deviceGuid, ref expertDevice);
                    expertDevice.OpenStore(out nsStore);
                }
                catch (Exception)
                {
                    continue;
                }

                NExpertSettings.Set(nsStore, deviceProfile.AudioSettings);
            }
        }
	}

	/// <summary>
	/// Builds a RogA from the live state. Save covers the areas Load applies, so each value written
	/// here is read back there.
	/// </summary>
	internal static class RogASaver
	{
        private static INSControl NSControl
        {
            get { return NahimicSettingsControl.s_NahimicSettings; }
        }

        private static NahimicSettingsControlExpertLib.INSControlExpert NSControlExpert
        {
            get { return NahimicSettingsControlExpert.s_NahimicSettings; }
        }

		/// <summary>
		/// No try surrounds the whole sequence, so a failure in any step without its own try
		/// propagates to the caller and no RogA is returned.
		/// </summary>
		public static RogA Save()
		{
            RogA roga = new RogA();

			GetProfileSwitcherSettings(roga);
            // DataModel.ProfileSettings is passed as the settings model that NSettings.Get uses
            // for each profile store.
            GetProfilesSettings(DataModel.ProfileSettings, roga);
            GetGlobalSettings(DataModel.GlobalSettings, roga);
            GetApplications(roga);
            AudioCaptureNotificationControlCOMDllLib.AudioCaptureNotificationControlCOMClass audioCaptureNotificationControl =
                    new AudioCaptureNotificationControlCOMDllLib.AudioCaptureNotificationControlCOMClass();
            // The out arguments write straight into the snapshot's fields.
            audioCaptureNotificationControl.IsEnabled(out roga.CastingEnhancerEnabled);
            audioCaptureNotificationControl.IsPopupEnabled(out roga.CastingEnhancerPopupEnabled);

			roga.AppCurrentMode = (int)AppSettings.SonicStudioMode;
			roga.DeviceRoutingEnabled = AppSettings.DeviceRoutingState;
            roga.RealtekAECEnabled = AppSettings.AECState;
            roga.AutoSaveEnabled = AppSettings.AWS_AutoSave;
            roga.AutoSaveInterval = AppSettings.AWS_AutoSaveInterval;

            GetDeviceRoutingSettings(roga);
            GetDevicesSettings(roga);

            INSProfile basicProfile;
            // The current global profile's Id becomes BasicProfileId, which Load opens when the
            // profile switcher data cannot be loaded.
            NSControl.GetGlobalProfile(out basicProfile);
            basicProfile.GetId(ref roga.BasicProfileId);

            AudioDeviceManager.AudioDevice defaultDevice = SonicStudio.AudioDevicesService.DefaultDevice;
            DevicePresetSelectionXmlSource devicePresetSelectionSrc = new DevicePresetSelectionXmlSource(App.GenericSelectionFilePath, App.SpecificSelectionFolderPath, defaultDevice.ID);
            DevicePresetSelection selection;
            // As in Load, a selection that cannot be read is replaced by an empty one.
            try
            {
                selection = devicePresetSelectionSrc.Read();
            }
            catch
            {
                selection = new DevicePresetSelection();
            }

            // Each entry is stored as text; Load parses non-null strings back with Guid.Parse.
            roga.HpDevicePresetGuid = selection[FormFactor.HEADPHONE].ToString();
            roga.SpkDevicePresetGuid = selection[FormFactor.SPEAKER].ToString();
            roga.InternalDevicePresetGuid = selection[FormFactor.INTERNAL_SPEAKER].ToString();
            


            DevicePresetEnumerator devicePresetEnum = new DevicePresetEnumerator(new DevicePresetFilesEnumerator(App.DevicePresetsFolderPath));
            
            IEnumerable<DevicePreset> headphonePresets = devicePresetEnum.GetDevicePresets(FormFactor.HEADPHONE);
            // One instance is shared as the fallback for all three form factors, marked editable
            // with EQ on.
            DevicePresetXMLModel defaultPresetXml = new DevicePresetXMLModel()
            {
                IsEditable = true,
                EQState = true,
            };
            try
            {
                // First throws when no headphone preset is editable, and the catch then stores the
                // fallback. The catch also covers failures while enumerating or converting the
                // preset.
                DevicePreset headphonePreset = headphonePresets.First((DevicePreset preset) => preset.IsEditable);
                roga.headphoneCustomDevicePreset = new DevicePresetXMLModel(headphonePreset);
            }
            catch
            {
                roga.headphoneCustomDevicePreset = defaultPresetXml;
            }

            IEnumerable<DevicePreset> speakerPresets = devicePresetEnum.GetDevicePresets(FormFactor.SPEAKER);
            try
            {
                DevicePreset speakerPreset = speakerPresets.First((DevicePreset preset) => preset.IsEditable);
                roga.speakerCustomDevicePreset = new DevicePresetXMLModel(speakerPreset);
            }
            catch
            {
                roga.speakerCustomDevicePreset = defaultPresetXml;
            }

            IEnumerable<DevicePreset> internalPresets = devicePresetEnum.GetDevicePresets(FormFactor.INTERNAL_SPEAKER);
            try
            {
                DevicePreset internalPreset = internalPresets.First((DevicePreset preset) => preset.IsEditable);
                roga.internalCustomDevicePreset = new DevicePresetXMLModel(internalPreset);
            }
            catch
            {
                roga.internalCustomDevicePreset = defaultPresetXml;
            }

            return roga;
		}

        /// <summary>
        /// Reads applications by index. nsApp is declared inside the loop, so an index whose
        /// GetApplication throws leaves it null and is skipped, rather than reusing the previous
        /// application.
        /// </summary>
        private static void GetApplications(RogA rogA)
        {
            int appCount = 0;
            NSControl.GetApplicationCount(ref appCount);

            for (int i = 0; i < appCount; i++)
            {

                INSApplication nsApp = null;
                try
                {
                    NSControl.GetApplication(i, ref nsApp);
                }
                catch
                {

                }
                
                if (nsApp != null)
                {
                    NSApplication appSource = new NSApplication();
                    Guid appId = Guid.Empty;
                    nsApp.GetId(ref appId);

                    appSource.AppId = appId;
                    nsApp.GetName(out appSource.Name);

                    INSProfile profile = null;
                    nsApp.GetProfile(ref profile);
                    Guid profileId = Guid.Empty;
                    // An application with no profile is saved with Guid.Empty, the same Id Load
                    // falls back to.
                    if (profile != null)
                    {
                        profile.GetId(ref profileId);
                    }
                    appSource.ProfileId = profileId;

                    rogA.NSApplications.Add(appSource);
                }
            }
        }

        /// <summary>
        /// Reads every profile but adds only those whose store reports CanBeModified. Profiles that
        /// cannot be modified are left out of the snapshot, and Load never recreates them.
        /// </summary>
        private static void GetProfilesSettings(List<ENahimicSetting> settingsModel, RogA rogA)
        {
            int profileCount = 0;
            NSControl.GetProfileCount(ref profileCount);

            for (int i = 0; i < profileCount; i++)
            {
                INSProfile profile = null;
                string profileName;
                NSControl.GetProfile(i, ref profile);
                profile.GetName(out profileName);

                if (profile != null)
                {
                    INSStore nsStore = null;
                    profile.OpenStore(ref nsStore);
                    AudioProfile audioProfile = new AudioProfile();
                    profile.GetId(ref audioProfile.Id);
                    profile.GetName(out audioProfile.Name);
                    audioProfile.AudioSettings = new List<AudioSetting>();

                    NSettings.Get(nsStore, audioProfile.AudioSettings, settingsModel);
                    bool canBeModified = false;
                    nsStore.CanBeModified(ref canBeModified);
                    if (canBeModified)
                        rogA.AudioProfiles.Add(audioProfile);
                }
            }
        }

        private static void GetGlobalSettings(List<ENahimicSetting> settingsModel, RogA rogA)
        {
            INSStore nsStore;
            NSControl.OpenStore(out nsStore);

            // Fills the snapshot's existing GlobalSettings list in place rather than assigning a
            // new one.
            NSettings.Get(nsStore, rogA.GlobalSettings, settingsModel);
        }

        /// <summary>
        /// Parses the switcher's XML text into an XmlDocument and keeps only its root element. Text
        /// that is not well-formed XML makes LoadXml throw out of Save.
        /// </summary>
        private static void GetProfileSwitcherSettings(RogA rogA)
        {
            ProfileSwitcherLib.ProfileSwitcherComClass profileSwitcher = new ProfileSwitcherLib.ProfileSwitcherComClass();
            ProfileSwitcherLib.ISaver saver = null;
            profileSwitcher.GetSaver(ref saver);
            string profileSwitchData;
            saver.SaveToXml(out profileSwitchData);

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(profileSwitchData);
            rogA.ProfileSwitcherData = doc.DocumentElement;
        }

        /// <summary>
        /// Adds one DeviceRoutingSetting per routing profile, taken from its current routing
        /// option.
        /// </summary>
        private static void GetDeviceRoutingSettings(RogA rogA)
        {
            foreach (DeviceRoutingProfile drSource in SonicStudio.DeviceRoutingProfileService.DeviceRoutingProfiles)
            {
                DeviceRoutingSetting routingSetting = new DeviceRoutingSetting();

                MMDevice device = drSource.CurrentDeviceRoutingOption.MMDevice;
                routingSetting.MMDeviceId = drSource.CurrentDeviceRoutingOption.MMDeviceID;

                routingSetting.Name = drSource.Name;
                routingSetting.FullPath = drSource.FullPath;
                routingSetting.PackagePath = drSource.PackagePath;

                // Hardware Id, type and location are read only when the option has an MMDevice.
                // Otherwise fixed values are stored: an empty Hwid, Type 10 and GeoLocation 0.
                if (drSource.CurrentDeviceRoutingOption.MMDevice != null)
                {
                    routingSetting.Hwid = AudioDevice.GetHardwareId(device);
                    routingSetting.Type = (int)AudioDevice.GetAudioType(device);
                    routingSetting.GeoLocation = (int)AudioDevice.GetGeoLocation(device);
                }
                else
                {
                    routingSetting.Hwid = "";
                    routingSetting.Type = 10;
                    routingSetting.GeoLocation = 0;
                }

                routingSetting.State = drSource.CurrentDeviceRoutingOption.State;

                rogA.DeviceRoutingSettings.Add(routingSetting);
            }
        }

        /// <summary>
        /// A device is skipped when any call that gets it, opens its store, or reads its name or Id
        /// throws.
        /// </summary>
        private static void GetDevicesSettings(RogA rogA)
        {
            int deviceCount;
            NSControlExpert.GetDeviceCount(out deviceCount);
            for(int i = 0; i < deviceCount; i++)
            {
                NahimicSettingsControlExpertLib.INSDevice expertDevice = null;
                NahimicSettingsControlExpertLib.INSStore nsStore;
                string name = null;
                Guid deviceId = Guid.Empty;
                
                try
                {
                    NSControlExpert.GetDevice(i, ref expertDevice);
                    expertDevice.OpenStore(out nsStore);
                    expertDevice.GetName(out name);
                    expertDevice.GetId(out deviceId);
                }
                catch (Exception)
                {
                    continue;
                }

                DeviceProfile deviceProfile = new DeviceProfile();
                deviceProfile.AudioSettings = new List<AudioSetting>();
                // The device Id is the key SetDevicesSettings uses to reopen the device on load.
                deviceProfile.Id = deviceId;

                NExpertSettings.Get(nsStore, deviceProfile.AudioSettings);
                rogA.DeviceProfiles.Add(deviceProfile);
            }
        }
	}
}
