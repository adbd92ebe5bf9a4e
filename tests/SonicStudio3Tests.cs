/*
 * Tests the SonicStudio3 application code against the Nahimic settings COM libraries, the driver
 * data system and the language manager. They cover a snapshot's serialization round trip; the
 * saver and loader store steps, which are invoked by reflection; choosing the driver device for an
 * endpoint; applying presets and saving custom EQ changes; the routing data system and its profile
 * enumeration; the order of the device list; restoring boxed numbers; and language culture codes.
 * RoundTrip, Step and DeviceSetting are shared helpers, and each test gets its own temporary
 * folder, which Dispose deletes.
 */
extern alias SS3;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using SS3::AudioDeviceManager;
using DevicePresetsController;
using DataSystem;
using LanguageManagerCOMLib;
using NahimicSettingsControlExpertLib;
using SS3::SonicStudio3;
using SS3::SonicStudio3.Storage;
using SS3::SonicStudio3.Tools.NahimicSettings;
using Xunit;
using NS = NahimicSettingsControlLib;
using Common;

namespace Tests
{
    public class SonicStudio3Tests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SonicStudio3Tests() { Directory.CreateDirectory(_folder); }

        public void Dispose() { Directory.Delete(_folder, true); }

        /// <summary>
        /// Serializes the snapshot into memory and deserializes it under the given name, which is
        /// what the result's Name then reports.
        /// </summary>
        static RogA RoundTrip(RogA roga, string name)
        {
            using (var stream = new MemoryStream())
            {
                RogA.Serialize(roga, stream);
                // Serialize leaves the stream at its end, so without this rewind Unserialize would
                // start reading past the written data.
                stream.Position = 0;
                return RogA.Unserialize(stream, name);
            }
        }

        // A snapshot keeps what it holds through its file.
        [Fact]
        public void SnapshotKeepsItsFieldsThroughItsFile()
        {
            // The date is given as UTC and compared after ToUniversalTime, so the check still
            // holds if the read date comes back in local time.
            var date = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
            var preset = new DevicePreset { ID = Guid.NewGuid(), Name = "Mine", IsEditable = true };
            preset.EQGains.Add(new DevicePresetGain { Setting = 7, Value = 2.5f });
            var doc = new XmlDocument();
            doc.LoadXml("<Switcher><Game Exe=\"a.exe\" /></Switcher>");
            var roga = new RogA
            {
                Date = date, AppCurrentMode = 1, DeviceRoutingEnabled = true, AutoSaveInterval = 1814400,
                BasicProfileId = Guid.NewGuid(), HpDevicePresetGuid = preset.ID.ToString(),
                headphoneCustomDevicePreset = new DevicePresetXMLModel(preset),
                speakerCustomDevicePreset = new DevicePresetXMLModel { IsEditable = true, EQState = true },
                ProfileSwitcherData = doc.DocumentElement
            };
            // The three values are boxed as a float, an int and a bool; the check below compares
            // boxed objects with Equals, so 3 must come back as an int, not as 3.0f.
            roga.GlobalSettings.Add(new AudioSetting { Id = 1, Name = "a", Value = 1.5f });
            roga.GlobalSettings.Add(new AudioSetting { Id = 2, Name = "b", Value = 3 });
            roga.GlobalSettings.Add(new AudioSetting { Id = 3, Name = "c", Value = true });

            RogA back = RoundTrip(roga, "x.roga");

            Assert.Equal("x.roga", back.Name);
            Assert.Equal(date, back.Date.ToUniversalTime());
            Assert.Equal(new object[] { 1.5f, 3, true }, back.GlobalSettings.Select(s => s.Value));
            Assert.Equal(roga.BasicProfileId, back.BasicProfileId);
            Assert.Equal(preset.ID, back.headphoneCustomDevicePreset.ID);
            Assert.Equal(2.5f, back.headphoneCustomDevicePreset.GetDevicePreset().EQGains.Single().Value);
            // The fallback stands for the Custom preset, which the restore overwrites.
            Assert.Equal(Guid.Empty, back.speakerCustomDevicePreset.ID);
            Assert.Equal("Custom", back.speakerCustomDevicePreset.GetDevicePreset().Name);
            // ProfileSwitcherData survives as an element whose Game child keeps its Exe attribute.
            Assert.Equal("a.exe", back.ProfileSwitcherData["Game"].GetAttribute("Exe"));
        }

