/*
 * Fills a lobby cover card for one bingo room and keeps it current. UpdateCoverWidget is the entry
 * point: it writes the labels, toggles badges, shows an unlock layer for rooms that are banned or
 * not joinable, and starts remote image downloads. HasCover remembers whether images were already
 * fetched for the current room name, so repeat calls for the same room reuse them instead of
 * downloading again. Download callbacks set sorting order or hide failed images. A tournament room
 * then overrides several earlier visibility choices, and grid layout runs one frame later.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class Bingo90RoomCoverWidget : Node
{
	/// <summary>
	/// Matched against the last dot-separated segment of a room's unlock filter key; anything
	/// unparsed stays UNKNOWN.
	/// </summary>
	public enum UnlockFilterKeys
	{
		UNKNOWN,
		GAMES
	}

	public TaldaRio.Spinner LoadingSpinner;

	public tk2dTextMesh LabelPot;

	public tk2dTextMesh LabelNumPlayers;

	public tk2dTextMesh LabelAchievements;

	public tk2dTextMesh LabelCardPrice;

	public tk2dTextMesh LabelMaxCards;

	public tk2dTextMesh LabelPlaying;

	public tk2dSprite SpriteFullRoomFront;

	public tk2dSprite SpriteDisabled;

	public Node Reward;

	public tk2dTextMesh LabelRoomName;

	public tk2dTextMesh LabelRequirements;

	public tk2dTextMesh LabelSubRequirements;

	public tk2dTextMesh LabelUnlockPrice;

	public Button ButtonUnlock;

	public CurrencyIndicator UnlockReward;

	public Button ButtonUnlockFriends;

	public tk2dBaseSprite SpriteRecommendedRoom;

	public RemoteSprite CoverImageHolder;

	public RemoteSprite SpriteOfferHolder;

	public RemoteSprite CoverSpecialRoomCover;

	public TimerWidget TimerWidget;

	public tk2dSprite SpriteLevel;

	public tk2dTextMesh LabelLevel;

	public Node MetadataContainer;

	public Node UnlockLayer;

	public Node Pot;

	public Node NumPlayers;

	public Node Achievements;

	public Node CardPrice;

	public Node MaxCards;

	public Node BallAnim;

	public tk2dSpriteAnimator AnimationFire;

	public GameObject SpriteBottomBg;

	public tk2dSprite SpriteCoins;

	public BingoTournamentCoverWidget TournamentCover;

	/// <summary>
	/// Format slots: {0} is the ProjectSettings parent name and {1} is the room name.
	/// </summary>
	private const string REMOTE_URL_COVER = "graphicsResources/mobile/{0}/rooms/{1}/cover";

	private const string REMOTE_URL_SPECIAL = "graphicsResources/mobile/{0}/specialRooms/{1}";

	/// <summary>
	/// Format slots: {0} is the parent name, {1} is the sticker and {2} is the validated locale
	/// code.
	/// </summary>
	private const string REMOTE_URL_OFFERS = "graphicsResources/mobile/{0}/offers/{1}/{2}";

	/// <summary>
	/// True once a refresh has requested images for Room; UpdateCoverWidget resets it when the room
	/// name changes.
	/// </summary>
	public bool HasCover { get; private set; }

	public BingoRoom Room { get; private set; }

	public bool HasTournament
	{
		get { return Room != null && Room.TournamentData != null; }
	}

	/// <summary>
	/// Hides the spinner, the unlock buttons, the reward, the sub-requirement label and the ball
	/// until UpdateCoverWidget decides what this room needs.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		LoadingSpinner.gameObject.SetActive(false);
		LabelSubRequirements.gameObject.SetActive(false);
		ButtonUnlock.gameObject.SetActive(false);
		ButtonUnlockFriends.gameObject.SetActive(false);
		Reward.gameObject.SetActive(false);
		BallAnim.SetActive(false);
	}

	public void UpdateCoverWidget(BingoRoom room, string bestRoom)
	{
		// HasCover starts false, so on the first call the && short-circuits and Room (still null)
		// is never read; a different room name also clears it, which forces fresh downloads.
		HasCover = HasCover && room.RoomName == Room.RoomName;
		Room = room;
		LabelRoomName.text = room.PrettyName;
		TimerWidget.Map(delegate (TimerWidget w) { w.Init(TimerWidget.TimerMode.CountDown, TimeUtils.CurrentTimeMillis(), Room.GetRoomTimeLeftToStart(), TimerWidget.ProgressDirection.Right); });
		// The pot adds both jackpots, e.g. 1000 plus a super bingo jackpot of 500 shows 1500,
		// locale-formatted.
		LabelPot.Map(delegate (tk2dTextMesh l) { l.text = (room.GetJackpot() + room.GetSuperBingoJackpot()).ToStringLocale(); });

		if (room.GetSuperBingoJackpot() > 0)
		{
			BallAnim.Map(delegate (Node obj) { obj.SetActive(true); });
			BallAnim.GetChildLabel("LabelBall").Map(delegate (tk2dTextMesh l) { l.text = room.GetSuperBingoBall().ToString(); });

			// Fire plays once the current super bingo ball has reached the hot-ball threshold,
			// e.g. ball 40 against hot ball 35.
			if (room.GetSuperBingoBall() >= room.GetSuperBingoHotBall())
			{
				AnimationFire.Map(delegate (tk2dSpriteAnimator obj) { obj.SetActive(true); });
			}
			else
			{
				AnimationFire.Map(delegate (tk2dSpriteAnimator s) { s.SetActive(false); });
			}

			SpriteCoins.Map(delegate (tk2dSprite s) { s.SetActive(false); });
		}
		else
		{
			BallAnim.Map(delegate (Node obj) { obj.SetActive(false); });
			SpriteCoins.Map(delegate (tk2dSprite s) { s.SetActive(true); });
		}

		LabelNumPlayers.Map(delegate (tk2dTextMesh l) { l.text = room.GetNumUsers().ToString(); });
		long achieved = 0;
		long total = 0;
		// Both counters are filled by reference; the achievements node stays hidden when total is
		// 0.
		room.GetAchievements(ref achieved, ref total);
		Achievements.gameObject.Map(delegate (GameObject obj) { obj.SetActive(total > 0); });
		LabelAchievements.Map(delegate (tk2dTextMesh l) { l.text = achieved + "/" + total; });
		LabelCardPrice.Map(delegate (tk2dTextMesh l) { l.text = room.GetPriceCards().ToStringLocale(); });
		LabelMaxCards.Map(delegate (tk2dTextMesh l) { l.text = room.GetMaxCards().ToString(); });
		// A room that is full but already playing keeps its player count, and only a full waiting
		// room gets the Full sprite and label.
		var markFull = room.IsFull && !room.IsPlaying;
		SpriteFullRoomFront.gameObject.Map(delegate (GameObject obj) { obj.SetActive(markFull); });

		if (markFull)
		{
			LabelNumPlayers.Map(delegate (tk2dTextMesh l) { l.text = Locales.Instance.Get("BingoLoungeScene.Full"); });
		}

		LabelPlaying.gameObject.Map(delegate (GameObject obj) { obj.SetActive(room.IsPlaying && !room.IsBanned); });
		SpriteDisabled.gameObject.Map(delegate (GameObject obj) { obj.SetActive(!room.IsJoinable || room.IsBanned); });
		MetadataContainer.gameObject.Map(delegate (GameObject obj) { obj.SetActive(room.IsJoinable); });

		// Banned or non-joinable rooms get the unlock layer, which also hides the timer and bottom
		// background.
		if (room.IsBanned || !room.IsJoinable)
		{
			UnlockLayer.gameObject.Map(delegate (GameObject obj) { obj.SetActive(true); });
			UpdateUnlockLayer(room);
		}
		else
		{
			UnlockLayer.gameObject.Map(delegate (GameObject obj) { obj.SetActive(false); });
			TimerWidget.SetActive(true);
			SpriteBottomBg.SetActive(true);
		}

		// The spinner shows only while a fresh download is pending; OnCoverImageDownloadCompleted
		// hides it on success.
		LoadingSpinner.gameObject.Map(delegate (GameObject obj) { obj.SetActive(!HasCover); });
		CoverImageHolder.Map(delegate (RemoteSprite o) { o.SetActive(true); });

		if (!HasCover)
		{
			string coverImageHolderUrl = string.Format(REMOTE_URL_COVER, ProjectSettings.GetParentName(), room.RoomName);
			// The holder is checked again inside the callback because the download can finish
			// after the widget is gone.
			CoverImageHolder.Map(delegate (RemoteSprite o) { o.SetSpriteLocale(coverImageHolderUrl, Locales.Instance.LocaleCode, delegate (bool success) { if (CoverImageHolder.ValidGameObject()) { OnCoverImageDownloadCompleted(success, CoverImageHolder.gameObject); } }); });
		}
		else if (CoverImageHolder.ValidGameObject())
		{
			OnCoverImageDownloadCompleted(true, CoverImageHolder.gameObject);
		}

		string sticker = room.GetSticker();

		// Rooms without a sticker have it compared to string.Empty, and then the offer sprite is
		// hidden.
		if (sticker != string.Empty)
		{
			SpriteOfferHolder.Map(delegate (RemoteSprite o) { o.SetActive(true); });

			if (!HasCover)
			{
				string spriteOfferHolderURL = string.Format(REMOTE_URL_OFFERS, ProjectSettings.GetParentName(), sticker, LocaleCodes.ValidateLocaleImage(Locales.Instance.LocaleCode));
				SpriteOfferHolder.Map(delegate (RemoteSprite o) { o.SetSprite(spriteOfferHolderURL, delegate (bool success) { OnOfferImageDownloadCompleted(success, SpriteOfferHolder.gameObject); }); });
			}
			else
			{
				OnOfferImageDownloadCompleted(true, SpriteOfferHolder.gameObject);
			}
		}
		else
		{
			SpriteOfferHolder.Map(delegate (RemoteSprite s) { s.SetActive(false); });
		}

		string specialRoomCover = room.GetSpecialRoomCover();

		if (specialRoomCover != string.Empty) 
		{
			CoverSpecialRoomCover.Map(delegate (RemoteSprite o) { o.SetActive(true); });

			if (!HasCover)
			{
				string coverSpecialRoomCoverURL = string.Format(REMOTE_URL_SPECIAL, ProjectSettings.GetParentName(), specialRoomCover);
				CoverSpecialRoomCover.Map(delegate (RemoteSprite o) { o.SetSprite(coverSpecialRoomCoverURL, delegate (bool success) { OnSpecialRoomCoverDownloadCompleted(success, CoverSpecialRoomCover.gameObject); }); });
			}
			else
			{
				OnSpecialRoomCoverDownloadCompleted(true, CoverSpecialRoomCover.gameObject);
			}
		}
		else
		{
			CoverSpecialRoomCover.Map(delegate (RemoteSprite o) { o.SetActive(false); });
		}

		SpriteRecommendedRoom.Map(delegate (tk2dBaseSprite o) { o.SetActive(room.RoomName.Equals(bestRoom)); });
		// Set only after all download decisions so that this pass still used the old value.
		HasCover = true;

		// Tournament rooms replace the timer, ball, pot and playing label with the tournament
		// cover, overriding the visibility set above.
		if (HasTournament)
		{
			TournamentCover.gameObject.SetActive(true);
			TournamentCover.UpdateTournamentCover(Room.TournamentData.Tournament, room.GetJackpot() + room.GetSuperBingoJackpot());
			TimerWidget.SetActive(false);
			BallAnim.SetActive(false);
			Pot.SetActive(false);
			LabelPlaying.SetActive(false);
		}
		else
		{
			TournamentCover.gameObject.SetActive(false);
			TimerWidget.SetActive(room.IsJoinable && !room.IsBanned);
			BallAnim.SetActive(room.GetSuperBingoJackpot() > 0);
			Pot.SetActive(true);
		}

		// Grid layout of card price and max cards runs one frame later rather than right after the
		// label changes.
		this.WaitForFramesAndExec(1, delegate { Layout(); });
	}

	/// <summary>
	/// A player below the room level always sees the level requirement, whatever the room's unlock
	/// type.
	/// </summary>
	private void UpdateUnlockLayer(BingoRoom room)
	{
		TimerWidget.SetActive(false);
		SpriteBottomBg.SetActive(false);
		SpriteLevel.SetActive(false);

		if (gameClient.Player.UserVariables.Level < room.Level)
		{
			UpdateUnlockLayerLevel(room);

			return;
		}

		switch (room.UnlockTypeDef)
		{
			case BingoRoom.UnlockTypeDefEnum.ITEM:
				SpriteFullRoomFront.gameObject.SetActive(false);
				UpdateUnlockLayerItem(room);
				break;
			case BingoRoom.UnlockTypeDefEnum.COINS:
				SpriteFullRoomFront.gameObject.SetActive(false);
				UpdateUnlockLayerCurrency(room, true);
				break;
			case BingoRoom.UnlockTypeDefEnum.CREDITS:
				SpriteFullRoomFront.gameObject.SetActive(false);
				UpdateUnlockLayerCurrency(room, false);
				break;
			case BingoRoom.UnlockTypeDefEnum.FILTER:
				SpriteFullRoomFront.gameObject.SetActive(false);
				UpdateUnlockLayerFilter(room);
				break;
			case BingoRoom.UnlockTypeDefEnum.INVITE_FRIENDS:
				SpriteFullRoomFront.gameObject.SetActive(false);
				UpdateUnlockLayerInviteFriends(room);
				break;
			case BingoRoom.UnlockTypeDefEnum.DATE:
				SpriteFullRoomFront.gameObject.SetActive(false);
				UpdateUnlockLayerDate(room);
				break;
			case BingoRoom.UnlockTypeDefEnum.LEVEL:
				SpriteFullRoomFront.gameObject.SetActive(false);
				UpdateUnlockLayerLevel(room);
				break;
		}
	}

	private void UpdateUnlockLayerDate(BingoRoom room)
	{
		ButtonUnlock.gameObject.SetActive(false);
		// UnlockDate is in Unix milliseconds and is shown as day/month/two-digit year.
		var targetDate = TimeUtils.DateTimeFromUnixTimestampMilliseconds(room.UnlockDate);
		LabelRequirements.text = $"{targetDate:dd/MM/yy}";
	}

	private void UpdateUnlockLayerLevel(BingoRoom room)
	{
		ButtonUnlock.gameObject.SetActive(false);
		// The level number itself appears separately in LabelLevel next to SpriteLevel.
		LabelRequirements.text = string.Format(Locales.Instance.Get("BlockCover.UnlocksAt"));
		SpriteLevel.SetActive(true);
		LabelLevel.text = room.GetLevel().ToString();
	}

	private void UpdateUnlockLayerItem(BingoRoom room)
	{
		ButtonUnlock.gameObject.SetActive(true);
		LabelRequirements.text = Locales.Instance.Get("RequiresVip");
		// The price block is hidden and the unlock label is moved to the local origin so it sits
		// without a price beside it.
		GetChildGameObject("UnlockPrice").SetActive(false);
		GetChildLabel("LabelUnlock").gameObject.transform.localPosition = UnityEngine.Vector2.zero;
	}

	private void UpdateUnlockLayerCurrency(BingoRoom room, bool coins)
	{
		System.Action<bool> SetEnableText = delegate (bool enable)
		{
			ButtonUnlock.gameObject.SetActive(true);
		};

		// coins selects the coins or credits requirement text; the amount fills the format slot.
		SetEnableText(gameClient.Player.UserVariables.Coins >= room.Unlockamount);

		LabelRequirements.text = string.Format(coins ? Locales.Instance.Get("BingoLoungeScene.RequiresCoins") : Locales.Instance.Get("BingoLoungeScene.RequiresCredits"), room.Unlockamount);
		LabelUnlockPrice.text = room.Unlockamount.ToStringLocale();
	}

	/// <summary>
	/// The requirement text is the localized filter key; the sub-label shows progress or just the
	/// target amount depending on the key's last segment.
	/// </summary>
	private void UpdateUnlockLayerFilter(BingoRoom room)
	{
		ButtonUnlock.gameObject.SetActive(false);
		LabelSubRequirements.gameObject.SetActive(true);
		LabelRoomName.text = room.PrettyName;
		UnlockFilterKeys unlockFilterKeyEnum = UnlockFilterKeys.UNKNOWN;

		if (room.UnlockFilterKey.IsValid())
		{
			string[] filterStrArray = room.UnlockFilterKey.Split('.');

			// For example a key ending in ".GAMES" yields GAMES, while an empty last segment keeps
			// UNKNOWN.
			unlockFilterKeyEnum = filterStrArray.Length <= 0 || !filterStrArray[filterStrArray.Length - 1].IsValid() ? UnlockFilterKeys.UNKNOWN : filterStrArray[filterStrArray.Length - 1].EnumFromStringSafe<UnlockFilterKeys>();
		}


		LabelRequirements.text = Locales.Instance.Get(room.UnlockFilterKey);

		switch (unlockFilterKeyEnum)
		{
			case UnlockFilterKeys.GAMES:
				{
					// Shows games played so far against the target, e.g. 3 of 10 shows "3/10".
					LabelSubRequirements.text = string.Format("{0}/{1}", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GamesPlayed, room.Unlockamount);
					break;
				}

			case UnlockFilterKeys.UNKNOWN:
				{
					LabelSubRequirements.text = string.Format("{0}", room.Unlockamount);
					break;
				}
		}
	}

	private void UpdateUnlockLayerInviteFriends(BingoRoom room)
	{
		GetChildGameObject("UnlockPrice").SetActive(false);
		tk2dTextMesh buttonLabel = ButtonUnlockFriends.GetChildLabel("LabelUnlockFriends");
		ButtonUnlockFriends.gameObject.SetActive(true);

		// With a Facebook login the button shows invite progress, e.g. 2 of 5 as "2/5"; other
		// logins are asked to connect first.
		if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
		{
			LabelRequirements.text = Locales.Instance.Get("BlockCover.InviteFriends");
			buttonLabel.text = room.UnlockTypeAmountCompleted + "/" + room.Unlockamount;
		}
		else
		{
			LabelRequirements.text = Locales.Instance.Get("BingoLoungeScene.RequieresFBConnect");
			buttonLabel.text = Locales.Instance.Get("BingoLoungeScene.Connect");
		}
	}

	private void SetUnlockBenefit(BingoRoom room)
	{
	}

	/// <summary>
	/// Each listed node must carry a TaldaRio GridLayout component, whose Layout is called in turn.
	/// </summary>
	private void Layout()
	{
		List<Node> nodes = new List<Node>
		{
			CardPrice,
			MaxCards
		};

		foreach (Node item in nodes)
		{
			item.GetComponent<TaldaRio.GridLayout>().Layout();
		}
	}

	/// <summary>
	/// Ignores callbacks for an image that is no longer valid; failure only logs a warning and
	/// leaves the spinner showing.
	/// </summary>
	private void OnCoverImageDownloadCompleted(bool successful, UnityEngine.GameObject image)
	{
		if (image.IsValid())
		{
			if (successful)
			{
				LoadingSpinner.gameObject.Map(delegate (GameObject x) { x.SetActive(false); });
				CoverImageHolder.Map(delegate (RemoteSprite x) { x.SetActive(true); });
			}
			else
			{
				PSLog.W(Bingo.BingoLogCategories.Game).Invoke(PSLog.Format("OnCoverImageDownloadCompleted: failed to download image {0}", name));
			}
		}
	}

	private void OnOfferImageDownloadCompleted(bool successful, UnityEngine.GameObject image)
	{
		if (image.IsValid())
		{
			if (successful)
			{
				// Success places the offer sticker 14 sorting steps above the widget so it draws
				// over the cover.
				image.SetSortingOrder(gameObject.GetSortingOrder() + 14);
			}
			else
			{
				SpriteOfferHolder.Map(delegate (RemoteSprite x) { x.SetActive(false); });
				PSLog.W(Bingo.BingoLogCategories.Game).Invoke(PSLog.Format("OnOfferImageDownloadCompleted: failed to download image {0}", name));
			}
		}
	}

	private void OnSpecialRoomCoverDownloadCompleted(bool successful, UnityEngine.GameObject image)
	{
		if (image.IsValid())
		{
			if (successful)
			{
				// The special cover goes one step below the widget so the card draws on top of it.
				image.SetSortingOrder(this.GetSortingOrder() - 1);
			}
			else
			{
				CoverSpecialRoomCover.Map(delegate (RemoteSprite x) { x.SetActive(false); });
				PSLog.W(Bingo.BingoLogCategories.Game).Invoke(PSLog.Format("OnSpecialRoomCoverDownloadCompleted: failed to download image {0}", name));
			}
		}
	}

	private void Update()
	{
	}

}
