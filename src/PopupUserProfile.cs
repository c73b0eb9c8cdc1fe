/*
 * Shows a user's profile in a popup: avatar, name, level, coins, weekly play stats, trophies and
 * achievements, plus action buttons whose visibility and handlers depend on whether the viewed id
 * is the local player's own. OnAwake caches the child widgets and wires the buttons that do not
 * depend on the viewed user. InitPopup must then be called with the server parameters; it sets
 * talsavikId, isFriend and friend, configures the buttons, fires the server requests and fills the
 * shared labels through InitCommonInfo. The replies come back through the handlers registered in
 * RegisterServerCommands. The inventory reply can reveal the change-nick button, the
 * user-variables reply refreshes the level bar and trophies, and the achieved-achievements event
 * fills the achievement list. Tapping an achievement calls AchievementListener, which animates one
 * of two Bubble tooltips and scales the other away.
 */
using Facebook.Unity;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using TaldaRio.Scripts.Popups;
using TaldaRio.UI.Achievements;
using TaldaRio.UI.Behaviours;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Settings = TaldaRio.Settings;
using Guest = TaldaRio.Guest;

/// <summary>
/// Controller of UserProfile popup, showing the information of this user.
/// </summary>
public class PopupUserProfile : Popup
{
	#region Public properties

	public bool IsLoading { get; private set; }

	#endregion

	#region Public methods

	/// <summary>
	/// Builds the header as "caption: achieved / total" (12 achieved out of 40 gives "…: 12 / 40")
	/// and gives the converted category tree to the list widget; OnReceivedAchievedAchievements
	/// calls it once the server event arrives.
	/// </summary>
	public void InitAchievementList(AchievementList achievementList)
	{
		this.GetChildLabel("LabelAchievements").text = String.Format("{0}: {1} / {2}"
			, Locales.Instance.Get("PopupUserProfile.Achievements")
			, achievementList.Achieved
			, achievementList.Total);
		achievementsList.SetData (AsDataProvider (achievementList));
	}

	/// <summary>
	/// Turns the category dictionary into provider data, one AchievementCategoryData per category,
	/// with the subcategories kept in the order category.Value enumerates them; a category with no
	/// subcategories becomes an empty array, not null.
	/// </summary>
	AchievementCategoryProvider AsDataProvider(AchievementList achievementList)
	{
		var list = new AchievementCategoryProvider();
		foreach (var category in achievementList.Categories) 
		{
			var catData = new AchievementCategoryData();
			// Categories show their localized name, while subcategories show Name as-is.
			catData.CategoryName = category.Key.LocalizedName;

			var subcatList = new List<AchievementSubcategoryData>();
			foreach (var subcat in category.Value) 
			{
				var subcatData = new AchievementSubcategoryData();
				subcatData.SubcategoryName = subcat.Key.Name;
				// The subcategory's value is assigned directly, with no filtering or sorting.
				subcatData.Achievements = subcat.Value;
				subcatList.Add (subcatData);
			}
			catData.Subcategories = subcatList.ToArray ();
			list.Add (catData);
		}
		return list;
	}

