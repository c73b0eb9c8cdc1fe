using System;
using TaldaRio;
using UnityEngine;
using Xunit;
using Host = PlayerHost.Player;

namespace Game.Tests
{
	// In a room: the minislots of the 90-ball room, in a process of their own (the game.settings command lays the chat out
	// again, which the chat's own tests in ExtrasTests do not expect). The room is entered as ExtrasTests enters it.
	public class RoomMinislotsTests : IClassFixture<ExtrasTests.Room>
	{
		const string Button = "GameScene/ChatWidget/ChatWidget(Clone)/IngameMinislotsWidget";
		const string Slots = "PopupMiniGame(Clone)/VirtualMiniGame/WidgetMiniGameSlotsV2(Clone)/";

		static string Text(string path) => Host.Find(path)?.GetComponent<tk2dTextMesh>()?.text;

		static bool WaitReal(Func<bool> condition, float seconds)
		{
			Host.Paced = true;
			try { return Host.WaitFor(condition, seconds); } finally { Host.Paced = false; }
		}

		// The chat's minislots button stays hidden until a campaign's game.settings command turns on this room's minislots; it
		// then opens the room's minislots (minislots_v2), whose spin gets the server's prize.
		[Fact]
		public void CampaignTurnsOnTheRoomsMinislots()
		{
			Host.Tap(Button);
			Assert.False(WaitReal(() => Host.Find("PopupMiniGame(Clone)") != null, 2), "the minislots opened before the campaign");
			var settings = new System.Collections.Hashtable { { "rooms.bingo1.has_minislots", true } };
			CampaignCommandProcessor.ProcessCommand("game.settings", new System.Collections.Hashtable { { "settings", settings } }, new System.Collections.Hashtable());
			Host.Wait(1);
			// The roll button, moved left for it, still covers the button's left edge: the player taps its right part.
			Engine.SetPointer(new Vector2(630, -330), true);
			Host.Frame();
			Engine.SetPointer(new Vector2(630, -330), false);
			Assert.True(WaitReal(() => Text(Slots + "LabelBetAmount") == "2,000", 10), "the minislots did not open with their bets");
			Host.Tap(Slots + "SpriteLeverBall");
			Assert.True(WaitReal(() => Text(Slots + "LabelPrizeAmount") == "4,000", 10), "the spin got no prize");
		}
	}
}
