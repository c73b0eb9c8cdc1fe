using System;
using System.IO;
using System.Linq;
using Bingo;
using TaldaRio;
using TaldaRio.Popups;
using TaldaRio.Popups.Guest;
using TaldaRio.Settings;
using UnityEngine;
using Xunit;
using Host = PlayerHost.Player;

namespace Game.Tests
{
	// Jobs 48-53: friends, invites, the profile, notifications, settings and web pages, run from the program's start to the lobby.
	public class SocialTests : IClassFixture<SocialTests.Lobby>
	{
		// The game started once for these tests (a guest in the lobby), on the shipped server data with the files below.
		public class Lobby
		{
			public readonly BingoLobbyScene Scene = ToLobby(
				("rest/GET/api/user/config/{}/{}.json", "{ \"metadata\": { \"nounce\": 7 }, \"audio\": { \"music\": false, \"fx\": true } }"),
				// Lucas (2003) asks to be a friend, then comes online.
				("sfs/lobby.timeserver.json", "{ \"params\": { \"t\": ${now} }, \"push\": [ { \"delay\": 1, \"cmd\": \"friend.request\", \"params\": { \"idUser\": 2003 } }, "
					+ "{ \"delay\": 20, \"cmd\": \"friend.online\", \"params\": { \"idUser\": 2003 } } ] }"));
		}

		readonly BingoLobbyScene lobby;
		public SocialTests(Lobby fixture) { lobby = fixture.Scene; }

		static string DataWith(params (string file, string json)[] files)
		{
			string src = Path.Combine(AppContext.BaseDirectory, "ServerData"), dir = Path.Combine(Path.GetTempPath(), "bingo-social-" + Path.GetRandomFileName());
			foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(dir, Path.GetRelativePath(src, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			foreach (var (file, json) in files) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file))); File.WriteAllText(Path.Combine(dir, file), json); }
			return dir;
		}

		static void Tap(string path) { Host.Wait(0.5f); Assert.True(Host.Tap(path), "no object " + path); Host.Wait(0.5f); }

		static BingoLobbyScene ToLobby(params (string file, string json)[] files)
		{
			Host.Paced = true;
			var err = new StreamWriter("/tmp/social-err.txt") { AutoFlush = true }; Console.SetError(err);
			Server.GameServer.Start(DataWith(files));
			Host.Start(Path.Combine(Path.GetTempPath(), "bingo-social-test-" + Path.GetRandomFileName()));
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupLoginSelector>() != null, 60), "no login selector: " + GameController.GetCurrentScene() + "\n" + Host.Look());
			Tap("PopupLoginSelector(Clone)/ButtonGuestLogin");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupLoginGuestAdvice>() != null, 10), "no guest advice");
			Tap("PopupLoginGuestAdvice(Clone)/ButtonGuestLogin");
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is BingoLobbyScene, 60), "the lobby was not reached");
			Assert.True(Host.WaitFor(() => !Traveler.IsTraveling && UnityEngine.Object.FindObjectOfType<PopupLoading>() == null, 30), "still loading");
			return (BingoLobbyScene)GameController.GetCurrentScene();
		}

		// Job 52: the remote prefs are newer than the device's (higher nounce) and turn the music off; the options panel shows it
		// off and its music box turns it back on.
		[Fact]
		public void RemotePrefsSyncAndTheOptionsPanelTogglesMusic()
		{
			Assert.False(AudioUserSettings.IsMusicEnabled);
			PopupConfiguration popup = null;
			lobby.OpenPopup<PopupConfiguration>(p => { p.Init(); popup = p; });
			Assert.True(Host.WaitFor(() => popup != null, 5), "no options panel");
			var music = popup.GetChildWidget<CheckBox>("ButtonMusic");
			Assert.False(music.IsChecked());
			Tap(PathOf(music.transform));
			File.WriteAllText("/tmp/social-look.txt", Host.Look() + "\ncheck " + popup.CheckInputs() + " music " + music.CheckInputs() + " trav " + Traveler.IsTraveling + " blocked " + lobby.IsInputBlocked + lobby.IsSceneReady + SceneMutexes.BlockInputMutexStatic.IsOpen + " " + string.Join(",", ((System.Collections.IEnumerable)typeof(Node).GetField("openWidgetContainers", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(null)).Cast<WidgetContainer>().Select(c => c.name + ":" + c.EatInput + ":" + c.GetContainerSortingOrder())));
			Assert.True(music.IsChecked(), music.transform.position + " " + music.GetComponent<tk2dSlicedSprite>().GetBounds() + " " + popup.transform.position + "\n" + Host.Look());
			Assert.True(AudioUserSettings.IsMusicEnabled);
		}

		// Job 48: the friend list, a friend request pushed by the server and presence: the request is accepted, and when the new
		// friend comes online his entry is fetched and joins the list.
		[Fact]
		public void FriendRequestAcceptedAndTheFriendComesOnline()
		{
			var friends = FriendListManager.Instance;
			Assert.True(Host.WaitFor(() => friends.FriendList.Count() == 2 && friends.ReceivedRequestList.Count() == 1, 10),
				"friends not loaded " + friends.FriendList.Count() + " " + friends.ReceivedRequestList.Count());
			Assert.Equal("Marta", friends.FriendList.GetListData()[0].Relationship.GetDisplayName());
			Assert.Equal(2003, friends.ReceivedRequestList.GetListData()[0].User.Id);
			FriendListManager.AcceptFriendRequest(2003);
			Assert.Equal(0, friends.ReceivedRequestList.Count());
			Assert.True(Host.WaitFor(() => friends.FriendList.Count() == 3, 25), "the new friend did not join the list");
			Assert.Contains(friends.FriendList.GetListData(), f => f.Relationship.Friend.Id == 2003 && f.VideoGame.Id == 1);
		}

		// Job 50: a tap on another player's avatar asks the server for his profile (lobby.profile); the profile popup shows his name,
		// level and weekly games, and asks for his user variables (lobby.userVariables) for the level bar and trophies.
		[Fact]
		public void AnotherPlayersProfileShowsTheServerStats()
		{
			GameClient.Instance.RequestUserProfile(2002);
			PopupUserProfile popup = null;
			Assert.True(Host.WaitFor(() => (popup = UnityEngine.Object.FindObjectOfType<PopupUserProfile>()) != null, 10), "no profile popup");
			Host.Wait(1);
			Assert.Equal("Player2002", popup.GetChildLabel("LabelUserName").text);
			Assert.Equal("14", popup.GetChildLabel("levelStarLabel").text);
			Assert.Equal("2", popup.GetChildLabel("LabelTrophies").text);
			Assert.Equal("40%", popup.GetChildLabel("levelUpPercentage").text);
			popup.Close();
		}

		static string PathOf(Transform t) { string p = t.name; for (t = t.parent; t != null; t = t.parent) p = t.name + "/" + p; return p; }
	}
}
