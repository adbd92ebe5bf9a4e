extern alias SS3;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SS3::AudioDeviceManager;
using DevicePresetsController;
using NahimicSettingsControlExpertLib;
using SS3::SonicStudio3;
using SS3::SonicStudio3.Tools.NahimicSettings;
using Xunit;
using NS = NahimicSettingsControlLib;

namespace Tests
{
    public class SonicStudio3Tests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SonicStudio3Tests() { Directory.CreateDirectory(_folder); }

        public void Dispose() { Directory.Delete(_folder, true); }

        static RogA RoundTrip(RogA roga, string name)
        {
            using (var stream = new MemoryStream())
            {
                RogA.Serialize(roga, stream);
                stream.Position = 0;
                return RogA.Unserialize(stream, name);
            }
        }

        // SS-19, SS-21: a snapshot keeps what it holds through its file.
        [Fact]
        public void SnapshotKeepsItsFieldsThroughItsFile()
        {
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
            Assert.Equal("a.exe", back.ProfileSwitcherData["Game"].GetAttribute("Exe"));
        }

        // SS-20: the settings a snapshot takes from a profile are written back into a profile.
        [Fact]
        public void ProfileSettingsComeBackFromASnapshot()
        {
            NS.INSStore source = null, target = null;
            new NS.NSProfileClass("a", Guid.NewGuid(), true).OpenStore(ref source);
            new NS.NSProfileClass("b", Guid.NewGuid(), true).OpenStore(ref target);
            NS.INSSetting setting;
            source.OpenSetting(NS.ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFT, out setting);
            setting.SetFloatSetting(-4.5f);
            source.OpenSetting((NS.ENahimicSetting)303, out setting);
            setting.SetBoolSetting(true);

            var roga = new RogA();
            var profile = new AudioProfile { AudioSettings = new List<AudioSetting>() };
            NSettings.Get(source, profile.AudioSettings, DataModel.ProfileSettings);
            roga.AudioProfiles.Add(profile);
            NSettings.Set(target, RoundTrip(roga, "r").AudioProfiles[0].AudioSettings);

            float value;
            target.OpenSetting(NS.ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFT, out setting);
            setting.GetFloatSetting(out value);
            Assert.Equal(-4.5f, value);
            bool state;
            target.OpenSetting((NS.ENahimicSetting)303, out setting);
            setting.GetBoolSetting(out state);
            Assert.True(state);
        }

        // SS-9: a chosen preset reaches the driver device of the endpoint's form factor.
        [Fact]
        public void ChosenPresetReachesTheDeviceOfTheEndpoint()
        {
            INSDevice device = NSDeviceSelector.SelectNSDevice(new NSControlExpert(), EAudioDeviceType.Headset, @"{1}.HDAUDIO\FUNC_01&VEN_10EC");
            ENahimicFormFactorOverride formFactor;
            device.GetFormFactor(out formFactor);
            Assert.Equal(ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_HEADPHONE, formFactor);

            var preset = new DevicePreset();
            preset.EQGains.Add(new DevicePresetGain { Setting = 11, Value = 6f });
            new NSDevicePresetMediator().ApplySettingsToNSDevice(device, preset);

            INSStore store;
            device.OpenStore(out store);
            INSSetting setting;
            store.OpenSetting((ENahimicSetting)11, out setting);
            float value;
            setting.GetFloatSetting(out value);
            Assert.Equal(6f, value);
        }

        // SS-10: a custom EQ change of the device is saved into the preset's file.
        [Fact]
        public void CustomEqChangeIsSavedIntoThePreset()
        {
            INSDevice device = NSDeviceSelector.SelectNSDevice(new NSControlExpert(), EAudioDeviceType.Speakers, null);
            INSStore store;
            device.OpenStore(out store);
            INSSetting setting;
            store.OpenSetting((ENahimicSetting)12, out setting);
            setting.SetFloatSetting(-3f);
            var source = new DevicePresetFileSource(Path.Combine(_folder, "custom.xml"));
            source.Save(new DevicePreset { Name = "Custom", IsEditable = true });

            new NSDevicePresetMediator().SaveToDevicePresetSetting(source, device, (NS.ENahimicSetting)12);

            DevicePresetGain gain = source.Read().EQGains.Single();
            Assert.Equal(12, gain.Setting);
            Assert.Equal(-3f, gain.Value);
        }

        // SS-1, SS-2: the routing switch is kept in the driver's data system.
        [Fact]
        public void RoutingSwitchIsKeptInTheDataSystem()
        {
            DeviceRoutingDataSystem.GlobalState = true;
            Assert.True(DeviceRoutingDataSystem.GlobalState);
            DeviceRoutingDataSystem.GlobalState = false;
            Assert.False(DeviceRoutingDataSystem.GlobalState);
        }

        // SS-18: the saved password survives its encryption with a key of the required length.
        [Fact]
        public void PasswordSurvivesEncryption()
        {
            var crypto = new Crypto("0123456789abcdefghijklmn", "01234567");
            Assert.Equal("secret", crypto.DecryptBase64(crypto.EncryptBase64("secret")));
        }
    }
}
