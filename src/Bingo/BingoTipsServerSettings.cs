/*
 * Holds the "tips" settings group, with one tip list for the lobby and one for the game. Each
 * element is a TipHash carrying a translation key, filter ids, a level range, a graphic resource
 * and rooms. The static properties read both lists through the group's shared Instance, and
 * BingoTipsManager and BingoUserFiltersManager read them from there.
 */
using TaldaRio;
using TaldaRio.Settings;
using System;
using UnityEngine;

namespace Bingo
{
    [Serializable]
    [Name("tips")]
    [Setting(false)]
    public class BingoTipsServerSettings : SettingsGroup<BingoTipsServerSettings, BingoTipsServerSettingsChangedEvent>
    {
        [SerializeField, HashableField("lobby", null, "Lobby")]
        private TipHash[] lobby;

        /// <summary>
        /// Static accessor, so callers never fetch the group instance themselves; it returns
        /// whatever array the current Instance holds.
        /// </summary>
        public static TipHash[] Lobby
        {
            get
            {
                return Instance.lobby;
            }
        }

        [SerializeField, HashableField("game", null, "Game")]
        private TipHash[] game;

        public static TipHash[] Game
        {
            get
            {
                return Instance.game;
            }
        }
    }

    public class BingoTipsServerSettingsChangedEvent : BaseSettingsChangedEvent<BingoTipsServerSettings>
    {
        public BingoTipsServerSettingsChangedEvent(string name, BingoTipsServerSettings value) : base(name, value)
        {
            
        }
    }

    [Serializable]
    public class TipHash : Hashable 
    {
        [SerializeField, HashableField("keyTranslate", "", "KeyTranslate")]
        private string keyTranslate = string.Empty;
        public string KeyTranslate { get { return keyTranslate; } }

        [SerializeField, HashableField("filters", null, "Filters")]
        private string[] filters;
        public string[] Filters { get { return filters; } }

        [SerializeField, HashableField("minLevel", 0, "MinLevel")]
        private int minLevel;
        public int MinLevel { get { return minLevel; } }

        /// <summary>
        /// The initializer and the attribute both give 100, so a tip with no explicit bounds covers
        /// levels 0 through 100, together with minLevel's 0.
        /// </summary>
        [SerializeField, HashableField("maxLevel", 100, "MaxLevel")]
        private int maxLevel = 100;
        public int MaxLevel { get { return maxLevel; } }

        [SerializeField, HashableField("graphicResource", null, "GraphicResource")]
        private string graphicResource;
        public string GraphicResource { get { return graphicResource; } }

        [SerializeField, HashableField("rooms", null, "Rooms")]
        private string[] rooms;
        public string[] Rooms { get { return rooms; } }

        /// <summary>
        /// Not a HashableField, so it is not part of the settings data. BingoTipsManager sets it to
        /// rotate tips and to skip tips whose filters or level range fail.
        /// </summary>
        public bool HasBeenShown = false;
    }

    public class BingoTipsServerSettingsAsset : ServerSettingsPackageAsset<BingoTipsServerSettingsAsset, BingoTipsServerSettings> { }
}
