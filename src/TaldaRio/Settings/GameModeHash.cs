/*
 * Serializable, read-only description of one game mode: its identity, locales, the scene names to
 * load, allowed player counts, a display colour and a few rule switches. Each value lives in a
 * private serialized field tagged with HashableField and has only a getter, so callers cannot
 * change an instance through its properties.
 */
#region namespaces

using System;
using TaldaRio.Extensions;
using UnityEngine;


#endregion


namespace TaldaRio.Settings
{
    [Serializable]
    public class GameModeHash : Hashable
    {
        #region Public Properties
        #region Id
        /// <summary>
        /// Id starts at -1, so an entry that never gets an id can be told apart from id 0.
        /// </summary>
        [HashableField("id", -1, "Id")]
        [SerializeField]
        private int id = -1;

        public int Id
        {
            get { return id; }
        }
        #endregion
        #region GameModeName
        [HashableField("name", null, "Name")]
        [SerializeField]
        private string gameModeName;

        public string GameModeName
        {
            get { return gameModeName; }
        }
        #endregion
        #region Enabled
        /// <summary>
        /// Enabled starts true, so a mode stays enabled unless its data sets it to false.
        /// </summary>
        [HashableField("enabled", true, "Enabled")]
        [SerializeField]
        private bool enabled = true;

        public bool Enabled
        {
            get { return enabled; }
        }
        #endregion
        #region Locales
        /// <summary>
        /// Locales and AllowedNumPlayers start null and their getters return the arrays by
        /// reference. Callers must handle null before iterating and must not edit the arrays.
        /// </summary>
        [HashableField("locales", null, "Locales")]
        [SerializeField]
        private string[] locales;

        public string[] Locales
        {
            get { return locales; }
        }
        #endregion
        #region GameSceneName
        [HashableField("game_scene_name", null, "GameSceneName")]
        [SerializeField]
        private string gameSceneName;

        public string GameSceneName
        {
            get { return gameSceneName; }
        }
        #endregion
        #region GameSceneNameTablet
        /// <summary>
        /// GameSceneName has tablet and 4x3 variants stored as separate strings. Each starts null,
        /// so a caller that picks a variant needs a fallback when it is missing.
        /// </summary>
        [HashableField("game_scene_name_tablet", null, "GameSceneNameTablet")]
        [SerializeField]
        private string gameSceneNameTablet;

        public string GameSceneNameTablet
        {
            get { return gameSceneNameTablet; }
        }
        #endregion
        #region GameSceneName4x3
        [HashableField("game_scene_name_4x3", null, "GameSceneName4x3")]
        [SerializeField]
        private string gameSceneName4x3;

        public string GameSceneName4x3
        {
            get { return gameSceneName4x3; }
        }
        #endregion
        #region AllowedNumPlayers
        [HashableField("allowed_num_players", null, "AllowedNumPlayers")]
        [SerializeField]
        private int[] allowedNumPlayers;

        public int[] AllowedNumPlayers
        {
            get { return allowedNumPlayers; }
        }
        #endregion
        #region PrimaryColor
        /// <summary>
        /// HashableField is given a string here, but the field is stored as a UnityEngine Color
        /// that starts as white.
        /// </summary>
        [HashableField("color", "FFFFFFFF", "Color")]
        [SerializeField]
        private Color primaryColor = Color.white;

        public Color PrimaryColor
        {
            get { return primaryColor; }
        }
        #endregion
        #region ForcePairs
        /// <summary>
        /// ForcePairs and ThreePlayersOnlyInPrivate both start false, so a mode gets these rules
        /// only when its data turns them on.
        /// </summary>
        [HashableField("force_pairs", false, "ForcePairs")]
        [SerializeField]
        private bool forcePairs = false;

        public bool ForcePairs
        {
            get { return forcePairs; }
        }
        #endregion
        #region LocaleKey
        [HashableField("locale_key", null, "LocaleKey")]
        [SerializeField]
        private string localeKey;

        public string LocaleKey
        {
            get { return localeKey; }
        }
        #endregion
        #region ServerKey
        [HashableField("server_key", null, "ServerKey")]
        [SerializeField]
        private string serverKey;

        public string ServerKey
        {
            get { return serverKey; }
        }
        #endregion
        #region ThreePlayersOnlyInPrivate
        [HashableField("three_players_only_in_private", false, "ThreePlayersOnlyInPrivate")]
        [SerializeField]
        private bool threePlayersOnlyInPrivate = false;

        public bool ThreePlayersOnlyInPrivate
        {
            get { return threePlayersOnlyInPrivate; }
        }
        #endregion
        #endregion
    }
}