	/// <summary>
	/// last picks the side: true shows the right bubble and hides the left one, and false does the
	/// reverse. The shown bubble is then re-parented to the touched button so it sits next to it.
	/// </summary>
	public void AchievementListener(Button b, AchievedAchievementWrapper achievement, bool last)
	{
		var showedBubble = last ? bubbleRight : bubbleLeft;
		var hidedBubble = last ? bubbleLeft : bubbleRight;

		var showedBubbleNode = showedBubble.GetOrAddComponent<Node> ();
		var hidedBubbleNode = hidedBubble.GetOrAddComponent<Node> ();

		// The bubble is switched on before its actions run, so that the scale-up below is visible.
		if (!showedBubble.IsActive()) {
			showedBubble.SetActive (true);
		}

		// The sequence shrinks the bubble to 0 in 0.2s, refills and moves it while invisible,
		// grows it to full size in 0.4s, holds for 5s and shrinks it away in 0.4s, about 6s in
		// all.
		var action1 = NodeActionScaleTo.Create(0.2f, 0f).SetInterpolator(Interpolator.ElasticInInst);
		var action2 = NodeActionInvoke.Create (() => {
			// Coin parts are hidden first, so that only achievements with a coin benefit show them
			// again in the loop below.
			showedBubble.ResetCoinsLabel ();
			showedBubble.transform.parent = b.transform;	
			var bounds = showedBubble.GetComponent<tk2dSlicedSprite> ().GetBounds ();
			// The offset is a fixed fraction of the bubble's own width, made negative for the left
			// bubble. For a width of 100 the left bubble lands at x = -43.31 and the right one at
			// +43.31, relative to the button.
			var multiplier = !last ? -1 : 1;
			var x = bounds.size.x * 0.4331f * multiplier;
			showedBubble.transform.localPosition = new Vector3 (x, 0, 0);
			showedBubble.ResetCoinsLabel ();
			showedBubble.LabelName.text = achievement.Title;
			showedBubble.LabelDescription.text = achievement.Description;
			// A zero-point achievement hides both the points label and the star sprite; any other
			// value shows them and writes the number.
			if (achievement.Points == 0) {
				showedBubble.LabelPoints.gameObject.SetActive (false);
				showedBubble.GetChildSprite ("SpriteStar").Map (s => s.SetActive (false));
			} else {
				showedBubble.LabelPoints.gameObject.SetActive (true);
				showedBubble.GetChildSprite ("SpriteStar").Map (s => s.SetActive (true));
				showedBubble.LabelPoints.text = achievement.Points + String.Empty;
			}
			// Each coin benefit overwrites the coin label, so with several coin benefits the last
			// one is the one shown.
			for (var i = 0; i < achievement.Benefits.Length; i++) {
				if (achievement.Benefits [i].IsCoins ()) {
					showedBubble.SetLabelCoinsText (achievement.Benefits [i].GetValue().ToString());
				}
			}
		});
		var action3 = NodeActionScaleTo.Create(0.4f, 1f).SetInterpolator(Interpolator.ElasticOutInst);
		var action4 = NodeActionDelay.Create (5f);
		var action5 = NodeActionScaleTo.Create(0.4f, 0f).SetInterpolator(Interpolator.ElasticInInst);

		var seq = NodeActionSequence.Create (action1, action2, action3, action4, action5);
		var action6 = NodeActionScaleTo.Create(0.4f, 0f).SetInterpolator(Interpolator.ElasticOutInst);
		// Stopping the running actions first makes a new tap restart the sequence instead of
		// running two sequences on the same bubble at once.
		showedBubbleNode.StopAllActions ();
		showedBubbleNode.RunAction (seq);
		// The other bubble's running actions are stopped, and it is scaled to 0 over 0.4s.
		hidedBubble.StopAllActions ();
		hidedBubbleNode.RunAction (action6);
	}

	#endregion

	#region Overriden methods

	/// <summary>
	/// The base registration runs first. These three subscriptions route the inventory,
	/// user-variables and achieved-achievements messages to the private handlers below.
	/// </summary>
	protected override void RegisterServerCommands ()
	{
		base.RegisterServerCommands ();
		SubscribeToServerExtension("store.inventory", OnReceivedInventory);
		SubscribeToServerEvent ("lobby.achievedAchievements", OnReceivedAchievedAchievements);
		SubscribeToServerExtension ("lobby.userVariables", OnReceivedUserVariables);
	}

