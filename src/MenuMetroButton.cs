/*
 * A menu button that toggles the PopupMenuOptions popup and shows a badge with the count of
 * received friend requests. OnStart subscribes to the scene's unread-count gathering and builds
 * the badge from the scene template. It also wires the touch handler. Opening the popup sets
 * updateSortingOrder, and OnUpdate polls each frame until the popup exists. It then raises the
 * button to the popup's layer and hooks the popup's close to lower it again. In rookie rooms, when
 * server options ask for it, the button deactivates itself.
 */
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

public class MenuMetroButton : Button {
  public NotificationIcon NotifyIcon { get; private set; }
  public int MinSortingOrder { get; private set; }

  private bool isOpened = false;
  private string initialSortingLayer;
  private bool updateSortingOrder;

  protected override void OnAwake() {
    base.OnAwake();
    initialSortingLayer = this.GetSortingLayer();
    NotifyIcon = this.GetChildWidget<NotificationIcon>("NotifyIcon");
    // Registers for the per-frame OnUpdate that waits for the popup to appear.
    GameController.RegisterUpdateCallback(this, false, false);
  }

  protected override void OnUpdate() {
    base.OnUpdate();
    if (updateSortingOrder) {
      // The popup may not exist yet in the frame it was requested, so the flag keeps this polling
      // until it is found.
      var popup = FindObjectOfType<PopupMenuOptions>();
      if (popup != null) {
        SortDrawOrder();
        popup.OnClosed += delegate {
          if (Node.CurrentScene != null) {
            isOpened = false;
            SortDrawOrder();
          }
        };
        // Cleared only after the popup is found, so the close handler is attached once per
        // opening.
        updateSortingOrder = false;
      }
    }
  }

  protected override void OnStart() {
    base.OnStart();
    // Unsubscribing first avoids a double subscription if OnStart runs again in the same scene.
    Node.CurrentScene.OnGatherUnreadCount -= UpdateNotificationCount;
    Node.CurrentScene.OnGatherUnreadCount += UpdateNotificationCount;

    if (Node.CurrentScene.NotifyIconTemplate != null) {
      GameObject notificationIconPosition = Instantiate(Node.CurrentScene.NotifyIconTemplate);
      notificationIconPosition.name = name + "_IconPosition";
      notificationIconPosition.transform.parent = transform;

      if (CurrentSprite != null) {
        var bounds = CurrentSprite.GetBounds();
        // Puts the badge 15 units inside the top-right corner: bounds max (100, 40) gives (85,
        // 25).
        notificationIconPosition.transform.localPosition = new Vector3(bounds.max.x - 15, bounds.max.y - 15, 0);
      }

      notificationIconPosition.SetSortingLayerRecursively(this.GetSortingLayer());
      // Five orders above the button, so the badge draws over it.
      notificationIconPosition.IncSortingOrderRecursively(this.GetSortingOrder() + 5);

      // The badge made from the template replaces the child icon found in OnAwake.
      NotifyIcon = notificationIconPosition.GetComponent<NotificationIcon>();
    }

    Node.CurrentScene.UpdateNotifications();

    OnTouched = delegate {
      var popup = FindPopup<PopupMenuOptions>();
      if (popup != null) {
        popup.Close();
      } else {
        OpenPopupUnique<PopupMenuOptions>();
        isOpened = true;
        updateSortingOrder = true;
      }
    };

    var hideMinislots = TaldaRio.Settings.DefaultGameServerSettings.Options.RookieHideButtons;

    // Hide in rookie rooms
    if (hideMinislots) {
      var roomVariables = gameClient.GetRoomVariables("r");
      var isRookieRoom = roomVariables != null && roomVariables.GetBool("rookie");
      this.SetActive(!isRookieRoom);
    }
  }

  public int UpdateNotificationCount() {
    var count = GetNotificationNumber();
    if (NotifyIcon != null) {
      // A count of zero hides the badge.
      NotifyIcon.SetActive(count > 0);
      NotifyIcon.SetCount(count);
    }
    return count;
  }

  private int GetNotificationNumber() {
    var count = !PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends()
        ? 0
        : PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.ReceivedRequestList.Count();
    return count;
  }

  private void SortDrawOrder() {
    var moreOptions = FindObjectOfType<PopupMenuOptions>();
    // On open, the button moves to the popup's layer and every child's order rises by the popup's
    // order; on close, it returns to the initial layer and the same amount is subtracted. With
    // popup order 30, that is +30 and then -30.
    gameObject.SetSortingLayerRecursively(!isOpened ? initialSortingLayer : moreOptions.GetSortingLayer());
    gameObject.IncSortingOrderRecursively(!isOpened ? -moreOptions.GetSortingOrder() : moreOptions.GetSortingOrder());
  }

  public void UpdateMinSortingOrder() {
    // Four below the lowest sorting order among the children.
    MinSortingOrder = gameObject.GetLowestSortingOrderInChildren() - 4;
  }

  protected override void SetParticle() {
    if (particlePrefab != null) {
      particleToEmit = Instantiate(particlePrefab, transform.localPosition, Quaternion.identity);
      particleToEmit.transform.SetParent(transform);
      particleToEmit.transform.position = Vector3.zero;
      particleToEmit.transform.localPosition = Vector3.zero;
      var renderer = particleToEmit.GetComponent<ParticleSystem>().GetComponent<Renderer>();
      renderer.sortingLayerName = this.GetSortingLayer();
      // The particle draws one order below the button and stays inactive until it is used.
      renderer.sortingOrder = this.GetSortingOrder() - 1;
      particleToEmit.SetActive(false);
    }
  }
}
