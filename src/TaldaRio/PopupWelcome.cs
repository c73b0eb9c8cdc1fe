/*
 * Shows a welcome popup with the player's starting coins, five player cards, the game logo and a
 * background. Cards come from the player's friends when there are at least five; otherwise a lobby
 * user list is requested and filled in when "lobby.listUsers" arrives. The popup stays at zero
 * scale until the background download callback runs Intro. Play Now repeats the last game mode
 * when one is known.
 */
using System.Linq;
using UnityEngine;

using TaldaRio.Extensions;
using TaldaRio;
using Sfs2X.Entities.Data;


namespace TaldaRio
{
public class PopupWelcome : Popup
{
    const string REMOTE_LOGO_URL = "graphicsResources/mobile/{0}/themes/{1}/{2}/logo";

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        SubscribeToServerEvent("lobby.listUsers", OnReceivedLobbyUsers);
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        Closable = false;
        this.GetChildButton("ButtonPlayNow").OnTouched += (Button) =>
        {
            Scene currentScene = Node.CurrentScene;

            // Without a current scene or a last game mode, play now is requested with no mode.
            if (currentScene != null && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.LastGameMode != null)
                gameClient.RequestPlayNow(PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.LastGameMode);
            else
                gameClient.RequestPlayNow();
        };
    }

    string BackgroundFtpPath;

    public void InitPopup(int initialCoins)
    {
        // This must be set before ApplyRemoteLogoTo, which starts the background download from
        // this path.
        BackgroundFtpPath = ProjectSettings.GetCDNWelcomeUrl(ProjectSettings.GetGameName(), "background");

        GetChildLabel("LabelCoins").text = Locales.GetInstance().Get("PopupWelcome.subtitle", initialCoins);

        var friendWidgets = GetAllChildrenWidget<WelcomeFriendWidget>(GetChildGameObject("Friends"));

        // Each card gets the friend at the same index. With fewer than five friends, cards wait
        // for the lobby user reply instead.
        if (gameClient.Player.Friends.Count >= 5)
        {
            int i = 0;
            foreach (WelcomeFriendWidget friendWidget in friendWidgets)
            {
                friendWidget.Init(gameClient.Player.Friends.ElementAt(i));
                i++;
            }
        }
        else
        {
            gameClient.RequestLobbyUsers();
        }

        ApplyRemoteLogoTo(GetChildGameObject("GameLogo"), PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.GetSceneName());

        gameClient.IsNewPlayer = false;
    }

    void OnReceivedLobbyUsers(ServerCommand command)
    {
        var baseEvent = command.SmartFoxEvent;
        var sfsObject = (SFSObject) baseEvent.Params["params"];
        // Each entry in "ud" is an array read by position: 1 is the name, 6 the coins and 8 the
        // player id. Only the first five are used, and fewer than five hides the whole card group.
        var usersData = sfsObject.GetSFSArray("ud");

        if (usersData.Count >= 5)
        {
            var friendWidgets = GetAllChildrenWidget<WelcomeFriendWidget>(GetChildGameObject("Friends"));

            for (int i = 0; i < 5; i ++)
            {
                var name = usersData.GetSFSArray(i).GetUtfString(1);
                var playerId = usersData.GetSFSArray(i).GetInt(8);
                var initialCoins = usersData.GetSFSArray(i).GetLong(6);
                friendWidgets[i].Init(playerId, name, initialCoins);
            }
        }
        else
        {
            GetChildGameObject("Friends").SetActive(false);
        }
    }

    void DownloadBackground()
    {
        // Intro runs from the download callback whatever the result, so the popup appears only
        // once that callback fires.
        DownloadImage(BackgroundFtpPath, GetChildGameObject("Background"), DownloadController.CacheType.ExpireTime, null, default(Vector2), (result, go) =>  Intro()); 
    }

    void ApplyRemoteLogoTo(GameObject go, string sceneName)
    {
        var remoteSprite = go == null ? null : go.GetComponent<RemoteSprite>();
        remoteSprite.Map(r=>
        {
            r.CacheType = DownloadController.CacheType.Version;
            // A missing GameLogo object or RemoteSprite skips only the logo, and the background
            // download below still starts.
            r.SetSpriteLocale(Singleton<ThemeManager, SingletonNoFeatures>.Instance.GetLogoPath("login"), null);
        });

        DownloadBackground();
    }

    public override void IntroTween()
    {
        // Scale zero hides the popup until Intro scales it in with an elastic ease.
        transform.localScale = Vector3.zero;
    }

    void Intro()
    {
        transform.localScale = Vector3.zero;
        NodeActionScaleTo scaleAction = NodeActionScaleTo.Create(0.8f, 1, false);

        scaleAction.Interpolator = Interpolator.Elastic06OutInst;

        RunAction(scaleAction);
    }

    public override bool AffectsMiniGame()
    {
        return false;
    }
}

}
