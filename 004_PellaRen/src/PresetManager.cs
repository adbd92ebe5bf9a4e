/*
 * Builds four fixed audio presets when a PresetManager is constructed and returns them by number.
 * The constructor fills each Preset's Enhancer slots with a name key, an icon name, an EEnhancer
 * id, a frequency band, dB limits, flags and filter coefficient rows, so every preset is complete
 * before a caller can reach it. Each row is a six-float array stored by index in an enhancer's
 * Biquad or GainBiquad arrays, and BiquadNumber or GainBiquadNumber records how many of those
 * arrays are filled. GetPresetFromID returns the manager's own preset objects, so a caller's edits
 * to a returned preset are seen by every later lookup.
 */
using NhBaseConfig;

using System;

namespace PellaRen
{
    /// <summary>
    /// The only state is the four preset fields, and nothing here rebuilds them, so an instance
    /// keeps any edits made to them for its lifetime. Each instance creates its own presets,
    /// enhancers and coefficient rows, so two managers do not share the arrays assigned here.
    /// </summary>
    public class PresetManager
    {
		/**
		 * Some Default preset for the Driver
		 */
        public Preset Preset1    = new Preset("Generic");
        /// <summary>
        /// The string passed to each Preset constructor differs from the Name key assigned later,
        /// for example "Battle War3" here and BattleWar3DictKey below. These fields are public and
        /// writable, so code holding the manager can swap a whole preset, and GetPresetFromID will
        /// then return the replacement for that id.
        /// </summary>
        public Preset Preset2    = new Preset("Battle War3");
        public Preset Preset3    = new Preset("Black Ops");
        public Preset Preset4    = new Preset("Shooter Assault");
        /// <summary>
        /// Field initializers run before this body, so Preset1 to Preset4 already exist when their
        /// IDs and enhancers are assigned. Each enhancer is created with new Enhancer(n), where n
        /// equals its slot number, from 1 for Enhancer1 to 4 for Enhancer4. Every coefficient row
        /// is a fresh float[], even where the values repeat, so editing one row in place never
        /// changes another enhancer's row.
        /// </summary>
        public PresetManager()
        {
        	/**
        	 * A Generic Preset with all enhancer off except the Full Range
        	 */
            Preset1.ID = 1;
            // The Name values ending in DictKey are resource keys, not display text, so
            // renaming one affects whatever looks it up.
            Preset1.Name = "GenericDictKey";

            // The indexed writes to rows 0 to 3 below need the Enhancer constructor to have
            // allocated Biquad1 and GainBiquad1 with at least four slots. A shorter array would
            // throw IndexOutOfRangeException here, inside the PresetManager constructor.
            Preset1.Enhancer1 = new Enhancer(1);
            Preset1.Enhancer1.Name = "FullRangeDictKey";
            Preset1.Enhancer1.ImageName = "full_range_icon";

            Preset1.Enhancer1.EnhancerID = EEnhancer.NH_HEQ_NORMAL_2;
            // Every enhancer here keeps ColdFreq below HotFreq. This one spans 20 to 16000, and
            // the bass, mid and high enhancers of this preset split that span into 20–500,
            // 500–4000 and 4000–16000.
            Preset1.Enhancer1.ColdFreq = 20;
            Preset1.Enhancer1.HotFreq = 16000;
            // Every enhancer in the file orders its levels as MindB < RefdB < MaxdB. In this
            // preset RefdB sits two-thirds of the way up: -84 + 48 = -36, which leaves 24 dB to
            // MaxdB -12. The bass and high enhancers keep the same 72 dB span and the same split
            // (-72/-24/0 and -96/-48/-24).
            Preset1.Enhancer1.MindB = -84;
            Preset1.Enhancer1.MaxdB = -12;
            Preset1.Enhancer1.RefdB = -36;
            // RefVal is 0.33 for the full-range, bass, mid, high, threat, pathfinder, sentinel and
            // movement enhancers. It is 0.01 for the voice, gunfire, gunshot and ticking-bomb
            // enhancers.
            Preset1.Enhancer1.RefVal = 0.33f;
            // discrLvl is 5 and SmoothTime is 10 in every enhancer in the file.
            Preset1.Enhancer1.discrLvl = 5;
            Preset1.Enhancer1.SmoothTime = 10;
            // State is true only for Enhancer1 of presets 1, 2 and 3, and every other enhancer
            // starts with State false. GainState is false everywhere except Preset4's Enhancer1.
            Preset1.Enhancer1.State = true;
            Preset1.Enhancer1.GainState = false;
            // In every row of the file, the first of the six values is 1. This enhancer fills only
            // Biquad1, so no Biquad2 rows are written. Its four rows all hold different values.
            Preset1.Enhancer1.Biquad1[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset1.Enhancer1.Biquad1[1] = new float[] {1.000000f, 0.6202041f, 0.24040821f, 0.46515307f, 0.93030614f, 0.46515307f}; 
	        Preset1.Enhancer1.Biquad1[2] = new float[] {1.000000f, -0.6202041f, 0.24040821f, 0.15505102f, 0.31010205f, 0.15505102f}; 
	        Preset1.Enhancer1.Biquad1[3] = new float[] {1.000000f, -1.2796324f, 0.47759226f, 0.049489956f, 0.09897991f, 0.049489956f}; 
			// BiquadNumber equals the number of Biquad arrays filled for the enhancer: 1, 2 or 3
			// in this file. Keep the two in step when a stage is added or removed.
			Preset1.Enhancer1.BiquadNumber = 1;          

            // These gain rows copy Biquad1 value for value, a ratio of 1. The other enhancers of
            // this preset scale the last three values of each gain row instead.
            Preset1.Enhancer1.GainBiquad1[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset1.Enhancer1.GainBiquad1[1] = new float[] {1.000000f, 0.6202041f, 0.24040821f, 0.46515307f, 0.93030614f, 0.46515307f}; 
	        Preset1.Enhancer1.GainBiquad1[2] = new float[] {1.000000f, -0.6202041f, 0.24040821f, 0.15505102f, 0.31010205f, 0.15505102f}; 
	        Preset1.Enhancer1.GainBiquad1[3] = new float[] {1.000000f, -1.2796324f, 0.47759226f, 0.049489956f, 0.09897991f, 0.049489956f}; 
            // Set to the number of filled GainBiquad arrays, which equals BiquadNumber in every
            // enhancer in this file.
            Preset1.Enhancer1.GainBiquadNumber = 1;

            Preset1.Enhancer2 = new Enhancer(2);
            Preset1.Enhancer2.Name = "BassRangeDictKey";
            Preset1.Enhancer2.ImageName = "low_range_icon";

            // The bass band runs from 20 to 500. Its dB range is shifted 12 dB up from the
            // full-range one: -72 to 0 instead of -84 to -12.
            Preset1.Enhancer2.EnhancerID = EEnhancer.NH_LEQ_ERB_BASS_SMALLER_2;
            Preset1.Enhancer2.ColdFreq = 20;
            Preset1.Enhancer2.HotFreq = 500;
            Preset1.Enhancer2.MindB = -72;
            Preset1.Enhancer2.MaxdB = 0;
            Preset1.Enhancer2.RefdB = -24;
            Preset1.Enhancer2.RefVal = 0.33f;
            Preset1.Enhancer2.discrLvl = 5;
            Preset1.Enhancer2.SmoothTime = 10;
            Preset1.Enhancer2.State = false;
            Preset1.Enhancer2.GainState = false;
            Preset1.Enhancer2.Biquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 0.0012074052f, 0.0024148105f, 0.0012074052f}; 
	        Preset1.Enhancer2.Biquad1[1] = new float[] {1.000000f, -1.9075016f, 0.9115945f, 0.0010232177f, 0.0020464354f, 0.0010232177f}; 
	        Preset1.Enhancer2.Biquad1[2] = new float[] {1.000000f, -1.953728f, 0.95477456f, 0.0002616527f, 0.0005233054f, 0.0002616527f}; 
	        Preset1.Enhancer2.Biquad1[3] = new float[] {1.000000f, -1.976861f, 0.97712564f, 6.616554e-05f, 0.00013233109f, 6.616554e-05f}; 
			Preset1.Enhancer2.BiquadNumber = 1;         
	         
            // Each gain row copies the first three values of the Biquad1 row at the same index and
            // scales the last three by about 1.414. For example, 0.0017075288 / 0.0012074052 ≈
            // 1.4142.
            Preset1.Enhancer2.GainBiquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 0.0017075288f, 0.0034150577f, 0.0017075288f}; 
	        Preset1.Enhancer2.GainBiquad1[1] = new float[] {1.000000f, -1.9075016f, 0.9115945f, 0.0014470483f, 0.0028940965f, 0.0014470483f}; 
	        Preset1.Enhancer2.GainBiquad1[2] = new float[] {1.000000f, -1.953728f, 0.95477456f, 0.0003700328f, 0.0007400656f, 0.0003700328f}; 
	        Preset1.Enhancer2.GainBiquad1[3] = new float[] {1.000000f, -1.976861f, 0.97712564f, 9.3572206e-05f, 0.00018714441f, 9.3572206e-05f}; 
            Preset1.Enhancer2.GainBiquadNumber = 1;
	         
	         
            Preset1.Enhancer3 = new Enhancer(3);
            Preset1.Enhancer3.Name = "MidRangeDictKey";
            Preset1.Enhancer3.ImageName = "mid_range_icon";

            // The mid enhancer has the same levels as the full-range one (-84/-36/-12) over the
            // 500 to 4000 band.
            Preset1.Enhancer3.EnhancerID = EEnhancer.NH_LEQ_ERB_MID_SMALLER_2;
            Preset1.Enhancer3.ColdFreq = 500;
            Preset1.Enhancer3.HotFreq = 4000;
            Preset1.Enhancer3.MindB = -84;
            Preset1.Enhancer3.MaxdB = -12;
            Preset1.Enhancer3.RefdB = -36;
            Preset1.Enhancer3.RefVal = 0.33f;
            Preset1.Enhancer3.discrLvl = 5;
            Preset1.Enhancer3.SmoothTime = 10;
            Preset1.Enhancer3.State = false;
            Preset1.Enhancer3.GainState = false;
            // The mid enhancer uses two stages, Biquad1 and Biquad2, with four rows each, so
            // BiquadNumber is 2. At each index, the first three values of Biquad1 match the bass
            // enhancer's row, and those of Biquad2 match the high enhancer's Biquad1 row.
            Preset1.Enhancer3.Biquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 0.9508741f, -1.9017482f, 0.9508741f}; 
	        Preset1.Enhancer3.Biquad1[1] = new float[] {1.000000f, -1.9075016f, 0.9115945f, 0.954774f, -1.909548f, 0.954774f}; 
	        Preset1.Enhancer3.Biquad1[2] = new float[] {1.000000f, -1.953728f, 0.95477456f, 0.97712564f, -1.9542513f, 0.97712564f}; 
	        Preset1.Enhancer3.Biquad1[3] = new float[] {1.000000f, -1.976861f, 0.97712564f, 0.98849666f, -1.9769933f, 0.98849666f}; 
	        Preset1.Enhancer3.Biquad2[0] = new float[] {1.000000f, -1.2188793f, 0.44768083f, 0.057200372f, 0.114400744f, 0.057200372f}; 
	        Preset1.Enhancer3.Biquad2[1] = new float[] {1.000000f, -1.2796324f, 0.47759226f, 0.049489956f, 0.09897991f, 0.049489956f}; 
	        Preset1.Enhancer3.Biquad2[2] = new float[] {1.000000f, -1.6329932f, 0.6905989f, 0.0144014405f, 0.028802881f, 0.0144014405f}; 
	        Preset1.Enhancer3.Biquad2[3] = new float[] {1.000000f, -1.8153411f, 0.8310056f, 0.0039161267f, 0.007832253f, 0.0039161267f}; 
			Preset1.Enhancer3.BiquadNumber = 2;  
	         
