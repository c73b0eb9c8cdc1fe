/*
 * Serializable description of one menu tile cell: its name, size in columns and rows, look, link
 * and notification options, and rules for where it may appear. IsValid combines four checks
 * (platform, current scene, guest status and admin rights). These checks read the live
 * GameController, GameClient and TalsavikConnection state, so the result can change between calls
 * as the player moves between scenes or logs in.
 */
#region namespaces

using System;
using TaldaRio.Extensions;
using UnityEngine;


#endregion


namespace TaldaRio.Settings
{
    [Serializable]
    public class MetroPropertiesCellHash : Hashable
    {
        #region Public Properties
        #region ElementName
        [HashableField("name", null, "Name")]
        [SerializeField]
        private string elementName;

        /// <summary>
        /// Returns the stored name lowercased with the invariant culture, so "Shop" and "SHOP" both
        /// read as "shop". A null name throws here.
        /// </summary>
        public string ElementName
        {
            get { return elementName.ToLowerInvariant(); }
        }
        #endregion
        #region Platform
        /// <summary>
        /// Platform and Scene both start as "all", which passes their checks everywhere.
        /// </summary>
        [HashableField("platform", "all", "Platform")]
        [SerializeField]
        private string platform = "all";

        public string Platform
        {
            get { return platform; }
        }
        #endregion
        #region Scene
        [HashableField("scene", "all", "Scene")]
        [SerializeField]
        private string scene = "all";

        public string Scene
        {
            get { return scene; }
        }
        #endregion
        #region Admin
        [HashableField("admin", false, "Admin")]
        [SerializeField]
        private bool admin = false;

        public bool Admin
        {
            get { return admin; }
        }
        #endregion
        #region Guest
        /// <summary>
        /// Guest starts as None, which means no guest rule applies and IsGuestValid returns true.
        /// </summary>
        [HashableField("guest", GuestOption.None, "Guest")]
        [SerializeField]
        private GuestOption guest = GuestOption.None;

        public GuestOption Guest
        {
            get { return guest; }
        }
        #endregion
        #region ColumnSize
        /// <summary>
        /// ColumnSize and RowSize both start at 1.
        /// </summary>
        [HashableField("column_size", 1, "ColumnSize")]
        [SerializeField]
        private int columnSize = 1;

        public int ColumnSize
        {
            get { return columnSize; }
        }
        #endregion
        #region RowSize
        [HashableField("row_size", 1, "RowSize")]
        [SerializeField]
        private int rowSize = 1;

        public int RowSize
        {
            get { return rowSize; }
        }
        #endregion
        #region Title
        [HashableField("title", null, "Title")]
        [SerializeField]
        private string title;

        public string Title
        {
            get { return title; }
        }
        #endregion
        #region Type
        [HashableField("type", null, "Type")]
        [SerializeField]
        private string type;

        public string Type
        {
            get { return type; }
        }
        #endregion
        #region DefaultValue
        [HashableField("default_value", null, "DefaultValue")]
        [SerializeField]
        private string defaultValue;

        public string DefaultValue
        {
            get { return defaultValue; }
        }
        #endregion
        #region RemoteResource
        [HashableField("remote_resource", null, "RemoteResource")]
        [SerializeField]
        private string remoteResource;

        public string RemoteResource
        {
            get { return remoteResource; }
        }
        #endregion
        #region HasNotifications
        [HashableField("has_notifications", false, "HasNotifications")]
        [SerializeField]
        private bool hasNotifications = false;

        public bool HasNotifications
        {
            get { return hasNotifications; }
        }
        #endregion
        #region NotificationType
        [HashableField("notification_type", null, "NotificationType")]
        [SerializeField]
        private string notificationType;

        public string NotificationType
        {
            get { return notificationType; }
        }
        #endregion
        #region ExternalImage
        [HashableField("external_image", null, "ExternalImage")]
        [SerializeField]
        private string externalImage;