	/// <summary>
	/// Hooks up widgets that do not depend on the viewed user. The invite and connect buttons and
	/// the grid start hidden; InitPopup shows the buttons for the player's own profile, and
	/// IntroTweenFinished shows the grid.
	/// </summary>
	protected override void OnAwake ()
	{		
		base.OnAwake ();		

		this.GetChildLabel ("LabelAchievements").text = String.Empty;

		spinBar = this.GetChildGameObject("SpriteRate").GetComponent<ProgressBar>();

		// Close button
		this.GetChildButton ("ButtonClose").OnTouched += (b) => Close ();

		var buttonInviteFriends = this.GetChildButton ("ButtonInviteFriends");
		var connectWithFBButton = this.GetChildButton("ButtonConnectWithFB");

		buttonInviteFriends.Map (
			b => {
				b.OnTouched += _ => {
					gameClient.ShareGame (); 
				};
				b.SetActive(false);
			}
		);
			
		connectWithFBButton.Map (
			b => {
				b.OnTouched += _ =>
				{
					// Asks CampaignManager about the guest-forbidden decision point. Input is
					// unblocked in the callback, and if no campaign handled it, a login reminder
					// is anchored at the button's path.
					CampaignManager.KnockDecisionPoint (CampaignManager.DecisionPoint.GUEST_FORBIDDEN_ACTION, null, processed => 
					{
						Scene.UnblockInputStatic();

						if (!processed)
							Guest.GuestUIControler.ShowLoginReminder(connectWithFBButton.Path);
					});
				};
				b.SetActive(false);
			}
		);

		gridLayout = this.GetChildWidget<GridLayout>("GridLayout");
		gridLayout.Map (gl => gl.SetActive (false));

		var buyCoinsButton = this.GetChildButton("ButtonBuyCoins");
		// These currency buttons are optional: each one that is missing is skipped, and each one
		// that is present requests the matching currency packs.
		if (buyCoinsButton) 
		{
			buyCoinsButton.OnTouched += _ => gameClient.RequestCurrencyPacks (CurrencyType.Coins);
		}

		var buyCreditsButton = this.GetChildButton("ButtonBuyCredits");
		if(buyCreditsButton)
		{
			buyCreditsButton.OnTouched += _ => gameClient.RequestCurrencyPacks(CurrencyType.Credits);
		}

		var plusCoinsButton = this.GetChildButton ("ButtonPlusCoins");
		if(plusCoinsButton) 
		{
			plusCoinsButton.OnTouched += _ => gameClient.RequestCurrencyPacks(CurrencyType.Coins);
		}

		var plusCreditsButton = this.GetChildButton ("ButtonPlusCredits");
		if (plusCreditsButton) 
		{
			plusCreditsButton.OnTouched += _ => gameClient.RequestCurrencyPacks(CurrencyType.Credits);
		}

		userAvatar = this.GetChildGameObject("SpriteUserAvatar").GetComponent<AvatarRemoteSprite>();
		userName = this.GetChildLabel ("LabelUserName");
		userLevel = this.GetChildLabel ("levelStarLabel");
		currentCoins = this.GetChildLabel ("LabelCurrentCoins");
		credits = this.GetChildLabel ("LabelCredits");
		playedGamesWeekly = this.GetChildLabel ("LabelWeeklyPlayedNumber");
		winsWeekly = this.GetChildLabel("LabelWeeklyWinsNumber");
		victoriesWeekly = this.GetChildLabel("LabelWeeklyVictoryNumber");
		labelTrophies = this.GetChildLabel("LabelTrophies");
		var objTrophies = this.GetChildGameObject ("Trophies");
		// With the new ranking off, the trophies block is hidden. Otherwise, tapping the trophy
		// sprite closes this popup and requests the ranking; the handler is assigned with =, so it
		// replaces any earlier one.
		if (!Settings.DefaultGameServerSettings.NewRankingActive) {
			objTrophies.SetActive (false);
		} else {
			GetChildSprite ("TrophySprite").GetOrAddComponent<Button> ().OnTouched = (b) => {
				Close();
				RankingManager.RequestRanking();
			};
		}

		// These assignments replace at awake whatever values the serialized fields below hold from
		// their initializers or the Inspector.
		avatarScale = 1.9f;

		avatarRotation = 0;

		avatarPosition = Vector2.zero;

		// Init the sections list
		var snapWidget = this.GetChildWidget<ScrollSnap> ("Body");
		tabsArrow = GetChildSprite("Arrow");

		// Removing the handler before adding it keeps it from being registered twice if OnAwake
		// runs again.
		snapWidget.OnTabChanged -= OnTabsChanged;
		snapWidget.OnTabChanged += OnTabsChanged;
		if (this.tabButtons != null) 
		{
			for (int i = 0; i < this.tabButtons.Count; i++) 
			{
				// Each closure captures its own copy of the index. If it captured i, every button
				// would move to tabButtons.Count.
				int screen = i;
				this.tabButtons [i].OnTouched = (_b) => { snapWidget.MoveTo(screen); };
			}
		}

		var bubbleLeftTransform = GetChildTransform ("BubbleLeft");
		// Each bubble child gets a Bubble component if it has none.
		bubbleLeft = bubbleLeftTransform.GetOrAddComponent<Bubble> ();
		var bubbleRightTransform = GetChildTransform("BubbleRight");
		bubbleRight = bubbleRightTransform.GetOrAddComponent<Bubble> ();

		achievementsList = GetChildGameObject("Achievements").GetComponent<WidgetAchievementList>();
	 }