            // The gain rows scale their last three values by the same 1.414: 1.3447391 / 0.9508741
            // ≈ 1.4142 in stage one, and 0.08089354 / 0.057200372 ≈ 1.4142 in stage two.
            Preset1.Enhancer3.GainBiquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 1.3447391f, -2.6894782f, 1.3447391f}; 
	        Preset1.Enhancer3.GainBiquad1[1] = new float[] {1.000000f, -1.9075016f, 0.9115945f, 1.3502544f, -2.7005088f, 1.3502544f}; 
	        Preset1.Enhancer3.GainBiquad1[2] = new float[] {1.000000f, -1.953728f, 0.95477456f, 1.3818643f, -2.7637286f, 1.3818643f}; 
	        Preset1.Enhancer3.GainBiquad1[3] = new float[] {1.000000f, -1.976861f, 0.97712564f, 1.3979454f, -2.7958908f, 1.3979454f}; 
	        Preset1.Enhancer3.GainBiquad2[0] = new float[] {1.000000f, -1.2188793f, 0.44768083f, 0.08089354f, 0.16178708f, 0.08089354f}; 
	        Preset1.Enhancer3.GainBiquad2[1] = new float[] {1.000000f, -1.2796324f, 0.47759226f, 0.06998937f, 0.13997874f, 0.06998937f}; 
	        Preset1.Enhancer3.GainBiquad2[2] = new float[] {1.000000f, -1.6329932f, 0.6905989f, 0.020366712f, 0.040733423f, 0.020366712f}; 
	        Preset1.Enhancer3.GainBiquad2[3] = new float[] {1.000000f, -1.8153411f, 0.8310056f, 0.0055382396f, 0.011076479f, 0.0055382396f}; 
            Preset1.Enhancer3.GainBiquadNumber = 2;
	         
	         
            Preset1.Enhancer4 = new Enhancer(4);
            Preset1.Enhancer4.Name = "HighRangeDictKey";
            Preset1.Enhancer4.ImageName = "high_range_icon";

