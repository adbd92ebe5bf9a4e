/*
 * Drives the PellaRen preset code, then reads back what it wrote to the driver settings store and
 * the launcher. That covers which of the four per-slot EQ blocks is on, the biquad coefficient
 * arrays, the gain state, and the enhancer and bar colour shown. Setting opens one setting by id
 * from NahimicSettingsControl's store, and Bool, Floats and Blocks build on it. Later tests cover
 * switching slots, toggling filtering, smoothness, game detection and the XML settings round trip.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using NhBaseConfig;
using PellaRen;
using Xunit;

namespace Tests
{
    public class PellaRenTests
    {
        static INSSetting Setting(ENahimicSetting id)
        {
            INSStore store;
            // The store is static and shared by every test, as NhLauncher is, so each test calls
            // the code under test before it reads anything back.
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
            INSSetting setting;
            store.OpenSetting(id, out setting);
            return setting;
        }

        static bool Bool(ENahimicSetting id)
        {
            bool value;
            Setting(id).GetBoolSetting(out value);
            return value;
        }

        static float[] Floats(ENahimicSetting id)
        {
            // Coefficient settings are read through NSSettingClass.Value cast to float[], not
            // through an INSSetting getter.
            return (float[])((NSSettingClass)Setting(id)).Value;
        }

        static bool[] Blocks()
        {
            // Index k of the result is slot k+1's block state, in the order Enhancer1 to
            // Enhancer4.
            return new[] { Bool(ENahimicSetting.Enh1_NahimicEQ_BlockState), Bool(ENahimicSetting.Enh2_NahimicEQ_BlockState),
                Bool(ENahimicSetting.Enh3_NahimicEQ_BlockState), Bool(ENahimicSetting.Enh4_NahimicEQ_BlockState) };
        }

        [Fact]
        public void ApplyingGenericPreset_WritesItsBlocksAndShowsItsFirstEnhancer()
        {
            PresetManager pm = new PresetManager();
            pm.Preset1.UpdateAll(true);

            // As built, Preset1 has only block 1 on, and gain is off. Enh3's 48 coefficients are
            // written even though its block is off.
            Assert.Equal(new[] { true, false, false, false }, Blocks());
            Assert.Equal(24, Floats(ENahimicSetting.Enh1_NahimicEQ_BiquadCoef).Length);
            Assert.Equal(48, Floats(ENahimicSetting.Enh3_NahimicEQ_BiquadCoef).Length);
            Assert.False(Bool(ENahimicSetting.NahimicEQ_GainState));
            Assert.Equal(EEnhancer.NH_HEQ_NORMAL_2, NhLauncher.DisplayedEnhancer);
            Assert.Equal(pm.Preset1.Enhancer1BarRGBColor, NhLauncher.BarColor);
        }

        [Fact]
        public void EverySlotOfEveryPreset_WritesItsOwnDriverBlock()
        {
            PresetManager pm = new PresetManager();
            foreach (Preset preset in new[] { pm.Preset1, pm.Preset2, pm.Preset3, pm.Preset4 })
            {
                Enhancer[] slots = { preset.Enhancer1, preset.Enhancer2, preset.Enhancer3, preset.Enhancer4 };
                for (int active = 0; active < 4; active++)
                {
                    // Empty slots are skipped both as the active slot and when states are set, yet
                    // their blocks must still read false.
                    if (slots[active] == null)
                    {
                        continue;
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        if (slots[k] != null)
                        {
                            // Exactly one present slot is on per pass: active 2 turns Enhancer3 on
                            // and the others off, so Blocks must read false, false, true, false.
                            slots[k].State = k == active;
                        }
                    }
                    preset.UpdateAll(true);
                    for (int k = 0; k < 4; k++)
                    {
                        Assert.True(Blocks()[k] == (k == active), preset.ID + ": slot " + (active + 1) + " active, block " + (k + 1));
                    }
                }
            }
        }

        [Fact]
        public void SlotPrecedence_FirstGainSlotGivesGain_FirstActiveSlotIsShown()
        {
            PresetManager pm = new PresetManager();
            Preset p = pm.Preset1;
            // Gain comes from slot 2, the first slot with GainState. The shown enhancer and bar
            // colour come from slot 3, the first slot switched on.
            p.Enhancer1.State = false;
            p.Enhancer3.State = true;
            p.Enhancer4.State = true;
            p.Enhancer2.GainState = true;
            p.Enhancer4.GainState = true;
            p.UpdateAll(true);

            Assert.True(Bool(ENahimicSetting.NahimicEQ_GainState));
            float[] gain = Floats(ENahimicSetting.NahimicEQ_GainBiquadCoef);
            Assert.Equal(24, gain.Length);
            // Index 3 of the flat gain array equals row 0, element 3 of Enhancer2's GainBiquad1,
            // so row 0 comes first.
            Assert.Equal(p.Enhancer2.GainBiquad1[0][3], gain[3]);
            Assert.Equal(EEnhancer.NH_LEQ_ERB_MID_SMALLER_2, NhLauncher.DisplayedEnhancer);
            Assert.Equal(p.Enhancer3BarRGBColor, NhLauncher.BarColor);
        }

        [Fact]
        public void ShooterPreset_GainOnThirdEnhancer_IsApplied()
        {
            Preset p = new PresetManager().Preset4;
            p.Enhancer3.State = true;
            p.Enhancer3.GainState = true;
            // Turning off slot 1's gain leaves slot 3 as the first slot with gain. Its array is 72
            // floats, four rows of 18.
            p.Enhancer1.GainState = false;
            p.UpdateAll(true);

            Assert.True(Bool(ENahimicSetting.NahimicEQ_GainState));
            float[] gain = Floats(ENahimicSetting.NahimicEQ_GainBiquadCoef);
            Assert.Equal(72, gain.Length);
            // Rows 0 to 2 carry the same three filters (18 floats a row), so their gain rows match.
            Assert.Equal(gain.Take(18), gain.Skip(36).Take(18));
            Assert.Equal(new[] { false, false, true, false }, Blocks());
        }

        [Fact]
        public void BlackOpsGunshot_PlainFilterHasTheShapeOfItsGainVersion()
        {
            new PresetManager().Preset3.UpdateAll(true);

            // Rows 0 and 1 (12 floats a row): the middle numerator is -2 times the outer ones.
            float[] coef = Floats(ENahimicSetting.Enh3_NahimicEQ_BiquadCoef);
            // Precision 5 compares to five decimal places, and index 15 is element 3 of row 1 (12
            // + 3).
            Assert.Equal(-2 * coef[3], coef[4], 5);
            Assert.Equal(-2 * coef[15], coef[16], 5);
        }

        [Fact]
        public void NextEnhancer_WrapsOverEmptySlots_KeepsGain_AndSwitchesDriverBlock()
        {
            Preset p = new Preset("test");
            p.Enhancer1 = new Enhancer(1) { State = false };
            p.Enhancer3 = new Enhancer(3) { State = true, GainState = true };
            p.UpdateAll(true);

            // After slot 3 comes slot 4, which is empty, so the switch wraps to slot 1 and slot
            // 3's gain moves with it.
            p.ActiveNextEnhancer(true);

            Assert.True(p.Enhancer1.State && p.Enhancer1.GainState);
            Assert.False(p.Enhancer3.State || p.Enhancer3.GainState);
            Assert.Equal(new[] { true, false, false, false }, Blocks());
            Assert.True(Bool(ENahimicSetting.NahimicEQ_GainState));
            Assert.Equal(p.Enhancer1BarRGBColor, NhLauncher.BarColor);
        }

        [Fact]
        public void ToggleEnhancerState_TurnsFilteringOnThenOff()
        {
            Preset p = new PresetManager().Preset2;
            p.UpdateAll(true);

            // Preset2 has filtering off after UpdateAll, so the first toggle turns both the driver
            // gain state and the launcher indicator on.
            p.ToggleAudioEnhancerState();
            Assert.True(Bool(ENahimicSetting.NahimicEQ_GainState));
            Assert.True(NhLauncher.AudioEnhancerState);

            p.ToggleAudioEnhancerState();
            Assert.False(Bool(ENahimicSetting.NahimicEQ_GainState));
            Assert.False(NhLauncher.AudioEnhancerState);
        }

        [Fact]
        public void MonochromeBar_KeepsItsColour_EnhancerColourFollowsActiveSlot()
        {
            Preset p = new PresetManager().Preset1;
            NhLauncher.SetBarColor(new[] { 1, 2, 3 });
            // UpdateEnhancer(false) leaves the bar colour set just before, while
            // UpdateEnhancer(true) writes slot 1's colour.
            p.UpdateEnhancer(false);
            Assert.Equal(new[] { 1, 2, 3 }, NhLauncher.BarColor);

            p.UpdateEnhancer(true);
            Assert.Equal(p.Enhancer1BarRGBColor, NhLauncher.BarColor);
        }

        [Fact]
        public void Smoothness_IsSetOnEveryPreset_AndWrittenForTheActivePreset()
        {
            Parameters p = new Parameters { PresetManager = new PresetManager(), ActivePresetID = 4 };
            // The fraction reaches Preset1 though preset 4 is active, so every preset gets it. The
            // driver value read back is slot 3's smoothing time.
            p.ActiveSmoothness(0.25);

            // The stand-in's float traits are 0..1, so the scaled value is the fraction itself.
            Assert.Equal(0.25f, p.PresetManager.Preset1.Enhancer2.SmoothTime);
            float written;
            Setting(ENahimicSetting.Enh3_NahimicEQ_SmoothTime).GetFloatSetting(out written);
            Assert.Equal(0.25f, written);
        }

        [Fact]
        public void GameDetection_AddsNewGamesUnlinked_AndFindsLinkedPreset()
        {
            Parameters p = new Parameters { PresetManager = new PresetManager(), GamesManager = new GamesManager() };
            Game added = p.GamesManager.AddGame("shooter.exe");
            // A new game gets PresetID -1, which GetPresetFromID maps to null, so no preset is
            // linked.
            Assert.Equal(-1, added.PresetID);
            Assert.Null(p.PresetManager.GetPresetFromID(added.PresetID));

            added.PresetID = 3;
            // A second AddGame with the same exe returns the stored Game object, and the list
            // keeps one entry.
            Game found = p.GamesManager.AddGame("shooter.exe");
            Assert.Same(added, found);
            Assert.Same(p.PresetManager.Preset3, p.PresetManager.GetPresetFromID(found.PresetID));
            Assert.Single(p.GamesManager.ListOfGame);

            // The name pellaren gives null.
            Assert.Null(p.GamesManager.AddGame("pellaren"));
        }

        [Fact]
        public void SettingsFile_KeepsEveryFieldThroughSaveAndLoad_FreshFileHasABarModel()
        {
            XmlSerializer ser = new XmlSerializer(typeof(Parameters));
            // An empty Parameters element still deserializes with kModel_Diamond as its bar model.
            Parameters fresh = (Parameters)ser.Deserialize(new StringReader("<Parameters/>"));
            Assert.Equal(EModel.kModel_Diamond, fresh.BarModel);

            Parameters p = new Parameters { PresetManager = new PresetManager(), GamesManager = new GamesManager() };
            p.GamesManager.AddGame("game.exe").PresetID = 2;
            p.BarModel = EModel.kModel_Line;
            p.Opacity = 0.3;
            p.Position = new System.Windows.Point(0.1, 0.9);
            p.UseEnhancerColor = false;
            p.HideKey = new[] { 1, 2, 3, 4 };
            p.PresetManager.Preset2.Enhancer3.GainState = true;

            StringWriter first = new StringWriter();
            ser.Serialize(first, p);
            Parameters loaded = (Parameters)ser.Deserialize(new StringReader(first.ToString()));
            StringWriter second = new StringWriter();
            ser.Serialize(second, loaded);

            // Serializing, loading and serializing again must give identical text, so any field
            // lost or altered on load shows as a difference.
            Assert.Equal(first.ToString(), second.ToString());
            Assert.Equal(EModel.kModel_Line, loaded.BarModel);
            Assert.Equal(0.9, loaded.Position.Y);
            Assert.True(loaded.PresetManager.Preset2.Enhancer3.GainState);
            Assert.Equal(2, loaded.GamesManager.ListOfGame[0].PresetID);
        }
    }
}
