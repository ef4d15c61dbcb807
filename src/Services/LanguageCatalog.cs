/*
 * Language facts for the upgrade: LANGID numbers become language tags, the tags that Microsoft
 * publishes Windows 11 ISOs in get their ISO names, and Resolve picks the one answer for the
 * original language of this install from the values SystemScanner read. Recommend turns that answer
 * into the ISO choice the status card offers. Tags are compared ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VELNENEX.WinWizard.Models;

namespace VELNENEX.WinWizard.Services
{
    public static class LanguageCatalog
    {
        /// <summary>
        /// The languages of Microsoft's Windows 11 download page, under the names the page lists.
        /// </summary>
        private static readonly Dictionary<string, string> IsoNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["ar-SA"] = "Arabic", ["pt-BR"] = "Brazilian Portuguese", ["bg-BG"] = "Bulgarian",
            ["zh-CN"] = "Chinese Simplified", ["zh-TW"] = "Chinese Traditional", ["hr-HR"] = "Croatian",
            ["cs-CZ"] = "Czech", ["da-DK"] = "Danish", ["nl-NL"] = "Dutch",
            ["en-US"] = "English (United States)", ["en-GB"] = "English International", ["et-EE"] = "Estonian",
            ["fi-FI"] = "Finnish", ["fr-FR"] = "French", ["fr-CA"] = "French Canadian",
            ["de-DE"] = "German", ["el-GR"] = "Greek", ["he-IL"] = "Hebrew",
            ["hu-HU"] = "Hungarian", ["it-IT"] = "Italian", ["ja-JP"] = "Japanese",
            ["ko-KR"] = "Korean", ["lv-LV"] = "Latvian", ["lt-LT"] = "Lithuanian",
            ["nb-NO"] = "Norwegian", ["pl-PL"] = "Polish", ["pt-PT"] = "Portuguese",
            ["ro-RO"] = "Romanian", ["ru-RU"] = "Russian", ["sr-Latn-RS"] = "Serbian Latin",
            ["sk-SK"] = "Slovak", ["sl-SI"] = "Slovenian", ["es-ES"] = "Spanish",
            ["es-MX"] = "Spanish (Mexico)", ["sv-SE"] = "Swedish", ["th-TH"] = "Thai",
            ["tr-TR"] = "Turkish", ["uk-UA"] = "Ukrainian",
        };

        /// <summary>
        /// 1033 gives "en-US" and 1037 gives "he-IL". An id that names no culture throws, and the
        /// neutral culture gives null.
        /// </summary>
        public static string FromLangId(int langId)
        {
            string name = CultureInfo.GetCultureInfo(langId).Name;
            return string.IsNullOrEmpty(name) ? null : name;
        }

        /// <summary>
        /// DISM is the check the program tells people to trust, so it wins; the registry's
        /// InstallLanguage comes next and the system UI language from the API last. A source that
        /// disagrees with the chosen one, or a display language other than it, is named in
        /// Warning. With no source at all Detected stays null.
        /// </summary>
        public static void Resolve(LanguageInfo lang)
        {
            var sources = new[]
            {
                (Tag: lang.DismLanguage, Name: "DISM (default system UI language)"),
                (Tag: lang.RegistryInstallLanguage, Name: "Registry (InstallLanguage)"),
                (Tag: lang.ApiLanguage, Name: "Windows API (system UI language)"),
            }.Where(s => !string.IsNullOrEmpty(s.Tag)).ToList();
            if (sources.Count == 0) return;

            lang.Detected = sources[0].Tag;
            lang.Source = sources[0].Name;
            var other = sources.Skip(1).FirstOrDefault(s => !Same(s.Tag, lang.Detected));
            if (other.Tag != null)
                lang.Warning = $"{other.Name} reports {other.Tag} - confirm the original language with 'DISM /Online /Get-Intl'.";
            else if (!string.IsNullOrEmpty(lang.CurrentUserUiLanguage) && !Same(lang.CurrentUserUiLanguage, lang.Detected))
                lang.Warning = $"The display language is {lang.CurrentUserUiLanguage}, but Windows was installed in {lang.Detected} - the ISO must match {lang.Detected}.";
        }

        /// <summary>The ISO language name for a tag, or null for a tag the download page does not offer (and for null).</summary>
        public static string IsoName(string tag) =>
            tag != null && IsoNames.TryGetValue(tag, out var name) ? name : null;

        /// <summary>English and Hebrew have direct links; any other known tag is Other and null is None.</summary>
        public static IsoChoice Recommend(string detected) =>
            detected == null ? IsoChoice.None
            : Same(detected, "en-US") ? IsoChoice.English
            : Same(detected, "he-IL") ? IsoChoice.Hebrew
            : IsoChoice.Other;

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
