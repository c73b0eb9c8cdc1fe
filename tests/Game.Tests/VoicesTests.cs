using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaldaRio;
using UnityEngine;
using Xunit;
using static Game.Tests.RoomsTests;

namespace Game.Tests
{
	// The ball-call voices and the bingo SFX, run from the program's start in the 90-ball room, then the 75-ball room.
	[TestCaseOrderer("Game.Tests.ByName", "Game.Tests")]
	public class VoicesTests : IClassFixture<VoicesTests.Room>
	{
		// The game is started once: after a drop the server puts the guest back in the 90-ball room bingo1. The first card bought
		// has each row's last number in the second card's rows, so each ball that completes a row of the second card also marks a cell
		// of the first.
		public class Room
		{
			public Room()
			{
				string buy = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo1/store.buy.json"));
				Start(DataWith(("sfs/lobby.clientready.json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo1/room.join.json"))),
					("sfs/rooms/bingo1/store.buy.json", buy.Replace("\"c\": [1, 1, 12, 23, 34, 45, 56, 67, 78, 89, 5, 17, 28, 39, 50, 61, 2, 2, 13, 24, 35, 46, 57, 68, 79, 90, 6, 18, 29, 40, 51, 62]",
						"\"c\": [1, 2, 13, 24, 35, 45, 57, 68, 79, 90, 5, 18, 29, 40, 51, 61, 2, 1, 12, 23, 34, 45, 56, 67, 78, 89, 5, 17, 28, 39, 50, 61]"))));
				GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
				Assert.True(Until(() => GameController.GetCurrentScene() is BingoGameScene s && s.IsSceneReady, 40), "the room was not reached");
			}
		}

		// The clips the audio stand-in has been given to play since the last call, gathered until the condition holds.
		static readonly List<string> played = new List<string>();
		static bool Played(Func<bool> condition, double seconds = 20) => Until(() =>
		{
			played.AddRange(AudioManager.Instance.GetComponents<AudioSource>().Select(a => a.clip?.name).Where(n => n != null && !played.Contains(n)));
			return condition();
		}, seconds);

		// The room's gv_en (2) picks the voice "Chico" of the voices settings; the travel into the room loads its master bundle from the
		// server's CDN and registers its sound bank; each ball the server calls then plays that number's clip on the audio stand-in.
		[Fact]
		public void A_TheRoomsVoiceCallsTheBalls()
		{
			Assert.True(GameClient.Instance.Shouter.HasShout("balls"), "the voice's bank was not registered");
			UnityEngine.Object.FindObjectOfType<BingoBuyWidget>().BuyCards(2, false);
			Played(() => played.Count(n => n.StartsWith("chico_ball_")) >= 3);
			Assert.Equal(new[] { "chico_ball_1", "chico_ball_12", "chico_ball_23" }, played.Where(n => n.StartsWith("chico_ball_")).Take(3));
		}

		// The scene settings of GameScene name the master bundle BingoSFX, whose bank (a BingoShouterBankBundle) the travel registers;
		// a called ball marks a card's cell with a pop, and the ball that completes a line plays the line's sound instead, also where it
		// marks another card's cell before.
		[Fact]
		public void B_TheSfxBankPlaysTheMarksAndTheLine()
		{
			Assert.True(GameClient.Instance.Shouter.HasShout("line"), "the SFX bank was not registered");
			Assert.True(Played(() => played.Contains("sfx_pop") && played.Contains("sfx_line"), 40), "played: " + string.Join(",", played));
		}
	}
}
