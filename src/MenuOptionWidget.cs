/*
 * Builds one entry of a metro-style options menu from a cell of configuration data and makes it
 * react to touches. Init stores the owning popup and widens the button for entries that span
 * several columns. ConfigureInterface then sets the label, icon, background, checkbox state and
 * notification badges, and ConfigurePressed attaches a touch handler unless the entry is disabled.
 * That handler dispatches on the entry's Type to popups, links, checkbox toggles, actions, the
 * tournament widget, campaign decision points or the minigame. Child components are looked up by
 * name in OnAwake, so Init must run after Awake.
 */
using System;
using UnityEngine;
using TaldaRio;
using System.Collections.Generic;
using TaldaRio.Scripts.Popups;
using TaldaRio.Tournaments;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using TaldaRio.Guest;
using XUPorterJSON;

public class MenuOptionWidget : Button
{
	/// <summary>
	/// Child components resolved by child name in OnAwake; configuration and the touch handlers use
	/// them without null checks.
	/// </summary>
	private tk2dSprite spriteBackgroundColor;
	private tk2dTextMesh labelTitle;
	private tk2dSprite spriteIcon;
	private CheckBox spriteIconCheckBox;
	/// <summary>
	/// Set only when a notify icon is instantiated in ConfigureInterface, so the friends badge
	/// update checks it for null.
	/// </summary>
	private NotificationIcon notifyIcon;

	/// <summary>
	/// Owning popup, kept so handlers can close it or run code after it dies.
	/// </summary>
	private PopupMenuOptions metroMenu;
	private string widgetName;
	private GameController gameServer { get { return GameController.GetInstance(); } }

	//Optional notification templates
	public GameObject TournamentNotificationTemplate;
	public GameObject FriendsOnlineNotificationTemplate;
	public GameObject InboxNotificationTemplate;

	// Awake method
	protected override void OnAwake() 
	{
		base.OnAwake();

		this.labelTitle = this.GetChildLabel("LabelTitle");
		this.spriteBackgroundColor = this.GetChildSprite("SpriteBackgroundColor");
		this.spriteIcon = this.GetChildSprite("SpriteIcon");
		this.spriteIconCheckBox = this.GetChildCheckBox("SpriteIconCheckBox");
	}

	/// <summary>
	/// offsetX is the extra width added for each column beyond the first.
	/// </summary>
	public void Init(PopupMenuOptions metroMenu, MetroPropertiesCellHash optionData, int version, float offsetX)
	{
		this.metroMenu = metroMenu;
		name = StringUtils.IsValid (optionData.ElementName)?optionData.ElementName:"MenuOptionWidget";

		int columnSize = optionData.ColumnSize;
		// Example: initial width 100, offsetX 110, columnSize 3 gives newWidth 100 + 220 = 320 and
		// a factor of 3.2 on the x scale only. A column size of 1 or less leaves the sprite
		// unscaled.
		if (columnSize > 1) {
			//Scale sprite
			float initWidth = CurrentSprite.GetBounds().size.x;
			float newWidth = initWidth + (offsetX*(columnSize-1));
			float newScale = newWidth / initWidth;
			Vector3 newScaleVector = CurrentSprite.scale;
			newScaleVector.x = newScaleVector.x * newScale;
			CurrentSprite.scale = newScaleVector;
		}

		// Appearance is configured for enabled and disabled entries alike; disabled ones get
		// Disable instead of a touch handler.
		ConfigureInterface(optionData, version, columnSize);
		if (optionData.Enabled) {
			ConfigurePressed(optionData);
		} else {
			Disable();
		}
	}

