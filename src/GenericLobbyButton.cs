/*
 * A lobby button that takes the place of an existing object. It is configured from a parameter
 * hashtable and stays at zero scale until its remote sprite loads. Init places it at an offset
 * from the object it overrides and gives it that object's parent. It wires OnTouched to one action
 * chosen by the "type" key. A successful sprite load hides the overridden object and bounces the
 * button to full size; a failed load leaves the button at zero scale, so the original object stays
 * visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using TaldaRio.MatchListing;
using TaldaRio.Scripts.Popups;
using TaldaRio.Tournaments;
using Sfs2X.Entities.Data;
using UnityEngine;
using Random = UnityEngine.Random;

public class GenericLobbyButton : Button {
  private RemoteSprite remoteSprite;

  protected override void OnAwake() {
    base.OnAwake();
    remoteSprite = GetComponent<RemoteSprite>();
    // The button starts invisible; only the success branch of onComplete in Init scales it up.
    transform.localScale = Vector2.zero;
  }

  public void Init(Hashtable parameters, GameObject objToOverride, float offsetX, float offsetY) {
    var type = parameters.GetString("type", string.Empty);
    var imageToUse = parameters.GetString("imageToUse", string.Empty);

    // Offsets apply in world space: an override at (100, 50) with offsets (10, -5) puts the button
    // at (110, 45, 0).
    transform.position = new Vector3(objToOverride.transform.position.x + offsetX, objToOverride.transform.position.y + offsetY);
    // The parent is assigned after the position through the parent setter, which keeps the world
    // position just set.
    transform.parent = objToOverride.transform.parent;

    // The tournament component is added here, during Init, so the "tournament" touch case can
    // later fetch it with GetComponent.
    if (type.Equals("tournament")) {
      var tim = gameObject.GetOrAddComponent<WidgetTournamentButton>();
      tim.Update();
    }

    // The delegate captures type and parameters; any type not listed, including the empty default,
    // makes a touch do nothing.
    OnTouched = delegate {
      switch (type) {
        case "lobbyOffer":
          CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.OPEN_OFFERS_LOBBY, parameters);
          break;
        case "lobbyPlay":
          CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.LOBBY_PLAY, parameters);
          break;
        case "matchListing":
          OpenPopup<PopupMatchListing>("Prefabs/Popups/MatchListing", p => { p.Init(); });
          break;
        case "link":
          OpenLink(parameters.GetString("url", string.Empty));
          break;
        case "tournament":
          gameObject.GetComponent<WidgetTournamentButton>().OnTouched(this);
          break;
        case "inviteFriends":
          FacebookController.EnsureLoggedIn(
              delegate { this.WithAnyScene(s => { s.OpenPopup<PopupInviteFriends>(p => p.Init()); }); },
              "facebook.loginreminder", "PopupSystem.FacebookLoginReminder", false);
          break;
        case "friendsAndMatches":
          // If the friends feature is off, the touch does nothing.
          if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends())
            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList.ShowWidget();
          break;
        case "store":
          PopupWebview.OpenWebview<PopupStoreWebview>(p => p.Init());
          break;
      }
    };

    var localizedImage = parameters.GetBool("localizedImage");

    // Runs once the sprite request finishes; only success swaps the buttons and plays a 0.5 s
    // bounce from zero to scale 1.
    Action<bool> onComplete = delegate(bool success) {
      if (success) {
        objToOverride.SetActive(false);
        var scale = NodeActionScaleTo.Create(0.5f, 1f).SetInterpolator(Interpolator.BounceOutInst);
        RunAction(NodeActionSequence.Create(scale));
      }
    };

    // Localized images load from the lobbyButtons folder with the current locale code; other
    // images load from menuMetro.
    if (localizedImage) {
      remoteSprite.SetSpriteLocale(
          $"graphicsResources/mobile/common/lobbyButtons/{imageToUse}", 
          Locales.GetInstance().LocaleCode, 
          onComplete
      );
    }
    else {
      remoteSprite.SetSprite($"graphicsResources/mobile/common/menuMetro/{imageToUse}", onComplete);
    }
  }

  private void OpenLink(string link) {
    // An empty url, the default when the "url" key is missing, opens nothing.
    if (link.Equals(string.Empty))
      return;

    // The url value is passed through Locales.Get before opening, so the parameter is resolved as
    // a localization key.
    Utils.OpenInWebView(
        Locales.GetInstance().Get(link)
        , false
        , true
        , true  
    );
  }

  private string BuildUrl(string baseUrl) {
    // The path is appended to the CDN url, and BuildURL is given named values (token, paths, game,
    // environment, locale, game id) to combine with it.
    var fullpath = $"{UriUtils.GetCDNUrl()}/{baseUrl}";
    var url = fullpath.BuildURL(new Dictionary<string, object> {
      { "talsavikToken", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.TalsavikToken },
      { "cdnPath", UriUtils.GetCDNUrl() },
      { "webPath", ProjectSettings.GetGameHost() },
      { "gameName", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName },
      { "environment", ProjectSettings.GetPlatformLabel() },
      { "locale", Locales.GetInstance().LocaleCode },
      { "idVideoGame", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdVideoGame.ToString() }
    });
    return url;
  }
}
