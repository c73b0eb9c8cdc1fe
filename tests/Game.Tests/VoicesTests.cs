using System;
using System.IO;
using System.Linq;
using TaldaRio;
using UnityEngine;
using Xunit;
using static Game.Tests.RoomsTests;

namespace Game.Tests
{
	// Job 28: the ball-call voices, run from the program's start in the 90-ball room.
	public class VoicesTests
	{
		// The room's gv_en (2) picks the voice "Chico" of the voices settings; the travel into the room loads its master bundle from the
		// server's CDN and registers its sound bank; each ball the server calls then plays that number's clip on the audio stand-in.
		[Fact]
		public void TheRoomsVoiceCallsTheBalls()
		{
			Start(DataWith(("sfs/lobby.clientready.json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo1/room.join.json")))));
			GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
			Assert.True(Until(() => GameController.GetCurrentScene() is BingoGameScene s && s.IsSceneReady, 40), "the room was not reached");
			Assert.True(GameClient.Instance.Shouter.HasShout("balls"), "the voice's bank was not registered");

			UnityEngine.Object.FindObjectOfType<BingoBuyWidget>().BuyCards(2, false);
			var played = new System.Collections.Generic.List<string>();
			Until(() =>
			{
				played.AddRange(AudioManager.Instance.GetComponents<AudioSource>().Select(a => a.clip?.name).Where(n => n != null && n.StartsWith("chico_ball_") && !played.Contains(n)));
				return played.Count >= 3;
			});
			Assert.Equal(new[] { "chico_ball_1", "chico_ball_12", "chico_ball_23" }, played.Take(3));
		}
	}
}
