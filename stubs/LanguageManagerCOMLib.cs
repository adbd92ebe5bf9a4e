// Stand-in for the LanguageManagerCOMLib COM library of the audio driver: the UI language shared
// by the driver's programs. It keeps the current language (English at first), lists the supported
// languages and tells every registered client when the language is set to another one. State is
// static: callers make a new COM object per call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanguageManagerCOMLib
{
    /// <summary>
    /// One enum for both spellings: the NH_*_LANG names and their kNhLanguage_* aliases (EN for
    /// English).
    /// </summary>
    public enum ENhLanguage
    {
        NH_ENG_LANG = 0,
        NH_FRE_LANG,
        NH_GER_LANG,
        NH_CHS_LANG,
        NH_CHT_LANG,
        NH_ITA_LANG,
        NH_JPN_LANG,
        NH_KOR_LANG,
        NH_RUS_LANG,
        NH_POL_LANG,
        NH_POR_LANG,
        NH_SPA_LANG,
        NH_DAN_LANG,
        NH_DUT_LANG,
        NH_HUN_LANG,
        NH_ROM_LANG,
        NH_SLO_LANG,
        NH_SWE_LANG,
        NH_TUR_LANG,
        NH_UKR_LANG,
        NH_ARA_LANG,
        NH_CSY_LANG,
        NH_IND_LANG,
        NH_THA_LANG,
        NH_VIE_LANG,

        EN = NH_ENG_LANG,
        kNhLanguage_English = NH_ENG_LANG,
        kNhLanguage_French = NH_FRE_LANG,
        kNhLanguage_German = NH_GER_LANG,
        kNhLanguage_ChineseSimplified = NH_CHS_LANG,
        kNhLanguage_ChineseTraditional = NH_CHT_LANG,
        kNhLanguage_Italian = NH_ITA_LANG,
        kNhLanguage_Japanese = NH_JPN_LANG,
        kNhLanguage_Korean = NH_KOR_LANG,
        kNhLanguage_Russian = NH_RUS_LANG,
        kNhLanguage_Polish = NH_POL_LANG,
        kNhLanguage_Portuguese_Portugal = NH_POR_LANG,
        kNhLanguage_Spanish_Spain = NH_SPA_LANG,
        kNhLanguage_Danish = NH_DAN_LANG,
        kNhLanguage_Dutch = NH_DUT_LANG,
        kNhLanguage_Hungarian = NH_HUN_LANG,
        kNhLanguage_Romanian = NH_ROM_LANG,
        kNhLanguage_Slovenian = NH_SLO_LANG,
        kNhLanguage_Swedish = NH_SWE_LANG,
        kNhLanguage_Turkish = NH_TUR_LANG,
        kNhLanguage_Ukrainian = NH_UKR_LANG,
        kNhLanguage_Arabic_UnitedArabEmirates = NH_ARA_LANG,
        kNhLanguage_Czech = NH_CSY_LANG,
        kNhLanguage_Indonesian_Indonesia = NH_IND_LANG,
        kNhLanguage_Thai = NH_THA_LANG,
        kNhLanguage_Vietnamese = NH_VIE_LANG
    }

    public interface ILanguageNotificationClient
    {
        void LanguageChanged(ENhLanguage eLanguage);
    }

    public interface ILanguageInfo
    {
        void GetType(ref ENhLanguage eLanguage);
    }

    public interface ILanguageManager
    {
        void RegisterNotificationClient(ILanguageNotificationClient client);
        void UnregisterNotificationClient(ILanguageNotificationClient client);
        void GetSupportedLanguagesCount(out int count);
        void GetSupportedlanguage(int index, ref ILanguageInfo info);
        void GetNhLanguage(ref ENhLanguage eLanguage);
        void SetNhLanguage(ENhLanguage eLanguage);
    }

    public interface LanguageManagerCOM : ILanguageManager
    {
    }

    public class LanguageManagerCOMClass : LanguageManagerCOM
    {
        private static readonly object _lock = new object();
        private static readonly List<ILanguageNotificationClient> _clients = new List<ILanguageNotificationClient>();
        private static readonly ENhLanguage[] _supported = Enum.GetValues(typeof(ENhLanguage)).Cast<ENhLanguage>().Distinct().ToArray();
        private static ENhLanguage _current = ENhLanguage.NH_ENG_LANG;

        private class LanguageInfo : ILanguageInfo
        {
            private readonly ENhLanguage _language;

            public LanguageInfo(ENhLanguage language)
            {
                _language = language;
            }

            public void GetType(ref ENhLanguage eLanguage)
            {
                eLanguage = _language;
            }
        }

        public void RegisterNotificationClient(ILanguageNotificationClient client)
        {
            lock (_lock)
                _clients.Add(client);
        }

        public void UnregisterNotificationClient(ILanguageNotificationClient client)
        {
            lock (_lock)
                _clients.Remove(client);
        }

        public void GetSupportedLanguagesCount(out int count)
        {
            count = _supported.Length;
        }

        public void GetSupportedlanguage(int index, ref ILanguageInfo info)
        {
            info = new LanguageInfo(_supported[index]);
        }

        public void GetNhLanguage(ref ENhLanguage eLanguage)
        {
            lock (_lock)
                eLanguage = _current;
        }

        public void SetNhLanguage(ENhLanguage eLanguage)
        {
            List<ILanguageNotificationClient> clients;
            lock (_lock)
            {
                if (_current == eLanguage)
                    return;
                _current = eLanguage;
                clients = _clients.ToList();
            }
            foreach (ILanguageNotificationClient client in clients)
                client.LanguageChanged(eLanguage);
        }
    }
}
