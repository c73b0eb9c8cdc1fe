using System;
using System.IO;
using System.Linq;
using Bingo.Minigames;
using TaldaRio;
using TaldaRio.Minigames;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The minigames and the quiz, run from the program's start in the lobby against the shipped server data.
	public class MinigamesTests : IClassFixture<MinigamesTests.Lobby>
	{
		// The game is started once for these tests.
		public class Lobby
		{
			public Lobby()
			{
				RoomsTests.Start(RoomsTests.DataWith(RoomsTests.ReturningGuest));
				GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
				Assert.True(RoomsTests.Until(() => PlayerHost.Player.Find("LobbyScene/MiniGameCarousel/RightButton") != null && QuizManager.Instance.NextQuizInfo != null, 60), "the lobby was not reached");
				RoomsTests.Until(() => false, 5);
			}
		}

		const string Slots = "PopupMiniGame(Clone)/VirtualMiniGame/WidgetMiniGameSlotsV2(Clone)/";

		static string Text(string path) => PlayerHost.Player.Find(path)?.GetComponent<tk2dTextMesh>()?.text;
		static UserVariables Vars => GameController.Instance.Client.Player.UserVariables;
		static void SetCoins(long coins) => Vars.IncrementCurrency(CurrencyType.Coins, coins - Vars.Coins, false);

		static void OpenSlots()
		{
			PlayerHost.Player.Tap("LobbyScene/MiniGameCarousel/MinigameButton");
			Assert.True(RoomsTests.Until(() => Text(Slots + "LabelBetAmount") == "2,000"), "the minislots did not get their bets");
		}

		static void Close(string popup)
		{
			PlayerHost.Player.Tap(popup + "/ButtonClose");
			Assert.True(RoomsTests.Until(() => PlayerHost.Player.Find(popup) == null, 5), popup + " did not close");
		}

		// The lobby carousel opens the native minislots (minislots_v2); its bets are shares of the balance in the config,
		// clamped to the max bet (5000/100*50 -> 2000). A spin takes the bet, sends /play and sets the server's prize; when the last
		// reel stops (its animation event) the balance is the server's extract.
		[Fact]
		public void CarouselMinislotsSpinPaysTheServersPrize()
		{
			SetCoins(5000);
			OpenSlots();
			PlayerHost.Player.Tap(Slots + "SpriteLeverBall");
			Assert.True(RoomsTests.Until(() => Text(Slots + "LabelPrizeAmount") == "4,000"), "the spin got no prize");
			Assert.Equal(3000, Vars.Coins);
			Assert.True(RoomsTests.Until(() => Vars.Coins != 3000, 15), "the last reel did not stop");
			Assert.Equal(7000, Vars.Coins);
			Close("PopupMiniGame(Clone)");
		}

		// The bet buttons step through the bets (500, 1000, 2000, the top one preselected): down lowers it, up raises it.
		[Fact]
		public void MinislotsBetButtonsLowerAndRaiseTheBet()
		{
			SetCoins(5000);
			OpenSlots();
			PlayerHost.Player.Tap(Slots + "SpriteButtonBetDown");
			Assert.True(RoomsTests.Until(() => Text(Slots + "LabelBetAmount") == "1,000", 5), "the bet-down button did not lower the bet");
			PlayerHost.Player.Tap(Slots + "SpriteButtonBetUp");
			Assert.True(RoomsTests.Until(() => Text(Slots + "LabelBetAmount") == "2,000", 5), "the bet-up button did not raise the bet");
			Close("PopupMiniGame(Clone)");
		}

		// With fewer coins than the bet the spin sends nothing and takes nothing (the client knocks the NO_COINS decision point).
		[Fact]
		public void MinislotsSpinWithTooFewCoinsIsNotPlayed()
		{
			OpenSlots();
			SetCoins(1500);
			PlayerHost.Player.Tap(Slots + "SpriteLeverBall");
			PlayerHost.Player.Wait(2);
			Assert.Equal(1500, Vars.Coins);
			Close("PopupMiniGame(Clone)");
			SetCoins(5000);
		}

		// The carousel's next entry is a webview minigame; its page is loaded from the CDN with the uid to load.
		[Fact]
		public void CarouselOpensAWebviewMinigame()
		{
			PlayerHost.Player.Tap("LobbyScene/MiniGameCarousel/RightButton");
			PlayerHost.Player.Wait(0.5f);
			PlayerHost.Player.Tap("LobbyScene/MiniGameCarousel/MinigameButton");
			Assert.True(RoomsTests.Until(() => UnityEngine.Object.FindObjectOfType<TaldaRio.Scripts.Popups.PopupMiniGameWebview>() != null, 5), "no webview minigame");
			var webview = UnityEngine.Object.FindObjectOfType<TaldaRio.Scripts.Popups.PopupMiniGameWebview>();
			Assert.Contains("loadGames=wheel", webview.CurrentUrl);
			// The lobby's embedded webview has no close button of its own: the page's "close" message closes it.
			webview.Close();
			Assert.True(RoomsTests.Until(() => UnityEngine.Object.FindObjectOfType<TaldaRio.Scripts.Popups.PopupMiniGameWebview>() == null, 5), "the webview did not close");
			PlayerHost.Player.Tap("LobbyScene/MiniGameCarousel/LeftButton");
			PlayerHost.Player.Wait(0.5f);
		}

		// Each 75-ball shooter, spawned as the 75-ball buy widget spawns it, gets its bets and target prizes from the config;
		// a shot takes the bet and shows the server's prize (on the animation's ShowReward event).
		[Theory]
		[InlineData("Candy75")]
		[InlineData("Hocus75")]
		[InlineData("Nautilus75")]
		[InlineData("Space75")]
		public void ShooterShotHitsTheServersPrize(string name)
		{
			SetCoins(5000);
			var shooter = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Widgets/Minigames/" + name), GameObject.Find("LobbyScene").transform);
			var ui = shooter.GetComponent<ShootingMinigameUi>();
			Assert.True(RoomsTests.Until(() => shooter.GetComponent<ShootingMinigameAnimationController>() != null && ui.GetComponent<ShootingMinigame>() != null && Vars.Coins == 5000 && ReadyToShoot(shooter)), "the shooter got no config");
			PlayerHost.Player.Tap("LobbyScene/" + shooter.name + "/" + (name == "Hocus75" ? "ButtonShoot1" : "ButtonShoot"));
			Assert.True(RoomsTests.Until(() => Text("LobbyScene/" + shooter.name + "/LabelPrizeValue") == "400"), "the shot got no prize");
			Assert.Equal(4900, Vars.Coins);
			ui.SetRewardVisible(true);
			Assert.True(PlayerHost.Player.Find("LobbyScene/" + shooter.name + "/MiniGamePrizeMessage").activeSelf);
			UnityEngine.Object.Destroy(shooter);
			PlayerHost.Player.Wait(0.5f);
		}

		static bool ReadyToShoot(GameObject shooter) => (bool)typeof(Minigame).GetField("initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(shooter.GetComponent<Minigame>());

		// The quiz button charges the quiz's cost and shows the server's question; a tapped answer is posted and the
		// server's verdict is shown. With too few coins the button offers the coin packs instead.
		[Fact]
		public void QuizChargesShowsTheQuestionAndTheVerdict()
		{
			SetCoins(50);
			PlayerHost.Player.Tap("LobbyScene/LobbyInfoBar/ButtonMiniGame2");
			PlayerHost.Player.Wait(2);
			Assert.Null(PlayerHost.Player.Find("PopupQuizz(Clone)"));
			Assert.Equal(50, Vars.Coins);
			GameController.GetCurrentScene().ClosePopup<PopupStore>();
			PlayerHost.Player.Wait(1);

			SetCoins(5000);
			PlayerHost.Player.Tap("LobbyScene/LobbyInfoBar/ButtonMiniGame2");
			Assert.True(RoomsTests.Until(() => Text("PopupQuizz(Clone)/LabelQuestion") == "Capital of Italy?", 5), "the quiz did not open");
			Assert.Equal(4900, Vars.Coins);
			var rome = UnityEngine.Object.FindObjectsOfType<WidgetQuizzAnswer>().Single(a => a.GetChildLabel("LabelAnswer").text == "Rome");
			rome.name = "Rome";
			PlayerHost.Player.Wait(1);
			PlayerHost.Player.Tap("PopupQuizz(Clone)/Answers/Rome");
			Assert.True(RoomsTests.Until(() => Text("PopupQuizz(Clone)/LabelResult") == "PopupQuizz.Right", 5), "no verdict");
			Close("PopupQuizz(Clone)");
		}
	}
}
