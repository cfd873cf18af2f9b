/*
 * Holds the configuration of one kind of item as public fields, each starting from the default
 * written on its declaration, and fills those fields from name/text pairs. SetProperty takes a
 * field name and its text value. It finds the field with the same name and converts the text
 * through the private GetValue helper, chosen by the field's type: bool, float, short, byte,
 * string, string array or BoolSides. The calls share only the instance's fields, so they can come
 * in any order. A name sent twice keeps the value from the later call, and names never sent keep
 * their declared defaults.
 */
using MissionLib;
using System;
using System.Globalization;

namespace MissionLib
{
    /// <summary>
    /// A mutable bag of settings with every field public, so callers can read it or assign fields
    /// directly. SetProperty is the only path here that turns text into field values, and it never
    /// resets a field that it is not asked to set.
    /// </summary>
    public class ItemProperites
    {
        /// <summary>
        /// Defaults to true, like Hard_Enter_FreeRequired, Hard_Push_Enter_Impact,
        /// Hard_Push_FreeRequired, Falls_Kills, Falls_Detonate, Fall_Fail, Slides_Clockwise,
        /// Slides_UnClockwise, Shift_Push, Brute_Killer, EffectOnBrute_Enter_FreeRequired and
        /// Growth_OverNull. GetValue&lt;bool&gt; treats only the exact text "1" as true, so any
        /// other value, including "true" or "0", switches such a flag off.
        /// </summary>
        public bool Hard_Explode = true;
        /// <summary>
        /// Built with new BoolSides(true), as Brute_MoveDirections also is. The other BoolSides
        /// fields, such as Hard_Enter and Hard_Push, start at their type's default value until
        /// SetProperty assigns them.
        /// </summary>
        public BoolSides Hard_Pierce = new BoolSides(true);
        public bool Hard_Growth;
        public BoolSides Hard_Enter;
        public bool Hard_Enter_Drop;
        public bool Hard_Enter_OnTop;
        public bool Hard_Enter_Transformation;
        /// <summary>
        /// Stays null until SetProperty sets it. GetValue&lt;string&gt; stores the text unchanged,
        /// with no trimming, so leading or trailing spaces remain part of the name.
        /// </summary>
        public string Hard_Enter_Transformation_To;
        public bool Hard_Enter_ChangeProperty;
        public bool Hard_Enter_ChangeProperty_SetNumbers;
        /// <summary>
        /// The change-property counts are shorts filled by Convert.ToInt16, so they accept -32768
        /// to 32767. Text such as "40000" throws OverflowException and non-numeric text throws
        /// FormatException, leaving the field as it was.
        /// </summary>
        public short Hard_Enter_ChangeProperty_Diamond;
        public short Hard_Enter_ChangeProperty_Stone;
        public short Hard_Enter_ChangeProperty_IronKey;
        public short Hard_Enter_ChangeProperty_WoodenKey;
        public short Hard_Enter_ChangeProperty_Bomb;
        public bool Hard_Enter_ChangeProperty_SetStates;
        public bool Hard_Enter_ChangeProperty_SetStates_To;
        public bool Hard_Enter_ChangeProperty_Immortality;
        public bool Hard_Enter_ChangeProperty_Bike;
        public bool Hard_Enter_ChangeProperty_Arrows;
        public bool Hard_Enter_Shift;
        public bool Hard_Enter_Transport;
        public bool Hard_Enter_FreeRequired = true;
        public bool Hard_Enter_AntiGravity;
        public BoolSides Hard_Push;
        public bool Hard_Push_OnTop;
        public bool Hard_Push_DestroyThis;
        public bool Hard_Push_DestroyHim;
        public bool Hard_Push_DestroyHim_Immediately;
        public bool Hard_Push_Transport;
        public bool Hard_Push_Shift;
        public bool Hard_Push_Enter_Impact = true;
        public bool Hard_Push_Enter_Himself;
        /// <summary>
        /// This delay defaults to 0 while the matching chance below defaults to 1f. An item that
        /// only sets Hard_Push_Enter_Himself gets no delay and the full chance value.
        /// </summary>
        public float Hard_Push_Enter_Himself_Delay;
        public float Hard_Push_Enter_Himself_Chance = 1f;
        public bool Hard_Push_Transformation;
        public bool Hard_Push_FreeRequired = true;
        public bool Falls;
        public bool Falls_Kills = true;
        public bool Falls_Detonate = true;
        public bool Fall_Antigravity;
        public bool Fall_Fail = true;
        public float Fall_Speed = 1f;
        public BoolSides Slides;
        public bool Slides_Clockwise = true;
        public bool Slides_UnClockwise = true;
        public BoolSides Shift;
        public BoolSides Shift_Penetration;
        public bool Shift_Push = true;
        public bool Brute;
        public bool Brute_MoveRandom;
        public bool Brute_PlayerHunter;
        public bool Brute_MoveBorder;
        public bool Brute_MoveBorder_Clockwise;
        public bool Brute_MoveOnOthers;
        /// <summary>
        /// Stays null until set. A definition gives it as one comma-separated text, which GetValue
        /// splits into the array entries.
        /// </summary>
        public string[] Brute_MoveOnOthers_Items;
        public bool Brute_GraphicIsArrow;
        public bool Brute_Killer = true;
        /// <summary>
        /// Defaults to 0.25f. Like every float here, it is parsed with the invariant culture, so
        /// "0.25" yields 0.25f on any machine locale.
        /// </summary>
        public float Brute_MoveRandom_Percent = 0.25f;
        public BoolSides Brute_MoveDirections = new BoolSides(true);
        public float Brute_Speed = 1f;
        public BoolSides EffectOnBrute_Enter;
        public bool EffectOnBrute_Enter_OnTop;
        public bool EffectOnBrute_Enter_Shift;
        public bool EffectOnBrute_Enter_Transport;
        public bool EffectOnBrute_Enter_DestroyThis;
        public bool EffectOnBrute_Enter_DestroyBrute;
        public bool EffectOnBrute_Enter_DestroyBrute_Immediately;
        public bool EffectOnBrute_Enter_FreeRequired = true;
        public BoolSides EffectOnBrute_Kill;
        public bool EffectOnBrute_Kill_Near;
        public bool Explosive;
        public bool Explosive_Impact;
        public bool Explosive_Fallout;
        public bool Explosive_Detonation;
        public bool Explosive_Epicenter;
        public bool Explosive_Transformation;
        public string Explosive_Transformation_To;
        /// <summary>
        /// A byte, so Convert.ToByte accepts only 0 to 255. Text like "256" or "-1" throws
        /// OverflowException and keeps the default of 1.
        /// </summary>
        public byte Explosive_Range = 1;
        public float Explosive_Epicenter_Delay = 0.5F;
        public BoolSides Growth;
        public float Growth_Delay = -1;
        public float Growth_Chance = 1f;
        public bool Growth_OverGrowthItems;
        /// <summary>
        /// Defaults to true while Growth_OverGrowthItems defaults to false, and Growth_OverWhat
        /// stays null until a list is supplied.
        /// </summary>
        public bool Growth_OverNull = true;
        public string[] Growth_OverWhat;
        public bool Growth_Detonate;
        public bool Growth_Transformation;
        public bool Growth_Transformation_Grows;
        /// <summary>
        /// Defaults to 0, since no initializer is given. The value is read through Convert.ToInt16
        /// like the other short fields.
        /// </summary>
        public short Growth_Transformation_Grows_Maximum;
        public string Growth_Transformation_Grows_To;
        public bool Growth_Transformation_Closed;
        public string Growth_Transformation_Closed_To;
        public bool Growth_Transformation_ClosedLocal;
        /// <summary>
        /// Defaults to 1f, unlike Growth_Delay above, which starts at -1. The local closed
        /// transformation therefore has a timing value even when the definition omits it.
        /// </summary>
        public float Growth_Transformation_ClosedLocal_Delay = 1f;
        public float Growth_Transformation_ClosedLocal_Chance = 1f;
        public string Growth_Transformation_ClosedLocal_To;
        public bool Transformation;
        public bool Transformation_AfterAction;
        public float Transformation_Chance = 0;
        /// <summary>
        /// Also defaults to -1, like Growth_Delay, while Transformation_Chance above defaults to 0.
        /// So a plain item has no transformation timing set until the definition supplies both
        /// values.
        /// </summary>
        public float Transformation_Delay = -1;
        public string Transformation_To;
        public bool Special;
        public BoolSides Special_Detonator;
        public BoolSides Special_GravityInvertor;

