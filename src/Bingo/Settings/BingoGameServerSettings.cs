/*
 * Declares the "bingo_game" settings group for the bingo client, an event carrying a setting name
 * and the new group value, and a package asset type for the group. Each setting pairs a private
 * serialized field with a read-only property. Its HashableField attribute gives the key, a default
 * and the property name. The field initializers give the starting values the properties return.
 */
using System.Collections.Generic;
using UnityEngine;

using TaldaRio;
using TaldaRio.Settings;

namespace Bingo.Settings
{
    public class BingoGameServerSettingsChangedEvent : BaseSettingsChangedEvent<BingoGameServerSettings>
    {
        /// <summary>
        /// Raised with the setting's name and the whole group as its value.
        /// </summary>
        public BingoGameServerSettingsChangedEvent(string name, BingoGameServerSettings value) : base(name, value) { }
    }

    [System.Serializable]
    [Name("bingo_game")]
    [Setting(isRemote: false)]
    public class BingoGameServerSettings : SettingsGroup<BingoGameServerSettings, BingoGameServerSettingsChangedEvent>
    {
        [SerializeField]
        [HashableField("filter_buy_cards_from_lobby", null, "FilterBuyCardsFromLobby")]
        private List<string> filterBuyCardsFromLobby = new List<string>();
        public List<string> FilterBuyCardsFromLobby { get { return this.filterBuyCardsFromLobby; } }

        [SerializeField]
        [HashableField("buyCards_from_lobby", false, "BuyCardsFromLobby")]
        private bool buyCardsFromLobby = false;
        public bool BuyCardsFromLobby { get { return this.buyCardsFromLobby; } }

        [SerializeField]
        [HashableField("is_test_ab_active", false, "IsTestAbActive")]
        private bool isTestAbActive = false;
        public bool IsTestAbActive { get { return this.isTestAbActive; } }

        [SerializeField]
        [HashableField("rooms_list_request_time", 15, "RoomsListRequestTime")]
        private int roomsListRequestTime = 15;
        /// <summary>
        /// Defaults to 15 in both the attribute and the initializer; no unit is stated here.
        /// </summary>
        public int RoomsListRequestTime { get { return this.roomsListRequestTime; } }

        [SerializeField]
        [HashableField("show_users_in_covers", true, "ShowUsersInCovers")]
        private bool showUsersInCovers = true;
        public bool ShowUsersInCovers { get { return this.showUsersInCovers; } }

        [SerializeField]
        [HashableField("bingo75_lag_simulation_active", false, "Bingo75LagSimultaionActive")]
        private bool bingo75LagSimulationActive = false;
        public bool Bingo75LagSimulationActive { get { return this.bingo75LagSimulationActive; } }

        [SerializeField]
        [HashableField("bingo75_max_event_response_timeout", 4000, "Bingo75MaxEventResponseTimeout")]
        private long bingo75MaxEventResponseTimeout = 4000;
        public long Bingo75MaxEventResponseTimeout { get { return this.bingo75MaxEventResponseTimeout; } }

        [SerializeField]
        [HashableField("bingo75_max_gameStatus_timeout", 4100, "Bingo75MaxGameStatusTimeout")]
        private long bingo75MaxGameStatusTimeout = 4100;
        public long Bingo75MaxGameStatusTimeout { get { return this.bingo75MaxGameStatusTimeout; } }

        [SerializeField]
        [HashableField("bingo75_wait_for_powerUp_response_active", false, "Bingo75WaitForPowerUpResponseActive")]
        private bool bingo75WaitForPowerUpResponseActive = false;
        public bool Bingo75WaitForPowerUpResponseActive { get { return this.bingo75WaitForPowerUpResponseActive; } }

        [SerializeField]
        [HashableField("advent_button_active", false, "AdventButtonActive")]
        private bool adventButtonActive = false;
        public bool AdventButtonActive { get { return this.adventButtonActive; } }

        [SerializeField]
        [HashableField("ticket_extra_bonus", null, "TicketExtraBonus")]
        private string ticketExtraBonus = null;
        public string TicketExtraBonus { get { return this.ticketExtraBonus; } }
    }

    /// <summary>
    /// Typed over both itself and the group, in the same self-referencing generic pattern as
    /// SettingsGroup.
    /// </summary>
    public class BingoGameServerSettingsAsset : ServerSettingsPackageAsset<BingoGameServerSettingsAsset, BingoGameServerSettings> 
    {

    }
}
