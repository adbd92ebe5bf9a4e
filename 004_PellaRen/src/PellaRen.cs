/*
 * Drives an audio enhancer through the Nahimic settings store. A Preset holds up to four Enhancer
 * slots, and each Enhancer maps its filter values onto one slot's block of setting keys. The
 * Preset decides which slot is active and which one carries the gain filter. Callers change the
 * State and GainState flags, directly or through ActiveNextEnhancer, ToggleAudioEnhancerState and
 * SetAudioEnhancerState, and those methods then push the values with UpdateGain or UpdateEnhancer.
 * Every write goes through the static store NahimicSettingsControl.s_NahimicSettings, and all four
 * slots share the same gain keys, so one pass writes the gain of at most one slot.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using NahimicSettingsWPFControls;
using NahimicSettingsControlLib;
using NhBaseConfig;

namespace PellaRen
{
    /// <summary>
    /// A named set of up to four enhancer slots, where a null slot is empty and every method checks
    /// for it. Slots are always searched from 1 to 4, so the lowest-numbered match wins.
    /// </summary>
    public class Preset
    {
        /// <summary>
        /// The parameterless constructor sets this to an empty string, and the other constructor
        /// stores the given name as it is, null included. ID is set by neither constructor and
        /// stays 0 until assigned.
        /// </summary>
        public string Name;
        public int ID;
        public Enhancer Enhancer1;
        public Enhancer Enhancer2;
        public Enhancer Enhancer3;
        public Enhancer Enhancer4;
        /// <summary>
        /// Bar colour for each slot, as three integer components passed to SetBarColor; for
        /// example, slot 1 sends {129, 0, 0}. ChangeBarColor picks one of these by slot number.
        /// </summary>
        public int[] Enhancer1BarRGBColor = new int[3] { 129, 0, 0 };
        public int[] Enhancer2BarRGBColor = new int[3] { 0, 33, 73 };
        public int[] Enhancer3BarRGBColor = new int[3] { 168, 145, 16 };
        public int[] Enhancer4BarRGBColor = new int[3] { 0, 129, 9 };

        public Preset()
        {
            Name = "";
        }

        public Preset(string Name)
        {
            this.Name = Name;
        }

        /// <summary>
        /// Writes each slot's filter to its block in the store. A filled slot writes its own values
        /// and block state, while an empty slot only has its block state cleared, so a filter left
        /// in the store for that slot is turned off.
        /// </summary>
        public void UpdateVisual()
        {
            if (Enhancer1 == null)
            {
                // No enhancer in slot 1, so false is written to slot 1's block state. Slots 2 to 4
                // follow the same pattern with their own keys.
                INSStore store1;
                INSSetting setting1;
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out store1);
                store1.OpenSetting(ENahimicSetting.Enh1_NahimicEQ_BlockState, out setting1);
                setting1.SetBoolSetting(false);
            }
            else
            {
                // Enhancer.UpdateVisual writes State as the block state, so a filled but inactive
                // slot is also written as off.
                Enhancer1.UpdateVisual();
            }
            if (Enhancer2 == null)
            {
                INSStore store1;
                INSSetting setting1;
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out store1);
                store1.OpenSetting(ENahimicSetting.Enh2_NahimicEQ_BlockState, out setting1);
                setting1.SetBoolSetting(false);
            }
            else
            {
                Enhancer2.UpdateVisual();
            }
            if (Enhancer3 == null)
            {
                INSStore store1;
                INSSetting setting1;
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out store1);
                store1.OpenSetting(ENahimicSetting.Enh3_NahimicEQ_BlockState, out setting1);
                setting1.SetBoolSetting(false);
            }
            else
            {
                Enhancer3.UpdateVisual();
            }
            if (Enhancer4 == null)
            {
                INSStore store1;
                INSSetting setting1;
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out store1);
                store1.OpenSetting(ENahimicSetting.Enh4_NahimicEQ_BlockState, out setting1);
                setting1.SetBoolSetting(false);
            }
            else
            {
                Enhancer4.UpdateVisual();
            }
        }

        /// <summary>
        /// All slots share the gain keys, so only the first slot with GainState true writes its
        /// gain filter and state. For example, with slot 1 null, slot 2 GainState false and slot 3
        /// GainState true, Enhancer3.UpdateGain runs and slot 4 is never checked. With no such
        /// slot, the shared gain state is set to false and no coefficients are written.
        /// </summary>
        public void UpdateGain()
        {
            if (Enhancer1 != null && Enhancer1.GainState)
            {
                Enhancer1.UpdateGain();
            }
            else if (Enhancer2 != null && Enhancer2.GainState)
            {
                Enhancer2.UpdateGain();
            }
            else if (Enhancer3 != null && Enhancer3.GainState)
            {
                Enhancer3.UpdateGain();
            }
            else if (Enhancer4 != null && Enhancer4.GainState)
            {
                Enhancer4.UpdateGain();
            }
            else
            {
                INSStore store1;
                INSSetting setting1;
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out store1);
                store1.OpenSetting(ENahimicSetting.NahimicEQ_GainState, out setting1);
                setting1.SetBoolSetting(false);
            }
        }

        /// <summary>
        /// Shows the first slot whose State is true in the launcher. With no active slot, the
        /// launcher is not called and keeps what it showed.
        /// </summary>
        public void DisplayCurrentEnhancer()
        {
            if (Enhancer1 != null && Enhancer1.State)
            {
                NhBaseConfig.NhLauncher.DisplayEnhancer(Enhancer1.EnhancerID);
            }
            else if (Enhancer2 != null && Enhancer2.State)
            {
                NhBaseConfig.NhLauncher.DisplayEnhancer(Enhancer2.EnhancerID);
            }
            else if (Enhancer3 != null && Enhancer3.State)
            {
                NhBaseConfig.NhLauncher.DisplayEnhancer(Enhancer3.EnhancerID);
            }
            else if (Enhancer4 != null && Enhancer4.State)
            {
                NhBaseConfig.NhLauncher.DisplayEnhancer(Enhancer4.EnhancerID);
            }
        }

        /// <summary>
        /// Writes and shows the gain state that UpdateGain just applied: on when any slot has
        /// GainState.
        /// </summary>
        public void DisplayAudioEnhancerState()
        {
            // Uses the same slot test as UpdateGain, so the value written here matches the branch
            // UpdateGain took. Only GainState is checked, not State.
            bool state = (Enhancer1 != null && Enhancer1.GainState) || (Enhancer2 != null && Enhancer2.GainState)
                || (Enhancer3 != null && Enhancer3.GainState) || (Enhancer4 != null && Enhancer4.GainState);
            INSStore store1;
            INSSetting setting1;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store1);
            store1.OpenSetting(ENahimicSetting.NahimicEQ_GainState, out setting1);
            setting1.SetBoolSetting(state);
            // The launcher is told after the store write, so it shows the value the store now
            // holds.
            NhBaseConfig.NhLauncher.DisplayAudioEnhancerState(state);
        }

        /// <summary>
        /// Runs the same four steps, in the same order, as UpdateEnhancer. Filters and block states
        /// are written first and the shared gain second, so the launcher calls come only after the
        /// store holds the new values.
        /// </summary>
        public void UpdateAll(bool useEnhancerColor)
        {
            UpdateVisual();
            UpdateGain();
            DisplayCurrentEnhancer();
            ChangeBarColor(useEnhancerColor);
        }

        /// <summary>
        /// Applies the enhancer choice: block states and filters, the shared gain, then the
        /// launcher display and colour.
        /// </summary>
        public void UpdateEnhancer(bool useEnhancerColor)
        {
            UpdateVisual();
            UpdateGain();
            DisplayCurrentEnhancer();
            ChangeBarColor(useEnhancerColor);
        }

        /// <summary>
        /// Picks the colour by the same first-active-slot rule as DisplayCurrentEnhancer, so the
        /// display and the colour stay in step. With no active slot the bar keeps its previous
        /// colour. With a monochrome bar (useEnhancerColor false) the chosen colour is kept.
        /// </summary>
        public void ChangeBarColor(bool useEnhancerColor)
        {
            // Returning before any slot check leaves the launcher's bar colour untouched.
            if (!useEnhancerColor)
            {
                return;
            }
            if (Enhancer1 != null && Enhancer1.State)
            {
                NhBaseConfig.NhLauncher.SetBarColor(Enhancer1BarRGBColor);
            }
            else if (Enhancer2 != null && Enhancer2.State)
            {
                NhBaseConfig.NhLauncher.SetBarColor(Enhancer2BarRGBColor);
            }
            else if (Enhancer3 != null && Enhancer3.State)
            {
                NhBaseConfig.NhLauncher.SetBarColor(Enhancer3BarRGBColor);
            }
            else if (Enhancer4 != null && Enhancer4.State)
            {
                NhBaseConfig.NhLauncher.SetBarColor(Enhancer4BarRGBColor);
            }
        }

        /// <summary>
        /// Hands the same fraction to every filled slot, where 0 gives the bottom of that slot's
        /// SmoothTime range and 1 the top. Nothing reaches the store until ActiveSmoothness runs.
        /// </summary>
        public void SetSmoothness(double smoothness)
        {
            if (Enhancer1 != null)
            {
                Enhancer1.SetSmoothness(smoothness);
            }
            if (Enhancer2 != null)
            {
                Enhancer2.SetSmoothness(smoothness);
            }
            if (Enhancer3 != null)
            {
                Enhancer3.SetSmoothness(smoothness);
            }
            if (Enhancer4 != null)
            {
                Enhancer4.SetSmoothness(smoothness);
            }
        }

        /// <summary>
        /// Writes each filled slot's SmoothTime, as computed by SetSmoothness, to that slot's own
        /// smooth-time key.
        /// </summary>
        public void ActiveSmoothness()
        {
            if (Enhancer1 != null)
            {
                Enhancer1.ActiveSmoothness();
            }
            if (Enhancer2 != null)
            {
                Enhancer2.ActiveSmoothness();
            }
            if (Enhancer3 != null)
            {
                Enhancer3.ActiveSmoothness();
            }
            if (Enhancer4 != null)
            {
                Enhancer4.ActiveSmoothness();
            }
        }

        /// <summary>
        /// Moves the active state from the first active slot to the next filled slot, in the order
        /// 1, 2, 3, 4 and back to 1. GainState moves along with it, so the gain stays with the
        /// active slot. For example, with slots 1 and 3 filled and slot 1 active with gain on, slot
        /// 1 turns off with gain off and slot 3 turns on with gain on. With only one slot filled,
        /// that slot is switched off and back on and keeps its gain. With no active slot no flags
        /// change, but UpdateEnhancer still pushes everything.
        /// </summary>
        public void ActiveNextEnhancer(bool useEnhancerColor)
        {
            if (Enhancer1 != null && Enhancer1.State)
            {
                // The gain is read before it is cleared, since the next two lines overwrite it.
                bool state = Enhancer1.GainState;
                Enhancer1.State = false;
                Enhancer1.GainState = false;
                // The next slot is chosen because it is filled, not by its State, so an inactive
                // slot can become active.
                if (Enhancer2 != null)
                {
                    Enhancer2.State = true;
                    Enhancer2.GainState = state;
                }
                else if (Enhancer3 != null)
                {
                    Enhancer3.State = true;
                    Enhancer3.GainState = state;
                }
                else if (Enhancer4 != null)
                {
                    Enhancer4.State = true;
                    Enhancer4.GainState = state;
                }
                else
                {
                    // No other slot is filled, so this slot is restored with its old gain.
                    Enhancer1.State = true;
                    Enhancer1.GainState = state;
                }
            }
            else if (Enhancer2 != null && Enhancer2.State)
            {
                bool state = Enhancer2.GainState;
                Enhancer2.State = false;
                Enhancer2.GainState = false;
                // From slot 2 the search runs 3, then 4, then wraps to 1.
                if (Enhancer3 != null)
                {
                    Enhancer3.State = true;
                    Enhancer3.GainState = state;
                }
                else if (Enhancer4 != null)
                {
                    Enhancer4.State = true;
                    Enhancer4.GainState = state;
                }
                else if (Enhancer1 != null)
                {
                    Enhancer1.State = true;
                    Enhancer1.GainState = state;
                }
                else
                {
                    Enhancer2.State = true;
                    Enhancer2.GainState = state;
                }
            }
            else if (Enhancer3 != null && Enhancer3.State)
            {
                bool state = Enhancer3.GainState;
                Enhancer3.State = false;
                Enhancer3.GainState = false;
                if (Enhancer4 != null)
                {
                    Enhancer4.State = true;
                    Enhancer4.GainState = state;
                }
                else if (Enhancer1 != null)
                {
                    Enhancer1.State = true;
                    Enhancer1.GainState = state;
                }
                else if (Enhancer2 != null)
                {
                    Enhancer2.State = true;
                    Enhancer2.GainState = state;
                }
                else
                {
                    Enhancer3.State = true;
                    Enhancer3.GainState = state;
                }
            }
            else if (Enhancer4 != null && Enhancer4.State)
            {
                bool state = Enhancer4.GainState;
                Enhancer4.State = false;
                Enhancer4.GainState = false;
                // From slot 4 the search wraps straight to 1, then tries 2 and 3.
                if (Enhancer1 != null)
                {
                    Enhancer1.State = true;
                    Enhancer1.GainState = state;
                }
                else if (Enhancer2 != null)
                {
                    Enhancer2.State = true;
                    Enhancer2.GainState = state;
                }
                else if (Enhancer3 != null)
                {
                    Enhancer3.State = true;
                    Enhancer3.GainState = state;
                }
                else
                {
                    Enhancer4.State = true;
                    Enhancer4.GainState = state;
                }
            }
            // Pushes the new flags to the store, the launcher display and the bar colour.
            UpdateEnhancer(useEnhancerColor);
        }

        /// <summary>
        /// Flips the gain of the first active slot and clears it on every other filled slot, so
        /// afterwards at most that one slot has GainState true. For example, with slot 2 active and
        /// gain off, and slot 4 gain on, slot 2's gain becomes true and slot 4's becomes false.
        /// With no active slot no flags change, and the current flags are still written.
        /// </summary>
        public void ToggleAudioEnhancerState()
        {
            if (Enhancer1 != null && Enhancer1.State)
            {
                Enhancer1.GainState = !Enhancer1.GainState;
                if (Enhancer2 != null)
                {
                    Enhancer2.GainState = false;
                }
                if (Enhancer3 != null)
                {
                    Enhancer3.GainState = false;
                }
                if (Enhancer4 != null)
                {
                    Enhancer4.GainState = false;
                }
            }
            else if (Enhancer2 != null && Enhancer2.State)
            {
                Enhancer2.GainState = !Enhancer2.GainState;
                if (Enhancer1 != null)
                {
                    Enhancer1.GainState = false;
                }
                if (Enhancer3 != null)
                {
                    Enhancer3.GainState = false;
                }
                if (Enhancer4 != null)
                {
                    Enhancer4.GainState = false;
                }
            }
            else if (Enhancer3 != null && Enhancer3.State)
            {
                Enhancer3.GainState = !Enhancer3.GainState;
                if (Enhancer1 != null)
                {
                    Enhancer1.GainState = false;
                }
                if (Enhancer2 != null)
                {
                    Enhancer2.GainState = false;
                }
                if (Enhancer4 != null)
                {
                    Enhancer4.GainState = false;
                }
            }
            else if (Enhancer4 != null && Enhancer4.State)
            {
                Enhancer4.GainState = !Enhancer4.GainState;
                if (Enhancer1 != null)
                {
                    Enhancer1.GainState = false;
                }
                if (Enhancer2 != null)
                {
                    Enhancer2.GainState = false;
                }
                if (Enhancer3 != null)
                {
                    Enhancer3.GainState = false;
                }
            }
            // UpdateGain writes the chosen slot's gain filter first. DisplayAudioEnhancerState
            // then writes the shared gain state and tells the launcher, and because it runs the
            // same slot test, the two agree.
            UpdateGain();
            DisplayAudioEnhancerState();
        }

        /// <summary>
        /// Sets the gain flag on the first filled slot only, whether or not it is active, and later
        /// slots keep their flags. UpdateGain then writes the first slot with GainState true. For
        /// example, state false on slot 1 with slot 2's GainState true writes slot 2's gain. No
        /// launcher call is made here.
        /// </summary>
        public void SetAudioEnhancerState(bool state)
        {
            if (Enhancer1 != null)
            {
                Enhancer1.GainState = state;
            }
            else if (Enhancer2 != null)
            {
                Enhancer2.GainState = state;
            }
            else if (Enhancer3 != null)
            {
                Enhancer3.GainState = state;
            }
            else if (Enhancer4 != null)
            {
                Enhancer4.GainState = state;
            }
            UpdateGain();
        }
    }

    /// <summary>
    /// Holds one enhancer's filter values and the setting keys they are written to. The constructor
    /// number picks which slot's keys are used, while the gain keys are the same for every
    /// instance.
    /// </summary>
    public class Enhancer
    {
        public string Name;
        public string ImageName;
        public EEnhancer EnhancerID;
        /// <summary>
        /// Active flag, written as this slot's block state by UpdateVisual; it starts as true.
        /// </summary>
        public bool State = true;

        /// <summary>
        /// The defaults are slot 1's keys, so the parameterless constructor, and any number other
        /// than 1 to 4, writes to slot 1.
        /// </summary>
        public ENahimicSetting settingBlocState = ENahimicSetting.Enh1_NahimicEQ_BlockState;
        public ENahimicSetting settingColdFreq = ENahimicSetting.Enh1_NahimicEQ_ColdFreq;
        public ENahimicSetting settingHotFreq = ENahimicSetting.Enh1_NahimicEQ_HotFreq;
        public ENahimicSetting settingMindB = ENahimicSetting.Enh1_NahimicEQ_MindB;
        public ENahimicSetting settingMaxdB = ENahimicSetting.Enh1_NahimicEQ_MaxdB;
        public ENahimicSetting settingRefdB = ENahimicSetting.Enh1_NahimicEQ_RefdB;
        public ENahimicSetting settingRefVal = ENahimicSetting.Enh1_NahimicEQ_RefVal;
        public ENahimicSetting settingSmoothTime = ENahimicSetting.Enh1_NahimicEQ_SmoothTime;
        public ENahimicSetting settingdiscrLvl = ENahimicSetting.Enh1_NahimicEQ_discrLvl;
        public ENahimicSetting settingBiquadCoef = ENahimicSetting.Enh1_NahimicEQ_BiquadCoef;
        public int ColdFreq;
        public int HotFreq;
        public float MindB;
        public float MaxdB;
        public float RefdB;
        public float RefVal;
        public float SmoothTime;
        public int discrLvl;
        /// <summary>
        /// Count of Biquad1 to Biquad4 written, from 0 to 4. The outer arrays start with four null
        /// rows, so each used field must hold four rows of at least six floats before UpdateVisual
        /// runs.
        /// </summary>
        public int BiquadNumber = 0;
        public float[][] Biquad1 = new float[4][];
        public float[][] Biquad2 = new float[4][];
        public float[][] Biquad3 = new float[4][];
        public float[][] Biquad4 = new float[4][];

        /// <summary>
        /// Shared gain keys, not per slot: every Enhancer writes its gain to the same place.
        /// </summary>
        public ENahimicSetting settingGainState = ENahimicSetting.NahimicEQ_GainState;
        public ENahimicSetting settingGainBiquadCoef = ENahimicSetting.NahimicEQ_GainBiquadCoef;
        public bool GainState = false;
        /// <summary>
        /// Plays the same role as BiquadNumber, for GainBiquad1 to GainBiquad4 and UpdateGain.
        /// </summary>
        public int GainBiquadNumber = 0;
        public float[][] GainBiquad1 = new float[4][];
        public float[][] GainBiquad2 = new float[4][];
        public float[][] GainBiquad3 = new float[4][];
        public float[][] GainBiquad4 = new float[4][];

        /// <summary>
        /// Replaces the default keys with those of the given slot. The ifs are separate, but their
        /// numbers exclude each other, so at most one block runs.
        /// </summary>
        public Enhancer(int number)
        {
            if (number == 1)
            {
                settingBlocState = ENahimicSetting.Enh1_NahimicEQ_BlockState;
                settingColdFreq = ENahimicSetting.Enh1_NahimicEQ_ColdFreq;
                settingHotFreq = ENahimicSetting.Enh1_NahimicEQ_HotFreq;
                settingMindB = ENahimicSetting.Enh1_NahimicEQ_MindB;
                settingMaxdB = ENahimicSetting.Enh1_NahimicEQ_MaxdB;
                settingRefdB = ENahimicSetting.Enh1_NahimicEQ_RefdB;
                settingRefVal = ENahimicSetting.Enh1_NahimicEQ_RefVal;
                settingSmoothTime = ENahimicSetting.Enh1_NahimicEQ_SmoothTime;
                settingdiscrLvl = ENahimicSetting.Enh1_NahimicEQ_discrLvl;
                settingBiquadCoef = ENahimicSetting.Enh1_NahimicEQ_BiquadCoef;
            }
            if (number == 2)
            {
                settingBlocState = ENahimicSetting.Enh2_NahimicEQ_BlockState;
                settingColdFreq = ENahimicSetting.Enh2_NahimicEQ_ColdFreq;
                settingHotFreq = ENahimicSetting.Enh2_NahimicEQ_HotFreq;
                settingMindB = ENahimicSetting.Enh2_NahimicEQ_MindB;
                settingMaxdB = ENahimicSetting.Enh2_NahimicEQ_MaxdB;
                settingRefdB = ENahimicSetting.Enh2_NahimicEQ_RefdB;
                settingRefVal = ENahimicSetting.Enh2_NahimicEQ_RefVal;
                settingSmoothTime = ENahimicSetting.Enh2_NahimicEQ_SmoothTime;
                settingdiscrLvl = ENahimicSetting.Enh2_NahimicEQ_discrLvl;
                settingBiquadCoef = ENahimicSetting.Enh2_NahimicEQ_BiquadCoef;
            }
            if (number == 3)
            {
                settingBlocState = ENahimicSetting.Enh3_NahimicEQ_BlockState;
                settingColdFreq = ENahimicSetting.Enh3_NahimicEQ_ColdFreq;
                settingHotFreq = ENahimicSetting.Enh3_NahimicEQ_HotFreq;
                settingMindB = ENahimicSetting.Enh3_NahimicEQ_MindB;
                settingMaxdB = ENahimicSetting.Enh3_NahimicEQ_MaxdB;
                settingRefdB = ENahimicSetting.Enh3_NahimicEQ_RefdB;
                settingRefVal = ENahimicSetting.Enh3_NahimicEQ_RefVal;
                settingSmoothTime = ENahimicSetting.Enh3_NahimicEQ_SmoothTime;
                settingdiscrLvl = ENahimicSetting.Enh3_NahimicEQ_discrLvl;
                settingBiquadCoef = ENahimicSetting.Enh3_NahimicEQ_BiquadCoef;
            }
            if (number == 4)
            {
                settingBlocState = ENahimicSetting.Enh4_NahimicEQ_BlockState;
                settingColdFreq = ENahimicSetting.Enh4_NahimicEQ_ColdFreq;
                settingHotFreq = ENahimicSetting.Enh4_NahimicEQ_HotFreq;
                settingMindB = ENahimicSetting.Enh4_NahimicEQ_MindB;
                settingMaxdB = ENahimicSetting.Enh4_NahimicEQ_MaxdB;
                settingRefdB = ENahimicSetting.Enh4_NahimicEQ_RefdB;
                settingRefVal = ENahimicSetting.Enh4_NahimicEQ_RefVal;
                settingSmoothTime = ENahimicSetting.Enh4_NahimicEQ_SmoothTime;
                settingdiscrLvl = ENahimicSetting.Enh4_NahimicEQ_discrLvl;
                settingBiquadCoef = ENahimicSetting.Enh4_NahimicEQ_BiquadCoef;
            }
        }

        public Enhancer()
        {
        }

        /// <summary>
        /// Writes every filter value to this slot's keys and then the block state. Setting 0 is set
        /// to true before these writes and back to false after them, so all the writes sit between
        /// the two.
        /// </summary>
        public void UpdateVisual()
        {
            INSStore store1;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store1);

            INSSetting setting0;
            // The setting 0 handle is kept in setting0 so the same handle can be set back to false
            // at the end.
            store1.OpenSetting(0, out setting0);
            setting0.SetBoolSetting(true);

            INSSetting setting1;
            store1.OpenSetting(this.settingColdFreq, out setting1);
            setting1.SetLongSetting(this.ColdFreq);

            store1.OpenSetting(this.settingHotFreq, out setting1);
            setting1.SetLongSetting(this.HotFreq);

            store1.OpenSetting(this.settingMindB, out setting1);
            setting1.SetFloatSetting(this.MindB);

            store1.OpenSetting(this.settingMaxdB, out setting1);
            setting1.SetFloatSetting(this.MaxdB);

            store1.OpenSetting(this.settingRefdB, out setting1);
            setting1.SetFloatSetting(this.RefdB);

            store1.OpenSetting(this.settingRefVal, out setting1);
            setting1.SetFloatSetting(this.RefVal);

            store1.OpenSetting(this.settingSmoothTime, out setting1);
            setting1.SetFloatSetting(this.SmoothTime);

            store1.OpenSetting(this.settingdiscrLvl, out setting1);
            setting1.SetLongSetting(this.discrLvl);

            store1.OpenSetting(this.settingBiquadCoef, out setting1);
            // Six floats per biquad and four rows each, so BiquadNumber 2 gives 6 × 2 × 4 = 48
            // floats and 0 gives an empty array.
            int iBiquadCoefListSize = (6 * BiquadNumber) * 4;
            FltArray fltArray = new FltArray();
            float[] values = new float[iBiquadCoefListSize];
            this.fillFloatArray(values);
            // nCount and afArray both come from the same size, so the count matches the array
            // length.
            fltArray.nCount = iBiquadCoefListSize;
            fltArray.afArray = values;
            setting1.SetFltArraySetting(fltArray);

            // The block state goes last, after all filter values are in place.
            store1.OpenSetting(this.settingBlocState, out setting1);
            setting1.SetBoolSetting(this.State);

            setting0.SetBoolSetting(false);
        }

        /// <summary>
        /// Uses the same setting 0 bracket as UpdateVisual, writing the gain coefficients and then
        /// GainState to the shared gain keys.
        /// </summary>
        public void UpdateGain()
        {
            INSStore store1;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store1);

            INSSetting setting0;
            store1.OpenSetting(0, out setting0);
            setting0.SetBoolSetting(true);

            INSSetting setting1;
            store1.OpenSetting(this.settingGainBiquadCoef, out setting1);
            // Sized the same way as in UpdateVisual, from GainBiquadNumber.
            int iBiquadCoefListSize = (6 * GainBiquadNumber) * 4;
            FltArray fltArray = new FltArray();
            float[] values = new float[iBiquadCoefListSize];
            this.fillGainFltArray(values);
            fltArray.nCount = iBiquadCoefListSize;
            fltArray.afArray = values;
            setting1.SetFltArraySetting(fltArray);

            // Written after the coefficients, so the gain flag reaches the store once its filter
            // is in place.
            store1.OpenSetting(this.settingGainState, out setting1);
            setting1.SetBoolSetting(this.GainState);

            setting0.SetBoolSetting(false);
        }

        /// <summary>
        /// Uses the same layout as fillFloatArray, for GainBiquad1 to GainBiquad4.
        /// </summary>
        private void fillGainFltArray(float[] fltArray)
        {
            int i = 0, j = 0;

            for (i = 0; i < 4; i++)
            {
                if (this.GainBiquadNumber > 0)
                {
                    fltArray[j++] = this.GainBiquad1[i][0];
                    fltArray[j++] = this.GainBiquad1[i][1];
                    fltArray[j++] = this.GainBiquad1[i][2];
                    fltArray[j++] = this.GainBiquad1[i][3];
                    fltArray[j++] = this.GainBiquad1[i][4];
                    fltArray[j++] = this.GainBiquad1[i][5];
                }
                if (this.GainBiquadNumber > 1)
                {
                    fltArray[j++] = this.GainBiquad2[i][0];
                    fltArray[j++] = this.GainBiquad2[i][1];
                    fltArray[j++] = this.GainBiquad2[i][2];
                    fltArray[j++] = this.GainBiquad2[i][3];
                    fltArray[j++] = this.GainBiquad2[i][4];
                    fltArray[j++] = this.GainBiquad2[i][5];
                }
                if (this.GainBiquadNumber > 2)
                {
                    fltArray[j++] = this.GainBiquad3[i][0];
                    fltArray[j++] = this.GainBiquad3[i][1];
                    fltArray[j++] = this.GainBiquad3[i][2];
                    fltArray[j++] = this.GainBiquad3[i][3];
                    fltArray[j++] = this.GainBiquad3[i][4];
                    fltArray[j++] = this.GainBiquad3[i][5];
                }
                if (this.GainBiquadNumber > 3)
                {
                    fltArray[j++] = this.GainBiquad4[i][0];
                    fltArray[j++] = this.GainBiquad4[i][1];
                    fltArray[j++] = this.GainBiquad4[i][2];
                    fltArray[j++] = this.GainBiquad4[i][3];
                    fltArray[j++] = this.GainBiquad4[i][4];
                    fltArray[j++] = this.GainBiquad4[i][5];
                }
            }
        }

        /// <summary>
        /// Fills the coefficient list row by row: for each of the four rows, it writes the six
        /// values of each used biquad in order 1 to 4, so biquads are interleaved per row. For
        /// example, with BiquadNumber 2, row 0 fills indexes 0 to 11 (Biquad1 then Biquad2) and row
        /// 1 starts at 12, so Biquad2[1][3] lands at 12 + 6 + 3 = 21. The array must be at least 24
        /// × BiquadNumber long.
        /// </summary>
        private void fillFloatArray(float[] fltArray)
        {
            int i = 0, j = 0;

            for (i = 0; i < 4; i++)
            {
                // The tests build on each other, so BiquadNumber n uses Biquad1 to Biquadn and
                // never skips one.
                if (this.BiquadNumber > 0)
                {
                    fltArray[j++] = this.Biquad1[i][0];
                    fltArray[j++] = this.Biquad1[i][1];
                    fltArray[j++] = this.Biquad1[i][2];
                    fltArray[j++] = this.Biquad1[i][3];
                    fltArray[j++] = this.Biquad1[i][4];
                    fltArray[j++] = this.Biquad1[i][5];
                }
                if (this.BiquadNumber > 1)
                {
                    fltArray[j++] = this.Biquad2[i][0];
                    fltArray[j++] = this.Biquad2[i][1];
                    fltArray[j++] = this.Biquad2[i][2];
                    fltArray[j++] = this.Biquad2[i][3];
                    fltArray[j++] = this.Biquad2[i][4];
                    fltArray[j++] = this.Biquad2[i][5];
                }
                if (this.BiquadNumber > 2)
                {
                    fltArray[j++] = this.Biquad3[i][0];
                    fltArray[j++] = this.Biquad3[i][1];
                    fltArray[j++] = this.Biquad3[i][2];
                    fltArray[j++] = this.Biquad3[i][3];
                    fltArray[j++] = this.Biquad3[i][4];
                    fltArray[j++] = this.Biquad3[i][5];
                }
                if (this.BiquadNumber > 3)
                {
                    fltArray[j++] = this.Biquad4[i][0];
                    fltArray[j++] = this.Biquad4[i][1];
                    fltArray[j++] = this.Biquad4[i][2];
                    fltArray[j++] = this.Biquad4[i][3];
                    fltArray[j++] = this.Biquad4[i][4];
                    fltArray[j++] = this.Biquad4[i][5];
                }
            }
        }

        /// <summary>
        /// Writes the stored SmoothTime without reading the store's range, so call SetSmoothness
        /// first to set it from a fraction.
        /// </summary>
        public void ActiveSmoothness()
        {
            INSStore store;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
            INSSetting setting;
            // Writes to this slot's own smooth-time key, so each slot keeps its own value.
            store.OpenSetting(settingSmoothTime, out setting);
            setting.SetFloatSetting(SmoothTime);
        }

        /// <summary>
        /// Maps a fraction onto the setting's own range as min + fraction × (max − min); with min
        /// 10 and max 110, 0.5 gives 60. Nothing clamps the input, so values below 0 or above 1
        /// land outside the range. The store is only read here, not written.
        /// </summary>
        public void SetSmoothness(double smoothness)
        {
            float minValue = 0, maxValue = 0, defaultValue = 0;
            INSStore store;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
            INSSetting setting;
            store.OpenSetting(settingSmoothTime, out setting);
            // The out parameters come in the order default, minimum, maximum.
            setting.GetFloatTraits(out defaultValue, out minValue, out maxValue);
            SmoothTime = (float)smoothness * (maxValue - minValue) + minValue;
        }
    }
}
