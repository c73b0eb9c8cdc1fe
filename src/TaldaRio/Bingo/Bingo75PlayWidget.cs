/*
 * Drives the 75-ball bingo play area by passing server game and player status to the child cards,
 * balls, power-up and ranking managers. It also switches special-round state, background music and
 * the special-round popup. Pattern UID sets from each game status are resolved against the room's
 * patterns, fetched once and cached, into the lists the cards and ranking use. UpdatePlayerStatus
 * must run first: until then, UpdateGameStatus returns before updating power-ups and ranking. The
 * power-up and ranking managers are assigned only in spawn callbacks, so they can be null before
 * those callbacks run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bingo.SFX;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
	public class Bingo75PlayWidget : Node
	{
		private BingoGameClient bingoGameClient;

		private Bingo75CardsManager cardsManager;
		private Bingo75BallsManager ballsManager;
		private Bingo75GameRankingManager rankingManager;

		private Bingo75PlayerStatus playerStatus;
		private bool specialRound;
		/// <summary>
		/// Room patterns from the client, fetched on first use and then reused for every pattern
		/// lookup.
		/// </summary>
		private List<Bingo75Pattern> cachedRoomPatterns;
		/// <summary>
		/// Each UID set remembers the last patterns received, so its matching list is rebuilt only
		/// when that set changes.
		/// </summary>
		private HashSet<string> gamePatterns;
		private List<Bingo75Pattern> patternsGameList;
		private HashSet<string> gameDoublePatterns;
		private List<Bingo75Pattern> doublePatternsGameList;
		private HashSet<string> gameJackpotPatterns;
		private List<Bingo75Pattern> jackpotPatternsGameList;
		
		/// <summary>
		/// Set by OnPowerUpPressed when the cards wait for a target, cleared on each player status
		/// update, and passed to the power-up manager.
		/// </summary>
		private bool waitingForPowerUp = false;

		public Bingo75GamePlayPowerUpsManager powerUpsManager {get; private set;}

		/// <summary>
		/// Stays -1 until a game status supplies it; the special-round popup reads it.
		/// </summary>
		private int maxBallToSpecialPrize = -1;

		public bool specialMusic = false;
		
		/// <summary>
		/// A loader-progress record that is reused across calls; its marked-slot list is reset
		/// whenever the cards are reinitialised.
		/// </summary>
		private Bingo75PlayerPowerUpGame bingo75PlayerPowerUpGame;

		protected override void OnAwake()
		{
			base.OnAwake();

			bingoGameClient = gameClient as BingoGameClient;

			gamePatterns = new HashSet<string>();
			patternsGameList = new List<Bingo75Pattern>();
			gameDoublePatterns = new HashSet<string>();
			doublePatternsGameList = new List<Bingo75Pattern>();
			gameJackpotPatterns = new HashSet<string>();
			jackpotPatternsGameList = new List<Bingo75Pattern>();

			cardsManager = GetChildGameObject("CardsManager").GetComponent<Bingo75CardsManager>();

			ballsManager = GetChildGameObject("BallsManager").GetComponent<Bingo75BallsManager>();

			var powerUpsManagerHolder = GetChildGameObject("VirtualPowerUpsManager");
			PrefabSpawner.Spawn<Bingo75GamePlayPowerUpsManager>(
				BingoGameClient.GenerateResourcePath("Bingo75GamePowerUpsManager"),
				BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame),
				powerUpsManagerHolder.transform,
				(Bingo75GamePlayPowerUpsManager powerUp) => {
					powerUpsManager = powerUp;
				}
			);

			var rankingManagerHolder = GetChildGameObject("VirtualRankingManager");
			PrefabSpawner.Spawn<Bingo75GameRankingManager>(
				BingoGameClient.GenerateResourcePath("Bingo75GameRankingWidget"),
				BingoGameClient.ValidateRefType(StringAssetRefType.ResourcesGame),
				rankingManagerHolder.transform,
				(Bingo75GameRankingManager ranking) => {
					rankingManager = ranking;
				}
			);

			playerStatus = null;
			specialRound = false;
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Fetches the room patterns at start, so later pattern updates reuse the cached list.
			GetCachedRoomPatterns();
		}

		public void UpdateGameStatus(Bingo75RoomStatus roomStatus, Bingo75GameStatus playingGameStatus, Bingo75GameStatus nextGameStatus, bool userInStore, bool currentGame)
		{
			UpdateGamePatterns(playingGameStatus);
			// Acts only on transitions: entering SPECIAL_ROUND while not special, or leaving it
			// for NEW, PLAYING_ALLOW_PLAYERS or PLAYING. For example, SPECIAL_ROUND followed by
			// FINISHED leaves specialRound true.
			if( (!specialRound && playingGameStatus.State == "SPECIAL_ROUND") || 
				(
					specialRound && (
						playingGameStatus.State == "NEW" ||
						playingGameStatus.State == "PLAYING_ALLOW_PLAYERS" ||
						playingGameStatus.State == "PLAYING"
					)
				) 
			) {
				specialRound = playingGameStatus.State == "SPECIAL_ROUND";

				if(!userInStore) {
					cardsManager.Map(x => x.CheckSpecialRound(specialRound));
					// Runs half a second later; UpdateSpecialRound then opens the popup and
					// updates the cards and ranking.
					Invoke("UpdateSpecialRound", 0.5f);
				} else {
					rankingManager.Map(x => x.UpdateSpecial(specialRound));
					
				}
			}

			// Music is unmuted while the user is in the store, during a special round, or before
			// any ball is thrown. The special track is chosen only when the user is outside the
			// store during a special round.
			ShoutMusic(!userInStore && specialRound, userInStore || specialRound || 
				playingGameStatus.ThrownBalls == null || playingGameStatus.ThrownBalls.Length == 0);
			
			// Balls are reset, and a countdown may start, when the room is in a store state. The
			// same happens when the user is in the store and the game is neither NEW, nor
			// PLAYING_ALLOW_PLAYERS, nor FINISHED with balls already shown. Otherwise balls and
			// cards follow the live game.
			if(roomStatus.State == "STORE_TIMER" || roomStatus.State == "STORE_NO_CARDS" || 
				(userInStore && playingGameStatus.State != "PLAYING_ALLOW_PLAYERS" && 
				 playingGameStatus.State != "NEW" && (playingGameStatus.State != "FINISHED" || ballsManager.GetThrownBalls().Length == 0))) {
				ballsManager.Map(x => x.ResetWidget(false));
				ballsManager.Map(x => x.UpdateNumBalls(playingGameStatus.ThrownBalls == null ? 0 : playingGameStatus.ThrownBalls.Length));
				if(roomStatus.StartDate > 0) {
					ballsManager.Map(x => x.StartCountDown());
				}
			} else {
				ballsManager.Map(x => x.UpdateGameStatus(playingGameStatus.ThrownBalls, playingGameStatus.MsPerBall));
				cardsManager.Map( x => x.UpdateGameStatus(playingGameStatus, patternsGameList, doublePatternsGameList, jackpotPatternsGameList));
			}

			// Update power ups
			var nextState = currentGame ? playingGameStatus.State : nextGameStatus.State;
			
			// Power-ups and ranking need the player status, so the rest of the update is skipped
			// until UpdatePlayerStatus has run.
			if(playerStatus == null) { return; }
			var powerUpLoader = HasPowerUpLoader();

			// With an active loader, the regular power-up list is passed as null and the loader
			// receives its marked-slot progress. Without a loader, the loader update receives null
			// progress.
			powerUpsManager.Map(x => x.UpdatePowerUps(
				powerUpLoader == null ? playerStatus.PlayerPowerUps : null, nextState, waitingForPowerUp));
			powerUpsManager.Map(x => x.UpdatePowerUpLoader(powerUpLoader, nextState, waitingForPowerUp, 
				powerUpLoader == null ? null : UpdateTotalSlotsMarked(powerUpLoader)));
			if(powerUpLoader != null) {
				// A power-up produced by another power-up is updated on its own while a loader is
				// active.
				var powerUpCreatedByPowerUp = HasPowerUpCreatedByPowerUp(playerStatus.PlayerPowerUps);
				if(powerUpCreatedByPowerUp != null)
					powerUpsManager.Map(x => x.UpdatePowerUp(powerUpCreatedByPowerUp, nextState, waitingForPowerUp));
			}


			// Ranking
			maxBallToSpecialPrize = playingGameStatus.MaxBallToSpecialPrize;
			rankingManager.Map(x => x.UpdateRanking(playingGameStatus, patternsGameList, 
				doublePatternsGameList, jackpotPatternsGameList, GetCardsMultiplier(), playerStatus.PowerUpsUsedUID));

			CheckLastBallHalo();
		}


		/// <summary>
		/// Returns the largest PrizeMultiplier across the player's cards, never less than 1. For
		/// example, cards with 2 and 3 give 3, and no cards give 1.
		/// </summary>
		public int GetCardsMultiplier() {
			int cardsMultiplier = 1;
			if(playerStatus != null && playerStatus.Cards != null && playerStatus.Cards.Count > 0) {
				for(int i = 0; i < playerStatus.Cards.Count; i++) {
					cardsMultiplier = Mathf.Max(cardsMultiplier, playerStatus.Cards[i].PrizeMultiplier);
				}
			}
			return cardsMultiplier;
		}

		private Bingo75PlayerPowerUp HasPowerUpCreatedByPowerUp(List<Bingo75PlayerPowerUp> playerPowerUps) {
			for(int i = 0; i < playerPowerUps.Count; i++) {
				if(!string.IsNullOrEmpty(playerPowerUps[i].CreatedByPowerUp)) {
					return playerPowerUps[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first used power-up UID that the room's cached power-ups contain and whose
		/// AmountOfEvents is positive, or null if there is none.
		/// </summary>
		public Bingo75PowerUp HasPowerUpLoader() {
			if(playerStatus == null) { return null; }
			for(int i = 0; i < playerStatus.PowerUpsUsedUID.Length; i++) {
				string powUpUID = playerStatus.PowerUpsUsedUID[i];
				if(!string.IsNullOrEmpty(powUpUID) && bingoGameClient.GetCachedRoomPowerUps(false).ContainsKey(powUpUID)) {
					var powerUpLoader = bingoGameClient.GetCachedRoomPowerUps(false)[powUpUID];
					if(powerUpLoader.AmountOfEvents > 0) {
						return powerUpLoader;
					}
				}
			}
			return null;
		}

		public Bingo75PlayerPowerUpGame UpdateTotalSlotsMarked(Bingo75PowerUp powerUp) {
			if(bingo75PlayerPowerUpGame == null) bingo75PlayerPowerUpGame = new Bingo75PlayerPowerUpGame();
			// If the power-up counts only slots it fired itself, only slots tagged with its UID
			// are counted. Otherwise every marked, non-empty slot on an active card counts.
			var powerUpUIDFired = powerUp == null || !powerUp.EventsFiredByPowerUpSlots ? null : powerUp.Uid;
			var marked = 0;
			var coins = 0L;
			var coinsType = "COINS";
			for(int i = 0; i < playerStatus.Cards.Count; i++) {
				var card = playerStatus.Cards[i];
				if(card.Active) {
					for(int j = 0; j < card.Slots.Count; j++) {
						if(card.Slots[j].Type != Bingo75CardSlot75.SlotType.Empty && card.Slots[j].Marked) {
							if(powerUpUIDFired == null || powerUpUIDFired == card.Slots[j].PowerUpUID){
								// SlotNumbersMarked keeps each card-and-number pair only once
								// across calls, while marked and coins are recounted from zero on
								// every call.
								if(!bingo75PlayerPowerUpGame.SlotNumbersMarked.Any(pow => pow.Card == i && pow.Number == card.Slots[j].Number)) {
									bingo75PlayerPowerUpGame.SlotNumbersMarked.Add(new Bingo75PlayerPowerUpSlot(i, card.Slots[j].Number));
								}
								marked++;
								coins+=card.Slots[j].PrizeCurrencyAmount;
								// The currency type comes from the last slot counted and stays
								// COINS if none is counted. For example, two slots paying 100 and
								// 50 give marked 2 and coins 150.
								coinsType = card.Slots[j].PrizeCurrencyType;
							}
						}
					}
				}
					
			}
			bingo75PlayerPowerUpGame.Uid = powerUp.Uid;
			bingo75PlayerPowerUpGame.AmountOfEvents = powerUp.AmountOfEvents;
			bingo75PlayerPowerUpGame.AmountOfEventsAchieved = marked;
			bingo75PlayerPowerUpGame.PrizeCurrencyAccumulatedAmount = coins;
			bingo75PlayerPowerUpGame.PrizeCurrencyAccumulatedType = coinsType;
			// The player's own entry may carry a STORE_ prefix, so both forms of the UID are
			// matched.
			var playerPowerUpLoader = GetPlayerPowerUpByUid(powerUp.Uid);
			if(playerPowerUpLoader != null) {
				bingo75PlayerPowerUpGame.PrizeCurrencyAmount = playerPowerUpLoader.PrizeCurrencyAmount;
				bingo75PlayerPowerUpGame.PrizeCurrencyType = playerPowerUpLoader.PrizeCurrencyType;
			}
			return bingo75PlayerPowerUpGame;
		}

		private Bingo75PlayerPowerUp GetPlayerPowerUpByUid(string powerUpUid) {
			return playerStatus.PlayerPowerUps.FirstOrDefault(s => s.Uid == powerUpUid || s.Uid == $"STORE_{powerUpUid}");
		}

		public void PlayOpenCardsAnimation() {
			cardsManager.PlayOpenCardsAnimation();
		}

		public void ShowCardsPowerUps() {
			cardsManager.ShowCardsPowerUps();
		}

		private void ShoutMusic(bool special, bool enableMusic) {
			if(enableMusic) {
				CurrentShouter.MuteMusic(false);
				// Switches tracks only when the special flag changes, so repeated status updates
				// do not restart the music.
				if(specialMusic != special) {
					if(special) {
						CurrentShouter.ShoutMusic(global::Bingo.SFX.Bingo75ShouterKeys.BACKGROUND_MUSIC_SPECIAL_ROUND);
					} else {
						CurrentShouter.ShoutMusic(TaldaRio.CommonShouterKeys.BackgroundMusicGame);
					}
					specialMusic = special;
				}
			} else {
				CurrentShouter.MuteMusic(true);
			}
		}

		private void UpdateGamePatterns(Bingo75GameStatus gameStatus)
		{
			// The main pattern set is always compared. Double and jackpot sets are replaced only
			// when the status sends a non-empty array, so an empty or null array keeps the
			// previous lists.
			var newGamePatterns = new HashSet<string>(gameStatus.PatternsUIDs);
			if(!gamePatterns.SetEquals(newGamePatterns))
			{
				UpdateGamePatterns(newGamePatterns, patternsGameList);
				gamePatterns = newGamePatterns;
			}

			if(gameStatus.DoubleBingoPatternsUIDs != null && gameStatus.DoubleBingoPatternsUIDs.Length > 0) {
				var newGameDoublePatterns = new HashSet<string>(gameStatus.DoubleBingoPatternsUIDs);
				if(!gameDoublePatterns.SetEquals(newGameDoublePatterns))
				{
					UpdateGamePatterns(newGameDoublePatterns, doublePatternsGameList);
					gameDoublePatterns = newGameDoublePatterns;
				}
			}

			if(gameStatus.JackpotPatternsUIDs != null && gameStatus.JackpotPatternsUIDs.Length > 0) {
				var newGameJackpotPatterns = new HashSet<string>(gameStatus.JackpotPatternsUIDs);
				if(!gameJackpotPatterns.SetEquals(newGameJackpotPatterns))
				{
					UpdateGamePatterns(newGameJackpotPatterns, jackpotPatternsGameList);
					gameJackpotPatterns = newGameJackpotPatterns;
				}
			}
		}

		private void UpdateGamePatterns(HashSet<string> gamePatterns, List<Bingo75Pattern> patternsGameList)
		{
			// The list is cleared and refilled in room-pattern order rather than replaced, so the
			// field keeps the same list object.
			var roomPatterns = GetCachedRoomPatterns();

			patternsGameList.Clear();
			for(int i = 0; i < roomPatterns.Count; i++)
			{
				if(gamePatterns.Contains(roomPatterns[i].Uid))
				{
					patternsGameList.Add(roomPatterns[i]);
				}
			}
		}

		private List<Bingo75Pattern> GetCachedRoomPatterns()
		{
			if(cachedRoomPatterns == null)
			{
				cachedRoomPatterns = bingoGameClient.GetBingo75RoomPatterns();
			}

			return cachedRoomPatterns;
		}

		private void UpdateSpecialRound() {
			// The popup check stops repeated calls from stacking popups; the prefab path uses the
			// room name in title case.
			if(specialRound && !IsPopupOpen<PopupBingo75SpecialRound>()) {
				OpenPopup<PopupBingo75SpecialRound>(
			        "Bingo/Prefabs/Popups/Bingo75/" + bingoGameClient.GetRoomName().ToTitleCase(),
			        (PopupBingo75SpecialRound p) => {p.Init(patternsGameList, maxBallToSpecialPrize);});
			}
			
			cardsManager.UpdateSpecial(specialRound);
			rankingManager.UpdateSpecial(specialRound);
		}

		public void UpdatePlayerStatus(Bingo75PlayerStatus playerStatus, bool reset)
		{
			waitingForPowerUp = false;
			// Cards are fully reinitialised on reset, on the first status, or when the card count
			// or game ID changes and the new status has cards. Otherwise the existing cards are
			// only updated, so a new game with zero cards goes to UpdateCards.
			if(reset || this.playerStatus == null || 
				((this.playerStatus.Cards.Count != playerStatus.Cards.Count || this.playerStatus.GameId != playerStatus.GameId) && playerStatus.Cards.Count > 0)) {
				if(bingo75PlayerPowerUpGame == null) {
					bingo75PlayerPowerUpGame = new Bingo75PlayerPowerUpGame();
				}
				// Clears the loader's recorded slots so marked-slot progress starts fresh with the
				// new cards.
				bingo75PlayerPowerUpGame.SlotNumbersMarked = new List<Bingo75PlayerPowerUpSlot>();
				
				cardsManager.Init(playerStatus.Cards, playerStatus.GameId, reset, powerUpsManager);
			} else {
				cardsManager.UpdateCards(playerStatus.Cards);
			}

			if(powerUpsManager != null) {
				powerUpsManager.UpdatePlayerStatus(playerStatus);
			}

			// Stored last, so the comparison above sees the previous status.
			this.playerStatus = playerStatus;
		}

		public void Show(bool show) {
			// The open sound plays only when the cards go from hidden to shown.
			if(!cardsManager.IsActive && show) {
				Bingo75SFX.PlayOpenCard();
			}
			cardsManager.SetActive(show);
			if(powerUpsManager != null) {
				if(!powerUpsManager.IsActive && show) {
					Bingo75SFX.PlayPowerUpsEnter();
				}
				powerUpsManager.SetActive(show);
			}
			if( !show ) {
				ballsManager.ResetWidget(false);
			}
		}

		public void OnPowerUpPressed(Bingo75PowerUp powerUp) {
			if(powerUp != null) {
				// Per-card power-ups wait for the player to choose a target and disable the
				// power-up buttons meanwhile. ALL_CARDS power-ups are requested at once, with -1
				// for both remaining arguments.
				if(powerUp.Scope != "ALL_CARDS") {
					waitingForPowerUp = cardsManager.WaitForPowerUp(powerUp);
					if(waitingForPowerUp) {
						powerUpsManager.DisablePowerUps();
					} else {
						Bingo75SFX.PlayPowerUpCantUse();
					}
				} else {
					bingoGameClient.RequestBingo75PowerUp(powerUp.Uid, -1, -1);
				}
			}
		}

		public void CheckLastBallHalo() {
			var ballNumber = ballsManager.GetLastBallNumber();
			// The halo is updated only for a positive last-ball number and lights when any card
			// has that ball in a hot slot.
			if(ballNumber > 0) {
				ballsManager.ShowLastBallHalo(cardsManager.HasAnyCardHotSlotBall(ballNumber));
			}
		}

		public void WaitForPowerUpResponse() {
			powerUpsManager.DisablePowerUps();
		}

	}
}
