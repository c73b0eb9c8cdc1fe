/*
 * Routes campaign commands by name to handlers that act on the running game. Handlers open popups,
 * stores and links, start purchases, change the theme, send requests through GameClient, or show
 * toasts. ProcessCommand logs every call first, even one with a null name, and then dispatches.
 * Handlers read their settings from content, and ProcessPayment and ProcessLink also read the data
 * table. Scene-dependent handlers run their action through Map on
 * GameController.GetCurrentScene(), and several check IsLobby or IsGame before casting the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TalsaVik.Actors.Campaign;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using TaldaRio.Scripts.Popups;
using TaldaRio.Widgets.Toasts;
using UnityEngine;

namespace TaldaRio
{
	public static partial class CampaignCommandProcessor
	{
		public static void ProcessCommand(string name, Hashtable content, Hashtable data)
		{
			LogCommand(name, content, data);
			// A null name is still logged above, but it is not dispatched.
			if (name == null)
			{
				return;
			}
			// Names are matched exactly and case-sensitively. A name not listed here does nothing.
			switch (name)
			{
			case "payment.pack":
				ProcessPayment(content, data);
				break;
			case "open.store":
				ProcessOpenStore(content, data);
				break;
			case "open.friends":
				ProcessOpenFriends(content, data);
				break;
			case "open.tournament":
				ProcessOpenTournaments(content, data);
				break;
			case "tournament.register":
				ProcessTournamentRegister(content, data);
				break;
			case "open.profile":
				ProcessOpenProfile(content, data);
				break;
			case "open.ranking":
				ProcessOpenRanking(content, data);
				break;
			case "open.freecoins":
				ProcessOpenFreecoins(content, data);
				break;
			case "open.extrabonus":
				ProcessOpenExtraBonus(content, data);
				break;
			case "ad.reward":
				ProcessAdReward(content, data);
				break;
			case "metro":
				ProcessMetro(content, data);
				break;
			case "theme":
				ProcessTheme(content, data);
				break;
			case "minigame":
				ProcessMinigame(content, data);
				break;
			case "link":
				ProcessLink(content, data);
				break;
			case "game":
				ProcessGame(content, data);
				break;
			case "game.exit":
				ProcessGameExit(content, data);
				break;
			case "fastpromo":
				ProcessFastpromo(content, data);
				break;
			case "delete.currency":
				ProcessDeleteCurrency(content, data);
				break;
			case "share":
				ProcessShare(content, data);
				break;
			case "reconnect":
				ProcessReconnect(content, data);
				break;
			case "reload":
				ProcessReload(content, data);
				break;
			case "open.minigames":
				ProcessMinigameMetroMenu(content, data);
				break;
			case "lobby.buttons":
				ProcessLobbyButtons(content, data);
				break;
			case "increaseBet":
				ProcessIncreaseBet(content, data);
				break;
			case "bingo.minilobby":
				ProcessMinilobby(content, data);
				break;
			case "game.settings":
				ProcessGameSettings(content, data);
				break;
			case "login.facebook":
				ProcessLoginFacebook();
				break;
			case "login.facebook.cancel":
				CancelFacebookLogin();
				break;
			case "toast":
				ProcessToast(content, data);
				break;
			case "label.specialoffer":
				ProcessLabelSpecialOffer(content, data);
				break;
			case "open.slots":
				ProcessOpenSlots(content, data);
				break;
			case "tournament.paytable":
				ProcessTournamentPayTable(content, data);
				break;
			case "open.extrabonus.payment":
				ProcessOpenExtrabonusPayment(content, data);
				break;
			case "facebook.app_request":
				ProcessFBAppRequest(content, data);
				break;
			case "bingo.openPopupTournaments":
				// This is the only case that passes the command name on, forwarding it to the game
				// client.
				PersonalizedProcessCommand(name, content, data);
				break;
			}
		}

		/// <summary>
		/// Forwards the name and both tables unchanged to GameClient.ProcessCommand.
		/// </summary>
		private static void PersonalizedProcessCommand(string commandName, Hashtable content, Hashtable data)
		{
			GameClient.Instance.ProcessCommand(commandName, content, data);
		}

		private static void ProcessOpenExtrabonusPayment(Hashtable content, Hashtable data)
		{
			GameController.GetCurrentScene().Map(delegate(Scene currentScene)
			{
				// The item index defaults to -1 when content has no "item" key.
				currentScene.OpenVipRoulette(content.GetInt("item", -1));
			});
		}

		private static void ProcessTournamentPayTable(Hashtable content, Hashtable data)
		{
			GameController.GetCurrentScene().Map(delegate(Scene currentScene)
			{
				currentScene.OpenPayTable();
			});
		}

		private static void ProcessOpenExtraBonus(Hashtable content, Hashtable data)
		{
			GameController.GetCurrentScene().Map(delegate(Scene currentScene)
			{
				// Acts only in the lobby. In any other scene, or when the scene is not a
				// LobbyScene, nothing happens.
				if (currentScene.IsLobby)
				{
					LobbyScene lobbyScene = currentScene as LobbyScene;
					if (lobbyScene != null)
					{
						lobbyScene.CollectDailyBonus();
					}
				}
			});
		}

		private static void ProcessOpenSlots(Hashtable content, Hashtable data)
		{
			GameController.GetCurrentScene().Map(delegate(Scene currentScene)
			{
				// Uses OpenPopupUnique, and the popup is initialized with content's uid, which
				// defaults to "minislots".
				currentScene.OpenPopupUnique<PopupMiniGame>(delegate(PopupMiniGame p)
				{
					p.Init(content.GetString("uid", "minislots"));
				});
			});
		}

		private static void ProcessLabelSpecialOffer(Hashtable content, Hashtable data)
		{
			GameController.GetCurrentScene().Map(delegate(Scene currentScene)
			{
				// The whole content table is passed on so the lobby can configure the offer.
				// Non-lobby scenes ignore the command.
				if (currentScene.IsLobby)
				{
					LobbyScene lobbyScene = currentScene as LobbyScene;
					lobbyScene.ConfigureSpecialOffer(content);
				}
			});
		}

		private static void ProcessLoginFacebook()
		{
			GameController.Instance.Connection.MatchFacebookAccount();
		}

		private static void CancelFacebookLogin()
		{
			GameController.Instance.Connection.CancelFacebookLogin();
		}

		private static void ProcessMinilobby(Hashtable content, Hashtable data)
		{
			GameController.GetCurrentScene().Map(delegate(Scene currentScene)
			{
				if (currentScene.IsGame)
				{
					// The room list defaults to an empty list when "rooms" is absent, so the game
					// scene always receives a list.
					List<Hashtable> rooms = content.GetList("rooms", new List<Hashtable>());
					(currentScene as BaseGameScene).OnReceivedMinilobby(rooms);
				}
			});
		}

		private static void ProcessGameSettings(Hashtable content, Hashtable data)
		{
			GameController.GetCurrentScene().Map(delegate(Scene currentScene)
			{
				if (currentScene.IsGame)
				{
					// The settings default to an empty table when "settings" is absent.
					Hashtable settings = content.GetHash("settings", new Hashtable());
					(currentScene as BaseGameScene).OnReceivedGameSettings(settings);
				}
			});
		}

		private static void ProcessIncreaseBet(Hashtable content, Hashtable data)
		{
			long num = GameController.Instance.Client.GetRoomBetCoins();
			// The toast message shows twice the current room bet along with the player's nickname.
			// Accepting passes the current bet, not the doubled one, to RequestIncreaseBet: a
			// 500-coin room shows 1000 and sends 500.
			DecisionToastData data2 = new DecisionToastData(Locales.Instance.Get("ToastIncreaseBet.DoBet", num * 2, GameController.Instance.Client.Player.UserVariables.NickName), 180f, delegate
			{
				GameController.Instance.Client.RequestIncreaseBet(num);
			});
			ToastManager.Instance.AddNewToastData(data2);
		}

		private static void ProcessLobbyButtons(Hashtable content, Hashtable data)
		{
			GameController.GetCurrentScene().Map(delegate(Scene currentScene)
			{
				if (currentScene.IsLobby)
				{
					LobbyScene lobbyScene = currentScene as LobbyScene;
					// The whole content table configures the lobby buttons. Non-lobby scenes
					// ignore the command.
					lobbyScene.ConfigureLobbyButtons(content);
				}
			});
		}

		private static void ProcessPayment(Hashtable content, Hashtable data)
		{
			// The pack is read from data.pack_data.pack, and each missing level defaults to an
			// empty table. A missing pack therefore reaches the platform check below and ends with
			// a warning.
			Hashtable hash = data.GetHash("pack_data", new Hashtable());
			Hashtable hash2 = hash.GetHash("pack", new Hashtable());
			string platform = hash2.GetString("paymentPlatform");
			string uid = hash2.GetString("paymentUid");
			if (!platform.IsValid())
			{
				PSLog.W(CommonLogCategories.Campaigns).Invoke(PSLog.Format(":CampaignCommandProcessor: ProcessPayment can not continue because paymentPlatform is null or empty"));
				return;
			}
			// The platform is checked before the uid because a BoaCompra pack is built from the
			// whole pack table and does not need paymentUid. Any other valid platform needs
			// paymentUid and goes through the platform store.
			if (platform == "BOACOMPRA")
			{
				BoaCompraPayments.CurrencyPack pack = new BoaCompraPayments.CurrencyPack(hash2);
				BoaCompraPayments.Instance.BeginPurchase(pack, PaymentZone.CAMPAIGN, null, null, null, true);
				return;
			}
			if (!uid.IsValid())
			{
				PSLog.W(CommonLogCategories.Campaigns).Invoke(PSLog.Format(":CampaignCommandProcessor: ProcessPayment can not continue because paymentUid is null or empty"));
				return;
			}
			PlatformPayments.GenericProduct product = new PlatformPayments.GenericProduct(uid);
			// The purchase result is only logged here. The error key is handed to BeginPurchase.
			PlatformPayments.Instance.BeginPurchase(product, PaymentZone.CAMPAIGN, delegate(string result, PaymentReceipt receipt)
			{
				Debug.Log((object)(":PURCHASE: starter pack => " + result));
			}, "PopupError.StarterPackBuy");
		}

		private static void ProcessOpenStore(Hashtable content, Hashtable data)
		{
			// Types are matched exactly, including the capitalized "InventoryItems". Four types
			// request currency packs, and "items" opens the store webview, optionally at the
			// inventory. A missing or unknown type does nothing.
			switch (content.GetString("type", string.Empty))
			{
			case "coins":
				GameClient.Instance.RequestCurrencyPacks(CurrencyType.Coins);
				break;
			case "credits":
				GameClient.Instance.RequestCurrencyPacks(CurrencyType.Credits);
				break;
			case "powerups":
				GameClient.Instance.RequestCurrencyPacks(CurrencyType.PowerUps);
				break;
			case "InventoryItems":
				GameClient.Instance.RequestCurrencyPacks(CurrencyType.Items);
				break;
			case "items":
			{
				bool openInventory = content.GetBool("openInventory");
				PopupWebview.OpenWebview<PopupStoreWebview>(delegate(PopupStoreWebview p)
				{
					p.Init(null, openInventory);
				});
				break;
			}
			}
		}

		private static void ProcessOpenFriends(Hashtable content, Hashtable data)
		{
			// The invite popup opens inside the callback given to EnsureLoggedIn, so it waits on
			// that login check. The two strings are passed through to EnsureLoggedIn.
			FacebookController.EnsureLoggedIn(delegate
			{
				GameController.GetCurrentScene().Map(delegate(Scene currentScene)
				{
					currentScene.OpenPopup<PopupInviteFriends>(delegate(PopupInviteFriends p)
					{
						p.Init();
					});
				});
			}, "facebook.loginreminder", "PopupSystem.FacebookLoginReminder");
		}

		private static void ProcessTournamentRegister(Hashtable content, Hashtable data)
		{
			GameClient.Instance.RequestTournamentJoin();
		}

		private static void ProcessOpenTournaments(Hashtable content, Hashtable data)
		{
			GameController.GetCurrentScene().Map((Action<Scene>)delegate(Scene currentScene)
			{
				currentScene.RequestTournamentNext();
			});
		}

		private static void ProcessOpenProfile(Hashtable content, Hashtable data)
		{
			long num = content.GetLong("id", -1L);
			// An id of zero or less, including the -1 default when "id" is absent, opens the
			// player's own profile. For example, 0 opens the player's own profile and 123 opens
			// user 123's.
			GameClient.Instance.RequestUserProfile((num <= 0) ? GameClient.Instance.GetPlayerTalsavikId() : num);
		}

		private static void ProcessOpenRanking(Hashtable content, Hashtable data)
		{
			RankingManager.RequestRanking();
		}

		private static void ProcessOpenFreecoins(Hashtable content, Hashtable data)
		{
			GameClient.Instance.OpenPopupFreeCoins();
		}

		private static void ProcessAdReward(Hashtable content, Hashtable data)
		{
		}

		private static void ProcessMetro(Hashtable content, Hashtable data)
		{
		}

		private static void ProcessTheme(Hashtable content, Hashtable data)
		{
			string theme = content.GetString("theme", string.Empty);
			// An empty or missing theme leaves the current theme unchanged.
			if (!theme.IsEmpty())
			{
				ThemeManager.Instance.UpdateTheme(theme);
			}
		}

		private static void ProcessMinigame(Hashtable content, Hashtable data)
		{
			Utils.OpenMiniGameView(PopupMiniGameWebview.MinigameType.MiniGamePopup, content.GetString("uid", "minislots"));
		}

		private static void ProcessMinigameMetroMenu(Hashtable content, Hashtable data)
		{
			// Only stores the uid on GameClient, defaulting to "minislots". Nothing is opened
			// here.
			string text = content.GetString("uid", "minislots");
			GameClient.Instance.MinigameUid = text;
		}

		private static void ProcessLink(Hashtable content, Hashtable data)
		{
			List<string> list = content.GetList<string>("URI", new List<string>());
			bool flag = content.GetBool("webView");
			Hashtable hash = data.GetHash("uri_data", new Hashtable());
			int num = hash.GetInt("uri", 0);
			// uri_data.uri chooses which entry of URI to open, and it defaults to 0. An
			// out-of-range index, such as -1 or 3 with two URIs, falls back to the first entry.
			string text = ((num < 0 || num > list.Count - 1) ? list[0] : list[num]);
			// webView true opens an in-app view with a close button and dim; otherwise the link
			// opens in the external browser.
			if (flag)
			{
				Utils.OpenInWebView(text, transparent: false, showCloseButton: true, showDim: true);
			}
			else
			{
				Utils.OpenInBrowser(text);
			}
		}

		private static void ProcessGame(Hashtable content, Hashtable data)
		{
			// Only a "call" of exactly "room.play" is acted on, and the whole content table is
			// handed to RoomPlay.
			if (content.ContainsKey("call") && !(content.GetString("call") != "room.play"))
			{
				GameClient.Instance.RoomPlay(content);
			}
		}

		private static void ProcessGameExit(Hashtable content, Hashtable data)
		{
			// Leaves the game by running the current scene's back-button handling.
			GameController.Instance.CurrentScene.OnBackButtonPressed();
		}

		private static void ProcessFastpromo(Hashtable content, Hashtable data)
		{
			string promo = content.GetString("promo", string.Empty);
			// An empty or missing promo sends no request.
			if (!string.IsNullOrEmpty(promo))
			{
				GameClient.Instance.RequestGrantFastPromo(promo);
			}
		}

		private static void ProcessDeleteCurrency(Hashtable content, Hashtable data)
		{
			string text = content.GetString("reason", string.Empty);
			long inTip = content.GetLong("tip");
			// A missing reason becomes an empty string, and a missing currency becomes the
			// CurrencyType whose value is 0.
			CurrencyType currencyType = (CurrencyType)content.GetInt("currency", 0);
			GameClient.Instance.RequestDeleteCurrency(text, inTip, currencyType);
		}

		private static void ProcessShare(Hashtable content, Hashtable data)
		{
			GameClient.Instance.ShareGame();
		}

		private static void ProcessReconnect(Hashtable content, Hashtable data)
		{
			GameClient.Instance.Reconnect();
		}

		private static void ProcessReload(Hashtable content, Hashtable data)
		{
			Debug.Log("NotImplemented");
		}

		private static void ProcessToast(Hashtable content, Hashtable data)
		{
			// A missing or unparseable type becomes Info. A missing title or message falls back to
			// the literal "Title" or "Body".
			MessageToastData.MessageType messageType = content.GetString("type", "Info").ToEnumDefault(MessageToastData.MessageType.Info);
			ToastManager.FireToast(messageType, content.GetString("title", "Title"), content.GetString("message", "Body"));
		}

		private static void ProcessFBAppRequest(Hashtable content, Hashtable data)
		{
			// Uses "Talsavik" as the message when content has none.
			string message = content.GetString("message", "Talsavik");
			GameController.Instance.FBController.OpenAppRequest(message);
		}

		private static void LogCommand(string name, Hashtable content, Hashtable data)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (content != null)
			{
				foreach (DictionaryEntry item in content)
				{
					// Entries are appended as key:value with no separator, so {a=1, b=2} logs
					// "a:1b:2". Hashtable order is not fixed, so entries can appear in any order.
					stringBuilder.AppendFormat("{0}:{1}", item.Key, item.Value);
				}
			}
			else
			{
				stringBuilder.Append("null");
			}
			StringBuilder stringBuilder2 = new StringBuilder();
			if (data != null)
			{
				foreach (DictionaryEntry datum in data)
				{
					stringBuilder2.AppendFormat("{0}:{1}", datum.Key, datum.Value);
				}
			}
			else
			{
				stringBuilder2.Append("null");
			}
			// A null table prints as "null", so the log line is written even when content or data
			// is missing.
			PSLog.L(CommonLogCategories.Campaigns).Invoke(PSLog.Format(":CampaignCommandProcessor: Received command {0} with params: content [{1}] data [{2}]", name, stringBuilder.ToString(), stringBuilder2.ToString()));
		}
	}
}
