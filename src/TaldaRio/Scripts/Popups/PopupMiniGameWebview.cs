/*
 * Runs an HTML5 minigame from the CDN inside the inherited webview and builds its URL from
 * session, game, audio, cache and locale values. Init picks the page by type: MiniLocoSlot loads
 * the loco-slots page and the other types load the general minigames page. Messages from the page
 * can switch fullscreen margins, report missing currency or close the popup, and the Android back
 * key is passed to the current scene. UpdateVisibility ties visibility to the static minigame
 * mutex.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Jobs;
using TaldaRio.Settings;

namespace TaldaRio.Scripts.Popups
{
    public class PopupMiniGameWebview : PopupWebview
    {
        public enum MinigameType
        {
            MiniGamePopup,
            MiniGameLobby,
            MiniLocoSlot
        }

        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.WebView;
        private const string MiniGameUrl = "html5/minigames/index.html";
        private const string MiniLocoSlotUrl = "html5/minilocoslots/index.html";

        public void Init(MinigameType type, string minigameUid, Transform box = null, OnPopupDelegate onClosed = null)
        {
            // Only MiniGamePopup passes true for the three ConfigurePopupSettings flags; lobby and
            // loco-slot embeds pass false.
            bool enabled = (type == MinigameType.MiniGamePopup);
            boundsBox = box;
            ConfigurePopupSettings(enabled, enabled, enabled, onClosed);
            ConfigureWidgetWebview(box);

            widgetWebview.OnMessageReceived += HandleMessageReceived;
            widgetWebview.OnKeyReceived += HandleKeyReceived;
            var gameUrl = (type != MinigameType.MiniLocoSlot) ? MiniGameUrl : MiniLocoSlotUrl;
            widgetWebview.LoadUrl(BuildUrl(gameUrl, false, minigameUid));
            this.SetVisible(true);
            widgetWebview.Visible = true;
        }

        /// <summary>
        /// The popup is left out of the popup count and reports that it does not affect the
        /// minigame.
        /// </summary>
        public override bool ShouldAddToPopupCount()
        {
            return false;
        }

        public override bool AffectsMiniGame() { return false; }

        private void HandleMessageReceived(string message, Dictionary<string, string> parameters)
        {
            PSLog.L(LOG_CATEGORY).Invoke(PSLog.Format("Handling message from PopupMiniGameWebview: {0}", message));
            
            // Only messages named "minigame" are handled; the "type" parameter chooses the action,
            // and unmatched types do nothing.
            if (message != "minigame")
            {
                return;
            }

            switch (parameters["type"])
            {
                case "fullscreen":
                    // Fullscreen is on only when value is exactly "true"; the margins are fitted
                    // to the bounds box passed to Init.
                    ProcessFullscreenMessage(parameters["value"] == "true");
                    break;

                case "noCurrency":
                    ProcessNoCurrency(parameters["value"] == "coins");
                    break;

                case "close":
                    Close();
                    break;
                    
            }
        }

        private void ProcessFullscreenMessage(bool value)
        {
            widgetWebview.UpdateMargins(value, boundsBox);
        }

        /// <summary>
        /// Both branches show the same localized warning and differ only in the second argument, 2
        /// for coins and 15 otherwise; the webview closes afterwards.
        /// </summary>
        private void ProcessNoCurrency(bool coins)
        {
            if (coins)
            {
                this.OpenPopup<PopupSystem>((p) => p.Init(Locales.Instance.Get("PopupSystem.ErrorMessage.2"), 2, null, false, null, true, null, false, true, PopupSystem.AdviceType.Warning));
            }
            else
            {
                this.OpenPopup<PopupSystem>((p) => p.Init(Locales.Instance.Get("PopupSystem.ErrorMessage.2"), 15, null, false, null, true, null, false, true, PopupSystem.AdviceType.Warning));
            }
            

            Close();
        }

        void HandleKeyReceived(int keyCode)
        {
            switch (keyCode)
            {
                case AndroidKeyCodes.KEYCODE_BACK:
                    // The back key goes to the current scene when there is one.
                    GameController.GetCurrentScene().Map((currentScene) =>
                    {
                        currentScene.OnBackButtonPressed();
                    });
                    break;
            }
        }
        
        public void UpdateVisibility()
        {
            // The popup is visible only while the minigame mutex exists and is open; the popup and
            // the webview are changed only when that value differs from the current one.
            var condition = SceneMutexes.MiniGameMutexStatic;
            var newVisibility = (condition != null && condition.IsOpen);
            
            if (widgetWebview.Visible != newVisibility)
            {
                this.SetVisible(newVisibility);
                widgetWebview.Visible = newVisibility;
            }
        }

        /// <summary>
        /// Joins the CDN base with the page path and then appends query parameters. Booleans become
        /// lower-case strings, context is "true" only in Production, and Init always passes false
        /// for animationState.
        /// </summary>
        private string BuildUrl(string baseMinigameUrl, bool animationState, string minigameUid)
        {
            string url = string.Format("{0}/{1}", UriUtils.GetCDNUrl(), baseMinigameUrl);
            string talsavikToken = GameClient.Instance.TalsavikToken;
            string idVideoGame = GameClient.Instance.IdVideoGame.ToString();
            string gameName = ProjectSettings.GetGameName();
            string environment = ProjectSettings.GetPlatformLabel();
            string sound = AudioManager.Instance.IsSfxEnabled().ToString().ToLower();
            string cacheVersion = DownloadController.CacheVersion.ToString();
            string serverCacheVersion = GameController.Instance.DownloadController.CacheServerVersion.ToString();
            string gameVersion = GameClient.Instance.GameVersion.ToString();
            string localeCode = Locales.Instance.LocaleCode;
            string animations = animationState.ToString().ToLower();
            string context = (ProjectSettings.GetEnvironment() == GameController.EnvironmentType.Production).ToString().ToLower();
            string loadGames = minigameUid;
            string cdnPath = UriUtils.GetCDNUrl();
            string webPath = ProjectSettings.GetGameHost();
            
            Dictionary<string,object> parameters = new Dictionary<string, object>
            {
                {"talsavikToken", talsavikToken},
                {"idVideoGame", idVideoGame},
                {"gameName", gameName},
                {"environment", environment},
                {"sound", sound},
                {"version", cacheVersion},
                {"serverVersion", serverCacheVersion},
                {"gameVersion", gameVersion},
                {"locale", localeCode},
                {"animations", animations},
                {"context", context},
                {"loadGames", loadGames},
                {"cdnPath", cdnPath},
                {"webPath", webPath}
            };

            return url.BuildURL(parameters);
        }
        
        /// <summary>
        /// Both overrides are empty, so these hooks leave this popup's visibility untouched; only
        /// Init and UpdateVisibility set it.
        /// </summary>
        protected override void OnPopupNewVisibilityChanged(Popup popup, bool visible)
        {
        }
        public override void ChangeVisibility(bool newVisibility)
        {
        }
    }
}