        /// <summary>
        /// Calls a non-public static method by name. GetMethod returns null when no such method
        /// exists, which ends in a NullReferenceException, and any exception the method throws is
        /// wrapped in a TargetInvocationException.
        /// </summary>
        static void Step(Type type, string name, params object[] args)
        {
            type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        // What the saver takes from the stores comes back into them through the
        // snapshot file. RogASaver.Save and RogALoader.Load also read SonicStudio (a UserControl)
        // and App (an Application), which Mono can't load: their store steps are called in turn.
        [Fact]
        public void LoaderPutsBackWhatTheSaverTook()
        {
            // This sets up three kinds of store state the saver reads: a profile setting of -4.5,
            // an application bound to that profile, and a setting on driver device 0 set to 2.
            var control = new NS.NSControlClass();
            NS.INSProfile profile = null;
            control.AddProfileFromGUID("Mine", Guid.NewGuid(), ref profile);
            NS.INSStore store = null;
            profile.OpenStore(ref store);
            NS.INSSetting setting;
            store.OpenSetting(NS.ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFT, out setting);
            setting.SetFloatSetting(-4.5f);
            NS.INSApplication app = null;
            control.AddApplicationWithId(Guid.NewGuid() + ".exe", Guid.NewGuid(), ref app);
            app.SetProfile(profile);
            INSDevice device = null;
            new NSControlExpert().GetDevice(0, ref device);
            INSSetting deviceSetting = DeviceSetting(device, (ENahimicSetting)21);
            deviceSetting.SetFloatSetting(2f);

            var roga = new RogA();
            // The saver steps copy the profile, application and device state into an empty
            // snapshot.
            Step(typeof(RogASaver), "GetProfilesSettings", DataModel.ProfileSettings, roga);
            Step(typeof(RogASaver), "GetApplications", roga);
            Step(typeof(RogASaver), "GetDevicesSettings", roga);
            // Clearing all three stores before the restore means the checked values can only come
            // from the snapshot.
            setting.SetFloatSetting(0f);
            app.SetProfile(null);
            deviceSetting.SetFloatSetting(0f);
            RogA back = RoundTrip(roga, "r");
            // The loader steps run in the same order as the saver steps, on the deserialized
            // snapshot.
            Step(typeof(RogALoader), "SetProfilesSettings", back);
            Step(typeof(RogALoader), "SetApplications", back);
            Step(typeof(RogALoader), "SetDevicesSettings", back);

            float value, deviceValue;
            setting.GetFloatSetting(out value);
            deviceSetting.GetFloatSetting(out deviceValue);
            NS.INSProfile appProfile = null;
            app.GetProfile(ref appProfile);
            Assert.Equal(new[] { -4.5f, 2f }, new[] { value, deviceValue });
            // Same checks reference identity, so the application must be bound again to the
            // original profile object.
            Assert.Same(profile, appProfile);
        }

        /// <summary>
        /// Opens the device's store and then one setting in it; tests use the returned setting both
        /// to write and to read values.
        /// </summary>
        static INSSetting DeviceSetting(INSDevice device, ENahimicSetting id)
        {
            INSStore store;
            device.OpenStore(out store);
            INSSetting setting;
            store.OpenSetting(id, out setting);
            return setting;
        }

        // A chosen preset reaches the driver device of the endpoint's form factor.
        [Fact]
        public void ChosenPresetReachesTheDeviceOfTheEndpoint()
        {
            // A Headset endpoint with this ID must select a device whose form factor override is
            // headphone.
            INSDevice device = NSDeviceSelector.SelectNSDevice(new NSControlExpert(), EAudioDeviceType.Headset, @"{1}.HDAUDIO\FUNC_01&VEN_10EC");
            ENahimicFormFactorOverride formFactor;
            device.GetFormFactor(out formFactor);
            Assert.Equal(ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_HEADPHONE, formFactor);

            var preset = new DevicePreset();
            preset.EQGains.Add(new DevicePresetGain { Setting = 11, Value = 6f });
            // The preset's only gain targets setting 11, so after the mediator applies it that
            // setting on the device must read 6.
            new NSDevicePresetMediator().ApplySettingsToNSDevice(device, preset);

            float value;
            DeviceSetting(device, (ENahimicSetting)11).GetFloatSetting(out value);
            Assert.Equal(6f, value);
        }

        // An endpoint whose hardware id cannot be read gets its own form factor's presets.
        [Fact]
        public void UnreadableHardwareIdIsNotEqCompatible()
        {
            // A null hardware ID is reported as not EQ compatible, without throwing.
            Assert.False(AudioDevicesService.IsAudioDeviceCompatibleWithEq(null));
        }

        // A custom EQ change of the device is saved into the preset's file; a shipped
        // preset sets every band of the device back.
        [Fact]
        public void CustomEqChangeIsSavedIntoThePreset()
        {
            // The band is converted through its integer value, so it carries RenderEQ1k's number
            // in the expert library's enum.
            var band = (ENahimicSetting)(int)NS.ENahimicSetting.RenderEQ1k;
            INSDevice device = NSDeviceSelector.SelectNSDevice(new NSControlExpert(), EAudioDeviceType.Speakers, null);
            DeviceSetting(device, band).SetFloatSetting(-3f);
            var source = new DevicePresetFileSource(Path.Combine(_folder, "custom.xml"));
            // The custom file is saved with no gains first, so the single gain found afterwards
            // can only come from the device.
            source.Save(new DevicePreset { Name = "Custom", IsEditable = true });

            new NSDevicePresetMediator().SaveToDevicePresetSetting(source, device, NS.ENahimicSetting.RenderEQ1k);

            DevicePresetGain gain = source.Read().EQGains.Single();
            Assert.Equal((int)band, gain.Setting);
            Assert.Equal(-3f, gain.Value);

            // The shipped Speakers preset is read from the relative DevicePresets folder.
            DevicePreset speakers = new DevicePresetFileSource(Path.Combine("DevicePresets", "Speakers.xml")).Read();
            new NSDevicePresetMediator().ApplySettingsToNSDevice(device, speakers);
            float value;
            DeviceSetting(device, band).GetFloatSetting(out value);
            // Applying the shipped preset returns the band from -3 to 0.
            Assert.Equal(0f, value);
            // The shipped preset lists ten consecutive settings beginning with RenderEQ32: for a
            // start value n, these are n to n+9, in that order.
            Assert.Equal(Enumerable.Range((int)NS.ENahimicSetting.RenderEQ32, 10), speakers.EQGains.Select(g => g.Setting));
        }

        // The routing switch reaches the driver's data system.
        [Fact]
        public void RoutingSwitchReachesTheDataSystem()
        {
            // The global state is set to false again before the assertion, so a failed check does
            // not leave it set to true.
            DeviceRoutingDataSystem.GlobalState = true;
            IStore dataSystem = null;
            // The value is read back through a separate enumerator that opens the data system by
            // name.
            new DataSystemEnumeratorClass().OpenDataSystem("DeviceRoutingDataSystem", ref dataSystem);
            IItem item;
            dataSystem.GetValueItem("Profiles.bGlobalState", out item);
            bool state;
            ((IValueBool)item).Get(out state);
            DeviceRoutingDataSystem.GlobalState = false;
            Assert.True(state);
        }

        // The profile enumeration stops at the first profile the callback accepts; a
        // restore wipes the routing entries.
        [Fact]
        public void ProfileEnumerationStopsAtTheFirstAcceptedProfile()
        {
            IStore profiles = DeviceRoutingDataSystem.GetProfilesStore();
            IItem item = null;
            // Two Profile items are created. The callback accepts the first path that contains
            // ".Profile[", so the enumeration visits bGlobalState, then Profile[0], and never
            // reaches Profile[1].
            profiles.CreateItem("Profile", ref item);
            profiles.CreateItem("Profile", ref item);
            var seen = new List<string>();
            IItemEnumTargetCom target = DeviceRoutingProfileEnumerator.CreateEnumerator(path => { seen.Add(path); return path.Contains(".Profile["); });
            Guid root = Guid.Empty;
            profiles.EnumItems(ref target, EItemEnumDepth.ItemEnumDepth_All, ref root);

            Assert.Equal(new[] { "DeviceRoutingDataSystem.Profiles.bGlobalState", "DeviceRoutingDataSystem.Profiles.Profile[0]" }, seen);
            // After the routing store is deleted, looking up Profile[0] returns a null item.
            DeviceRoutingLoadSave.DeleteProfilesDataSystemStore();
            profiles.GetStoreItem("Profile[0]", out item);
            Assert.Null(item);
        }

        // The driver's devices are listed with the equalizer devices first, then by name.
        [Fact]
        public void DriverDevicesListEqualizerDevicesFirst()
        {
            INSDevice speaker = NSDeviceSelector.SelectNSDevice(new NSControlExpert(), EAudioDeviceType.Speakers, null);
            // Turning on the speaker's EQ preset makes it an equalizer device, so it has to sort
            // ahead of the others.
            DeviceSetting(speaker, ENahimicSetting.ESET_BOOL_EQPresetEnabled).SetBoolSetting(true);
            // The list is refreshed before Count and the indexer are read.
            NSDeviceList.Instance.GetDeviceList();
            // The sorted set orders the devices as they are added: SPEAKER must come first, and
            // the rest must follow in current-culture name order.
            var devices = new CObservableSortedSet<NSDevice>();
            for (int i = 0; i < NSDeviceList.Instance.Count; i++)
            {
                devices.Add(NSDeviceList.Instance[i]);
            }
            Assert.Equal("SPEAKER", devices.First().Name);
            var rest = devices.Skip(1).Select(d => d.Name).ToList();
            Assert.Equal(rest.OrderBy(n => n, StringComparer.CurrentCulture), rest);
        }

        // A restore takes any boxed number a snapshot holds.
        [Fact]
        public void BoxedNumbersOfOtherTypesAreRestored()
        {
            NS.INSStore store = null;
            new NS.NSProfileClass("c", Guid.NewGuid(), true).OpenStore(ref store);
            // The snapshot values are a short and a double, not the int and float the store holds,
            // yet both must still be written.
            NSettings.Set(store, new List<AudioSetting>
            {
                new AudioSetting { Id = 1, Value = (short)5 },
                new AudioSetting { Id = 2, Value = 1.5 }
            });
            NS.INSSetting setting;
            int number;
            store.OpenSetting((NS.ENahimicSetting)1, out setting);
            // The short 5 must come back through the long getter as 5, and the double 1.5 through
            // the float getter as 1.5f.
            setting.GetLongSetting(out number);
            float value;
            store.OpenSetting((NS.ENahimicSetting)2, out setting);
            setting.GetFloatSetting(out value);
            Assert.Equal(5, number);
            Assert.Equal(1.5f, value);
        }

        // A language list item is not equal to an object of another type.
        [Fact]
        public void LanguageIsNotEqualToAnotherType()
        {
            // Comparing a language with a string returns false rather than throwing.
            Assert.False(new SS3::LanguageManager.Language(ENhLanguage.kNhLanguage_English).Equals("English"));
        }

        // Every supported language names a culture, so its dictionary file can be found.
        [Fact]
        public void SupportedLanguagesHaveCultureCodes()
        {
            var manager = new LanguageManagerCOMClass();
            int count;
            manager.GetSupportedLanguagesCount(out count);
            for (int i = 0; i < count; i++)
            {
                ILanguageInfo info = null;
                manager.GetSupportedlanguage(i, ref info);
                ENhLanguage language = ENhLanguage.EN;
                // This GetType is the language info interface's method, which fills the ref enum;
                // it is not object.GetType.
                info.GetType(ref language);
                string code = new SS3::LanguageManager.Language(language).CodeName;
                // GetCultureInfo throws for an unknown culture name, so an invalid code fails the
                // test; names are compared without regard to case.
                Assert.Equal(code, System.Globalization.CultureInfo.GetCultureInfo(code).Name, StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}
