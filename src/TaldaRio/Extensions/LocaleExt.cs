using System.Globalization;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Numbers and currency names as the game's current language writes them (Locales).
    /// </summary>
    public static class LocaleExt
    {
        private static CultureInfo Culture
        {
            get { return Locales.Instance.CI ?? CultureInfo.CurrentCulture; }
        }

        public static string ToStringLocale(this long value, int decimals = 0)
        {
            return value.ToString("N" + decimals, Culture);
        }

        public static string ToStringLocale(this int value, int decimals = 0)
        {
            return value.ToString("N" + decimals, Culture);
        }

        public static string ToStringLocale(this double value, int decimals = 0)
        {
            return value.ToString("N" + decimals, Culture);
        }

        public static string ToStringLocale(this float value, int decimals = 0)
        {
            return value.ToString("N" + decimals, Culture);
        }

        /// <summary>
        /// Localized currency name ("Generic.Currency.Coins"); the singular form has its own key.
        /// </summary>
        public static string ToStringLocale(this CurrencyType currency, bool singular)
        {
            return Locales.Instance.Get("Generic.Currency." + currency + (singular ? ".Singular" : ""));
        }
    }
}
