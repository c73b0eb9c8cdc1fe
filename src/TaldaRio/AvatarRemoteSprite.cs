/*
 * Loads user avatars as remote sprites from the avatar API and makes them clickable. A caller
 * passes an id and a size type to SetAvatarSprite. That builds a URL with the width and height for
 * that type and downloads through the base RemoteSprite while a profiler stat times it. It then
 * sets up the attached Button to open that user's profile. The plain SetSprite entry point is
 * closed off, so the avatar path is the only way to load one.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Profiling;
using TaldaRio.Settings;
using UnityEngine;

namespace TaldaRio
{
    [RequireComponent(typeof(Button))]
    public class AvatarRemoteSprite : RemoteSprite
    {
        public enum AvatarType
        {
            SmallAvatar,
            MediumAvatar,
            BigAvatar
        }

        [Header("AvatarRemoteSprite")]
        public AvatarType Type;

        public bool Touchable = true;

        protected Button button;

        protected override void OnReset()
        {
            base.OnReset();
            // Avatars default to low texture priority, cached in memory for the application's
            // lifetime.
            DownloadPriority = DownloadController.FileType.textureLow;
            CacheType = DownloadController.CacheType.ApplicationLifeTimeMem;
            Spinner = ProjectSettings.SpinnerType.Default;
        }

        public override void SetSprite(string remoteResource, Action<bool> onFinished = null)
        {
            throw new Exception("AvatarRemoteSprite sprites can not be used using SetSprite. Please use SetAvatarSprite instead!");
        }

        public void SetAvatarSprite(long talsavikId, AvatarType type = AvatarType.MediumAvatar, Action<bool> onFinished = null)
        {
            // Ids of zero or below report failure at once and start no download.
            if (talsavikId <= 0)
            {
                onFinished.SafeInvoke(false);
                return;
            }

            ConditionalHideOriginal();
            ScriptProfiler.Start<AvatarDownloadStat>();
            base.SetSprite(GenerateResourceURL(talsavikId, type), success =>
            {
                var resource = Resource;
                ScriptProfiler.Stop<AvatarDownloadStat>(null, resource);
                onFinished.SafeInvoke(success);
            });
            // Runs right after the download starts, without waiting for it to finish.
            UpdateButton(talsavikId);
        }

        protected void AddButton()
        {
            if (button == null)
            {
                button = this.GetOrAddComponent<Button>();
                button.UseMaxBounds = true;
                button.ContainsEvenIfNotVisible = true;
            }
        }

        protected virtual void UpdateButton(long talsavikId)
        {
            AddButton();

            if (Touchable)
            {
                button.Enable();
                // This assigns OnTouched rather than adding to it, so handlers added earlier by
                // AddExtraAction are dropped. Add extra actions after each SetAvatarSprite call.
                button.OnTouched = t => gameClient.RequestUserProfile(talsavikId);
            }
            else
            {
                button.Disable();
            }
        }

        /// <summary>
        /// Adds a handler alongside the existing ones, creating the button if needed; a null action
        /// adds nothing.
        /// </summary>
        public virtual void AddExtraAction(Action extraAction = null)
        {
            AddButton();
            if (extraAction != null)
                button.OnTouched += touched =>
                {
                    extraAction();
                };
        }

        public static string GenerateResourceURL(long talsavikId, AvatarType type)
        {
            Vector2 size = GetAvatarSize(type);
            // For id 42 and SmallAvatar this gives "<AvatarApiUrl>/user/42/" with width=64 and
            // height=64 as query values.
            string url = "{0}/user/{1}/".Fmt(DefaultGameServerSettings.Configuration.AvatarApiUrl, talsavikId);
            var queryStrings = new Dictionary<string, object>();
            queryStrings.Add("width", size.x.ToString());
            queryStrings.Add("height", size.y.ToString());
            
            return url.BuildURL(queryStrings, false);
        }

        public static Vector2 GetAvatarSize(AvatarType type)
        {
            switch (type)
            {
                case AvatarType.SmallAvatar:
                    return new Vector2(64, 64);
                case AvatarType.BigAvatar:
                    return new Vector2(300, 300);
                // MediumAvatar and any other value fall back to 180 by 180.
                default:
                    return new Vector2(180, 180);
            }
        }

        public void ReAllocateSprite(Vector2 position, Vector2 scale)
        {
            // Moves the child renderer, not this object. The Vector2 arguments become Vector3 with
            // z set to 0.
            RemoteRenderer.transform.localPosition = position;
            RemoteRenderer.transform.localScale = scale;
        }

    }
}
