using System;
using System.IO;
using TaldaRio;
using Xunit;
using Host = PlayerHost.Player;

namespace Game.Tests
{
	// Job 29: loading tips, from the program's start (a guest in the lobby).
	public class TutorialsTests : IClassFixture<TutorialsTests.Lobby>
	{
		public class Lobby
		{
			public Lobby()
			{
				Host.Paced = true;
				Server.GameServer.Start(Path.Combine(AppContext.BaseDirectory, "ServerData"));
				Host.Start(Path.Combine(Path.GetTempPath(), "bingo-tutorials-test-" + Path.GetRandomFileName()));
				Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is LoginScene, 60), "LoginScene was not reached");
				GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
				Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is Bingo.BingoLobbyScene && BingoUserFiltersManager.Instance.UserFiltersForTips != null, 60), "the lobby was not reached");
				Host.Wait(3);
			}
		}

		// The lobby's loading popup (the game's PopupLoading prefab, a PopupBingoLoading) shows a game tip: of the server's tips, the
		// one whose user filter the server passes; the tip whose filter fails and the one above the player's level are left out.
		[Fact]
		public void LoadingPopupInTheLobbyShowsAGameTip()
		{
			for (int i = 0; i < 2; i++)
			{
				Traveler.Instance.ShowLoadingPopup(() => { });
				Assert.True(Host.WaitFor(() => Host.Find("PopupLoading(Clone)") != null, 10), Host.Look());
				Assert.Contains("LabelOptionalMessage \"Tips.game.patterns\"", Host.Look());
				Traveler.Instance.HideLoadingPopup();
				Assert.True(Host.WaitFor(() => Host.Find("PopupLoading(Clone)") == null, 10), Host.Look());
			}
		}
	}
}