        public BoolSides Kills;
        public bool Murder;
        /// <summary>
        /// Split on commas into several names, while TransformationColleague below is kept as one
        /// whole string. The same text "a,b" gives two entries here but a single string "a,b"
        /// there.
        /// </summary>
        public string[] GraphicsColleague;
        public string TransformationColleague;
        public bool Exit;

        private static T GetValue<T>(string value)
        {
            // Bool is true only for the exact text "1". Null, "", "0", "true" and "yes" all
            // produce false, because the test is plain string equality.
            if (typeof(T) == typeof(bool))
                return (T)(object)(value == "1");
            else if (typeof(T) == typeof(float))
                return (T)(object)(float)Convert.ToDouble(value, CultureInfo.InvariantCulture);
            else if (typeof(T) == typeof(BoolSides))
                return (T)(object)BoolSides.Parse(value);
            else if (typeof(T) == typeof(string[]))
                return (T)(object)value.Split(',');
            else if (typeof(T) == typeof(string))
                return (T)(object)value;
            else if (typeof(T) == typeof(short))
                return (T)(object)Convert.ToInt16(value);
            else if (typeof(T) == typeof(byte))
                return (T)(object)Convert.ToByte(value);
            else
                return (T)(object)null;
        }

        /// <summary>
        /// Assigns one field chosen by name from its text value. Matching is exact and
        /// case-sensitive, so "hard_explode" changes nothing. An unknown name is ignored without an
        /// error. If GetValue throws, the exception reaches the caller before the assignment, so
        /// the field keeps its previous value. Calling it again with the same name overwrites the
        /// earlier value.
        /// </summary>
        public void SetProperty(string propertyName, string value)
        {
            // A switch on a string with no default branch, so a null or unlisted propertyName
            // falls through every case and leaves the object untouched.
            switch (propertyName)
            {
                // For example, value "1" sets Hard_Explode true, and value "0" sets it false,
                // overriding its true default.
                case "Hard_Explode":
                    Hard_Explode = GetValue<bool>(value);
                    break;

                // The text is handed to BoolSides.Parse, and the result replaces the
                // BoolSides(true) default entirely.
                case "Hard_Pierce":
                    Hard_Pierce = GetValue<BoolSides>(value);
                    break;

                case "Hard_Growth":
                    Hard_Growth = GetValue<bool>(value);
                    break;

                case "Hard_Enter":
                    Hard_Enter = GetValue<BoolSides>(value);
                    break;

                case "Hard_Enter_Drop":
                    Hard_Enter_Drop = GetValue<bool>(value);
                    break;

                case "Hard_Enter_OnTop":
                    Hard_Enter_OnTop = GetValue<bool>(value);
                    break;

                case "Hard_Enter_Transformation":
                    Hard_Enter_Transformation = GetValue<bool>(value);
                    break;

                // The text is stored as given, so "" stores an empty name rather than null.
                case "Hard_Enter_Transformation_To":
                    Hard_Enter_Transformation_To = GetValue<string>(value);
                    break;

                case "Hard_Enter_ChangeProperty":
                    Hard_Enter_ChangeProperty = GetValue<bool>(value);
                    break;

                case "Hard_Enter_ChangeProperty_SetNumbers":
                    Hard_Enter_ChangeProperty_SetNumbers = GetValue<bool>(value);
                    break;

                // For example, "5" stores 5 and "-3" stores -3. A value outside the short range
                // throws before the field changes.
                case "Hard_Enter_ChangeProperty_Diamond":
                    Hard_Enter_ChangeProperty_Diamond = GetValue<short>(value);
                    break;

                case "Hard_Enter_ChangeProperty_Stone":
                    Hard_Enter_ChangeProperty_Stone = GetValue<short>(value);
                    break;

                case "Hard_Enter_ChangeProperty_IronKey":
                    Hard_Enter_ChangeProperty_IronKey = GetValue<short>(value);
                    break;

                case "Hard_Enter_ChangeProperty_WoodenKey":
                    Hard_Enter_ChangeProperty_WoodenKey = GetValue<short>(value);
                    break;

                case "Hard_Enter_ChangeProperty_Bomb":
                    Hard_Enter_ChangeProperty_Bomb = GetValue<short>(value);
                    break;

                case "Hard_Enter_ChangeProperty_SetStates":
                    Hard_Enter_ChangeProperty_SetStates = GetValue<bool>(value);
                    break;

                case "Hard_Enter_ChangeProperty_SetStates_To":
                    Hard_Enter_ChangeProperty_SetStates_To = GetValue<bool>(value);
                    break;

                case "Hard_Enter_ChangeProperty_Immortality":
                    Hard_Enter_ChangeProperty_Immortality = GetValue<bool>(value);
                    break;

                case "Hard_Enter_ChangeProperty_Bike":
                    Hard_Enter_ChangeProperty_Bike = GetValue<bool>(value);
                    break;

                case "Hard_Enter_ChangeProperty_Arrows":
                    Hard_Enter_ChangeProperty_Arrows = GetValue<bool>(value);
                    break;

                case "Hard_Enter_Shift":
                    Hard_Enter_Shift = GetValue<bool>(value);
                    break;

                case "Hard_Enter_Transport":
                    Hard_Enter_Transport = GetValue<bool>(value);
                    break;

                case "Hard_Enter_FreeRequired":
                    Hard_Enter_FreeRequired = GetValue<bool>(value);
                    break;

                case "Hard_Enter_AntiGravity":
                    Hard_Enter_AntiGravity = GetValue<bool>(value);
                    break;

                case "Hard_Push":
                    Hard_Push = GetValue<BoolSides>(value);
                    break;

                case "Hard_Push_OnTop":
                    Hard_Push_OnTop = GetValue<bool>(value);
                    break;

                case "Hard_Push_DestroyThis":
                    Hard_Push_DestroyThis = GetValue<bool>(value);
                    break;

                case "Hard_Push_DestroyHim":
                    Hard_Push_DestroyHim = GetValue<bool>(value);
                    break;

                case "Hard_Push_DestroyHim_Immediately":
                    Hard_Push_DestroyHim_Immediately = GetValue<bool>(value);
                    break;

                case "Hard_Push_Transport":
                    Hard_Push_Transport = GetValue<bool>(value);
                    break;

                case "Hard_Push_Shift":
                    Hard_Push_Shift = GetValue<bool>(value);
                    break;

                case "Hard_Push_Enter_Impact":
                    Hard_Push_Enter_Impact = GetValue<bool>(value);
                    break;

                case "Hard_Push_Enter_Himself":
                    Hard_Push_Enter_Himself = GetValue<bool>(value);
                    break;

                // For example, "0.5" stores 0.5f on any machine locale, because the invariant
                // culture reads "." as the decimal point.
                case "Hard_Push_Enter_Himself_Delay":
                    Hard_Push_Enter_Himself_Delay = GetValue<float>(value);
                    break;

                case "Hard_Push_Enter_Himself_Chance":
                    Hard_Push_Enter_Himself_Chance = GetValue<float>(value);
                    break;

                case "Hard_Push_Transformation":
                    Hard_Push_Transformation = GetValue<bool>(value);
                    break;

                case "Hard_Push_FreeRequired":
                    Hard_Push_FreeRequired = GetValue<bool>(value);
                    break;

                case "Falls":
                    Falls = GetValue<bool>(value);
                    break;

                case "Falls_Kills":
                    Falls_Kills = GetValue<bool>(value);
                    break;

                case "Falls_Detonate":
                    Falls_Detonate = GetValue<bool>(value);
                    break;

                case "Fall_Antigravity":
                    Fall_Antigravity = GetValue<bool>(value);
                    break;

                case "Fall_Fail":
                    Fall_Fail = GetValue<bool>(value);
                    break;

                // Replaces the default of 1f. "2" stores 2f, and a text that is not a number
                // throws FormatException.
                case "Fall_Speed":
                    Fall_Speed = GetValue<float>(value);
                    break;

                case "Slides":
                    Slides = GetValue<BoolSides>(value);
                    break;

                case "Slides_Clockwise":
                    Slides_Clockwise = GetValue<bool>(value);
                    break;

                case "Slides_UnClockwise":
                    Slides_UnClockwise = GetValue<bool>(value);
                    break;

                case "Shift":
                    Shift = GetValue<BoolSides>(value);
                    break;

                case "Shift_Penetration":
                    Shift_Penetration = GetValue<BoolSides>(value);
                    break;

                case "Shift_Push":
                    Shift_Push = GetValue<bool>(value);
                    break;

                case "Brute":
                    Brute = GetValue<bool>(value);
                    break;

                // The case order does not follow the field declaration order. A string switch
                // matches by name, so the order of the cases has no effect.
                case "Brute_Killer":
                    Brute_Killer = GetValue<bool>(value);
                    break;

                case "Brute_MoveRandom":
                    Brute_MoveRandom = GetValue<bool>(value);
                    break;

                case "Brute_MoveRandom_Percent":
                    Brute_MoveRandom_Percent = GetValue<float>(value);
                    break;

                case "Brute_MoveDirections":
                    Brute_MoveDirections = GetValue<BoolSides>(value);
                    break;

                case "Brute_PlayerHunter":
                    Brute_PlayerHunter = GetValue<bool>(value);
                    break;

                case "Brute_MoveBorder":
                    Brute_MoveBorder = GetValue<bool>(value);
                    break;

                case "Brute_MoveBorder_Clockwise":
                    Brute_MoveBorder_Clockwise = GetValue<bool>(value);
                    break;

                case "Brute_MoveOnOthers":
                    Brute_MoveOnOthers = GetValue<bool>(value);
                    break;

                // For example, "a,b" stores two entries, "a" and "b". "a, b" keeps the space in "
                // b", because Split does not trim.
                case "Brute_MoveOnOthers_Items":
                    Brute_MoveOnOthers_Items = GetValue<string[]>(value);
                    break;

                case "Brute_GraphicIsArrow":
                    Brute_GraphicIsArrow = GetValue<bool>(value);
                    break;

                case "Brute_Speed":
                    Brute_Speed = GetValue<float>(value);
                    break;

                case "EffectOnBrute_Enter":
                    EffectOnBrute_Enter = GetValue<BoolSides>(value);
                    break;

                case "EffectOnBrute_Enter_OnTop":
                    EffectOnBrute_Enter_OnTop = GetValue<bool>(value);
                    break;

                case "EffectOnBrute_Enter_Shift":
                    EffectOnBrute_Enter_Shift = GetValue<bool>(value);
                    break;

                case "EffectOnBrute_Enter_Transport":
                    EffectOnBrute_Enter_Transport = GetValue<bool>(value);
                    break;

                case "EffectOnBrute_Enter_FreeRequired":
                    EffectOnBrute_Enter_FreeRequired = GetValue<bool>(value);
                    break;

                case "EffectOnBrute_Enter_DestroyThis":
                    EffectOnBrute_Enter_DestroyThis = GetValue<bool>(value);
                    break;

                case "EffectOnBrute_Enter_DestroyBrute":
                    EffectOnBrute_Enter_DestroyBrute = GetValue<bool>(value);
                    break;

                case "EffectOnBrute_Enter_DestroyBrute_Immediately":
                    EffectOnBrute_Enter_DestroyBrute_Immediately = GetValue<bool>(value);
                    break;

                case "EffectOnBrute_Kill":
                    EffectOnBrute_Kill = GetValue<BoolSides>(value);
                    break;

                case "EffectOnBrute_Kill_Near":
                    EffectOnBrute_Kill_Near = GetValue<bool>(value);
                    break;

                case "Explosive":
                    Explosive = GetValue<bool>(value);
                    break;

                // For example, "3" stores 3. Values above 255 throw instead of wrapping around.
                case "Explosive_Range":
                    Explosive_Range = GetValue<byte>(value);
                    break;

                case "Explosive_Impact":
                    Explosive_Impact = GetValue<bool>(value);
                    break;

                case "Explosive_Fallout":
                    Explosive_Fallout = GetValue<bool>(value);
                    break;

                case "Explosive_Detonation":
                    Explosive_Detonation = GetValue<bool>(value);
                    break;

                case "Explosive_Epicenter":
                    Explosive_Epicenter = GetValue<bool>(value);
                    break;

                case "Explosive_Epicenter_Delay":
                    Explosive_Epicenter_Delay = GetValue<float>(value);
                    break;

                case "Explosive_Transformation":
                    Explosive_Transformation = GetValue<bool>(value);
                    break;

                case "Explosive_Transformation_To":
                    Explosive_Transformation_To = GetValue<string>(value);
                    break;

                case "Growth":
                    Growth = GetValue<BoolSides>(value);
                    break;

                // Sending "-1" restores the same value that the field starts with.
                case "Growth_Delay":
                    Growth_Delay = GetValue<float>(value);
                    break;

                case "Growth_Chance":
                    Growth_Chance = GetValue<float>(value);
                    break;

                case "Growth_OverNull":
                    Growth_OverNull = GetValue<bool>(value);
                    break;

                case "Growth_OverGrowthItems":
                    Growth_OverGrowthItems = GetValue<bool>(value);
                    break;

                // Same splitting as Brute_MoveOnOthers_Items: one entry per comma-separated piece,
                // empty pieces included.
                case "Growth_OverWhat":
                    Growth_OverWhat = GetValue<string[]>(value);
                    break;

                case "Growth_Detonate":
                    Growth_Detonate = GetValue<bool>(value);
                    break;

                case "Growth_Transformation":
                    Growth_Transformation = GetValue<bool>(value);
                    break;

                case "Growth_Transformation_Grows":
                    Growth_Transformation_Grows = GetValue<bool>(value);
                    break;

                // Read as a short. Sending "0" gives the same value as leaving the key out.
                case "Growth_Transformation_Grows_Maximum":
                    Growth_Transformation_Grows_Maximum = GetValue<short>(value);
                    break;

                case "Growth_Transformation_Grows_To":
                    Growth_Transformation_Grows_To = GetValue<string>(value);
                    break;

                case "Growth_Transformation_Closed":
                    Growth_Transformation_Closed = GetValue<bool>(value);
                    break;

                case "Growth_Transformation_Closed_To":
                    Growth_Transformation_Closed_To = GetValue<string>(value);
                    break;

                case "Growth_Transformation_ClosedLocal":
                    Growth_Transformation_ClosedLocal = GetValue<bool>(value);
                    break;

                case "Growth_Transformation_ClosedLocal_Delay":
                    Growth_Transformation_ClosedLocal_Delay = GetValue<float>(value);
                    break;

                case "Growth_Transformation_ClosedLocal_Chance":
                    Growth_Transformation_ClosedLocal_Chance = GetValue<float>(value);
                    break;

                case "Growth_Transformation_ClosedLocal_To":
                    Growth_Transformation_ClosedLocal_To = GetValue<string>(value);
                    break;

                case "Transformation":
                    Transformation = GetValue<bool>(value);
                    break;

                case "Transformation_AfterAction":
                    Transformation_AfterAction = GetValue<bool>(value);
                    break;

                // Parsed as a float with the invariant culture. For example, "1.5" stores 1.5f and
                // "-1" keeps the starting value.
                case "Transformation_Delay":
                    Transformation_Delay = GetValue<float>(value);
                    break;

                case "Transformation_Chance":
                    Transformation_Chance = GetValue<float>(value);
                    break;

                case "Transformation_To":
                    Transformation_To = GetValue<string>(value);
                    break;

                case "Special":
                    Special = GetValue<bool>(value);
                    break;

                case "Special_Detonator":
                    Special_Detonator = GetValue<BoolSides>(value);
                    break;

                case "Special_GravityInvertor":
                    Special_GravityInvertor = GetValue<BoolSides>(value);
                    break;

                // Parsed by BoolSides.Parse and replaces whatever Kills held before.
                case "Kills":
                    Kills = GetValue<BoolSides>(value);
                    break;

                case "Murder":
                    Murder = GetValue<bool>(value);
                    break;

                // For example, "x,y,z" stores three names. An empty text stores a one-element
                // array holding "".
                case "GraphicsColleague":
                    GraphicsColleague = GetValue<string[]>(value);
                    break;

                // Kept as one string even if it contains commas, unlike GraphicsColleague.
                case "TransformationColleague":
                    TransformationColleague = GetValue<string>(value);
                    break;

                // Last case of the switch. Any name not listed above leaves every field unchanged.
                case "Exit":
                    Exit = GetValue<bool>(value);
                    break;
            }
        }
    }
}