	/// <summary>
	/// Reads "id" here; InitCommonInfo reads the other keys. It must run after OnAwake, because it
	/// writes to the widgets cached there. In both branches it ends by requesting the achievement
	/// list.
	/// </summary>
	public void InitPopup(SFSObject parameters)
	{
		long _id = parameters.GetLong ("id");
		this.talsavikId = _id;

		Button buttonFriendRequest = this.GetChildButton ("ButtonFriendRequest");
		tk2dTextMesh talsavikLabel = this.GetChildLabel ("TalsavikId");
		Button buttonBuyCoins = this.GetChildButton ("ButtonBuyCoins");
		Button buttonBuyCredits = this.GetChildButton ("ButtonBuyCredits");
		Button inviteButton = this.GetChildButton ("ButtonInvite");
		Button challengeButton = this.GetChildButton ("ButtonChallenge");
		Button buttonBlock = this.GetChildButton ("ButtonBlock");
		Button giveCardButton = this.GetChildButton ("ButtonGiveCard");
		var changeNickForAll = Settings.DefaultGameServerSettings.Options.ChangeNick.ChangeNickForAll;
		this.buttonChangeNick = this.GetChildButton ("ButtonChangeNick");
		buttonChangeNick.gameObject.SetActive (false);
		inviteButton.gameObject.SetActive (false);
		// Own profile: the ID label is shown, the social buttons are hidden, and credits are
		// formatted with group separators (1234567 gives "1,234,567" under an English culture).
		if (gameClient.Player.UserVariables.TalsavikId == _id) {
			if (talsavikLabel != null) {
				talsavikLabel.SetActive (true);
				talsavikLabel.text = "ID: {0}".Fmt (_id);
			}
			buttonBlock.Map (obj => obj.SetActive (false));
			inviteButton.gameObject.SetActive (false);
			challengeButton.gameObject.SetActive (false);
			buttonFriendRequest.SetActive (false);
			giveCardButton.Map (obj => obj.SetActive (false));

			credits.text = string.Format ("{0:#,###0}", gameClient.Player.UserVariables.Credits);
			ButtonChangeAvatar.OnTouched = _ => {PopupWebview.OpenWebview<PopupStoreWebview>(p => p.Init());};

			var inviteFriendsButton = this.GetChildButton ("ButtonInviteFriends");
			var connectWithFBButton = this.GetChildButton("ButtonConnectWithFB");

			// Guests see the Facebook connect button and everyone else sees the invite-friends
			// button, so exactly one of the two is active.
			inviteFriendsButton.Map (b => b.SetActive (!gameClient.IsGuest()));
			connectWithFBButton.Map (b => b.SetActive(gameClient.IsGuest()));

			// The shader is looked up once and kept in the field; ?. leaves it null when the bar
			// sprite is missing. The percent becomes a 0–1 fraction, so 75 gives 0.75.
			levelBarShader = levelBarShader ?? GetChildSprite ("levelBarBar")?.GetComponent<CustomShader> ();
			if (levelBarShader) {
				levelBarShader.SetParam (new CustomShader.CustomParam ("_Alpha", CustomShader.ParamType.Float, PersistentSingleton<GameClient>.Instance.Player.UserVariables.NextLevelPct / 100f));
				levelBarShader.Dirty = true;
			}
				
			labelExpPercentage = GetChildLabel ("levelUpPercentage");

			labelExpPercentage.text = PersistentSingleton<GameClient>.Instance.Player.UserVariables.NextLevelPct + "%";

			// When nick changes are open to everyone, the button is shown right away in the lobby
			// with -1 as its argument. Otherwise, if the feature is active, the inventory is
			// requested, and OnReceivedInventory may show the button with the item's maxUses.
			if (changeNickForAll) {
				var scene = GameController.GetCurrentScene ();
				if (scene != null && scene.IsLobby) {
					buttonChangeNick.gameObject.SetActive (true);
					buttonChangeNick.OnTouched = (b) => {
						OpenPopup<PopupChangeNick> (p =>  { 
							p.Init (-1);
						});
					};
				}
			} else {
				var changeNickIsActive = Settings.DefaultGameServerSettings.Options.ChangeNick.ChangeNickIsActive;
				if (changeNickIsActive) {
					gameClient.RequestInventory (ItemScope.Game, null,
						(int)gameClient.GetPlayerTalsavikId ());
				}
			}
		} else {
			if (talsavikLabel != null) {
				talsavikLabel.SetActive (false);
			}
			// Another user's profile: their variables are requested, and the reply updates the
			// level bar and trophies in OnReceivedUserVariables. IsFriend also stores the matching
			// Friend in the friend field.
			gameClient.RequestUserVariables (_id, null);
			bool isFriend = IsFriend (_id);
			this.isFriend = isFriend;
			GetChildSlicedSprite ("CurrentCoinsBox").gameObject.SetActive (false);
			GetChildSlicedSprite ("CreditsBox").gameObject.SetActive (false);
			GetChildTransform ("GridLayout").localPosition = Vector3.zero;
			buttonBuyCredits.gameObject.SetActive (false);
			buttonBuyCoins.gameObject.SetActive (false);
			challengeButton.gameObject.SetActive (gameClient.FeaturesChallengeButton ());
			ButtonChangeAvatar.SetActive (false);
			if (isFriend) {
				buttonFriendRequest.SetActive (false);

				// An online friend can be challenged by nickname; an offline friend gets an invite
				// to their platform id instead.
				if (friend.Online) {
					inviteButton.gameObject.SetActive (false);
					challengeButton.OnTouched += _ => { RequestChallenge (friend.Nickname); };
				} else {
					challengeButton.gameObject.SetActive (false);
					inviteButton.gameObject.SetActive (true);
					inviteButton.OnTouched += _ => { RequestInvite (friend.PlatformId.ToString ()); };
				}
			} else {
				// For a non-friend, the challenge button takes the spot of the hidden buy-coins
				// button and challenges the nickname from "n".
				challengeButton.transform.position = buttonBuyCoins.transform.position;

				challengeButton.OnTouched += _ => { RequestChallenge (parameters.GetUtfString ("n")); };

				inviteButton.gameObject.SetActive (false);
			}

			if (buttonFriendRequest != null) {
				if (!isFriend) {
					// The order matters: a pending sent request offers cancel, then a received
					// request offers accept, and otherwise a new request is offered. For friends
					// the existing handler is kept.
					if (HasSendedFriendRequest (_id)) {
						buttonFriendRequest.GetChildWidget<LocalizedLabel> ("LabelFriendRequest").SetLabelText ("CancelRequestedFriend");
						buttonFriendRequest.OnTouched = _ => { FriendListManager.DeleteFriendRequest (_id); };
					} else if (HasBeenFriendRequested (_id)) {
						buttonFriendRequest.GetChildWidget<LocalizedLabel> ("LabelFriendRequest").SetLabelText ("AcceptFriendRequest");
						buttonFriendRequest.OnTouched = _ => { FriendListManager.AcceptFriendRequest (_id); };
					} else {
						buttonFriendRequest.GetChildWidget<LocalizedLabel> ("LabelFriendRequest").SetLabelText ("RequestFriend");
						buttonFriendRequest.OnTouched = _ => { FriendListManager.SendFriendRequest (_id); };
					}
				}
				// The Close handler is appended with +=, so whatever action the button runs, the
				// popup closes afterwards.
				buttonFriendRequest.OnTouched += _ => Close ();
			}

			// The sprite and icon reflect the current block state. Each tap does the opposite
			// action and hands over to ReloadBlockButton, which installs the next toggle.
			if (buttonBlock != null) {
				bool isBlocked = IsBlocked (_id);
				buttonBlock.GetComponent<tk2dSlicedSprite> ().SetSprite (!isBlocked ? "btnRed" : "btnBlue");
				buttonBlock.GetChildSprite("icon").SetSprite (!isBlocked ? "blockFriendsIcon" : "unblockFriendsIcon");

				if (isBlocked) {
					buttonFriendRequest.SetActive (false);
					buttonBlock.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText ("UnblockFriend");
					buttonBlock.OnTouched = (b) => {
						buttonBlock.GetChildWidget<LocalizedLabel> ("LabelBlock").SetLabelText ("BlockFriend");
						FriendListManager.UnblockFriend (_id);
						buttonFriendRequest.SetActive (true);
						ReloadBlockButton (buttonBlock, buttonFriendRequest, true, _id);
					};
				} else {
					buttonBlock.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText ("BlockFriend");
					buttonBlock.OnTouched = (b) => {
						buttonBlock.GetChildWidget<LocalizedLabel> ("LabelBlock").SetLabelText ("UnblockFriend");
						FriendListManager.BlockFriend (_id);
						buttonFriendRequest.SetActive (false);
						ReloadBlockButton (buttonBlock, buttonFriendRequest, false, _id);
					};
				}
			}

			var currentCoinsBox = GetChildSprite ("CurrentCoinsBox");
			currentCoinsBox.Map (obj => obj.SetActive (false));

			// Giving a card is offered only inside BingoGameScene with the feature on, and not in
			// rooms whose name contains "rookie"; a tap sends the request and closes the popup.
			if (gameClient.FeaturesGiveCardButton () && GameController.Instance.CurrentScene != null &&
				GameController.Instance.CurrentScene.name.Equals ("BingoGameScene")) {
				if (gameClient.GetRoomName ().Contains ("rookie")) {
					giveCardButton.SetActive (false);
				} else {
					giveCardButton.OnTouched = _ => {
						gameClient.RequestGiveCard (new [] { _id });
						this.Close ();
					};
				}
			} else {
				giveCardButton.Map (obj => obj.SetActive (false));  
			}
		}

		// The reply arrives as the lobby.achievedAchievements event and goes to
		// OnReceivedAchievedAchievements.
		gameClient.RequestAchievementList (_id);
		InitCommonInfo (_id, parameters);

	}