	//Configure interface
	private void ConfigureInterface(MetroPropertiesCellHash optionData, int version, int columnSize) {

		gameObject.name = optionData.ElementName;
		// Avatar is hidden by default; only the profile entry turns it back on further down.
		GetChildGameObject("SpriteAvatar").SetActive(false);

		string elementName = optionData.ElementName;
		string title = optionData.Title;
		string type = optionData.Type;
		var externalImage = optionData.ExternalImage;
		string remoteResorce = optionData.RemoteResource;
		bool hasNotification = optionData.HasNotifications;
		string notificationType = optionData.NotificationType;
		bool disabled = !optionData.Enabled;
		var background = optionData.Background;

		// An empty title hides both label and icon.
		if (!String.Empty.Equals (title)) {
			if (elementName.EqualsIgnoreCase ("changeRoom")) {
				// The label takes the next host's name as a format argument; with no host
				// available, the label text is left unchanged.
				HostItem hostItem = this.gameClient.GetNextAvailableHost ();
				if (hostItem != null) {
					this.labelTitle.text = Locales.Instance.Get ("PopupMenuOptions." + title, hostItem.Name);
				}
			} else {
				this.labelTitle.text = Locales.Instance.Get ("PopupMenuOptions." + title);
			}

			// Profile entries get no icon here, because their avatar is set later.
			if (!elementName.EqualsIgnoreCase ("profile")) {
				if (type.EqualsIgnoreCase ("checkbox")) {
					this.spriteIcon.SetActive (false);
					this.spriteIconCheckBox.SetActive (true);
					this.spriteIconCheckBox.UpdateSprite ("Metro" + title + "Icon");
				} else {
					var spriteTitle = title;
					// The Quit entry reuses the Logout icon.
					if (title.EqualsIgnoreCase ("Quit")) {
						spriteTitle = "Logout";
					}

					if (elementName.EqualsIgnoreCase("friends") && FriendsOnlineNotificationTemplate != null) {
						var notification = InstantiateObject (FriendsOnlineNotificationTemplate, transform);
						notification.SetSortingLayerRecursively ("Game popups");
						if (CurrentSprite != null) {
							var bounds = CurrentSprite.GetBounds();
							// Badge sits 13 units in from the top-right corner of the button
							// bounds.
							notification.transform.localPosition = new Vector3(bounds.max.x - 13f, bounds.max.y - 13f, 0f);
						}
					}

					// A tournament entry with an external image hides its label and icon, because
					// the remote image replaces them.
					if (elementName.EqualsIgnoreCase ("tournament") && !externalImage.Equals (String.Empty)) {
						this.labelTitle.SetActive (false);
						this.spriteIcon.SetActive (false);
					} else {
						// Example: title "Options" on a disabled entry gives the sprite
						// "MetroOptionsIcon-disabled".
						this.spriteIcon.SetSprite ("Metro" + spriteTitle + "Icon" + (disabled ? "-disabled" : String.Empty));
					}
				}
			}
		} else {
			this.labelTitle.SetActive (false);
			this.spriteIcon.SetActive (false);
		}

		//Init widget
		if (!disabled && type.EqualsIgnoreCase ("widget")) {
			if (elementName.EqualsIgnoreCase ("tournament")) {
				// GetOrAddComponent keeps a single WidgetTournamentButton even if configuration
				// runs more than once.
				this.gameObject.GetOrAddComponent<WidgetTournamentButton> ();
				
				if (!externalImage.Equals(String.Empty) && GameController.Instance.CurrentScene.HasTournamentNext) {
					this.labelTitle.SetActive (false);
					this.spriteIcon.SetActive (false);
					// Example: externalImage "banner" becomes "banner-color" when a next
					// tournament exists; the disabled branch below gives "banner-disabled"
					// instead.
					externalImage += "-color";
				} else if (GameController.Instance.CurrentScene != null && GameController.Instance.CurrentScene.HasTournamentNext) {
					this.spriteIcon.SetSprite ("Metro" + title + "Icon-color");
				}

				if (TournamentNotificationTemplate != null) {
					var notificationClock = InstantiateObject (TournamentNotificationTemplate, transform);
					notificationClock.SetSortingLayerRecursively ("Game popups");
					if (CurrentSprite != null) {
						var bounds = CurrentSprite.GetBounds();
						notificationClock.transform.localPosition = new Vector3(bounds.max.x - 13f, bounds.max.y - 13f, 0f);
					}
				}
			}
		} else if (disabled && !externalImage.Equals(String.Empty) && elementName.EqualsIgnoreCase ("tournament")) {
			this.labelTitle.SetActive (false);
			this.spriteIcon.SetActive (false);
			externalImage += "-disabled";
		}

		if (!String.Empty.Equals (externalImage)) {
			// After the load attempt, whatever its outcome, the remote renderer is raised one
			// sorting step. GetGameObjectSafe guards against the widget having been destroyed
			// before the download finished.
			Action<bool> OnSpriteLoad = delegate (bool success) {
				var ob = this.GetGameObjectSafe();
				if (ob) {
					var xs = ob.GetComponent<RemoteSprite>();
					if (xs != null && xs.RemoteRenderer != null) {
						xs.RemoteRenderer.sortingOrder += 1;
					}
				}
			};
			// Without a title, the locale-specific variant of the image is requested for the
			// current locale code.
			if (String.Empty.Equals (title)) {
				gameObject.GetComponent<RemoteSprite> ().SetSpriteLocale (String.Format("graphicsResources/mobile/common/menuMetro/{0}", externalImage), Locales.Instance.LocaleCode, OnSpriteLoad);
			} else {
				gameObject.GetComponent<RemoteSprite> ().SetSprite(String.Format("graphicsResources/mobile/common/menuMetro/{0}", externalImage), OnSpriteLoad);
			}
			// Background is hidden because the remote image covers the button.
			this.spriteBackgroundColor.SetActive (false);
		} else if (elementName.EqualsIgnoreCase ("profile")) {
			var goSpriteAvatar = GetChildGameObject ("SpriteAvatar");
			goSpriteAvatar.SetActive (true);

			this.spriteIcon.SetActive (false);
			this.spriteBackgroundColor.SetActive (false);

			var ars = goSpriteAvatar.GetComponent<AvatarRemoteSprite>();
			ars.SetAvatarSprite (this.gameClient.GetPlayerTalsavikId (), AvatarRemoteSprite.AvatarType.MediumAvatar);
		} else {
			// Background is gray when disabled, blue when Background is "blue", and green
			// otherwise.
			this.spriteBackgroundColor.SetSprite (disabled ? "MetroGrayMenuButton" : (background == "blue" ? "MetroBlueMenuButton" : "MetroGreenMenuButton"));
		}
			
		var sprBand = GetChildSprite("SpriteBand");
		sprBand.SetActive(optionData.HasSpriteBand);
		if (type.EqualsIgnoreCase ("checkbox")) {
			// Element names are matched exactly and case-sensitively here, unlike most comparisons
			// in this class.
			switch (elementName) {
			case "effects":
				this.spriteIconCheckBox.SetChecked(AudioManager.GetInstance().IsSfxEnabled());
				break;
			case "music":
				this.spriteIconCheckBox.SetChecked(AudioManager.GetInstance().IsMusicEnabled());
				break;
			case "chatbutton":
				this.spriteIconCheckBox.SetChecked(this.gameClient.IsChatEnabled);
				break;
			default:
				// Other checkbox entries optionally load a remote sprite, cached in memory by
				// version.
				if (!string.IsNullOrEmpty (remoteResorce)) {
					spriteIconCheckBox.AddRemoteSprite (remoteResorce, cacheType: DownloadController.CacheType.VersionMem);
				}
				break;
			}

			this.spriteBackgroundColor.SetSprite (this.spriteIconCheckBox.IsChecked () ? "MetroBlueMenuButton" : "MetroBlueMenuButton");
		} else  {
			this.spriteIconCheckBox.SetActive (false);
		}

		//Notification Icon
		if (hasNotification && !elementName.Equals("notifications")) {
			if (Node.CurrentScene.NotifyIconTemplate != null) {
				var icon = InstantiateObject(Node.CurrentScene.NotifyIconTemplate, transform);
				icon.name = elementName + "_IconPosition";
				if (CurrentSprite != null) {
					var bounds = CurrentSprite.GetBounds();
					// This badge sits at the top-left corner, mirroring the top-right placement of
					// the other badges.
					icon.transform.localPosition = new Vector3 (bounds.min.x + 13f, bounds.max.y - 13f, 0f);
				}
				icon.SetSortingLayerRecursively(this.GetSortingLayer());
				// Keeps the icon drawn above the button within the widget's own sorting layer.
				icon.IncSortingOrderRecursively(this.GetSortingOrder() + 5);
				notifyIcon = icon.GetComponent<NotificationIcon>();
				if (notificationType.EqualsIgnoreCase("friends")) {
					// Unsubscribing before subscribing keeps exactly one subscription if the same
					// widget is configured again.
					Node.CurrentScene.OnGatherUnreadCount -= UpdateFriendsNotificationsCount;
					Node.CurrentScene.OnGatherUnreadCount += UpdateFriendsNotificationsCount;
				}
			}
			// Runs whenever the entry has notifications, even when no icon template exists.
			Node.CurrentScene.UpdateNotifications();
		}

		if (elementName.Equals("notifications") && InboxNotificationTemplate != null) {
			var notification = InstantiateObject (InboxNotificationTemplate, transform);
			notification.SetSortingLayerRecursively ("Game popups");
			if (CurrentSprite != null) {
				var bounds = CurrentSprite.GetBounds();
				notification.transform.localPosition = new Vector3(bounds.max.x - 13f, bounds.max.y - 13f, 0f);
			}
		}
	}

