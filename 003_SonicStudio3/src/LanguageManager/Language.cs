/*
 * Wraps one ENhLanguage value with a culture code and a native-script display name. Setting ELang,
 * directly or through the one-argument constructor, runs a switch that fills CodeName and
 * FriendlyName. ToString returns the display name. Equality and hashing use only the enum value,
 * so two separately built instances for the same language compare equal.
 */
using LanguageManagerCOMLib;

namespace LanguageManager
{
    public class Language
    {
        /// <summary>
        /// Backing value for ELang. Assigning it through the property is what keeps CodeName and
        /// FriendlyName in step; the parameterless constructor leaves it at its default without
        /// filling them.
        /// </summary>
        private ENhLanguage _ELang;
        /// <summary>
        /// Core language (ENhLanguage)
        /// </summary>
        public ENhLanguage ELang
        {
            get { return _ELang; }
            set 
            {
                // The field must change before Fill runs, because Fill switches on _ELang rather
                // than on the incoming value.
                _ELang = value;
                Fill();
            }
        }
        /// <summary>
        /// Language's friendly name (according to MSDN). Example : French (France) => Français (France)
        /// </summary>
        public string FriendlyName { get; private set; }
        /// <summary>
        /// Language's code name (according to MSDN). Example : French (France) => fr-fr
        /// </summary>
        public string CodeName { get; private set; }

        /// <summary>
        /// Leaves ELang at its default and runs no Fill, so CodeName and FriendlyName stay null
        /// until ELang is assigned.
        /// </summary>
        public Language()
        {
        }

        public Language(ENhLanguage elang)
        {
            // Goes through the property setter so the names are filled at construction.
            ELang = elang;
        }

        /// <summary>
        /// Maps each listed enum value to a culture code and a display name. A value with no case
        /// leaves both properties as they were, which on a fresh instance means null. Example:
        /// kNhLanguage_German gives CodeName de-DE and FriendlyName Deutsch.
        /// </summary>
        private void Fill()
        {
            switch (_ELang)
            {
                case ENhLanguage.kNhLanguage_French:
                    CodeName = "fr-fr";
                    FriendlyName = "Français";
                    break;
                case ENhLanguage.kNhLanguage_German:
                    CodeName = "de-DE";
                    FriendlyName = "Deutsch";
                    break;
                case ENhLanguage.kNhLanguage_ChineseSimplified:
                    CodeName = "zh-CN";
                    FriendlyName = "简体中文";
                    break;
                case ENhLanguage.kNhLanguage_ChineseTraditional:
                    CodeName = "zh-TW";
                    FriendlyName = "繁體中文";
                    break;
                case ENhLanguage.kNhLanguage_Italian:
                    CodeName = "it-IT";
                    FriendlyName = "Italiano";
                    break;
                case ENhLanguage.kNhLanguage_Japanese:
                    CodeName = "ja-JP";
                    FriendlyName = "日本語";
                    break;
                case ENhLanguage.kNhLanguage_Korean:
                    CodeName = "ko-KR";
                    FriendlyName = "한국어";
                    break;
                case ENhLanguage.kNhLanguage_Russian:
                    CodeName = "ru-RU";
                    FriendlyName = "Русский";
                    break;
                case ENhLanguage.kNhLanguage_Polish:
                    CodeName = "pl-PL";
                    FriendlyName = "Polski";
                    break;
                case ENhLanguage.kNhLanguage_Portuguese_Portugal:
                    CodeName = "pt-PT";
                    FriendlyName = "Português";
                    break;
                case ENhLanguage.kNhLanguage_Spanish_Spain:
                    CodeName = "es-ES";
                    FriendlyName = "Español";
                    break;
                case ENhLanguage.kNhLanguage_English:
                    CodeName = "en-US";
                    FriendlyName = "English";
                    break;
                case ENhLanguage.kNhLanguage_Danish:
                    CodeName = "da-DK";
                    FriendlyName = "Dansk";
                    break;
                case ENhLanguage.kNhLanguage_Dutch:
                    CodeName = "nl-NL";
                    FriendlyName = "Nederlands";
                    break;
                case ENhLanguage.kNhLanguage_Hungarian:
                    CodeName = "hu-HU";
                    FriendlyName = "Magyar";
                    break;
                case ENhLanguage.kNhLanguage_Romanian:
                    CodeName = "ro-RO";
                    FriendlyName = "Română";
                    break;
                case ENhLanguage.kNhLanguage_Slovenian:
                    CodeName = "sl-SI";
                    FriendlyName = "Slovenščina";
                    break;
                case ENhLanguage.kNhLanguage_Swedish:
                    CodeName = "sv-SE";
                    FriendlyName = "Svenska";
                    break;
                case ENhLanguage.kNhLanguage_Turkish:
                    CodeName = "tr-TR";
                    FriendlyName = "Türkçe";
                    break;
                case ENhLanguage.kNhLanguage_Ukrainian:
                    CodeName = "uk-UA";
                    FriendlyName = "Українська";
                    break;
                // Enum values that name a region map to that region's code, such as Arabic to
                // ar-AE and Portuguese to pt-PT.
                case ENhLanguage.kNhLanguage_Arabic_UnitedArabEmirates:
                    CodeName = "ar-AE";
                    FriendlyName = "العربية";
                    break;
                case ENhLanguage.kNhLanguage_Czech:
                    CodeName = "cs-CZ";
                    FriendlyName = "čeština";
                    break;
                case ENhLanguage.kNhLanguage_Indonesian_Indonesia:
                    CodeName = "id-ID";
                    FriendlyName = "Indonesia";
                    break;
                case ENhLanguage.kNhLanguage_Thai:
                    CodeName = "th-TH";
                    FriendlyName = "Thailand";
                    break;
                case ENhLanguage.kNhLanguage_Vietnamese:
                    CodeName = "vi-VN";
                    FriendlyName = "Việt nam";
                    break;
            }
        }

        /// <summary>
        /// Returns the display name, so a list control showing these objects shows FriendlyName; it
        /// is null when Fill set nothing.
        /// </summary>
        public override string ToString()
        {
            return FriendlyName;
        }

        /// <summary>
        /// Two instances are equal when their ELang values match. CodeName and FriendlyName are not
        /// compared, since both derive from ELang.
        /// </summary>
        public override bool Equals(object obj)
        {
            // An object of another type, as a selector may pass, is not equal.
            if (obj is Language)
            {
                Language l = (Language)obj;
                return ELang == l.ELang;
            }
            return false;
        }

        /// <summary>
        /// Uses the enum's integer value, which keeps equal instances on equal hash codes as Equals
        /// requires.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)ELang;
        }
    }
}
