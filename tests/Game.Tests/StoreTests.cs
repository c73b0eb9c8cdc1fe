using System;
using System.IO;
using System.Linq;
using Host = PlayerHost.Player;
using TaldaRio;
using TaldaRio.Popups;
using TaldaRio.Popups.Guest;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
	// Runs a class's tests by name: the store tests share one game in the lobby and the one that leaves it (VIP, to the lounge) comes last.
	public class ByName : Xunit.Sdk.ITestCaseOrderer
	{
		public System.Collections.Generic.IEnumerable<T> OrderTestCases<T>(System.Collections.Generic.IEnumerable<T> cases) where T : Xunit.Abstractions.ITestCase
			=> cases.OrderBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
	}

	// The coin store, the item store and VIP access, run from the lobby.
	[TestCaseOrderer("Game.Tests.ByName", "Game.Tests")]
	public class StoreTests
	{
		static readonly string ServerData = RoomsTests.DataWith(RoomsTests.ReturningGuest);

		// A copy of the shipped server data with some files replaced (path relative to the data folder -> its text).
		static string DataWith(params (string file, string text)[] files) => RoomsTests.DataWith(files.Prepend(RoomsTests.ReturningGuest).ToArray());

		static Transform Shown<T>(string child) where T : Component
		{
			Transform b = null;
			Assert.True(Host.WaitFor(() => (b = UnityEngine.Object.FindObjectsOfType<T>().Select(t => t.transform.Find(child)).FirstOrDefault(x => x != null)) != null, 30), typeof(T).Name + "/" + child + " not shown");
			return b;
		}

		// Taps the named child of the open popup or widget T, as a touch on its place on the screen.
		static void Tap<T>(string child) where T : Component
		{
			Transform b = Shown<T>(child);
			string path = b.name;
			for (Transform t = b.parent; t != null; t = t.parent) path = t.name + "/" + path;
			Assert.True(Host.Tap(path), "no object " + path);
		}

		// The game these tests started stays in the lobby for the next one (each brings its server data and closes what it opened); else it starts again.
		static void GuestToLobby(string data = null)
		{
			Server.GameServer.Start(data ?? ServerData);
			if (started && GameController.GetCurrentScene() is Bingo.BingoLobbyScene && GameClient.Instance.IsLoggedIn && StoreController.IsInitialized && UnityEngine.Object.FindObjectOfType<PopupLoading>() == null)
				return;
			started = false;
			Host.Paced = true;
			// A game started before in this process: billing is set up again at login, as at a fresh start.
			typeof(StoreController).GetProperty("IsInitialized").SetValue(null, false);
			Host.Start(Path.Combine(Path.GetTempPath(), "bingo-store-test-" + Path.GetRandomFileName()));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is LoginScene, 60), "LoginScene was not reached\n" + Host.Look());
			Host.Wait(2);
			Tap<PopupLoginSelector>("ButtonGuestLogin");
			Tap<PopupLoginGuestAdvice>("ButtonGuestLogin");
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && StoreController.IsInitialized, 60), "the lobby was not reached");
			Host.Wait(10);
			started = true;
		}

		static bool started;

		static void ClosePopups()
		{
			var scene = GameController.GetCurrentScene();
			scene.ClosePopup<PopupError>();
			scene.ClosePopup<PopupPurchaseFeedback>();
			scene.ClosePopup<PopupStore>();
			Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupLoading>() == null, 10);
			Host.Wait(2);
		}

		static void OpenCoinStoreAndBuyTheFirstBand()
		{
			Tap<UserEconomyInfoWidget>("ButtonCoins");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectsOfType<StoreBandWidget>().Length == 3, 10), "the store shows no packs");
			Host.Wait(2);
			Assert.Contains("\"Chest of coins\"", Host.Look());
			Tap<PopupStore>("VirtualBandsList/Band1/StoreBandWidget(Clone)/ButtonBuy");
		}

		// The coin store lists the server's packs; a purchase from the player ends unpaid and credits nothing.
		[Fact]
		public void CoinStorePurchaseEndsUnpaid()
		{
			GuestToLobby();
			long coins = GameClient.Instance.Player.UserVariables.Coins;
			OpenCoinStoreAndBuyTheFirstBand();
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupError>() != null, 10), "no purchase error shown");
			Assert.Contains("\"PopupError.PurchaseGenericFailed\"", Host.Look());
			Assert.Equal(coins, GameClient.Instance.Player.UserVariables.Coins);
			Assert.Empty(StoreController.Instance.GetPendingReceipts());
			ClosePopups();
		}

		// A purchase the test pays goes through the receipt check on the server, which credits the pack.
		[Fact]
		public void PaidPurchaseIsVerifiedAndCredited()
		{
			GuestToLobby(DataWith(
				("rest/POST/api/payment/{}/{}.json", "{ \"consume\": true }"),
				("sfs/currency.userPayments.json", "{ \"params\": { \"paymentsCount\": 1, \"payments\": [ { \"currencyType\": 0, \"pack\": { \"idCurrencyPack\": 13, \"amount\": 150000, \"currencyType\": 0, \"title\": \"Chest of coins\" } } ] }," +
					" \"push\": [ { \"event\": \"userVariablesUpdate\", \"variables\": { \"p\": [155000, 20, 0, 0, 100, 0, 0] } } ] }")));
			StandInStore.PayNextPurchase();
			OpenCoinStoreAndBuyTheFirstBand();
			Assert.True(Host.WaitFor(() => GameClient.Instance.Player.UserVariables.Coins == 155000, 10), "the pack was not credited");
			Assert.Empty(StoreController.Instance.GetPendingReceipts());
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupPurchaseFeedback>() != null, 5), "no purchase feedback");
			Assert.Null(UnityEngine.Object.FindObjectOfType<PopupError>());
			ClosePopups();
		}

		// A paid receipt the server refuses stays pending and the player is asked to verify it again; the next check, once the server accepts it, clears it.
		[Fact]
		public void RefusedReceiptStaysPendingUntilVerifiedAgain()
		{
			GuestToLobby();
			StandInStore.PayNextPurchase();
			OpenCoinStoreAndBuyTheFirstBand();
			Assert.True(Host.WaitFor(() => StoreController.Instance.GetPendingReceipts().Count == 1, 10), "no pending receipt");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupGeneric>() != null, 10), "not asked to verify again");
			var pending = StoreController.Instance.GetPendingReceipts();
			Assert.Equal("bingo.coins.150000", Assert.Single(pending).Id);
			GameController.GetCurrentScene().ClosePopup<PopupGeneric>();
			ClosePopups();
			Server.GameServer.Start(DataWith(("rest/POST/api/payment/{}/{}.json", "{ \"consume\": true }")));
			StoreController.Instance.VerifyPendingReceipts();
			Assert.True(Host.WaitFor(() => StoreController.Instance.GetPendingReceipts().Count == 0 && StoreController.Instance.ShowStartupVerify, 10), "the receipt was not verified again");
			Server.GameServer.Start(ServerData);
		}

		// A VIP-locked room asks for the VIP item (as its cover does); the lounge offers it and buying it with coins is confirmed.
		[Fact]
		public void VipAccessIsOfferedAndBought()
		{
			GuestToLobby();
			var client = (BingoGameClient)GameClient.Instance;
			client.RequestCreateGame();
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is BingoLoungeScene, 30), "the lounge was not reached");
			Host.Wait(3);
			client.RequestItemsByEquipmentType("vip", "vip");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupBingoBuyVIP>() != null, 10), "no VIP offer");
			Host.Wait(3);
			Assert.Contains("\"25000\"", Host.Look());
			// The lounge's travel dim stays over it here (its travel does not finish), so the button is pressed as a touch on it would.
			var buy = Shown<PopupBingoBuyVIP>("ButtonBuyCoins").GetComponent<TaldaRio.Button>();
			buy.OnTouched(buy);
			Assert.True(Host.WaitFor(() => Host.Look().Contains("\"PopupBingoBuyVIP.confirm\""), 10), "the purchase was not confirmed");
		}

		class PageMessage : TaldaRio.WebViewSDK.IWebViewMessage
		{
			public string Path, Type;
			public System.Collections.Generic.Dictionary<string, string> Data;
			public string GetPath() => Path;
			public System.Collections.Generic.Dictionary<string, string> GetData() => Data ?? new System.Collections.Generic.Dictionary<string, string> { { "type", Type } };
			public string GetRawMessage() => "uniwebview://" + Path + "?type=" + Type;
		}

		// A message from the page in the webview, as the page would send it.
		static void PageSends(WidgetWebview view, string path, params (string key, string value)[] data)
			=> typeof(WidgetWebview).GetMethod("HandleOwnMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(view, new object[] { new PageMessage { Path = path, Data = data.ToDictionary(d => d.key, d => d.value) } });

		// The game reads the server's settings again (as at start) from the given server data.
		static void SyncSettings(string data)
		{
			Server.GameServer.Start(data);
			bool done = false;
			GameClient.Instance.ServerSettingsManager.InitializeSettingsFromServer(() => done = true);
			Assert.True(Host.WaitFor(() => done, 10), "the settings were not read again");
		}

		// The coin store's SMS button pays through Fortumo; an unpaid payment leaves the store open, a billed one closes it.
		[Fact]
		public void FortumoPaymentClosesTheStoreOnlyWhenBilled()
		{
			GuestToLobby();
			Tap<UserEconomyInfoWidget>("ButtonCoins");
			Tap<PopupStore>("ButtonBuyFortumo");
			Host.Wait(2);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<PopupStore>());
			mp.MpUtils.PayNextPayment();
			Tap<PopupStore>("ButtonBuyFortumo");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupStore>() == null, 10), "the store stayed open");
			ClosePopups();
		}

		// REST campaigns on for every player (the guest is in the A/B test's other group).
		static (string, string) CampaignsForAll => ("rest/GET/api/globalProperties.json",
			File.ReadAllText(Path.Combine(ServerData, "rest/GET/api/globalProperties.json")).Insert(1, "\"campaigns\": { \"options\": { \"test_ab_v2\": false } },"));

		// The lobby's BoaCompra pack button (a server layout's command) asks the server for the signed request, posts it in the payment webview, and
		// the page's failed result ends the purchase unpaid as failed, with the after-buy campaign knocked.
		[Fact]
		public void BoaCompraPaymentEndsAsThePageReports()
		{
			GuestToLobby();
			SyncSettings(DataWith(CampaignsForAll, ("rest/GET/api/gameui/{}/{}/preferences.json", """
				{ "preferences": { "id": 1, "testEnvironment": false }, "components": [ { "id": 1, "visible": true, "gameUIComponentType": { "uid": "BINGO_BUTTON_MISCELLANEOUS" }, "gameUIComponentActionType": "COMMAND",
				  "command": "payment.pack", "content": "{ \"pack_data\": { \"pack\": { \"paymentPlatform\": \"BOACOMPRA\", \"currency\": \"BRL\", \"formatPrice\": \"R$ 9,90\", \"idCurrencyPack\": 13, \"idCurrencyPackFilter\": 1 } } }" } ] }
				""")));
			GameController.GetCurrentScene().TravelToScene("LobbyScene");
			Assert.True(Host.WaitFor(() => !Traveler.IsTraveling && Host.Find("LobbyScene/LobbyButtons/Slot0/BingoLobbyExtraButton(Clone)") != null, 30), "the layout's button was not built");
			Tap<Bingo.BingoLobbyButtonsConfiguration>("Slot0/BingoLobbyExtraButton(Clone)");
			PopupBoacompraWebview page = null;
			Assert.True(Host.WaitFor(() => (page = UnityEngine.Object.FindObjectOfType<PopupBoacompraWebview>()) != null, 10), "no payment page");
			Assert.Equal("http://127.0.0.1:8080/boacompra/pay", page.widgetWebview.CurrentUrl);
			RoomsTests.WithLog(log =>
			{
				PageSends(page.widgetWebview, "payment", ("command", "webview.onLoad"), ("resultPayment", "3"));
				PageSends(page.widgetWebview, "payment", ("command", "webview.close"));
				Assert.True(Host.WaitFor(() => log.ToString().Contains("decisionPoint=AFTER_BUY_CANCEL"), 10), "the after-buy campaign was not knocked");
			});
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupError>() != null, 10), "no purchase error shown");
			Assert.Null(UnityEngine.Object.FindObjectOfType<PopupBoacompraWebview>());
			ClosePopups();
		}

		// With REST campaigns on for every player, opening the coin store knocks its decision point; the server's campaign runs its command (a fast promo) and the promo opens.
		[Fact]
		public void CampaignOnOpeningTheStoreRunsItsCommand()
		{
			GuestToLobby();
			SyncSettings(DataWith(CampaignsForAll,
				("rest/GET/api/campaign/{}/{}.json", "{ \"tree\": { \"id\": 10, \"idCampaign\": 5, \"idAction\": 1 }, \"actions\": [ { \"id\": 1, \"type\": 2, \"actionCommand\": { \"name\": \"fastpromo\" }, \"content\": { \"promo\": \"WELCOME\" } } ] }"),
				("rest/POST/api/campaign/{}/{}/action/{}.json", "{}"),
				("sfs/campaign.grantFastPromo.json", "{ \"params\": { \"status\": \"OK\", \"benefits\": [ { \"id\": 1, \"t\": 2, \"int\": 5000, \"de\": \"lobby.coins\", \"tr\": \"5000 coins\" }, { \"id\": 2, \"t\": 2, \"int\": 20, \"de\": \"lobby.credits\", \"tr\": \"20 credits\" } ] } }")));
			Assert.True(CampaignManager.GameFeaturesV2Campaigns);
			Tap<UserEconomyInfoWidget>("ButtonCoins");
			PopupPromo promo = null;
			Assert.True(Host.WaitFor(() => (promo = UnityEngine.Object.FindObjectOfType<PopupPromo>()) != null, 10), "the campaign's promo did not open");
			// One card per benefit, shown one at a time; a collected card (its exit animation's event) shows the next, the last closes the promo.
			var cards = promo.GetComponentsInChildren<WidgetPromo>(true).Where(w => w.name.EndsWith("(Clone)")).ToArray();
			Assert.Equal(new[] { "5000 coins", "20 credits" }, cards.Select(c => c.LabelDescription.text));
			foreach (WidgetPromo card in cards)
			{
				Assert.True(Host.WaitFor(() => card.gameObject.activeSelf, 10), "the card was not shown");
				card.ButtonCollect.OnTouched(card.ButtonCollect);
			}
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupPromo>() == null, 10), "the promo did not close");
			SyncSettings(ServerData);
			Assert.False(CampaignManager.GameFeaturesV2Campaigns);
			ClosePopups();
		}

		// The special-offer sticker of a campaign's "label.specialoffer" command, placed as the framework's lobby places it
		// (this game's lobby leaves the command empty): over the named button with the pack's price; a tap buys it, unpaid from the player.
		// A pack the server answers with an error leaves the sticker hidden and the button shown, without an exception.
		[Fact]
		public void SpecialOfferStickerShowsThePriceAndBuysUnpaid()
		{
			string data = DataWith();
			string pack = Path.Combine(data, "rest/GET/api/payment/{}/{}/pack/uid/{}.json");
			File.Delete(pack);
			GuestToLobby(data);
			var lobby = (LobbyScene)GameController.GetCurrentScene();
			GameObject sticker = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Widgets/WidgetSpecialOffer"), lobby.transform);
			sticker.name = "WidgetSpecialOffer";
			// LobbyScene's own ConfigureSpecialOffer, called past the bingo lobby's empty override.
			var configure = (Action<System.Collections.Hashtable>)Activator.CreateInstance(typeof(Action<System.Collections.Hashtable>), lobby, typeof(LobbyScene).GetMethod("ConfigureSpecialOffer").MethodHandle.GetFunctionPointer());
			var offer = new System.Collections.Hashtable { { "button", "ButtonItemStore" }, { "offsetX", 10 }, { "offsetY", -5 }, { "scale", 80 }, { "graphicUrl", "offers/{0}/image.png" }, { "pack", "SPECIAL" } };
			RoomsTests.WithLog(log =>
			{
				configure(offer);
				Assert.True(Host.WaitFor(() => log.ToString().Contains("404 GET /api/payment/"), 10), "the pack was not asked for\n" + log);
				Host.Wait(1);
				Assert.DoesNotContain("Exception", log.ToString());
			});
			Assert.True(lobby.transform.Find("ButtonItemStore").gameObject.activeSelf);
			Assert.Equal(0, sticker.transform.localScale.x);
			File.WriteAllText(pack, "{ \"currencyPacks\": [ { \"idCurrencyPack\": 13, \"paymentUid\": \"bingo.coins.150000\", \"formatPrice\": \"4.99 EUR\"," +
				" \"filterBenefits\": [ { \"benefit\": { \"id\": 1, \"type\": \"COINS\", \"int\": 150000 } } ] } ] }");
			configure(offer);
			Assert.True(Host.WaitFor(() => sticker.transform.localScale.x == 0.8f, 10), "the sticker was not shown\n" + Host.Look());
			Assert.Contains("\"4.99 EUR\"", Host.Look());
			Assert.False(lobby.transform.Find("ButtonItemStore").gameObject.activeSelf);
			Tap<LobbyScene>("WidgetSpecialOffer/ButtonOffer");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupError>() != null, 10), "no purchase error shown");
			lobby.transform.Find("ButtonItemStore").gameObject.SetActive(true);
			UnityEngine.Object.Destroy(sticker);
			ClosePopups();
		}

		// The app resumed from a link with a promo: the game reads the link and reconnects; when the server sends the player's variables it asks to grant the promo, which opens.
		[Fact]
		public void DeepLinkPromoIsGrantedAfterResuming()
		{
			GuestToLobby(DataWith(("rest/GET/applink", "<html></html>"), ("sfs/lobby.clientready.json", File.ReadAllText(Path.Combine(ServerData, "sfs/lobby.clientready.json"))
				.Replace("\"push\": [", "\"push\": [ { \"cmd\": \"lobby.userVariables\", \"delay\": 1, \"params\": { \"id\": 1001, \"p\": [5000, 20, 0, 0, 100, 0, 0] } },"))));
			string fb = Path.Combine(Path.GetTempPath(), "bingo-store-fb-" + Path.GetRandomFileName());
			File.WriteAllText(fb, "{ \"appLink\": \"http://127.0.0.1:8080/applink?psPromo=WELCOME\" }");
			Environment.SetEnvironmentVariable(Facebook.Unity.FB.DataFileVariable, fb);
			try
			{
				var facebook = UnityEngine.Object.FindObjectOfType<TaldaRio.FacebookSDK.FacebookController>();
				typeof(TaldaRio.FacebookSDK.FacebookController).GetMethod("OnApplicationPause", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(facebook, new object[] { false });
				Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupPromo>() != null, 30), "the promo did not open\n" + Host.Look());
				Assert.Null(GameController.Instance.Connection.CurrentDeepLink.Promo);
			}
			finally { Environment.SetEnvironmentVariable(Facebook.Unity.FB.DataFileVariable, null); }
			GameController.GetCurrentScene().ClosePopup<PopupPromo>();
			ClosePopups();
		}

		// The lobby's item store button opens the web item store with the player's session; the page's close message closes it.
		[Fact]
		public void ItemStoreOpensWithTheSessionAndClosesOnThePagesMessage()
		{
			GuestToLobby();
			Tap<Bingo.BingoLobbyScene>("ButtonItemStore");
			TaldaRio.Scripts.Popups.PopupStoreWebview store = null;
			Assert.True(Host.WaitFor(() => (store = UnityEngine.Object.FindObjectOfType<TaldaRio.Scripts.Popups.PopupStoreWebview>()) != null, 10), "no item store");
			Host.Wait(1);
			string url = store.widgetWebview.CurrentUrl;
			Assert.StartsWith("http://127.0.0.1:8080/cdn/html5/itemshop/index.html?", url);
			Assert.Contains("talsavikToken=guest-token-1001", url);
			Assert.Contains("openInventory=false", url);
			typeof(WidgetWebview).GetMethod("HandleOwnMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(store.widgetWebview, new object[] { new PageMessage { Path = "store", Type = "close" } });
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<TaldaRio.Scripts.Popups.PopupStoreWebview>() == null, 10), "the item store did not close");
		}
	}
}