	/// <summary>
	/// Handler for the scene's OnGatherUnreadCount: it hides the badge at zero, shows it otherwise,
	/// and returns the count.
	/// </summary>
	private int UpdateFriendsNotificationsCount()
	{
		int count = GetFriendsNotifications();
		if (notifyIcon != null) {
			notifyIcon.SetActive(count > 0);
			notifyIcon.SetCount(count);
		}
		return count;
	}

	private int GetFriendsNotifications()
	{
		// Zero when the friends feature is off; otherwise the number of received friend requests.
		var unreadCount =  !gameClient.FeaturesFriends()
			? 0
			: FriendListManager.Instance.ReceivedRequestList.Count();
		return unreadCount;
	}

	//Configure pressed
	private void ConfigurePressed(MetroPropertiesCellHash optionData) {
		// The type is read at touch time from the same optionData passed to Init; unrecognised
		// types do nothing.
		OnTouched = (Button _) => {
			var type = optionData.Type;
			switch (type) {
			case "popup": 
				OpenPopup(optionData.ElementName);
				break;
			case "link": 
				// "link" opens in a webview, "link_external" in the system browser, and
				// "link_store" in the app store.
				OpenUrl(optionData.Link, true, false);
				break;
			case "link_external": 
				OpenUrl(optionData.Link, false, false);
				break;
			case "link_store": 
				OpenUrl(optionData.Link, false, true);
				break;
			case "checkbox": 
				ToggleCheckBox(optionData.ElementName);
				break;
			case "action":
				LaunchAction(optionData.ElementName);
				break;
			case "widget":
				OnTouchedWidget(optionData.ElementName);
				break;
			case "knock_campaign":
				// Decision point text is parsed into the enum, falling back to NONE when it does
				// not match.
				var enumText = optionData.DecisionPoint;
				CampaignManager.KnockDecisionPoint(
					EnumExt.ToEnumDefault(enumText, CampaignManager.DecisionPoint.NONE));
				break;
				case "minigame":
					OpenMinigame();
					break;
				}
			
		};
	}

