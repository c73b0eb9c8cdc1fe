using System;
using System.IO;
using System.Linq;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs 10, 14-17 and 19: rooms and bingo play, run from the program's start against the server stand-in's data.
	public class RoomsTests
	{
		internal static string DataWith(params (string file, string json)[] files)
		{
			string src = Path.Combine(AppContext.BaseDirectory, "ServerData"), dir = Path.Combine(Path.GetTempPath(), "bingo-rooms-" + Path.GetRandomFileName());
			foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(dir, Path.GetRelativePath(src, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			foreach (var (file, json) in files) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file))); File.WriteAllText(Path.Combine(dir, file), json); }
			return dir;
		}

		// Frames run unpaced while the server stand-in answers on the clock, so a wait is bounded in real seconds.
		internal static bool Until(Func<bool> condition, double seconds = 20)
		{
			for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; PlayerHost.Player.Frame())
				if (condition()) return true;
			return condition();
		}

		internal static void Start(string data)
		{
			PlayerHost.Player.Paced = true;
			Server.GameServer.Start(data);
			PlayerHost.Player.Start(Path.Combine(Path.GetTempPath(), "bingo-rooms-test-" + Path.GetRandomFileName()));
			Assert.True(Until(() => GameController.GetCurrentScene() is LoginScene), "LoginScene was not reached");
		}

		// Job 10: after a drop the server puts the player back in the 90-ball room (client ready answered with the room join);
		// the game scene opens on that room and its first status shows the store time with the buy buttons.
		[Fact]
		public void RejoinAfterADropOpensTheRoomAtStoreTime()
		{
			Start(DataWith(("sfs/lobby.clientready.json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData/sfs/rooms/bingo1/room.join.json")))));
			GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.Guest, null);
			Assert.True(Until(() => GameController.GetCurrentScene() is BingoGameScene), "the game scene was not reached");
			var scene = (BingoGameScene)GameController.GetCurrentScene();
			Assert.True(Until(() => PlayerHost.Player.Find("GameScene/LabelGameId").GetComponent<tk2dTextMesh>().text == "id: 1001"), "no buy widget at store time");
			Assert.Equal("bingo1", scene.RoomName);
			Assert.Equal("+2", PlayerHost.Player.Find("GameScene/BuyWidget/ButtonCards2/LabelNumCards").GetComponent<tk2dTextMesh>().text);
		}
	}
}
