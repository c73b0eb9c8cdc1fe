/*
 * Base scene for bingo games. It caches the room name and its asset bundle name, keeps per-room
 * statistics, and sends lobby and room joins to the matching scene. OnAwake creates the statistics
 * object before caching the room name, because CacheSafeRoomName writes the name into it. Travel
 * completion waits on WaitForRoomName, which retries the cache each frame until a bundle name
 * exists.
 */
using System;
using System.Collections;
using Bingo;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model;
using Sfs2X.Entities;
using UnityEngine;

namespace TaldaRio.Bingo
{
	public class BingoBaseGameScene : BaseGameScene
	{
	    // houses all the statistic data to be sent to server
		public BingoStatistics CurrentRoomStatistics;

		protected BingoGameClient bingoGameClient;
		protected bool showTutorial;

		public string RoomName { get; private set; }
		public string RoomBundleName { get; private set; }

	    protected override void InitFilters()
	    {
	        Singleton<BingoUserFiltersManager>.Instance.InitFilters();
	    }
	    #region Statistics

        public class BingoStatistics
        {
            public int GamesPlayed;
            public int GamesWon;
            public int CardsBought;
            public int LastCardsBought;
            public string RoomName = string.Empty;

            /// <summary>
            /// Writes the five values into the given table, or into a new one when null,
            /// overwriting those keys and leaving any others in place.
            /// </summary>
            public virtual System.Collections.Hashtable BuildBingoGameDecisionsClientData(System.Collections.Hashtable hashtable = null)
            {
                var data = hashtable ?? new System.Collections.Hashtable();
                data["room_name"] = RoomName;
                data["games_played"] = GamesPlayed;
                data["games_won"] = GamesWon;
                data["cards_bought"] = CardsBought;
                data["last_cards_bought"] = LastCardsBought;
                return data;
            }

            public override string ToString()
            {
                return string.Format("RoomName: {0}, GamesPlayed: {1}, GamesWon: {2}, CardsBought: {3}, LastCardsBought: {4}",
                                     RoomName, GamesPlayed, GamesWon, CardsBought, LastCardsBought);
            }
        }

        #endregion
        
        /// <summary>
        /// Each name is filled only while empty, so later calls keep cached values unless resetName
        /// clears them. A null client yields an empty RoomName, which also leaves the bundle name
        /// empty.
        /// </summary>
        protected void CacheSafeRoomName(bool resetName = false)
		{
			if( resetName ) { RoomName = null; RoomBundleName = null; }

			if( string.IsNullOrEmpty( RoomName ) )
			{
				RoomName = bingoGameClient == null ? string.Empty : bingoGameClient.GetRoomName();
			}

			if( string.IsNullOrEmpty( RoomBundleName ) && !string.IsNullOrEmpty( RoomName ) )
			{
				var roomNameID = RoomName;
				switch (roomNameID)
				{
					// The rookie room's bundle depends on locale: with code "pt" the id becomes
					// "salvadordabahia", otherwise "madrid", before capitalisation.
					case "rookie": // sol da bahia
						roomNameID = Singleton<Locales>.GetInstance().LocaleCode == "pt" ? "salvadordabahia" : "madrid";
						break;
					default:
						break;
				}

				RoomBundleName = StringUtils.Capitalize(roomNameID);
			}

			CurrentRoomStatistics.RoomName = RoomName;
		}

		protected override string GetChatWidgetName()
		{
			return "ChatWidget";
		}

		protected override void OnAwake()
		{
            base.OnAwake();
            CreateBingoStatistics();
            // The cast gives null when the client is not a BingoGameClient, and CacheSafeRoomName
            // then stores an empty name.
            bingoGameClient = gameClient as BingoGameClient;
			CacheSafeRoomName();
		}

	    protected virtual void CreateBingoStatistics()
	    {
            CurrentRoomStatistics = new BingoStatistics();
		}

		protected virtual IEnumerator WaitForRoomName()
		{
			while( string.IsNullOrEmpty( RoomBundleName ) )
			{
				yield return null;
				CacheSafeRoomName();
			}
		}

		protected override System.Collections.Generic.List<IEnumerator> GetTravelCompleteTasks()
		{
			var tasks = base.GetTravelCompleteTasks();
			// Inserted at index 0 so the room name wait comes first in the travel task list.
			tasks.Insert( 0, WaitForRoomName() );
			return tasks;
		}

		protected override void OnLobbyJoin()
		{
			base.OnLobbyJoin();
			TravelToScene("LobbyScene");
		}

		protected override void OnRoomJoin()
		{
			base.OnRoomJoin();
			GoToGame();
		}

		protected virtual void RefreshScene()
		{
		}

        protected virtual void UnsubscribeFromEvents()
        {
        }

		protected bool IsFirstGameAfterRookie()
		{
			// True only when a previous room exists, its name contains "rookie", and the current
			// room is not a rookie room.
			return bingoGameClient.PreviousClientRoom != null && bingoGameClient.PreviousClientRoom.Name.Contains( "rookie" ) && !bingoGameClient.IsInRookieRoom();
		}
        public override void OnReceivedGameSettings(System.Collections.Hashtable settings)
        {
            HasMinislotsButton = ProcessMinislotsSetting(settings);
            ChatWidget.InitializePositions();
        }

		private bool ProcessMinislotsSetting( System.Collections.Hashtable settings )
		{
			// Reads a per-room key, for example "rooms.rookie.has_minislots" when RoomName is
			// "rookie", and defaults to false.
			return settings.GetBool("rooms.{0}.has_minislots".Fmt(RoomName), false);
		}
	}
}
