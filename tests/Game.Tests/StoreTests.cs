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
	// Jobs 43, 45, 12, 46, 47: the coin store, the item store, VIP, campaigns and promos, run from the lobby.
	public class StoreTests
	{
		static string ServerData => Path.Combine(AppContext.BaseDirectory, "ServerData");

		// A copy of the shipped server data with some files replaced (path relative to the data folder -> its text).
		static string DataWith(params (string file, string json)[] files)
		{
			string dir = Path.Combine(Path.GetTempPath(), "bingo-store-server-" + Path.GetRandomFileName());
			foreach (string f in Directory.GetFiles(ServerData, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(dir, Path.GetRelativePath(ServerData, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			foreach (var (file, json) in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
				File.WriteAllText(Path.Combine(dir, file), json);
			}
			return dir;
		}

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

		static void GuestToLobby(string data = null)
		{
			Host.Paced = true;
			// The game is started again in this process: billing is set up again at login, as at a fresh start.
			typeof(StoreController).GetProperty("IsInitialized").SetValue(null, false);
			Server.GameServer.Start(data ?? ServerData);
			Host.Start(Path.Combine(Path.GetTempPath(), "bingo-store-test-" + Path.GetRandomFileName()));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is LoginScene, 60), "LoginScene was not reached");
			Host.Wait(2);
			Tap<PopupLoginSelector>("ButtonGuestLogin");
			Tap<PopupLoginGuestAdvice>("ButtonGuestLogin");
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && StoreController.IsInitialized, 60), "the lobby was not reached");
			Host.Wait(10);
		}

		static void OpenCoinStoreAndBuyTheFirstBand()
		{
			Tap<UserEconomyInfoWidget>("ButtonCoins");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectsOfType<StoreBandWidget>().Length == 3, 10), "the store shows no packs\n" + Host.Look());
			Assert.Contains("\"Chest of coins\"", Host.Look());
			Tap<PopupStore>("VirtualBandsList/Band1/StoreBandWidget(Clone)/ButtonBuy");
		}

		// Job 43: the coin store lists the server's packs; a purchase from the player ends unpaid and credits nothing.
		[Fact]
		public void CoinStorePurchaseEndsUnpaid()
		{
			GuestToLobby();
			OpenCoinStoreAndBuyTheFirstBand();
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupError>() != null, 10), "no purchase error shown");
			Assert.Contains("\"PopupError.PurchaseGenericFailed\"", Host.Look());
			Assert.Equal(5000, GameClient.Instance.Player.UserVariables.Coins);
			Assert.Empty(StoreController.Instance.GetPendingReceipts());
		}

		// Job 43: a purchase the test pays goes through the receipt check on the server, which credits the pack.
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
		}
	}
}
