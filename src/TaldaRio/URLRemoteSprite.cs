/*
 * RemoteSprite that, on reset, defaults to application-lifetime caching and the default spinner.
 * It accepts sprites only through LoadFromURL, because its SetSprite override always throws.
 */
using TaldaRio;
using System;

namespace TaldaRio
{
    public class URLRemoteSprite : RemoteSprite
    {
        protected override void OnReset()
        {
            base.OnReset();
            CacheType = DownloadController.CacheType.ApplicationLifeTime;
            Spinner = ProjectSettings.SpinnerType.Default;
        }

        public override void SetSprite(string remoteResource, Action<bool> onFinished = null)
        {
            throw new Exception("URLRemoteSprite sprites can not be used using SetSprite. Please use Load method instead!");
        }

        public void LoadFromURL(string url, Action<bool> onFinished = null)
        {
            // Calls the base SetSprite directly, bypassing the throwing override.
            base.SetSprite(url, onFinished);
        }
    }

}
