/*
 * Loads game icons from the CDN as remote sprites. Callers use a Load overload with a numeric game
 * id or a game name, plus an optional sprite type. Numeric ids become localized game-name keys.
 * The name and type then become a CDN icon URL that the base RemoteSprite downloads, cached by
 * version. The plain SetSprite entry point throws, so Load is the only way in.
 */
using System;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using UnityEngine;

namespace TaldaRio.UI
{
    public class GameRemoteSprite : RemoteSprite
    {
        [Header("Game Sprite")] public SpriteType Type;

        protected override void OnReset()
        {
            base.OnReset();
            // Version caching keeps the icon until the cached version changes.
            CacheType = DownloadController.CacheType.Version;
            Spinner = ProjectSettings.SpinnerType.Default;
        }

        public override void SetSprite(string remoteResource, Action<bool> onFinished = null)
        {
            throw new Exception("GameRemoteSprite sprites can not be used using SetSprite. Please use Load method instead!");
        }

        protected virtual void SetGameSprite(string gameName, SpriteType type, Action<bool> onFinished = null)
        {
            ConditionalHideOriginal();
            base.SetSprite(GenerateResourceName(gameName, type), onFinished);
        }

        private string GenerateResourceName(string gameName, SpriteType type)
        {
            // The enum name itself is passed as text, for example "LargeIcon".
            return ProjectSettings.GetCDNIconUrl(gameName, type.ToString());
        }

        public void Load(int id, Action<bool> onFinished = null)
        {
            // The id is turned into a localized game-name key, which then stands in for the game
            // name.
            Load(Locales.LocalizedGameNameKey(id), onFinished);
        }

        public virtual void Load(string gameName, Action<bool> onFinished = null)
        {
            // Uses the Type field set on the component.
            SetGameSprite(gameName, Type, onFinished);
        }

        public void Load(int id, SpriteType type, Action<bool> onFinished = null)
        {
            Load(Locales.LocalizedGameNameKey(id), type, onFinished);
        }

        public virtual void Load(string gameName, SpriteType type, Action<bool> onFinished = null)
        {
            SetGameSprite(gameName, type, onFinished);
        }

        public enum SpriteType
        {
            SmallIcon,
            LargeIcon,
            MoreGames
        }
    }
}
