namespace TaldaRio.Model.Store
{
    /// <summary>
    /// Object with the CurrencyPack Filter information.
    /// </summary>
    public class CurrencyPackFilterGr : SFSObjectWrapper<CurrencyPackFilterGr>
    {
        /// <summary>
        /// Resource path for the pack's filter graphic.
        /// </summary>
        public string Path => GetString("path");

        public CurrencyPackFilterGr(object obj) : base(obj) { }
    }
}
