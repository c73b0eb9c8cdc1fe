/*
 * Collects bingo or tombola winners reported by UpdateWinners and shows them one popup at a time
 * from OnUpdate. Each prize type is queued only the first time it is reported, tracked in
 * pricesAlreadyWon. Once the winner count reaches a game-ending threshold, the full list is kept
 * for an end-of-game popup. OnUpdate opens the next popup when none is open and closes an open
 * popup after MIN_POPUP_OPEN_TIME seconds; each popup's OnClosed clears openPopup. Closing the
 * end-game popup in a rookie room either exits the room or joins the next one.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

public class BingoWinManager : WidgetContainer
{
	private const float MIN_POPUP_OPEN_TIME = 3f;

	private Queue<BingoWinners> winnersQueue = new Queue<BingoWinners>();
	private List<BingoWinners> winnersEnd = new List<BingoWinners>();
	/// <summary>
	/// Created in OnAwake and replaced, not cleared, by ResetManager. GetPricesAlreadyWon hands out
	/// the list itself.
	/// </summary>
	private List<BingoWinners.Type> pricesAlreadyWon;

	private UserAchievementsWrapper userAchievements;

	private TaldaRio.Popup openPopup;
	private bool isPopupOpening;
	private float popupOpenTime;

	protected override void OnAwake()
	{
		base.OnAwake();
		pricesAlreadyWon = new List<BingoWinners.Type>();
	}

	public void UpdateWinners(List<BingoWinners> winners, BingoBall ball, bool anim = true)
	{
		// update the prices already won state for the 
		// currently sent winners
		for (var i=0; i<winners.Count; ++i)
		{
			var alreadyWon = false;
			for (var j=0; j<pricesAlreadyWon.Count; ++j)
			{
				if (winners[i].PriceType == pricesAlreadyWon[j])
				{
					alreadyWon = true;
					break;
				}
			}

			if (!alreadyWon)
			{
				pricesAlreadyWon.Add(winners[i].PriceType);
				
				// With anim false, the prize is still marked as won but gets no popup.
				if (anim)
				{
					winnersQueue.Enqueue(winners[i]);
				}
			}
		}

		if (winners != null && winners.Count > 0)
		{
			// The game ends for BINGO at 3 or more winners. For TOMBOLA it ends at 6 or more, or
			// at exactly 5 when the ball reports one player purchased. Example: TOMBOLA, 5 winners
			// and GetPlayersPurchased() of 1 ends the game.
			if ((winners[0].RoomType == BingoGameClient.BingoGameMode.BINGO && winners.Count >= 3)
			    || (winners[0].RoomType == BingoGameClient.BingoGameMode.TOMBOLA && 
			        (winners.Count >= 6 || (winners.Count == 5 && ball != null && ball.GetPlayersPurchased() == 1))))
			{
				// If the ball or GameClient is missing, the earlier userAchievements value is
				// kept.
				if (ball != null && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null)
				{
					userAchievements = ball.GetPrizesAchieved(PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser);
				}

				this.winnersEnd = winners;
			}
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		// skip if no pending winners
		if (NoPendingWinners())
		{
			return;
		}

		// if a popup is open, check if it's been
		// open for the minimum time
		if (IsPopupOpen())
		{
			if (HasPopupBeenOpenLongEnough())
			{
				// ClosePopup resets the timer, but openPopup stays set until the popup's OnClosed
				// handler runs, so the next popup waits for that.
				ClosePopup();
			}
			else
			{
				UpdatePopupOpenTime();
			}
		}
		// if no popup is open, open the winner popup
		else
		{
			OpenWinPopup();
		}
	}

	private bool HasPopupBeenOpenLongEnough()
	{
		return this.popupOpenTime >= MIN_POPUP_OPEN_TIME;
	}

	private void UpdatePopupOpenTime()
	{
		this.popupOpenTime += Time.deltaTime;
	}

	private bool NoPendingWinners()
	{
		return this.winnersQueue.Count == 0 && this.winnersEnd.Count == 0;
	}

	private bool IsPopupOpen()
	{
		return this.openPopup != null;
	}

	private void ClosePopup()
	{
		this.openPopup.Close();
		this.popupOpenTime = 0;
	}

	private void OpenWinPopup()
	{
		// Opening is asynchronous. This flag stops further opens until the popup callback clears
		// it, so frames in between do not start a second popup.
		if (this.isPopupOpening)
		{
			return;
		}

		this.isPopupOpening = true;

		// Queued prize popups come before the end-game popup.
		if (this.winnersQueue.Count > 0)
		{
			var winners = this.winnersQueue.Dequeue();
			ShowWinners(winners);
		}
		else if (this.winnersEnd.Count > 0)
		{
			ShowEndGame();
		}
	}

	public List<BingoWinners.Type> GetPricesAlreadyWon()
	{
		return this.pricesAlreadyWon;
	}

	void PopupClosed()
	{
		this.openPopup = null;
	}

	public void ShowWinners(BingoWinners winners)
	{
		bool localUserWins = false;
		foreach (long idUser in winners.IdWinners)
		{
			// The local user wins if any winner id equals the player's TalsavikId.
			if(idUser == gameClient.Player.UserVariables.TalsavikId)
			{
				localUserWins = true;
			}
		}

		// Local user wins the prize
		if(localUserWins)
		{
			OpenPopup<PopupBingoGameUserWins>("Bingo/Prefabs/Popups", (popup) =>
			{
				this.isPopupOpening = false;

				this.openPopup = popup;

				popup.Init(winners);
				popup.OnClosed += ((Popup _) => 
				{
					this.PopupClosed();
				});
			});
		}

		// The prize goes to other user
		else
		{
			OpenPopup<PopupBingoGameWinners>("Bingo/Prefabs/Popups", (popup) =>
			{
				this.isPopupOpening = false;

				this.openPopup = popup;

				popup.Init(winners);
				popup.OnClosed += ((Popup _) => 
				{
					this.PopupClosed();
				});
			});
		}

		this.winnersQueue.Clear();
	}

	void ShowEndGame()
	{
		// winnersEnd is copied and replaced before the asynchronous open, so NoPendingWinners sees
		// it empty, and the popup works on the copy.
		List<BingoWinners> winnersCopy = new List<BingoWinners>(winnersEnd);
		this.winnersEnd = new List<BingoWinners>();

		OpenPopup<PopupBingoGameEnd>("Bingo/Prefabs/Popups", (popup) =>
		{
			BingoGameClient client = gameClient as BingoGameClient;

			this.isPopupOpening = false;

			this.openPopup = popup;

			popup.Init(new Bingo.BingoUserGameAchievements(client.IdUser, winnersCopy, userAchievements));
			popup.OnClosed += ((Popup _) =>
			{
				this.PopupClosed();

				if (client.IsInRookieRoom()) 
				{
					// In a rookie room, a true preference requests an exit. Otherwise the client
					// joins the room named by the room variable, or the default name.
					if(TaldaRio.Prefs.Get<bool>("IsFeatureBuyCardsFromLobbyActive", false, false, false)) 
					{
						gameClient.RequestExitRoom(true);
					}
					else
					{
						const string DEFAULT_NEXT_ROOM_AFTER_ROOKIE = "madrid";
						var roomVariables = client.GetRoomVariables("r");
						var nextRoomAfterRookie = roomVariables.GetString("nextRoomAfterRookie", DEFAULT_NEXT_ROOM_AFTER_ROOKIE);
						((GameClient)client).RequestRoomJoin(nextRoomAfterRookie, string.Empty);
					}
				}
			});
		});

		// Clears the queue and prize tracking so the next game starts fresh. winnersEnd and
		// userAchievements are not touched here.
		ResetManager();
	}

	public void ResetManager()
	{
		winnersQueue.Clear();
		pricesAlreadyWon = new List<BingoWinners.Type>();
	}
}
