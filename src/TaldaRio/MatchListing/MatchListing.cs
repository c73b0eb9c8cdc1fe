/*
 * Wraps a server room as one row of match-listing data. Its properties read the room's capacity,
 * its password flag and keys of the SFSObject held in the room's "r" variable. IsValidListing
 * decides whether the room is listed, and JoinRoom asks the game client to join it.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;

namespace TaldaRio.MatchListing
{
    public class MatchListing : UI.UITypes.DataProvider
    {
        public bool IsPairListing;
        private readonly Room Room;

        public MatchListing(Room room)
        {
            Room = room;
        }

        public long Bet => R.GetLong("bel");
        public int NumPlayers => Room.Capacity;
        public bool IsPairs => R.GetBool("pairs", false);
        public bool IsFast => R.GetBool("fast", false);
        public bool IsSpecial => R.ContainsKey("special");
        public bool IsPrivate => R.GetBool("private", false);
        public bool HasPassword => Room.IsPasswordProtected;

        /// <summary>
        /// Only rooms that are public, have no password and are not special qualify, and their bet
        /// must be strictly above the configured minimum.
        /// </summary>
        public bool IsValidListing => !IsPrivate && !HasPassword && Bet > Settings.DefaultGameServerSettings.MinimumBetAmountMatchListing && !IsSpecial;

        private ISFSObject R => ((Variable)Room.GetVariable("r")).GetSFSObjectValue();

        public void JoinRoom()
        {
            var trimmedRoomName = Room.Name[0] == '$' ? Room.Name.Substring(1, Room.Name.Length - 1) : Room.Name;
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestRoomJoin(trimmedRoomName);
        }
    }
}
