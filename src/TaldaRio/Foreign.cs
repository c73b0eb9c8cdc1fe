using PriroVio;

namespace TaldaRio
{
    /// <summary>
    /// Entry to the native (foreign) side of the game: its plugin layer.
    /// </summary>
    public static class Foreign
    {
        /// <summary>
        /// Brings up the native plugin controller, which starts the device plugin.
        /// </summary>
        public static void Init()
        {
            PersistentSingleton<PSPluginController, ShowInHierarchy>.GetInstance();
        }
    }
}
