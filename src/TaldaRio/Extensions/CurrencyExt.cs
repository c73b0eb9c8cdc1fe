namespace TaldaRio.Extensions
{
    public static class CurrencyExt
    {
        /// <summary>
        /// Localized currency name ("Generic.Currency.Coins"); the singular form has its own key.
        /// </summary>
        public static string ToStringLocale(this CurrencyType currency, bool singular)
        {
            return Locales.Instance.Get("Generic.Currency." + currency + (singular ? ".Singular" : ""));
        }
    }
}