        public string ExternalImage
        {
            get { return externalImage; }
        }
        #endregion
        #region Background
        [HashableField("background", "blue", "Background")]
        [SerializeField]
        private string background = "blue";

        public string Background
        {
            get { return background; }
        }
        #endregion
        #region HasSpriteBand
        [HashableField("has_sprite_band", false, "HasSpriteBand")]
        [SerializeField]
        private bool hasSpriteBand = false;

        public bool HasSpriteBand
        {
            get { return hasSpriteBand; }
        }
        #endregion
        #region Link
        [HashableField("link", null, "Link")]
        [SerializeField]
        private string link;

        public string Link
        {
            get { return link; }
        }
        #endregion
        #region Enabled
        /// <summary>
        /// Enabled starts true, and IsValid does not read it, so a caller that needs both must
        /// check Enabled separately.
        /// </summary>
        [HashableField("enabled", true, "Enabled")]
        [SerializeField]
        private bool enabled = true;

        public bool Enabled
        {
            get { return enabled; }
        }
        #endregion
        #region DecisionPoint
        [HashableField("decision_point", "NONE", "DecisionPoint")]
        [SerializeField]
        private string decisionPoint = "NONE";

        public string DecisionPoint
        {
            get { return decisionPoint; }
        }
        #endregion
        #endregion
        #region Validation
        /// <summary>
        /// The checks short-circuit from left to right: a platform failure skips the scene lookup
        /// and all GameClient calls.
        /// </summary>
        public bool IsValid()
        {
            return IsPlatformValid() && IsValidScene() && IsGuestValid() && IsAdminValid();
        }

        /// <summary>
        /// Only "all" or "mobile" pass, compared ignoring case; any other platform, such as
        /// "desktop", fails.
        /// </summary>
        public bool IsPlatformValid()
        {
            return Platform.EqualsIgnoreCase("all") || Platform.EqualsIgnoreCase("mobile");
        }

        /// <summary>
        /// "all" passes even when there is no current scene. Any other value needs a current scene
        /// that matches: "lobby" for a lobby scene or "game" for a game scene. For example, "game"
        /// while the player is in a lobby returns false.
        /// </summary>
        public bool IsValidScene()
        {
            Scene CurrentScene = GameController.GetCurrentScene();
            return Scene.EqualsIgnoreCase("all") || (CurrentScene != null && (CurrentScene.IsLobby && scene.EqualsIgnoreCase("lobby") || CurrentScene.IsGame && scene.EqualsIgnoreCase("game")));
        }

        /// <summary>
        /// Each guest option rejects only its own failing case. None, and every case that passes,
        /// falls through to true. For example, GuestOnly returns false for a player who is not a
        /// guest.
        /// </summary>
        public bool IsGuestValid()
        {
            if (Guest == GuestOption.GuestOnly && !GameClient.Instance.IsGuest())
            {
                return false;
            }
            if (Guest == GuestOption.NotForGuest && GameClient.Instance.IsGuest())
            {
                return false;
            }
            // Besides rejecting guests, this option rejects the player when the stored guest token
            // is not valid or the stored guest id equals the current user id.
            if (Guest == GuestOption.NotForGuestValidToken && (GameClient.Instance.IsGuest() || !StringUtils.IsValid(TalsavikConnection.CurrentGuestInfo.Token) || TalsavikConnection.CurrentGuestInfo.Id == GameClient.Instance.IdUser))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A cell without the admin flag always passes; a cell with it passes only when GameClient
        /// reports the player as an admin.
        /// </summary>
        public bool IsAdminValid()
        {
            return !admin || GameClient.Instance.IsPlayerAdmin();
        }

        /// <summary>
        /// Each value matches a branch in IsGuestValid: None sets no rule, GuestOnly needs a guest,
        /// NotForGuest needs a non-guest, and NotForGuestValidToken adds the guest-token checks on
        /// top of NotForGuest.
        /// </summary>
        public enum GuestOption
        {
            None,
            GuestOnly,
            NotForGuest,
            NotForGuestValidToken,
        }
        #endregion
    }
}