	#endregion

	#region Private methods

	/// <summary>
	/// A reply with no "inventory" array does nothing. The scan stops at the first item whose
	/// equipment types include "changenickname"; if the current scene is the lobby, the change-nick
	/// button opens PopupChangeNick with that item's maxUses.
	/// </summary>
	private void OnReceivedInventory(ISFSObject obj)
	{
		var inventory = obj.GetSFSArray ("inventory");
		if (inventory == null)
			return;

		foreach (SFSObject entry in inventory) {
			var item = entry.GetSFSObject ("item");
			var equipmentTypes = item.GetUtfStringArray ("equipmentTypes");
			foreach (var equipmentType in equipmentTypes) {
				if (equipmentType.Equals ("changenickname")) {
					var scene = GameController.GetCurrentScene ();
					if (scene != null && scene.IsLobby) {
						buttonChangeNick.gameObject.SetActive (true);
						int uses = item.GetInt ("maxUses");
						buttonChangeNick.OnTouched = (b) => {
							OpenPopup<PopupChangeNick> (p => {
								p.Init (uses);
							});
						};
					}
					return;
				}
			}
		}
	}

	/// <summary>
	/// Index 2 of "p" is treated as the next-level percent; 40 gives a shader alpha of 0.4 and the
	/// label "40%". When "trophies" is absent, the label shows 0.
	/// </summary>
	private void OnReceivedUserVariables(ISFSObject parameters)
	{
		long nextLevelPct = parameters.GetLongArray ("p") [2];
		levelBarShader = levelBarShader ?? GetChildSprite ("levelBarBar")?.GetComponent<CustomShader> ();
		if (levelBarShader) {
			levelBarShader.SetParam (new CustomShader.CustomParam ("_Alpha", CustomShader.ParamType.Float, nextLevelPct / 100f));
			levelBarShader.Dirty = true;
		}

		labelExpPercentage = GetChildLabel ("levelUpPercentage");
		if (labelExpPercentage != null) {
			labelExpPercentage.text = nextLevelPct + "%";
		}

		labelTrophies.text = parameters.GetInt ("trophies", 0).ToString ();
	}

