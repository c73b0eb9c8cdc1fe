/*
 * Maps between Unity system languages, two-letter locale codes, underscore culture names and
 * CultureInfo objects, and lists the codes supported per feature. Most lookups first validate the
 * input through the project's localization settings and then check the result against these
 * tables. When the result is absent, they fall back to the settings' fallback code or culture
 * name. Culture names use underscores and become hyphenated only when a CultureInfo is built.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace TaldaRio
{
    public static class LocaleCodes
    {
        /// <summary>
        /// Supported language codes overall; the narrower lists restrict chat, notifications and
        /// images to subsets.
        /// </summary>
        public static readonly string[] Locales                 = new string [] {"es", "de", "en", "fr", "nl", "pl", "pt", "it"};
        public static readonly string[] LocalesChat             = new string [] {"es", "de", "en", "fr", "pt", "it"};
        public static readonly string[] LocalesNotifications    = new string [] {"es", "en", "it"};
        public static readonly string[] LocalesImages           = new string [] {"es", "de", "en", "fr", "pt", "it"};

        /// <summary>
        /// Each culture points to the next one to try, ending at en_GB with null. For example,
        /// es_VE goes to es_MX, then es_ES, then en_GB.
        /// </summary>
        public static readonly Dictionary<string,string> LocaleCulturesFallbacks = new Dictionary<string, string>()
        {
            {"en_GB", null},
            {"en_US", "en_GB"},
            {"en_AU", "en_GB"},
            {"en_CA", "en_GB"},
            {"es_ES", "en_GB"},
            {"es_MX", "es_ES"},
            {"es_VE", "es_MX"},
            {"es_AR", "es_MX"},
            {"es_CO", "es_MX"},
            {"es_PE", "es_MX"},
            {"es_CL", "es_MX"},
            {"es_GT", "es_MX"},
            {"es_EC", "es_MX"},
            {"es_UY", "es_MX"},
            {"es_PY", "es_MX"},
            {"de_DE", "en_GB"},
            {"fr_FR", "en_GB"},
            {"nl_NL", "en_GB"},
            {"nl_BE", "nl_NL"},
            {"pl_PL", "en_GB"},
            {"pt_BR", "en_GB"},
            {"pt_PT", "pt_BR"},
            {"it_IT", "en_GB"}
        };
        public static readonly string[] LocaleCultures  = new string [] {
            "en_GB", "en_US" , "en_AU" , "en_CA" , "es_ES", "es_MX", "es_VE",
            "es_AR" , "es_CO", "es_PE", "es_CL", "es_GT", "es_EC", "es_UY", "es_PY",
            "de_DE", "fr_FR", "nl_NL", "nl_BE", "pl_PL", "pt_BR", "pt_PT", "it_IT"};
            /// <summary>
            /// Same set as the values of LanguageCultureNameByLanguageCode: one base culture per
            /// supported language.
            /// </summary>
            public static readonly string[] BaseCultures  = new string [] { "en_GB", "es_ES", "de_DE", "fr_FR", "nl_NL", "pl_PL", "pt_BR", "it_IT" };

        /// <summary>
        /// Catalan and Basque map to Spanish, and Unknown maps to English. Unlisted languages get
        /// the fallback code in LocaleCode(SystemLanguage).
        /// </summary>
        public static readonly Dictionary<UnityEngine.SystemLanguage,string> LocaleCodeByLanguageName = new Dictionary<UnityEngine.SystemLanguage,string>()
        {
            { UnityEngine.SystemLanguage.German, "de" },
            { UnityEngine.SystemLanguage.English, "en" },
            { UnityEngine.SystemLanguage.Catalan, "es" },
            { UnityEngine.SystemLanguage.Basque, "es" },
            { UnityEngine.SystemLanguage.Spanish, "es" },
            { UnityEngine.SystemLanguage.French, "fr" },
            { UnityEngine.SystemLanguage.Dutch, "nl" },
            { UnityEngine.SystemLanguage.Polish, "pl" },
            { UnityEngine.SystemLanguage.Portuguese, "pt" },
            { UnityEngine.SystemLanguage.Italian, "it" },
            { UnityEngine.SystemLanguage.Unknown, "en" }
        };

        /// <summary>
        /// Base culture per language code; Portuguese resolves to pt_BR, not pt_PT.
        /// </summary>
        static readonly Dictionary<string,string> LanguageCultureNameByLanguageCode = new Dictionary<string,string>()
        {
            { "es", "es_ES" },
            { "de", "de_DE" },
            { "en", "en_GB" },
            { "fr", "fr_FR" },
            { "nl", "nl_NL" },
            { "pl", "pl_PL" },
            { "pt", "pt_BR" },
            { "it", "it_IT" }
        };

        public static string ValidateLocaleCode(string localeCode)
        {
            return BaseSettings<ProjectSettings>.GetInstance().GameSettings.LocalizationSettings.ValidateLocaleCode(localeCode);
        }
        public static string ValidateCulture(string culture)
        {
            return BaseSettings<ProjectSettings>.GetInstance().GameSettings.LocalizationSettings.ValidateCulture(culture);
        }

        /// <summary>
        /// Checks the raw code without validation. For example, "nl" or "pl" is not in
        /// LocalesImages and yields the fallback locale code.
        /// </summary>
        public static string ValidateLocaleImage (string localeCode)
        {
            if(!LocalesImages.Contains(localeCode))
            {
                return GetFallbackLocaleCode();
            }

            return localeCode;
        }

        public static string GetFallbackLocaleCode()
        {
            return BaseSettings<ProjectSettings>.GetInstance().GameSettings.LocalizationSettings.FallbackLocaleCode;
        }

        public static string GetFallbackLangCultureName()
        {
            return BaseSettings<ProjectSettings>.GetInstance().GameSettings.LocalizationSettings.FallbackLangCultureName;
        }

        /// <summary>
        /// The fallback code replaces unlisted languages, and the result is still passed through
        /// ValidateLocaleCode.
        /// </summary>
        public static string LocaleCode(UnityEngine.SystemLanguage language)
        {
            return ValidateLocaleCode(!LocaleCodeByLanguageName.ContainsKey(language) ? GetFallbackLocaleCode() : LocaleCodeByLanguageName[language]);
        }

        /// <summary>
        /// For example, a validated "pl" is not in LocalesChat, so chat uses the fallback code.
        /// </summary>
        public static string LocaleCodeChat(string localeCode)
        {
            string validLocale = ValidateLocaleCode(localeCode);
            return Array.IndexOf (LocalesChat, validLocale) == -1 ? GetFallbackLocaleCode() : validLocale;
        }

        /// <summary>
        /// Keeps the text before the first underscore of the validated culture, e.g. "es_MX" gives
        /// "es", and then requires that code to be in Locales.
        /// </summary>
        public static string LocaleCode(string cultureName)
        {
            string validCulture = ValidateCulture(cultureName);
            string localeCode = validCulture.Split('_')[0];

            return Array.IndexOf(Locales, localeCode) == -1 ? GetFallbackLocaleCode() : localeCode;
        }

        /// <summary>
        /// For example, French maps to "fr" and then to "fr_FR".
        /// </summary>
        public static string LanguageCultureName(UnityEngine.SystemLanguage language)
        {
            string localeCode = LocaleCode(language);
            return !LanguageCultureNameByLanguageCode.ContainsKey(localeCode) ? LanguageCultureName(LocaleCode(language)) : LanguageCultureNameByLanguageCode[localeCode];
        }

        /// <summary>
        /// For example, "pt" gives "pt_BR", and an unlisted validated code gives the fallback
        /// culture name.
        /// </summary>
        public static string LanguageCultureName(string localeCode)
        {
            string validLocale = ValidateLocaleCode(localeCode);
            return !LanguageCultureNameByLanguageCode.ContainsKey(validLocale) ? GetFallbackLangCultureName() : LanguageCultureNameByLanguageCode[validLocale];
        }

        public static string DevliceLocaleName(UnityEngine.SystemLanguage language)
        {
            return LanguageCultureName(language);
        }

        /// <summary>
        /// A validated culture listed in LocaleCultures is returned unchanged. Otherwise the
        /// original input is reduced to a language code by LocaleCode and mapped to that language's
        /// base culture.
        /// </summary>
        public static string ValidateCultureName(string cultureName)
        {
            string validCulture = ValidateCulture(cultureName);
            return Array.IndexOf(LocaleCultures, validCulture) == -1 ? LanguageCultureName(LocaleCode(cultureName)) : validCulture;
        }

        public static CultureInfo LanguageCultureInfo(UnityEngine.SystemLanguage language)
        {
            return LanguageCultureInfo(LanguageCultureName(language));
        }

        /// <summary>
        /// Converts the underscore form to the hyphenated form that CultureInfo expects, e.g.
        /// "pt_BR" to "pt-BR". CultureInfo throws for names it does not recognize.
        /// </summary>
        public static CultureInfo LanguageCultureInfo(string languageCultureName)
        {
            return new CultureInfo(languageCultureName.Replace("_", "-"));
        }
    }
}
