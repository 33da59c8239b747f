/*
 * Keeps the list of UI cultures and switches localized resources at run time, and converts between
 * two-letter language codes, culture names, the Language enum and per-language server message
 * texts. The supported set is the eleven cultures registered in the static constructor, and each
 * switch below covers the matching codes, with "tw" for zh-TW and "zh" for zh-CN. Changing culture
 * sets Resources.Culture and refreshes the application's ObjectDataProvider, so WPF bindings
 * reread their strings. The converters match codes case-insensitively and fall back to English or
 * Unknown for any other input.
 */
using SoftwareUpdateUtility.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Data;

namespace SoftwareUpdateUtility
{
    public class CultureResources
    {
        /// <summary>
        /// Filled once by the static constructor; Cultures hands out this same list instance.
        /// </summary>
        private static readonly List<CultureInfo> cultures = new List<CultureInfo>();

        static CultureResources()
        {
            cultures.Add(CultureInfo.GetCultureInfo("ja-JP"));
            cultures.Add(CultureInfo.GetCultureInfo("en-US"));
            cultures.Add(CultureInfo.GetCultureInfo("zh-CN"));
            cultures.Add(CultureInfo.GetCultureInfo("ru-RU"));
            cultures.Add(CultureInfo.GetCultureInfo("es-ES"));
            cultures.Add(CultureInfo.GetCultureInfo("fr-FR"));
            cultures.Add(CultureInfo.GetCultureInfo("de-DE"));
            cultures.Add(CultureInfo.GetCultureInfo("it-IT"));
            cultures.Add(CultureInfo.GetCultureInfo("nl-NL"));
            cultures.Add(CultureInfo.GetCultureInfo("pt-BR"));
            cultures.Add(CultureInfo.GetCultureInfo("zh-TW"));
        }

        public static IList<CultureInfo> Cultures
        {
            get { return cultures; }
        }

        public Resources GetResourceInstance()
        {
            return new Resources();
        }

        private static ObjectDataProvider provider;

        /// <summary>
        /// Looks up the application resource keyed "ResourcesInstance" on first use and caches it.
        /// Outside a running WPF application it stays null and the lookup is retried on the next
        /// call. FindResource throws if the key is absent.
        /// </summary>
        public static ObjectDataProvider ResourceProvider
        {
            get
            {
                if (provider == null && Application.Current != null)
                    provider = (ObjectDataProvider)Application.Current.FindResource("ResourcesInstance");
                return provider;
            }
        }

        /// <summary>
        /// Order matters: the culture is set before Refresh so the provider reloads its strings in
        /// the new language. ResourceProvider must be non-null, which requires a running
        /// application that defines the resource.
        /// </summary>
        public static void ChangeCulture(CultureInfo culture)
        {
            Resources.Culture = culture;
            ResourceProvider.Refresh();
        }

        /// <summary>
        /// Maps a case-insensitive two-letter code to a culture name, e.g. "JA" to ja-JP and "tw"
        /// to zh-TW. Unknown codes give en-US, and a null lang throws on ToLower.
        /// </summary>
        public static string GetCultureName(string lang)
        {
            string langCode = "en-US";

            switch (lang.ToLower())
            {
                case "ja":
                    langCode = "ja-JP";
                    break;
                case "en":
                    langCode = "en-US";
                    break;
                case "zh":
                    langCode = "zh-CN";
                    break;
                case "ru":
                    langCode = "ru-RU";
                    break;
                case "es":
                    langCode = "es-ES";
                    break;
                case "fr":
                    langCode = "fr-FR";
                    break;
                case "de":
                    langCode = "de-DE";
                    break;
                case "it":
                    langCode = "it-IT";
                    break;
                case "nl":
                    langCode = "nl-NL";
                    break;
                case "pt":
                    langCode = "pt-BR";
                    break;
                case "tw":
                    langCode = "zh-TW";
                    break;
            }

            return langCode;

        }
        /// <summary>
        /// Picks the ServerMessage text for a code, using the same cases as GetCultureName; any
        /// unmatched code yields the English text p_szEn_US.
        /// </summary>
        public static string GetCultureInfoMessage(string langCode, ServerMessage msg)
        {
            string _msg = msg.p_szEn_US;

            switch (langCode.ToLower())
            {
                case "ja":
                    _msg = msg.p_szJa_JP;
                    break;
                case "en":
                    _msg = msg.p_szEn_US;
                    break;
                case "zh":
                    _msg = msg.p_szZh_CN;
                    break;
                case "ru":
                    _msg = msg.p_szRu_RU;
                    break;
                case "es":
                    _msg = msg.p_szEs_ES;
                    break;
                case "fr":
                    _msg = msg.p_szFr_FR;
                    break;
                case "de":
                    _msg = msg.p_szDe_DE;
                    break;
                case "it":
                    _msg = msg.p_szIt_IT;
                    break;
                case "nl":
                    _msg = msg.p_szNl_NL;
                    break;
                case "pt":
                    _msg = msg.p_szPt_BR;
                    break;
                case "tw":
                    _msg = msg.p_szZh_TW;
                    break;
            }

            return _msg;
        }

        /// <summary>
        /// Maps the same code set to the Language enum; unmatched codes give Language.Unknown
        /// rather than throwing.
        /// </summary>
        public static Language ConvertLangFromString(string lang)
        {
            Language language = Language.Unknown;
            switch (lang.ToLower())
            {
                case "ja":
                    language = Language.Ja;
                    break;
                case "en":
                    language = Language.En;
                    break;
                case "zh":
                    language = Language.Zh;
                    break;
                case "ru":
                    language = Language.Ru;
                    break;
                case "es":
                    language = Language.Es;
                    break;
                case "fr":
                    language = Language.Fr;
                    break;
                case "de":
                    language = Language.De;
                    break;
                case "it":
                    language = Language.It;
                    break;
                case "nl":
                    language = Language.Nl;
                    break;
                case "pt":
                    language = Language.Pt;
                    break;
                case "tw":
                    language = Language.Tw;
                    break;
            }

            return language;
        }

        /// <summary>
        /// Inverse of ConvertLangFromString for the eleven languages. Unknown and any other value
        /// give an empty string, which GetCultureName would turn into en-US.
        /// </summary>
        public static string ConvertStringFromLanguage(Language language)
        {
            string langstring = "";
            switch (language)
            {
                case Language.Ja:
                    langstring = "ja";
                    break;
                case Language.En:
                    langstring = "en";
                    break;
                case Language.Zh:
                    langstring = "zh";
                    break;
                case Language.Ru:
                    langstring = "ru";
                    break;
                case Language.Es:
                    langstring = "es";
                    break;
                case Language.Fr:
                    langstring = "fr";
                    break;
                case Language.De:
                    langstring = "de";
                    break;
                case Language.It:
                    langstring = "it";
                    break;
                case Language.Nl:
                    langstring = "nl";
                    break;
                case Language.Pt:
                    langstring = "pt";
                    break;
                case Language.Tw:
                    langstring = "tw";
                    break;
                case Language.Unknown:
                default:
                    break;
            }
            return langstring;
        }
    }
}
