namespace TaldaRio
{
    /// <summary>
    /// Named HTML character entities ("amp", "eacute", ...).
    /// </summary>
    public static class HtmlEntities
    {
        /// <summary>
        /// The character an entity name stands for, or 0 for an unknown name.
        /// </summary>
        public static char Lookup(string entity)
        {
            string encoded = "&" + entity + ";";
            string decoded = System.Net.WebUtility.HtmlDecode(encoded);
            return decoded != encoded && decoded.Length == 1 ? decoded[0] : (char)0;
        }
    }
}