	/// <summary>
	/// block=true means the button now offers blocking (red sprite, block icon). A tap performs the
	/// offered action, toggles the friend-request button, and calls this method again with !block,
	/// so every tap rebuilds the handler for the opposite state.
	/// </summary>
	private void ReloadBlockButton(Button blockButton, Button friendRequestButton, bool block, long userToBlockId) 
	{
		var gridLayout = this.GetChildWidget<GridLayout> ("GridLayout");
		blockButton.GetComponent<tk2dSlicedSprite> ().SetSprite (!block ? "btnBlue" : "btnRed");
		blockButton.GetChildSprite("icon").SetSprite (!block ? "unblockFriendsIcon" : "blockFriendsIcon");

		// The grid is laid out again because the friend-request button's visibility may have
		// changed.
		if (gridLayout) {
			gridLayout.Layout ();
		}

		blockButton.OnTouched = (b) => {
			if (block) {
				blockButton.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText ("UnblockFriend");
				FriendListManager.BlockFriend(userToBlockId);
				friendRequestButton.SetActive(false);
			} else {
				blockButton.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText ("BlockFriend");
				FriendListManager.UnblockFriend(userToBlockId);
				friendRequestButton.SetActive(true);
			}
			this.ReloadBlockButton(blockButton, friendRequestButton, !block, userToBlockId);
		};
	}

	/// <summary>
	/// Sends a Facebook invitation with the localized text to a single platform id; the result
	/// callback ignores the outcome.
	/// </summary>
	private void RequestInvite(string _platformId)
	{
		PersistentSingleton<GameController>.GetInstance().FBController.SendInvitation (Locales.GetInstance().Get("Facebook.Invitation"), new []{_platformId} , 
			res => { return; } );
	}

	/// <summary>
	/// In the lobby it opens the create-game popup for the viewed user. In any other scene it sends
	/// an invite for the last game mode, and it returns early if the controller or its scene is
	/// missing.
	/// </summary>
	private void RequestChallenge(string _nickName)
	{
		GameController.GetCurrentScene().Map (scene => {
			if (scene.IsLobby ) {
				var lobby = scene as LobbyScene;
				// The talsavikId and isFriend fields must already be set by InitPopup before a
				// challenge is requested.
				lobby.OpenPopupCreateGame (this.talsavikId, _nickName, isFriend);
			}
			else
			{
				if(PersistentSingleton<GameController>.Instance == null ||
					PersistentSingleton<GameController>.Instance.CurrentScene == null) return;
				
				PersistentSingleton<GameController>.GetInstance().Client.RequestInvite(_nickName, PersistentSingleton<GameClient>.Instance.LastGameMode);
			}
		});
	}