            Preset1.Enhancer4.EnhancerID = EEnhancer.NH_LEQ_ERB_TREBLE_SMALLER_2;
            Preset1.Enhancer4.ColdFreq = 4000;
            Preset1.Enhancer4.HotFreq = 16000;
            Preset1.Enhancer4.MindB = -96;
            Preset1.Enhancer4.MaxdB = -24;
            Preset1.Enhancer4.RefdB = -48;
            Preset1.Enhancer4.RefVal = 0.33f;
            Preset1.Enhancer4.discrLvl = 5;
            Preset1.Enhancer4.State = false;
            Preset1.Enhancer4.GainState = false;
            Preset1.Enhancer4.SmoothTime = 10;
            Preset1.Enhancer4.Biquad1[0] = new float[] {1.000000f, -1.2188793f, 0.44768083f, 0.66664004f, -1.3332801f, 0.66664004f}; 
	        Preset1.Enhancer4.Biquad1[1] = new float[] {1.000000f, -1.2796324f, 0.47759226f, 0.68930614f, -1.3786123f, 0.68930614f}; 
	        Preset1.Enhancer4.Biquad1[2] = new float[] {1.000000f, -1.6329932f, 0.6905989f, 0.83089805f, -1.6617961f, 0.83089805f}; 
	        Preset1.Enhancer4.Biquad1[3] = new float[] {1.000000f, -1.8153411f, 0.8310056f, 0.91158664f, -1.8231733f, 0.91158664f}; 
	        // At every index, the high enhancer's Biquad2 rows hold the same values as the
	        // full-range Enhancer1's Biquad1 rows.
	        Preset1.Enhancer4.Biquad2[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset1.Enhancer4.Biquad2[1] = new float[] {1.000000f, 0.6202041f, 0.24040821f, 0.46515307f, 0.93030614f, 0.46515307f}; 
	        Preset1.Enhancer4.Biquad2[2] = new float[] {1.000000f, -0.6202041f, 0.24040821f, 0.15505102f, 0.31010205f, 0.15505102f}; 
	        Preset1.Enhancer4.Biquad2[3] = new float[] {1.000000f, -1.2796324f, 0.47759226f, 0.049489956f, 0.09897991f, 0.049489956f}; 
			Preset1.Enhancer4.BiquadNumber = 2;  
	         
            // Unlike the bass and mid enhancers, these gain rows scale the last three values by
            // about 1.682 rather than 1.414. In stage one, 1.1211505 / 0.66664004 ≈ 1.6818; in
            // GainBiquad2, 0.9033562 / 0.5371388 ≈ 1.6818.
            Preset1.Enhancer4.GainBiquad1[0] = new float[] {1.000000f, -1.2188793f, 0.44768083f, 1.1211505f, -2.242301f, 1.1211505f}; 
	        Preset1.Enhancer4.GainBiquad1[1] = new float[] {1.000000f, -1.2796324f, 0.47759226f, 1.1592702f, -2.3185403f, 1.1592702f}; 
	        Preset1.Enhancer4.GainBiquad1[2] = new float[] {1.000000f, -1.6329932f, 0.6905989f, 1.3973984f, -2.7947967f, 1.3973984f}; 
	        Preset1.Enhancer4.GainBiquad1[3] = new float[] {1.000000f, -1.8153411f, 0.8310056f, 1.5330999f, -3.0661998f, 1.5330999f}; 
	        Preset1.Enhancer4.GainBiquad2[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.9033562f, 1.8067124f, 0.9033562f}; 
	        Preset1.Enhancer4.GainBiquad2[1] = new float[] {1.000000f, 0.6202041f, 0.24040821f, 0.7822911f, 1.5645822f, 0.7822911f}; 
	        Preset1.Enhancer4.GainBiquad2[2] = new float[] {1.000000f, -0.6202041f, 0.24040821f, 0.2607637f, 0.5215274f, 0.2607637f}; 
	        Preset1.Enhancer4.GainBiquad2[3] = new float[] {1.000000f, -1.2796324f, 0.47759226f, 0.08323185f, 0.1664637f, 0.08323185f}; 
            Preset1.Enhancer4.GainBiquadNumber = 2;

            /**
             * A Battle War 3 Preset with an Threats enhancer
             */
            Preset2.ID = 2;
            Preset2.Name = "BattleWar3DictKey";

            // Preset2 fills all four slots, each with a different EEnhancer id, and only this
            // first enhancer starts with State true.
            Preset2.Enhancer1 = new Enhancer(1);
            Preset2.Enhancer1.Name = "AllThreatsDictKey";
            Preset2.Enhancer1.ImageName = "all_threats_icon";

            Preset2.Enhancer1.EnhancerID = EEnhancer.NH_THREAT;
            // The threat enhancer covers the full 20 to 16000 band with a -72 to 0 range. Here
            // RefdB -36 sits halfway rather than two-thirds of the way up.
            Preset2.Enhancer1.ColdFreq = 20;
            Preset2.Enhancer1.HotFreq = 16000;
            Preset2.Enhancer1.MindB = -72;
            Preset2.Enhancer1.MaxdB = 0;
            Preset2.Enhancer1.RefdB = -36;
            Preset2.Enhancer1.RefVal = 0.33f;
            Preset2.Enhancer1.discrLvl = 5;
            Preset2.Enhancer1.SmoothTime = 10;
            Preset2.Enhancer1.State = true;
            Preset2.Enhancer1.GainState = false;
            // All four rows of this single stage hold the same six values. That row also fills
            // rows 2 and 3 of both stages in every two-stage enhancer from here on.
            Preset2.Enhancer1.Biquad1[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer1.Biquad1[1] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer1.Biquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer1.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset2.Enhancer1.BiquadNumber = 1; 
	         
            Preset2.Enhancer1.GainBiquad1[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer1.GainBiquad1[1] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.9033562f, 1.8067124f, 0.9033562f}; 
	        Preset2.Enhancer1.GainBiquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer1.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset2.Enhancer1.GainBiquadNumber = 1;

            Preset2.Enhancer2 = new Enhancer(2);
            Preset2.Enhancer2.Name = "PathfinderModeDictKey";
            Preset2.Enhancer2.ImageName = "pathfinder_movement_icon";

            Preset2.Enhancer2.EnhancerID = EEnhancer.NH_PATH_FINDER;
            // This pathfinder band is 7000 to 13000. Preset3 gives the same EEnhancer id a 300 to
            // 3400 band while reusing these exact Biquad rows, so band values and coefficient rows
            // are assigned separately and must be changed separately.
            Preset2.Enhancer2.ColdFreq = 7000;
            Preset2.Enhancer2.HotFreq = 13000;
            Preset2.Enhancer2.MindB = -96;
            Preset2.Enhancer2.MaxdB = -24;
            Preset2.Enhancer2.RefdB = -60;
            Preset2.Enhancer2.RefVal = 0.33f;
            Preset2.Enhancer2.discrLvl = 5;
            Preset2.Enhancer2.SmoothTime = 10;
            Preset2.Enhancer2.State = false;
            Preset2.Enhancer2.GainState = false;
	        // In rows 0 and 1 of stage one, the second, third and sixth values are zero, and the
	        // fourth and fifth are equal and opposite (1.2993087 and -1.2993087). The writes
	        // alternate between Biquad1 and Biquad2 by index; since each slot is separate, the
	        // order changes nothing.
	        Preset2.Enhancer2.Biquad1[0] = new float[] {1.000000f, 0.000000f, 0.000000f, 1.2993087f, -1.2993087f, 0.000000f}; 
	        Preset2.Enhancer2.Biquad2[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer2.Biquad1[1] = new float[] {1.000000f, 0.000000f, 0.000000f, 1.2993087f, -1.2993087f, 0.000000f}; 
	        Preset2.Enhancer2.Biquad2[1] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer2.Biquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer2.Biquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer2.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer2.Biquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset2.Enhancer2.BiquadNumber = 2;  
	         
	        // The gain rows keep the zeros and scale the nonzero last values by about 1.682:
	        // 2.185168 / 1.2993087 ≈ 1.6818, and 0.9033562 / 0.5371388 in stage two. Rows 2 and 3
	        // are left unscaled.
	        Preset2.Enhancer2.GainBiquad1[0] = new float[] {1.000000f, 0.000000f, 0.000000f, 2.185168f, -2.185168f, 0.000000f}; 
	        Preset2.Enhancer2.GainBiquad2[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.9033562f, 1.8067124f, 0.9033562f}; 
	        Preset2.Enhancer2.GainBiquad1[1] = new float[] {1.000000f, 0.000000f, 0.000000f, 2.185168f, -2.185168f, 0.000000f}; 
	        Preset2.Enhancer2.GainBiquad2[1] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.9033562f, 1.8067124f, 0.9033562f}; 
	        Preset2.Enhancer2.GainBiquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer2.GainBiquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer2.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer2.GainBiquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset2.Enhancer2.GainBiquadNumber = 2;
	         
	         
            Preset2.Enhancer3 = new Enhancer(3);
            Preset2.Enhancer3.Name = "CoopEnemyVoicesDictKey";
            Preset2.Enhancer3.ImageName = "voice_range_icon";

            // The voice enhancer uses the 300 to 3400 band with a 36 dB range, -48 to -12, and
            // RefdB -30 halfway between. Preset3's Enhancer2 repeats these settings and rows under
            // a different name key, so a change to one is not carried to the other.
            Preset2.Enhancer3.EnhancerID = EEnhancer.NH_HUMAN_VOICE;
            Preset2.Enhancer3.ColdFreq = 300;
            Preset2.Enhancer3.HotFreq = 3400;
            Preset2.Enhancer3.MindB = -48;
            Preset2.Enhancer3.MaxdB = -12;
            Preset2.Enhancer3.RefdB = -30;
            Preset2.Enhancer3.RefVal = 0.01f;
            Preset2.Enhancer3.discrLvl = 5;
            Preset2.Enhancer3.SmoothTime = 10;
            Preset2.Enhancer3.State = false;
            Preset2.Enhancer3.GainState = false;
	        Preset2.Enhancer3.Biquad1[0] = new float[] {1.000000f, -1.9395702f, 0.9413433f, 0.9702284f, -1.9404567f, 0.9702284f}; 
	        Preset2.Enhancer3.Biquad2[0] = new float[] {1.000000f, -1.4075054f, 0.5466495f, 0.034786038f, 0.069572076f, 0.034786038f}; 
	        Preset2.Enhancer3.Biquad1[1] = new float[] {1.000000f, -1.9395702f, 0.9413433f, 0.9702284f, -1.9404567f, 0.9702284f}; 
	        Preset2.Enhancer3.Biquad2[1] = new float[] {1.000000f, -1.4075054f, 0.5466495f, 0.034786038f, 0.069572076f, 0.034786038f}; 
	        Preset2.Enhancer3.Biquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer3.Biquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer3.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer3.Biquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset2.Enhancer3.BiquadNumber = 2;  
	         
	        // Gain rows 0 and 1 scale the last three values by about 1.414 (1.3721101 / 0.9702284
	        // ≈ 1.4142). Rows 2 and 3 repeat the Biquad rows unchanged.
	        Preset2.Enhancer3.GainBiquad1[0] = new float[] {1.000000f, -1.9395702f, 0.9413433f, 1.3721101f, -2.7442203f, 1.3721101f}; 
	        Preset2.Enhancer3.GainBiquad2[0] = new float[] {1.000000f, -1.4075054f, 0.5466495f, 0.049194887f, 0.098389775f, 0.049194887f}; 
	        Preset2.Enhancer3.GainBiquad1[1] = new float[] {1.000000f, -1.9395702f, 0.9413433f, 1.3721101f, -2.7442203f, 1.3721101f}; 
	        Preset2.Enhancer3.GainBiquad2[1] = new float[] {1.000000f, -1.4075054f, 0.5466495f, 0.049194887f, 0.098389775f, 0.049194887f}; 
	        Preset2.Enhancer3.GainBiquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer3.GainBiquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer3.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer3.GainBiquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset2.Enhancer3.GainBiquadNumber = 2;
	         
	         
            Preset2.Enhancer4 = new Enhancer(4);
            Preset2.Enhancer4.Name = "GunFireDictKey";
            Preset2.Enhancer4.ImageName = "gun_fire_icon";

            // Gunfire shares the 300 to 3400 band with the voice enhancer but uses -60 to -24,
            // with RefdB -42 again halfway. Preset3's gunshot enhancer keeps this band and these
            // rows but uses the voice levels -48/-30/-12.
            Preset2.Enhancer4.EnhancerID = EEnhancer.NH_LEQ_GUNFIRE_2;
            Preset2.Enhancer4.ColdFreq = 300;
            Preset2.Enhancer4.HotFreq = 3400;
            Preset2.Enhancer4.MindB = -60;
            Preset2.Enhancer4.MaxdB = -24;
            Preset2.Enhancer4.RefdB = -42;
            Preset2.Enhancer4.RefVal = 0.01f;
            Preset2.Enhancer4.discrLvl = 5;
            Preset2.Enhancer4.SmoothTime = 10;
            Preset2.Enhancer4.State = false;
            Preset2.Enhancer4.GainState = false;
            // In stage one, the first three values match row 0 of Preset1's bass enhancer. Stage
            // two has its own row, repeated at index 1.
            Preset2.Enhancer4.Biquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 0.9508741f, -1.9017482f, 0.9508741f}; 
	        Preset2.Enhancer4.Biquad2[0] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.17724502f, 0.35449004f, 0.17724502f}; 
	        Preset2.Enhancer4.Biquad1[1] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 0.9508741f, -1.9017482f, 0.9508741f}; 
	        Preset2.Enhancer4.Biquad2[1] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.17724502f, 0.35449004f, 0.17724502f}; 
	        Preset2.Enhancer4.Biquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer4.Biquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer4.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer4.Biquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset2.Enhancer4.BiquadNumber = 2;  
	         
            // Gain rows 0 and 1 scale the last three values by 1.414 (0.25066233 / 0.17724502 ≈
            // 1.4142). The gunfire enhancers of Preset3 and Preset4 reuse these exact gain rows.
            Preset2.Enhancer4.GainBiquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 1.3447391f, -2.6894782f, 1.3447391f}; 
	        Preset2.Enhancer4.GainBiquad2[0] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.25066233f, 0.50132465f, 0.25066233f}; 
	        Preset2.Enhancer4.GainBiquad1[1] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 1.3447391f, -2.6894782f, 1.3447391f}; 
	        Preset2.Enhancer4.GainBiquad2[1] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.25066233f, 0.50132465f, 0.25066233f}; 
	        Preset2.Enhancer4.GainBiquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer4.GainBiquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer4.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset2.Enhancer4.GainBiquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset2.Enhancer4.GainBiquadNumber = 2;

            /**
             * A Black OPS preset using the Sentinel Mode
             */
            Preset3.ID = 3;
            Preset3.Name = "BlackOpsDictKey";
            
            // Preset3 fills Enhancer1 to Enhancer3 only, so its Enhancer4 keeps whatever the
            // Preset constructor gave it.
            Preset3.Enhancer1 = new Enhancer(1);
            Preset3.Enhancer1.Name = "SentinelModeDictKey";
            Preset3.Enhancer1.ImageName = "pathfinder_movement_icon";

            // This enhancer reuses the pathfinder EEnhancer id and icon, with its own name key, a
            // 300 to 3400 band and the pathfinder levels -96/-60/-24.
            Preset3.Enhancer1.EnhancerID = EEnhancer.NH_PATH_FINDER;
            Preset3.Enhancer1.ColdFreq = 300;
            Preset3.Enhancer1.HotFreq = 3400;
            Preset3.Enhancer1.MindB = -96;
            Preset3.Enhancer1.MaxdB = -24;
            Preset3.Enhancer1.RefdB = -60;
            Preset3.Enhancer1.RefVal = 0.33f;
            Preset3.Enhancer1.discrLvl = 5;
            Preset3.Enhancer1.SmoothTime = 10;
            Preset3.Enhancer1.State = true;
            Preset3.Enhancer1.GainState = false;
	        // These Biquad rows are copied value for value from Preset2's pathfinder enhancer.
	        Preset3.Enhancer1.Biquad1[0] = new float[] {1.000000f, 0.000000f, 0.000000f, 1.2993087f, -1.2993087f, 0.000000f}; 
	        Preset3.Enhancer1.Biquad2[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer1.Biquad1[1] = new float[] {1.000000f, 0.000000f, 0.000000f, 1.2993087f, -1.2993087f, 0.000000f}; 
	        Preset3.Enhancer1.Biquad2[1] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer1.Biquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer1.Biquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer1.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer1.Biquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset3.Enhancer1.BiquadNumber = 2;  
	         
	        Preset3.Enhancer1.GainBiquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 1.3447391f, -2.6894782f, 1.3447391f}; 
	        Preset3.Enhancer1.GainBiquad2[0] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.25066233f, 0.50132465f, 0.25066233f}; 
	        Preset3.Enhancer1.GainBiquad1[1] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 1.3447391f, -2.6894782f, 1.3447391f}; 
	        Preset3.Enhancer1.GainBiquad2[1] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.25066233f, 0.50132465f, 0.25066233f}; 
	        Preset3.Enhancer1.GainBiquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer1.GainBiquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer1.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer1.GainBiquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset3.Enhancer1.GainBiquadNumber = 2;

            Preset3.Enhancer2 = new Enhancer(2);
            Preset3.Enhancer2.Name = "VoiceRangeDictKey";
            Preset3.Enhancer2.ImageName = "voice_range_icon";

            // Every value from here to GainBiquadNumber matches Preset2's voice enhancer.
            Preset3.Enhancer2.EnhancerID = EEnhancer.NH_HUMAN_VOICE;
            Preset3.Enhancer2.ColdFreq = 300;
            Preset3.Enhancer2.HotFreq = 3400;
            Preset3.Enhancer2.MindB = -48;
            Preset3.Enhancer2.MaxdB = -12;
            Preset3.Enhancer2.RefdB = -30;
            Preset3.Enhancer2.RefVal = 0.01f;
            Preset3.Enhancer2.discrLvl = 5;
            Preset3.Enhancer2.SmoothTime = 10;
            Preset3.Enhancer2.GainState = false;
            Preset3.Enhancer2.State = false;
            Preset3.Enhancer2.Biquad1[0] = new float[] {1.000000f, -1.9395702f, 0.9413433f, 0.9702284f, -1.9404567f, 0.9702284f}; 
	        Preset3.Enhancer2.Biquad2[0] = new float[] {1.000000f, -1.4075054f, 0.5466495f, 0.034786038f, 0.069572076f, 0.034786038f}; 
	        Preset3.Enhancer2.Biquad1[1] = new float[] {1.000000f, -1.9395702f, 0.9413433f, 0.9702284f, -1.9404567f, 0.9702284f}; 
	        Preset3.Enhancer2.Biquad2[1] = new float[] {1.000000f, -1.4075054f, 0.5466495f, 0.034786038f, 0.069572076f, 0.034786038f}; 
	        Preset3.Enhancer2.Biquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer2.Biquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer2.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer2.Biquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset3.Enhancer2.BiquadNumber = 2; 
	         
	         
	        Preset3.Enhancer2.GainBiquad1[0] = new float[] {1.000000f, -1.9395702f, 0.9413433f, 1.3721101f, -2.7442203f, 1.3721101f}; 
	        Preset3.Enhancer2.GainBiquad2[0] = new float[] {1.000000f, -1.4075054f, 0.5466495f, 0.049194887f, 0.098389775f, 0.049194887f}; 
	        Preset3.Enhancer2.GainBiquad1[1] = new float[] {1.000000f, -1.9395702f, 0.9413433f, 1.3721101f, -2.7442203f, 1.3721101f}; 
	        Preset3.Enhancer2.GainBiquad2[1] = new float[] {1.000000f, -1.4075054f, 0.5466495f, 0.049194887f, 0.098389775f, 0.049194887f}; 
	        Preset3.Enhancer2.GainBiquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer2.GainBiquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer2.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer2.GainBiquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset3.Enhancer2.GainBiquadNumber = 2;
	         
	         
            Preset3.Enhancer3 = new Enhancer(3);
            Preset3.Enhancer3.Name = "GunshotDictKey";
            Preset3.Enhancer3.ImageName = "gun_fire_icon";

            Preset3.Enhancer3.EnhancerID = EEnhancer.NH_LEQ_GUNFIRE_2;
            Preset3.Enhancer3.ColdFreq = 300;
            Preset3.Enhancer3.HotFreq = 3400;
            Preset3.Enhancer3.MindB = -48;
            Preset3.Enhancer3.MaxdB = -12;
            Preset3.Enhancer3.RefdB = -30;
            Preset3.Enhancer3.RefVal = 0.01f;
            Preset3.Enhancer3.discrLvl = 5;
            Preset3.Enhancer3.SmoothTime = 10;
            Preset3.Enhancer3.GainState = false;
            Preset3.Enhancer3.State = false;
            // Rows 0 and 1 are the same as the Battle War3 gunfire rows.
            Preset3.Enhancer3.Biquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 0.9508741f, -1.9017482f, 0.9508741f}; 
	        Preset3.Enhancer3.Biquad2[0] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.17724502f, 0.35449004f, 0.17724502f}; 
	        Preset3.Enhancer3.Biquad1[1] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 0.9508741f, -1.9017482f, 0.9508741f}; 
	        Preset3.Enhancer3.Biquad2[1] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.17724502f, 0.35449004f, 0.17724502f}; 
	        Preset3.Enhancer3.Biquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer3.Biquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer3.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer3.Biquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset3.Enhancer3.BiquadNumber = 2;  
	         
	         
	        // At every index, these gain rows match Preset2's gunfire gain rows.
	        Preset3.Enhancer3.GainBiquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 1.3447391f, -2.6894782f, 1.3447391f}; 
	        Preset3.Enhancer3.GainBiquad2[0] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.25066233f, 0.50132465f, 0.25066233f}; 
	        Preset3.Enhancer3.GainBiquad1[1] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 1.3447391f, -2.6894782f, 1.3447391f}; 
	        Preset3.Enhancer3.GainBiquad2[1] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.25066233f, 0.50132465f, 0.25066233f}; 
	        Preset3.Enhancer3.GainBiquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer3.GainBiquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer3.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset3.Enhancer3.GainBiquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset3.Enhancer3.GainBiquadNumber = 2;

            /**
			 * A Preset for shooter game with Enhancers:
			 * - Shooter localization
			 * - Movement
			 * - Ticking bomb
			 */

            Preset4.ID = 4;

            Preset4.Enhancer1 = new Enhancer(1);
            // Preset4 fills three enhancers. This one copies the gunfire Biquad and gain rows with
            // the voice-level dB settings -48/-30/-12.
            Preset4.Enhancer1.Name = "Gunshot localization";

            Preset4.Enhancer1.ColdFreq = 300;
            Preset4.Enhancer1.HotFreq = 3400;
            Preset4.Enhancer1.MindB = -48;
            Preset4.Enhancer1.MaxdB = -12;
            Preset4.Enhancer1.RefdB = -30;
            Preset4.Enhancer1.RefVal = 0.01f;
            Preset4.Enhancer1.discrLvl = 5;
            Preset4.Enhancer1.SmoothTime = 10;
            Preset4.Enhancer1.GainState = true;
            Preset4.Enhancer1.State = false;
            Preset4.Enhancer1.Biquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 0.9508741f, -1.9017482f, 0.9508741f}; 
	        Preset4.Enhancer1.Biquad2[0] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.17724502f, 0.35449004f, 0.17724502f}; 
	        Preset4.Enhancer1.Biquad1[1] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 0.9508741f, -1.9017482f, 0.9508741f}; 
	        Preset4.Enhancer1.Biquad2[1] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.17724502f, 0.35449004f, 0.17724502f}; 
	        Preset4.Enhancer1.Biquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer1.Biquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer1.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer1.Biquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset4.Enhancer1.BiquadNumber = 2; 
	         
	        Preset4.Enhancer1.GainBiquad1[0] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 1.3447391f, -2.6894782f, 1.3447391f}; 
	        Preset4.Enhancer1.GainBiquad2[0] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.25066233f, 0.50132465f, 0.25066233f}; 
	        Preset4.Enhancer1.GainBiquad1[1] = new float[] {1.000000f, -1.8993335f, 0.90416306f, 1.3447391f, -2.6894782f, 1.3447391f}; 
	        Preset4.Enhancer1.GainBiquad2[1] = new float[] {1.000000f, -0.50871754f, 0.21769764f, 0.25066233f, 0.50132465f, 0.25066233f}; 
	        Preset4.Enhancer1.GainBiquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer1.GainBiquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer1.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer1.GainBiquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset4.Enhancer1.GainBiquadNumber = 2;

            Preset4.Enhancer2 = new Enhancer(2);
            Preset4.Enhancer2.Name = "Movement detection";

            Preset4.Enhancer2.ColdFreq = 300;
            Preset4.Enhancer2.HotFreq = 3400;
            // Movement detection takes the Biquad and gain rows and the -96/-60/-24 levels of
            // Preset2's pathfinder enhancer, but uses the 300 to 3400 band rather than 7000 to
            // 13000.
            Preset4.Enhancer2.MindB = -96;
            Preset4.Enhancer2.MaxdB = -24;
            Preset4.Enhancer2.RefdB = -60;
            Preset4.Enhancer2.RefVal = 0.33f;
            Preset4.Enhancer2.discrLvl = 5;
            Preset4.Enhancer2.SmoothTime = 10;
            Preset4.Enhancer2.GainState = false;
            Preset4.Enhancer2.State = false;
	        Preset4.Enhancer2.Biquad1[0] = new float[] {1.000000f, 0.000000f, 0.000000f, 1.2993087f, -1.2993087f, 0.000000f}; 
	        Preset4.Enhancer2.Biquad2[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer2.Biquad1[1] = new float[] {1.000000f, 0.000000f, 0.000000f, 1.2993087f, -1.2993087f, 0.000000f}; 
	        Preset4.Enhancer2.Biquad2[1] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer2.Biquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer2.Biquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer2.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer2.Biquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset4.Enhancer2.BiquadNumber = 2;  
	         
	        Preset4.Enhancer2.GainBiquad1[0] = new float[] {1.000000f, 0.000000f, 0.000000f, 2.185168f, -2.185168f, 0.000000f}; 
	        Preset4.Enhancer2.GainBiquad2[0] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.9033562f, 1.8067124f, 0.9033562f}; 
	        Preset4.Enhancer2.GainBiquad1[1] = new float[] {1.000000f, 0.000000f, 0.000000f, 2.185168f, -2.185168f, 0.000000f}; 
	        Preset4.Enhancer2.GainBiquad2[1] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.9033562f, 1.8067124f, 0.9033562f}; 
	        Preset4.Enhancer2.GainBiquad1[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer2.GainBiquad2[2] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer2.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer2.GainBiquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset4.Enhancer2.GainBiquadNumber = 2;

            Preset4.Enhancer3 = new Enhancer(3);
            Preset4.Enhancer3.Name = "Ticking time bomb";

            Preset4.Enhancer3.ColdFreq = 300;
            Preset4.Enhancer3.HotFreq = 3400;
            Preset4.Enhancer3.MindB = -96;
            Preset4.Enhancer3.MaxdB = -24;
            Preset4.Enhancer3.RefdB = -60;
            Preset4.Enhancer3.RefVal = 0.01f;
            Preset4.Enhancer3.discrLvl = 5;
            Preset4.Enhancer3.SmoothTime = 10;
            Preset4.Enhancer3.GainState = false;
            Preset4.Enhancer3.State = false;
            // This is the only three-stage enhancer, so Biquad3 must also have at least four
            // slots, and both counts are 3. Rows 0 to 2 repeat one set of three stages, and row 3
            // of each stage is the recurring row. Stage three mirrors stage two with the second
            // and fifth values negated (-0.75626194 to 0.75626194, -0.30107328 to 0.30107328).
            Preset4.Enhancer3.Biquad1[0] = new float[] {1.000000f, -1.6513164f, 0.9861396f, 0.4390749f, -0.6574009f, 0.3516215f}; 
	        Preset4.Enhancer3.Biquad2[0] = new float[] {1.000000f, -0.75626194f, 0.9770577f, 0.46591845f, -0.30107328f, 0.3211624f}; 
	        Preset4.Enhancer3.Biquad3[0] = new float[] {1.000000f, 0.75626194f, 0.9770577f, 0.46591845f, 0.30107328f, 0.3211624f}; 
	        Preset4.Enhancer3.Biquad1[1] = new float[] {1.000000f, -1.6513164f, 0.9861396f, 0.4390749f, -0.6574009f, 0.3516215f}; 
	        Preset4.Enhancer3.Biquad2[1] = new float[] {1.000000f, -0.75626194f, 0.9770577f, 0.46591845f, -0.30107328f, 0.3211624f}; 
	        Preset4.Enhancer3.Biquad3[1] = new float[] {1.000000f, 0.75626194f, 0.9770577f, 0.46591845f, 0.30107328f, 0.3211624f}; 
	        Preset4.Enhancer3.Biquad1[2] = new float[] {1.000000f, -1.6513164f, 0.9861396f, 0.4390749f, -0.6574009f, 0.3516215f}; 
	        Preset4.Enhancer3.Biquad2[2] = new float[] {1.000000f, -0.75626194f, 0.9770577f, 0.46591845f, -0.30107328f, 0.3211624f}; 
	        Preset4.Enhancer3.Biquad3[2] = new float[] {1.000000f, 0.75626194f, 0.9770577f, 0.46591845f, 0.30107328f, 0.3211624f}; 
	        Preset4.Enhancer3.Biquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer3.Biquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer3.Biquad3[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
			Preset4.Enhancer3.BiquadNumber = 3;      
	         
	        // Gain rows 0 to 2 scale the last three values by about 1.414: 0.6209457 / 0.4390749.
	        Preset4.Enhancer3.GainBiquad1[0] = new float[] {1.000000f, -1.6513164f, 0.9861396f, 0.6209457f, -0.92970526f, 0.4972679f}; 
	        Preset4.Enhancer3.GainBiquad2[0] = new float[] {1.000000f, -0.75626194f, 0.9770577f, 0.6589082f, -0.42578194f, 0.45419222f}; 
	        Preset4.Enhancer3.GainBiquad3[0] = new float[] {1.000000f, 0.75626194f, 0.9770577f, 0.6589082f, 0.42578194f, 0.45419222f}; 
	        Preset4.Enhancer3.GainBiquad1[1] = new float[] {1.000000f, -1.6513164f, 0.9861396f, 0.6209457f, -0.92970526f, 0.4972679f}; 
	        Preset4.Enhancer3.GainBiquad2[1] = new float[] {1.000000f, -0.75626194f, 0.9770577f, 0.6589082f, -0.42578194f, 0.45419222f}; 
	        Preset4.Enhancer3.GainBiquad3[1] = new float[] {1.000000f, 0.75626194f, 0.9770577f, 0.6589082f, 0.42578194f, 0.45419222f}; 
	        Preset4.Enhancer3.GainBiquad1[2] = new float[] {1.000000f, -1.6513164f, 0.9861396f, 0.6209457f, -0.92970526f, 0.4972679f}; 
	        Preset4.Enhancer3.GainBiquad2[2] = new float[] {1.000000f, -0.75626194f, 0.9770577f, 0.6589082f, -0.42578194f, 0.45419222f}; 
	        Preset4.Enhancer3.GainBiquad3[2] = new float[] {1.000000f, 0.75626194f, 0.9770577f, 0.6589082f, 0.42578194f, 0.45419222f}; 
	        // In each gain stage, row 3 is left unscaled and equals the Biquad row at the same
	        // index.
	        Preset4.Enhancer3.GainBiquad1[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer3.GainBiquad2[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
	        Preset4.Enhancer3.GainBiquad3[3] = new float[] {1.000000f, 0.8471392f, 0.30141607f, 0.5371388f, 1.0742776f, 0.5371388f}; 
            Preset4.Enhancer3.GainBiquadNumber = 3;
        }
        
        /// <summary>
        /// Maps ids 1 to 4 onto the four fields by fixed comparisons rather than by reading each
        /// preset's ID field. Changing a preset's ID therefore does not change which id finds it.
        /// The result is the manager's own instance, not a copy: Preset must be a reference type
        /// for null to be returned.
        /// </summary>
        public Preset GetPresetFromID(int id)
        {
            if (id == 1)
            {
                return Preset1;
            }
            else if (id == 2)
            {
                return Preset2;
            }
            else if (id == 3)
            {
                return Preset3;
            }
            else if (id == 4)
            {
                return Preset4;
            }
            // Reached for any id outside 1 to 4, such as 0, 5 or a negative number. No exception
            // is thrown, so callers must check for null before using the result.
            return null;
        }
	}
}
