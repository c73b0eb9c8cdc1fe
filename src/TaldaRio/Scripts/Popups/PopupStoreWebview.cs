/*
 * Shows the item store inside a webview. Init configures the popup and webview, subscribes to
 * webview messages, loads a URL built from session, settings and audio state, and makes both
 * visible. BuildUrl joins the CDN path with the store path and appends the session values as query
 * parameters. Only messages named "store" are acted on; their "type" parameter either reconnects
 * the game client or closes the popup.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Settings;

namespace TaldaRio.Scripts.Popups
{
    public class PopupStoreWebview : PopupWebview
    {
        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.WebView;

        public void Init(OnPopupDelegate onClosed = null, bool openInventory = false)
        {
            ConfigurePopupSettings(false, false, true, onClosed);
            ConfigureWidgetWebview();
            // Subscribed with +=, so each Init call adds another handler.
            widgetWebview.OnMessageReceived += HandleMessageReceived;
            widgetWebview.LoadUrl(BuildUrl(openInventory));
            this.SetVisible();
            widgetWebview.Visible = true;
        }

        private void HandleMessageReceived(string message, Dictionary<string, string> parameters)
        {
            PSLog.L(CommonLogCategories.WebView)(PSLog.Format("Handling message from PopupStoreWebview: {0}", message));

            // Other message names are logged above and otherwise ignored.
            if (message != "store")
            {
                return;
            }

            // A store message must carry a "type" entry, or the indexer throws
            // KeyNotFoundException. Unknown types do nothing.
            switch (parameters["type"])
            {
                case "reconnect":
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Reconnect();
                    break;
                case "close":
                    Close();
                    break;
            }
        }

        private string BuildUrl(bool openInventory)
        {
            string store = DefaultGameServerSettings.Configuration.ItemStoreServerUrl;
            string talsavikToken = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.TalsavikToken;
            string idVideoGame = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdVideoGame.ToString();
            string gameName = ProjectSettings.GetGameName();
            string env = ProjectSettings.GetPlatformLabel();
            // Boolean ToString gives "True" or "False"; ToLower turns that into "true" or "false",
            // as for openInventory below.
            string sound = PersistentSingleton<AudioManager, ReuseGameObject>.Instance.IsSfxEnabled().ToString().ToLower();
            string version = DownloadController.CacheVersion.ToString();
            string serverVersion = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.DownloadController.CacheServerVersion.ToString();
            string gameVersion = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersion.ToString();
            string locale = Locales.Instance.LocaleCode;
            string cdnPath = UriUtils.GetCDNUrl();
            string webPath = ProjectSettings.GetGameHost();

            var parameters = new Dictionary<string, object>()
            {
                { "talsavikToken", talsavikToken },
                { "idVideoGame", idVideoGame },
                { "gameName", gameName },
                { "environment", env },
                { "sound", sound },
                { "version", version },
                { "serverVersion", serverVersion },
                { "gameVersion", gameVersion },
                { "locale", locale },
                { "cdnPath", cdnPath },
                { "webPath", webPath },
                { "openInventory", "{0}".Fmt(openInventory).ToLower() }
            };

            // With cdnPath C and store path S, the endpoint is "C/S".
            string endPoint = "{0}/{1}".Fmt(cdnPath, store);

            return endPoint.BuildURL(parameters);
        }
    }
}