	/// <summary>
	/// Returns false when the friends feature is off. The id must appear both in
	/// FriendListManager's friend list and in the player's own Friends. Only when both match is
	/// friend set and true returned.
	/// </summary>
	private bool IsFriend(long _id)
	{
		if (!PersistentSingleton<GameClient>.Instance.FeaturesFriends()) return false;

		var listTotal = PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.FriendList.GetListData ();

		bool isOneOfTheAcceptedFriends = false;
		for (int i = 0; i < listTotal.Count; i++) {
			var f = listTotal [i];

			if (f.Relationship.Friend.Id == _id) {
				isOneOfTheAcceptedFriends = true;
				break;
			}
		}

		if (!isOneOfTheAcceptedFriends)
			return false;
		//Note: If someone accepted you, then it is necessary to check if you have him/her in your friend list
		var friendsList = gameClient.Player.Friends;
		foreach (Friend i in friendsList) 
		{
			if(i.TalsavikId == _id)
			{
				friend = i;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Linear scan of the sent friend requests; returns false when the friends feature is off.
	/// </summary>
	private bool HasSendedFriendRequest(long _id)
	{
		if (!PersistentSingleton<GameClient>.Instance.FeaturesFriends()) return false;

		var listTotal = PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.SentRequestList.GetListData ();

		for(int i = 0; i < listTotal.Count; i++)
		{
			var user = listTotal [i];
			if (user.User.Id == _id)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Linear scan of the received friend requests, with the same feature check.
	/// </summary>
	private bool HasBeenFriendRequested(long _id)
	{
		if (!PersistentSingleton<GameClient>.Instance.FeaturesFriends()) return false;

		var listTotal = PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.ReceivedRequestList.GetListData ();

		for(int i = 0; i < listTotal.Count; i++)
		{
			var user = listTotal [i];
			if (user.User.Id == _id)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Linear scan of the blocked list, with the same feature check.
	/// </summary>
	private bool IsBlocked(long _id)
	{
		if (!PersistentSingleton<GameClient>.Instance.FeaturesFriends()) return false;

		var listTotal = PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.BlockedList.GetListData ();

		for(int i = 0; i < listTotal.Count; i++)
		{
			var user = listTotal [i];

			if (user.User.Id == _id)
				return true;
		}

		return false;
	}

	/// <summary>
	/// "p" index 1 is the level, and "wg" holds the weekly games played at index 0 and the wins at
	/// index 1. The id is narrowed to int for the avatar request.
	/// </summary>
	private void InitCommonInfo(long _id, SFSObject parameters)
	{
		var talsavikId = (int)_id;
		var level = parameters.GetLongArray ("p");
		userLevel.text = level [1].ToString ();
		currentCoins.text = parameters.GetLong ("cl", 0).ToStringLocale();
		var games = parameters.GetIntArray ("wg");

		float victoriesWeekly = games[1];
		// The win rate is wins over games played, and 0 when no games were played: 3 wins in 12
		// games gives 0.25. It is clamped to 1 further down.
		float victories = games [0] >= 1 ? victoriesWeekly / games [0] : 0f;

		// When the real name is shown, the nickname follows it in parentheses, for example
		// "(nick)"; otherwise the nickname label is hidden and the name label shows the nickname.
		// An empty result falls back to the placeholder name.
		if (ShouldShowRealName (_id, parameters)) 
		{
			userName.text = parameters.GetUtfString ("realName");
			var nickNameLabel = GetChildLabel ("LabelNickName");
			nickNameLabel.text = "(" + parameters.GetUtfString ("n") + ")";
		} 
		else 
		{
			var nickNameLabel = GetChildLabel ("LabelNickName");
			nickNameLabel.gameObject.SetActive (false);
			userName.text = parameters.GetUtfString ("n");
		}

		if (string.IsNullOrEmpty (userName.text)) {
			userName.text = FriendListManager.PLACEHOLDER_NAME;
		}

		userAvatar.SetAvatarSprite(talsavikId, AvatarRemoteSprite.AvatarType.BigAvatar, null);
		// this. is needed here because the local victoriesWeekly hides the field of the same name.
		this.winsWeekly.text = Locales.Instance.Get ("PopupUserProfile.VictoriesNumber", games[1].ToStringLocale());
		this.playedGamesWeekly.text = Locales.Instance.Get ("PopupUserProfile.PlayedNumber", games[0].ToStringLocale());
		// The clamped rate feeds both the percentage label and the spin bar's default progress.
		victories = Mathf.Min (1, victories);
		// Calculate then percentage value shown in the panel
		this.victoriesWeekly.text = victories.Percentage ();
		//set rate
		this.spinBar.DefaultProgress = victories;
		labelTrophies.text = parameters.GetInt("trophies", 0).ToString();
	}

	/// <summary>
	/// True for the player's own profile, or for a friend who allows it when the payload carries
	/// "realName". friend stays null unless IsFriend found a match.
	/// </summary>
	private bool ShouldShowRealName (long id, SFSObject parameters)
	{
		return 
			gameClient.Player.UserVariables.TalsavikId == id 
		|| (friend != null && friend.ShouldShowRealName () && parameters.ContainsKey ("realName"));
	}

	/// <summary>
	/// The grid is hidden in OnAwake; it is shown and laid out only after the intro animation has
	/// finished.
	/// </summary>
	protected override void IntroTweenFinished ()
	{
		base.IntroTweenFinished ();
		this.gridLayout.Map (gl => { gl.SetActive (true); gl.Layout (); });
	}

	/// <summary>
	/// Reads the "params" object from the SmartFox event and turns it into an AchievementList for
	/// the header and the list widget.
	/// </summary>
	protected virtual void OnReceivedAchievedAchievements(ServerCommand command)
	{
		var evt = command.SmartFoxEvent;
		var data = evt.Params ["params"] as SFSObject;
		var achievementList = new AchievementList (data);
		this.InitAchievementList (achievementList);
	}

	/// <summary>
	/// Slides the arrow over 0.8s to the new tab's x, keeping its own y. Tabs are matched by name:
	/// the selected tab and its "/Label" child get the highlight colors, and the others get the
	/// idle pair.
	/// </summary>
	void OnTabsChanged(GameObject newTab, List<GameObject> tabs)
	{
		var tabsArrowNode = tabsArrow.GetOrAddComponent<Node> ();
		tabsArrowNode.StopAllActions ();
		var action1 = NodeActionMoveTo.Create(0.8f, new Vector2(newTab.transform.localPosition.x
			, tabsArrow.transform.localPosition.y));
		action1.Interpolator = Interpolator.Elastic07OutInst;
		tabsArrowNode.RunAction (action1);

		for (int i = 0; i < tabs.Count; i++) {
			if (tabs [i].name.Equals (newTab.name)) {
				var sprite = newTab.GetComponent<tk2dBaseSprite>();
				var label = GetChildLabel (newTab.name + "/Label");
				sprite.color = new Color32 (27, 48, 115, 255);
				label.color = new Color32 (255, 172, 0, 255);
			} else {
				var sprite = tabs [i].GetComponent<tk2dBaseSprite> ();
				var label = GetChildLabel (tabs [i].name + "/Label");
				sprite.color = new Color32 (36, 64, 145, 255);
				label.color = new Color32 (74, 100, 158, 255);
			}
		}
	}

	#endregion

	#region Assets

	/// <summary>
	/// These initial values are overwritten in OnAwake.
	/// </summary>
	public Vector2 avatarPosition = new Vector2 (5.2F, 5.7F);

	public float avatarRotation = 358.88F;

	public float avatarScale = 1.09F;

	#endregion

	#region Private fields and properties

	tk2dTextMesh userName;
	tk2dTextMesh userLevel;
	tk2dTextMesh currentCoins;
	tk2dTextMesh totalCoins;
	tk2dTextMesh credits;
	tk2dTextMesh playedGamesWeekly;
	tk2dTextMesh winsWeekly;
	tk2dTextMesh victoriesWeekly;
	AvatarRemoteSprite userAvatar;

	/// <summary>
	/// Set only by IsFriend, when the id is found in both friend lists.
	/// </summary>
	Friend friend;

	private const string CHANGE_NICK_FOR_ALL_PROP = "change_nick_for_all";
	private const string CHANGE_NICK_IS_ACTIVE_PROP = "change_nick_is_active";

	private Button buttonChangeNick;

	private ProgressBar spinBar;

	public Button ButtonChangeAvatar;

	private GridLayout gridLayout;
	private tk2dSprite tabsArrow;

	private CustomShader levelBarShader;
	private tk2dTextMesh labelExpPercentage;
	private tk2dTextMesh labelTrophies;
	private long talsavikId;
	/// <summary>
	/// Set in InitPopup and passed on by RequestChallenge when it opens the create-game popup.
	/// </summary>
	private bool isFriend = false;
	public Shader StencilContentShader;

	public List<Button> tabButtons;

	public GameObject WidgetAchievementBar;

	private WidgetAchievementList achievementsList;

	[NonSerialized]
	public string lastCategoryName;

	[NonSerialized]
	private Bubble bubbleLeft;

	[NonSerialized]
	private Bubble bubbleRight;

	#endregion

	#region Bubbles

	/// <summary>
	/// Achievement tooltip with name, description, points and an optional coin reward. OnAwake and
	/// ResetCoinsLabel hide the coin sprite and its background, and SetLabelCoinsText shows them
	/// with the amount. The children "BubbleSpriteCoins" and "SpriteCoinsLabelBg" must exist, or
	/// transform.Find returns null here.
	/// </summary>
	class Bubble : Node 
	{
		public tk2dTextMesh LabelName;
		public tk2dTextMesh LabelDescription;
		public tk2dTextMesh LabelPoints;
		tk2dTextMesh labelCoins;
		GameObject spriteCoins;
		GameObject spriteLabelCoinsBg;

		protected override void OnAwake ()
		{
			base.OnAwake ();
			LabelName = GetChildLabel ("LabelName");
			LabelDescription = GetChildLabel ("LabelDescription");
			LabelPoints = GetChildLabel ("LabelPoints");
			labelCoins = GetChildLabel ("LabelCoins");
			spriteCoins = transform.Find ("BubbleSpriteCoins").gameObject;
			spriteLabelCoinsBg = transform.Find ("SpriteCoinsLabelBg").gameObject;
			spriteCoins.SetActive (false);
			spriteLabelCoinsBg.SetActive (false);
		}

		public void ResetCoinsLabel()
		{
			spriteCoins.SetActive (false);
			spriteLabelCoinsBg.SetActive (false);
		}

		public void SetLabelCoinsText(string coins)
		{
			spriteCoins.SetActive (true);
			spriteLabelCoinsBg.SetActive (true);
			labelCoins.text = coins + String.Empty;
		}
	}

	#endregion
}
