/*
 * Settings group named game_modes that holds the default-mode table and the list of available game
 * modes, along with the event raised when the group changes. The static accessors read through the
 * group's shared Instance, so they return whatever data was last put into it.
 */
#region namespaces

using System;
using TaldaRio.Extensions;
using UnityEngine;


#endregion


namespace TaldaRio.Settings
{
    /// <summary>
    /// Event type that GameModesSettings passes as the event argument of its SettingsGroup base.
    /// </summary>
    public class GameModesSettingsChangedEvent : BaseSettingsChangedEvent<GameModesSettings>
    {
        public GameModesSettingsChangedEvent(string name, GameModesSettings value) : base(name, value) { }
    }

    [Serializable]
    [Name("game_modes")]
    [Setting(false)]
    public class GameModesSettings : SettingsGroup<GameModesSettings, GameModesSettingsChangedEvent>
    {
        #region Public Properties
        #region defaultMode
        [HashableField("default_mode", null, "DefaultMode")]
        [SerializeField]
        private DefaultGameModeHash[] defaultMode;

        public static DefaultGameModeHash[] DefaultMode
        {
            get { return Instance.defaultMode; }
        }
        #endregion
        #region availableModes
        [HashableField("available_modes", null, "AvailableModes")]
        [SerializeField]
        private GameModeHash[] availableModes;

        public static GameModeHash[] AvailableModes
        {
            get { return Instance.availableModes; }
        }
        #endregion
        #endregion
    }
}