	private void OnTouchedWidget(string name) {
		if (name.EqualsIgnoreCase ("tournament")) {
			gameObject.GetComponent<WidgetTournamentButton> ().OnTouched (this);
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// The name compared here is the GameObject name, which ConfigureInterface set to
		// ElementName.
		if (name.EqualsIgnoreCase ("tournament")) {
			var wtb = gameObject.GetComponent<WidgetTournamentButton> ();
			if (wtb) {
				wtb.Update ();
			}
		}
	}
		
	private void LaunchAction(string name) {
		switch (name) {
		case "exit": 
			// When the current scene is a BaseGameScene, its back button handling is used;
			// otherwise the connection is forced to disconnect, go to login and clear the token.
			this.gameClient.lastCampaignShowSeconds = 0;
			var scene = GameController.GetCurrentScene () as BaseGameScene;
			if (scene != null)
			{
				scene.OnBackButtonPressed ();
			}
			else
			{
				GameController.Instance.Connection.ForceDisconnect (DisconnectionFlag.GoToLogin | DisconnectionFlag.ClearToken, null);
			}
			break;
		case "changeroom": 
			var hostItem = gameClient.GetNextAvailableHost ();
			if (hostItem != null) {
				// The menu closes in the callback whatever the ok value is.
				GameController.Instance.Connection.MigrateHost (hostItem, delegate(bool ok) {
					metroMenu.Close();
				});
			}
			break;
		case "quit": 
			// Only the left button confirms; any other result just dismisses the dialog.
			ShowDialog(String.Empty, "PopupGeneric.Exit", (PopupGeneric.ResultCode c) =>
			          {
				if (c == PopupGeneric.ResultCode.LeftButton)
				{
					Application.Quit();
				}
			});
			break;
		case "backtoguest":
			ShowDialog(String.Empty, "PopupGeneric.BackToGuest", (PopupGeneric.ResultCode c) =>
			          {
				if (c == PopupGeneric.ResultCode.LeftButton)
				{
					GuestUIControler.BackToGuest();
				}
			});
			break;
		}
	}

	void OpenMinigame()
	{
		// The three minislots uids open the native popup when MinislotsNative is set; every other
		// uid, or native off, opens the webview lobby.
		switch (this.gameClient.MinigameUid) {
		case "minislots":
		case "minislots_v2":
		case "minislots_v2_parchis":
			if (DefaultGameServerSettings.Options.MinislotsNative) {
				this.OpenPopup<PopupMiniGame> (p => {
					p.Init (this.gameClient.MinigameUid, string.Empty);
				});
			} else {		
				Utils.OpenMiniGameView(PopupMiniGameWebview.MinigameType.MiniGameLobby,this.gameClient.MinigameUid);
			}
			break;
		default:
			Utils.OpenMiniGameView(PopupMiniGameWebview.MinigameType.MiniGameLobby,this.gameClient.MinigameUid);
			break;
		}

	}

	[System.Obsolete("DEPRECATED! We now use the HTML5 store", true)]
	void OpenPopupPowerUps()
	{
	}

	void OpenPopup(string name)
	{
		// Empty names are ignored.
		if(String.Empty.Equals(name)) { return; }
		switch (name) 
		{
		case "profile":
			this.gameClient.RequestUserProfile (this.gameClient.GetPlayerTalsavikId ());
			break;
		case "coins_store":
			this.gameClient.RequestCurrencyPacks (CurrencyType.Coins);
			break;
		case "credits_store":
			this.gameClient.RequestCurrencyPacks (CurrencyType.Credits);
			break;
		case "friends":
			if(gameClient.FeaturesFriends())
			{
				FriendListManager.Instance.WidgetFriendList.ShowWidget();
			}
			// The menu closes even when the friends feature is off and no widget is shown.
			metroMenu.Close ();
			break;
		case "options":
			this.OpenPopup<PopupConfiguration>(p =>
				{
					p.Init ();
				});
			break;
		case "notifications":
			GameController.GetCurrentScene().Map(currentScene => currentScene.OpenInbox());
			break;
		case "invite_friends":
			gameClient.ShareGame ();
			break;
		case "more_games":
			// Sends the platform label as "environment", then parses the response as a JSON array
			// for the popup; on error it only logs.
			var envMap = new Dictionary<string, object> ();
			envMap.Add ("environment", ProjectSettings.GetPlatformLabel ());
			string url = ProjectSettings.GetGameHost() + "/home/game/otherGames";
			Debug.LogFormat("MoreGame URL: {0}", url);
			HTTPClient.GetInstance ().Get (url, envMap, response => {
				if (response.HasError) {
					Debug.LogError ("Error requesting other games. Url: " + url + " Error: " + response.Error);
				} else {
					var games = response.GetResultString().arrayListFromJson();
					this.OpenPopup<PopupMoreGames>(p =>
						{
							p.Init (games);
						});
				}
			});
			break;
		case "ranking":
			RankingManager.RequestRanking ();
			break;
		case "store_webview":
			PopupWebview.OpenWebview<PopupStoreWebview>(p => {
				p.Init(openInventory: false);
			});
			break;
		}
	}

	void OpenUrl(string link, bool webview, bool store) {
		if(String.Empty.Equals(link)) { return; }
		// The store flag takes precedence over webview.
		if (store) {
			Utils.OpenAppStore (link);
		} else if(webview) {
			// Subscribing before Close makes the webview open only after the menu has finished
			// dying; the link is passed through Locales first.
			metroMenu.OnPostDie += _ => {
				Utils.OpenInWebView(Locales.Instance.Get(link), false, true, true);
			};
			metroMenu.Close();
		} else {
			// The link is resolved through Locales before opening.
			Application.OpenURL(Locales.Instance.Get(link));
		}
	}

	void ToggleCheckBox(string name) {
		if(String.Empty.Equals(name)) { return; }
		// The box is toggled first, and its new state is then read back, so each setting follows
		// the checked state shown.
		spriteIconCheckBox.ToggleChecked();
		this.spriteBackgroundColor.SetSprite (spriteIconCheckBox.IsChecked () ? "MetroBlueMenuButton" : "MetroBlueMenuButton");
		switch (name) 
		{
		case "effects":
			AudioManager.GetInstance().SetSfxEnabled(spriteIconCheckBox.IsChecked());
			break;
		case "music":
			AudioManager.GetInstance().SetMusicEnabled(spriteIconCheckBox.IsChecked());
			break;
		case "chatbutton":
			this.gameClient.IsChatEnabled = spriteIconCheckBox.IsChecked();
			break;
		}
	}
}
