using System;
using System.IO;
using System.Linq;
using Bingo;
using Newtonsoft.Json.Linq;
using TaldaRio;
using TaldaRio.Guest;
using TaldaRio.Popups;
using TaldaRio.Popups.Guest;
using UnityEngine;
using Xunit;
using Host = PlayerHost.Player;

namespace Game.Tests
{
	// Logging in with Facebook (and linking a guest to it), with e-mail (AccountKit) and by signing up, with a
	// Talsavik account, and the guest's restrictions, from the login scene the way a player taps it. The server answers from the
	// shipped data, with the store button restricted to guests in the global properties.
	public class SignInTests
	{
		static readonly string ShippedData = RoomsTests.DataWith(RoomsTests.ReturningGuest);
		static readonly string Data = CopyData(d =>
		{
			string file = Path.Combine(d, "rest/GET/api/globalProperties.json");
			var properties = JObject.Parse(File.ReadAllText(file));
			properties["guest_login"] = JObject.Parse("{ \"hooks\": [ { \"path\": \"*ButtonItemStore\", \"hookType\": \"ButtonRestricted\" } ] }");
			File.WriteAllText(file, properties.ToString());
		});

		static string CopyData(Action<string> change)
		{
			string data = Path.Combine(Path.GetTempPath(), "bingo-signin-" + Path.GetRandomFileName());
			foreach (string f in Directory.GetFiles(ShippedData, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(data, Path.GetRelativePath(ShippedData, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			change(data);
			return data;
		}

		static TalsavikConnection Connection => GameController.Instance.Connection;

		static bool Ready(TalsavikConnection.LoginType type) =>
			Host.WaitFor(() => !Connection.HasRunningJob() && Connection.IsConnectionReady() && Connection.CurrentLoginType == type && GameController.GetCurrentScene() is BingoLobbyScene, 60);

		static void Tap(string path)
		{
			Host.WaitFor(() => !Traveler.IsTraveling, 30);
			Assert.True(Host.WaitFor(() => GameObject.Find(path) != null, 20), path + " not shown");
			Host.Wait(1);
			Assert.True(Host.Tap(path), "no object " + path);
			Host.Wait(1);
		}

		static string ErrorShown() => UnityEngine.Object.FindObjectsOfType<PopupError>().Select(p => p.transform.Find("LabelText")?.GetComponent<tk2dTextMesh>()?.text).FirstOrDefault(t => t != null);

		// The login scene with its selector open, after logging out of whatever the last test left.
		static void AtLogin()
		{
			Host.Paced = true;
			Server.GameServer.Start(Data);
			if (!UnityEngine.Object.FindObjectOfType<GameController>()) Host.Start(Path.Combine(Path.GetTempPath(), "bingo-signin-test-" + Path.GetRandomFileName()));
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is LoginScene || GameController.GetCurrentScene() is BaseLobbyScene, 60), "the Entry scene did not move on");
			Environment.SetEnvironmentVariable(Facebook.Unity.FB.DataFileVariable, null);
			Environment.SetEnvironmentVariable(AndroidJavaObject.GooglePlusDataVariable, null);
			if (!(GameController.GetCurrentScene() is LoginScene))
			{
				Connection.ForceDisconnect(DisconnectionFlag.None, _ => Scene.BackToLogin());
				Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is LoginScene && !Connection.HasRunningJob(), 30), "not back at the login scene");
			}
			if (!Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupLoginSelector>() != null, 5))
			{
				foreach (var popup in UnityEngine.Object.FindObjectsOfType<Popup>()) popup.Close();
				Tap("LoginScene/ButtonLoginSelector");
			}
			foreach (var error in UnityEngine.Object.FindObjectsOfType<PopupError>()) error.Close();
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupLoginSelector>() != null, 20), "no login selector");
		}

		static void GuestInLobby()
		{
			AtLogin();
			Tap("PopupLoginSelector(Clone)/ButtonGuestLogin");
			Tap("PopupLoginGuestAdvice(Clone)/ButtonGuestLogin");
			Assert.True(Ready(TalsavikConnection.LoginType.Guest), "the guest did not reach the lobby");
			// The lobby takes taps only once the travel there has ended.
			Assert.True(Host.WaitFor(() => !Traveler.IsTraveling, 30), "the travel to the lobby did not end");
		}

		static void FacebookAnswers(string more = "")
		{
			string file = Path.Combine(Path.GetTempPath(), "bingo-signin-fb-" + Path.GetRandomFileName() + ".json");
			File.WriteAllText(file, "{ \"userId\": \"10001\", \"token\": \"fb-access-1\"" + more + " }");
			Environment.SetEnvironmentVariable(Facebook.Unity.FB.DataFileVariable, file);
		}

		// The selector's Facebook button logs in with the Facebook token, which the server swaps for the player's credentials.
		[Fact]
		public void FacebookLogInReachesTheLobby()
		{
			AtLogin();
			FacebookAnswers();
			Tap("PopupLoginSelector(Clone)/ButtonFbLogin");
			Assert.True(Ready(TalsavikConnection.LoginType.Facebook), "no Facebook session");
			Assert.Equal("fb-token-2001", TalsavikConnection.CurrentToken.Token);
			Assert.Equal("fb-access-1", TalsavikConnection.CurrentFacebookToken.Token);
		}

		// A guest who links Facebook (the options menu's settings, their Facebook button) accepts the merge advice and comes back logged in with Facebook.
		[Fact]
		public void GuestLinksFacebookAndIsMerged()
		{
			GuestInLobby();
			FacebookAnswers();
			Tap("LobbyScene/LobbyButtons/Slot0/BingoMenuMetroButton(Clone)");
			Tap("PopupMenuOptions(Clone)/ItemsVirtualPosition/Content/options");
			Tap("PopupConfiguration(Clone)/ButtonFbMatch");
			Tap("PopupSystem(Clone)/ButtonFacebook");
			Assert.True(Ready(TalsavikConnection.LoginType.Facebook), "the guest was not switched to Facebook");
			Assert.Equal(TaldaRio.Connection.Account.UserExistsResponse.NEW_USER, TalsavikConnection.CurrentGuestInfo.LastMergeResult);
			Assert.True(TalsavikConnection.CurrentGuestInfo.ShouldKnockPostMergeCampaign);
		}

		// A Facebook player unlocks rooms by inviting friends. The locked invite-friends cover's unlock button opens the app request:
		// cancelled, nothing is sent; sent to the three friends the player picks, the message shows, the unlock is posted with amount 3 and
		// the list is asked again. The invite popup (as a campaign's open.friends opens it) invites all ten invitable friends and asks for
		// the friends room (lobby.action bingo.accessFriendsRoom).
		[Fact]
		public void InvitedFriendsUnlockTheRooms()
		{
			AtLogin();
			Server.GameServer.Start(CopyData(d =>
			{
				File.WriteAllText(Path.Combine(d, "sfs/room.list/mode=bingo.json"), File.ReadAllText(Path.Combine(d, "sfs/room.list/mode=bingo.json")).Replace("\"level\": 5", "\"level\": 1").Replace("\"COINS\"", "\"INVITE_FRIENDS\"").Replace("10000 }", "3 }"));
				Directory.CreateDirectory(Path.Combine(d, "rest/POST/api/bingo/{}/unlockroom"));
				File.WriteAllText(Path.Combine(d, "rest/POST/api/bingo/{}/unlockroom/{}.json"), "{ \"roomName\": \"bingo2\", \"unlockType\": \"${unlockType}\" }");
				Directory.CreateDirectory(Path.Combine(d, "sfs/lobby.action"));
				File.Copy(Path.Combine(d, "sfs/lobby.action.json"), Path.Combine(d, "sfs/lobby.action/d=bingo.accessFriendsRoom.json"));
			}));
			string friends = string.Join(", ", Enumerable.Range(1, 10).Select(i => "{ \"id\": \"30" + i + "\", \"name\": \"F" + i + "\", \"picture\": { \"data\": { \"url\": \"http://127.0.0.1:8080/cdn/f/image.png\" } } }"));
			string graph = ", \"graph\": { \"me/invitable_friends?fields=name,id,picture.width(100)&limit=1000\": { \"data\": [" + friends + "] } }";
			FacebookAnswers(graph);
			Tap("PopupLoginSelector(Clone)/ButtonFbLogin");
			Assert.True(Ready(TalsavikConnection.LoginType.Facebook), "no Facebook session");
			Host.Wait(8);
			Tap("LobbyScene/RoomCoverHolder/Movable/ModeSelector/ButtonBingo90");
			string unlock = "LobbyScene/RoomCoverHolder/RoomCoversLayout/RowContainer/Content/bingo2/Bingo90Layout/ButtonUnlockFriends";
			Assert.True(Host.WaitFor(() => Host.Find(unlock + "/LabelUnlockFriends")?.GetComponent<tk2dTextMesh>().text == "0/3", 20), "no invite cover\n" + Host.Look());
			RoomsTests.WithLog(log =>
			{
				Tap(unlock);
				Assert.DoesNotContain("unlockroom", log.ToString());
				FacebookAnswers(graph + ", \"appRequestTo\": [\"2002\", \"2003\", \"2004\"]");
				Tap(unlock);
				Assert.True(Host.WaitFor(() => log.ToString() is string t && t.Contains("unlockroom") && t.Substring(t.IndexOf("unlockroom")).Contains("smartfox: room.list"), 10), "no unlock, or the list was not asked again");
				Assert.Contains("POST /api/bingo/1/unlockroom/bingo2/?unlockType=INVITE_FRIENDS&amount=3&", log.ToString());
				Assert.Contains("\"PopupBingoInviteFriends.Message\"", Host.Look());
				Tap("PopupSystem(Clone)/ButtonClose");
				CampaignCommandProcessor.ProcessCommand("open.friends", new System.Collections.Hashtable(), new System.Collections.Hashtable());
				Tap("PopupInviteFriends(Clone)/ButtonInvite");
				Assert.True(Host.WaitFor(() => log.ToString().Contains("lobby.action -> sfs/lobby.action/d=bingo.accessFriendsRoom.json"), 10), "no friends room asked");
			});
			Server.GameServer.Start(Data);
		}

		// The login popup takes an e-mail, AccountKit confirms it and the server gives that account's credentials.
		[Fact]
		public void EmailLogInReachesTheLobby()
		{
			AtLogin();
			Tap("PopupLoginSelector(Clone)/ButtonClose");
			Tap("LoginScene/ButtonLogin");
			Tap("PopupLogin(Clone)/TextFieldMail");
			Assert.True(Engine.TypeLine("ana@example.com"));
			Tap("PopupLogin(Clone)/ButtonLogin");
			Assert.True(Ready(TalsavikConnection.LoginType.AccountKit), "no AccountKit session");
			Assert.Equal("ak-token-3001", TalsavikConnection.CurrentToken.Token);
		}

		// Signing up names the player after the e-mail and keeps the chosen gender for the account the server creates.
		[Fact]
		public void SignUpCreatesTheAccount()
		{
			AtLogin();
			Tap("PopupLoginSelector(Clone)/ButtonClose");
			Tap("LoginScene/ButtonSignUp");
			Tap("PopupSignUp(Clone)/TextFieldMail");
			Assert.True(Engine.TypeLine("rosa@example.com"));
			Tap("PopupSignUp(Clone)/CheckBoxMale");
			Tap("PopupSignUp(Clone)/ButtonCreate");
			Assert.True(Ready(TalsavikConnection.LoginType.AccountKit), "no AccountKit session");
			Assert.Equal("rosa", PlayerPrefs.GetString("savedUsername"));
			Assert.Equal(1, PlayerPrefs.GetInt("savedMale"));
		}

		// A phone number on the login popup is prefixed with the device's country code (from the plugin) and confirmed by AccountKit.
		[Fact]
		public void PhoneLogInReachesTheLobby()
		{
			AtLogin();
			Tap("PopupLoginSelector(Clone)/ButtonClose");
			Tap("LoginScene/ButtonLogin");
			Tap("PopupLogin(Clone)/TextFieldMail");
			Assert.True(Engine.TypeLine("600123456"));
			Tap("PopupLogin(Clone)/ButtonLogin");
			Assert.True(Ready(TalsavikConnection.LoginType.AccountKit), "no AccountKit session");
			Assert.Equal("34-600123456", PlayerPrefs.GetString("savedEmailOrPhone"));
		}

		// A Google+ login takes the account the device's plugin signs in and the server swaps its tokens for the player's credentials.
		[Fact]
		public void GooglePlusLogInReachesTheLobby()
		{
			AtLogin();
			string file = Path.Combine(Path.GetTempPath(), "bingo-signin-gplus-" + Path.GetRandomFileName() + ".json");
			File.WriteAllText(file, "{ \"scope\": \"profile\", \"accountId\": \"g-1\", \"accountName\": \"ana@example.com\", \"idToken\": \"g-id-1\", \"token\": \"g-access-1\" }");
			Environment.SetEnvironmentVariable(AndroidJavaObject.GooglePlusDataVariable, file);
			Connection.Retry(TalsavikConnection.LoginType.GooglePlus);
			Assert.True(Ready(TalsavikConnection.LoginType.GooglePlus), "no Google+ session");
			Assert.Equal("gp-token-5001", TalsavikConnection.CurrentToken.Token);
		}

		// A guest in the lobby who switches to a saved Talsavik account is disconnected and logs in with its e-mail and
		// password (the guest's token is not that login's), back in the lobby under it.
		[Fact]
		public void TalsavikAccountLogsIn()
		{
			GuestInLobby();
			PlayerPrefs.SetString("PlayerEmail", "tv@example.com");
			PlayerPrefs.SetString("PlayerPassword", "secret");
			Connection.Retry(TalsavikConnection.LoginType.TalsaVik);
			Assert.True(Ready(TalsavikConnection.LoginType.TalsaVik), "no Talsavik session");
			Assert.Equal("tv-token-4001", TalsavikConnection.CurrentToken.Token);
		}

		// The login form: an empty field is a bad login, not a phone number; a wrong password leaves the player at login with its error.
		[Fact]
		public void LoginErrorsAreShown()
		{
			AtLogin();
			PlayerPrefs.SetString("savedEmailOrPhone", "");
			Tap("PopupLoginSelector(Clone)/ButtonClose");
			Tap("LoginScene/ButtonLogin");
			Tap("PopupLogin(Clone)/ButtonLogin");
			Assert.True(Host.WaitFor(() => ErrorShown() == "SignUpErrors.badLogin", 10), "no bad-login error");
			Assert.False(Connection.HasRunningJob());

			AtLogin();
			Server.GameServer.Start(CopyData(d => File.WriteAllText(Path.Combine(d, "rest/GET/api/platform/login/{}/{}.json"), "{ \"errorCode\": 6, \"error\": \"wrong password\" }")));
			PlayerPrefs.SetString("PlayerEmail", "tv@example.com");
			PlayerPrefs.SetString("PlayerPassword", "wrong");
			Connection.Retry(TalsavikConnection.LoginType.TalsaVik);
			Assert.True(Host.WaitFor(() => GameController.GetCurrentScene() is LoginScene && ErrorShown() == "PSLoginError.error6", 30), "no wrong-password error");
			Server.GameServer.Start(Data);
		}

		// A button the server restricts for guests is refused and the guest is shown the reminder to log in instead.
		[Fact]
		public void GuestIsRemindedInsteadOfARestrictedButton()
		{
			GuestInLobby();
			Tap("LobbyScene/ButtonItemStore");
			Assert.True(Host.WaitFor(() => UnityEngine.Object.FindObjectOfType<PopupSystem>() != null, 10), "no reminder");
			Assert.Contains("\"GuestLogin.LoginReminder\"", Host.Look());
			Assert.Null(UnityEngine.Object.FindObjectOfType<TaldaRio.Scripts.Popups.PopupStoreWebview>());
		}
	}
}
