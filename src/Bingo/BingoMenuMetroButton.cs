/*
 * A menu button that toggles the options popup and shows a badge with the count of received friend
 * requests. OnStart places a badge copied from the scene template, subscribes to the scene's
 * unread-count gathering and sets the touch handler. A touch that opens the popup sets a flag.
 * OnUpdate polls that flag until it finds the popup, then moves the button onto the popup's
 * sorting layer and moves it back when the popup closes.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

namespace Bingo
{
	public class BingoMenuMetroButton
		: BingoLobbyButton
	{
		public NotificationIcon NotifyIcon { get; private set; }
		public int MinSortingOrder { get; private set; }

		private bool isOpened = false;
		/// <summary>
		/// Captured on awake and restored when the popup closes.
		/// </summary>
		private string initialSortingLayer;

		/// <summary>
		/// OnUpdate checks this each frame until FindObjectOfType returns the popup, then clears
		/// it, so the close handler is attached once per opening.
		/// </summary>
		private bool updateSortingOrder = false;

		protected override void OnAwake()
		{
			base.OnAwake();

			initialSortingLayer = this.GetSortingLayer();
			NotifyIcon = this.GetChildWidget<NotificationIcon>("NotifyIcon");

			GameController.RegisterUpdateCallback(this);

		}

		public override void Init(ButtonComponent buttonComponent)
		{
			 base.Init(buttonComponent);
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			if (updateSortingOrder)
			{
				PopupMenuOptions popupMenu = FindObjectOfType<PopupMenuOptions>();
				if (popupMenu != null)
				{
					SortDrawOrder();

					popupMenu.OnClosed += delegate { 
						if (Node.CurrentScene != null) { 
							isOpened = false;
							SortDrawOrder();
						}
					};

					updateSortingOrder = false;
				}
			}
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Removing before adding keeps a single subscription if OnStart runs again on the same
			// scene.
			Node.CurrentScene.OnGatherUnreadCount -= UpdateNotificationCount;
			Node.CurrentScene.OnGatherUnreadCount += UpdateNotificationCount;

			if(Node.CurrentScene.NotifyIconTemplate != null)
			{
				GameObject notifyIcon = GameObject.Instantiate(Node.CurrentScene.NotifyIconTemplate) as GameObject;
				notifyIcon.name = name + "_IconPosition";
				notifyIcon.transform.parent = transform;

				if (CurrentSprite != null)
				{
					Bounds bounds = CurrentSprite.GetBounds();
					// Example: bounds max at (100, 40) puts the badge at (85, 25), 15 units in
					// from the top-right corner.
					notifyIcon.transform.localPosition = new Vector3(bounds.max.x - 15, bounds.max.y - 15, 0);
				}

				notifyIcon.SetSortingLayerRecursively(this.GetSortingLayer());
				// Raised by the button's order plus 5 so the badge sorts above the button.
				notifyIcon.IncSortingOrderRecursively(this.GetSortingOrder() + 5);

				NotifyIcon = notifyIcon.GetComponent<NotificationIcon>();
			}

			Node.CurrentScene.UpdateNotifications();

			// Plain assignment replaces any earlier handler. Decision-point buttons knock the
			// point; other buttons close the options popup if one is found, or else open it and
			// ask OnUpdate to re-sort.
			OnTouched = delegate {
				if(buttonConfig.GameUIComponentActionType == ButtonComponent.ActionType.DECISION_POINT)
				{
					CampaignManager.KnockDecisionPoint(buttonConfig.CampaignDecisionPoint.DecisionPoint);
				}
				else
				{
					PopupMenuOptions optionsDlg = this.FindPopup<PopupMenuOptions>();

					if(optionsDlg != null)
					{
						optionsDlg.Close();
					}
					else
					{
						OpenPopupUnique<PopupMenuOptions>();
						isOpened = true;
						updateSortingOrder = true;
					}
				}
			};

			// With the rookie option on, the button hides when room variables "r" hold rookie =
			// true; missing variables count as not rookie.
			if (TaldaRio.Settings.DefaultGameServerSettings.Options.RookieHideButtons)
			{
				ISFSObject roomVariables = gameClient.GetRoomVariables("r");
				bool isRookie = roomVariables != null && roomVariables.GetBool("rookie", false);
				this.SetActive(!isRookie);
			}
		}

		public int UpdateNotificationCount()
		{
			int count = GetNotificationNumber();

			if (NotifyIcon != null)
			{
				// The badge hides at zero and otherwise shows the count.
				NotifyIcon.SetActive(count > 0);
				NotifyIcon.SetCount(count);
			}

			return count;
		}

		private int GetNotificationNumber()
		{
			int count = 0;

			if (GameClient.Instance.FeaturesFriends())
			{
				count += FriendListManager.Instance.ReceivedRequestList.Count();
			}

			return count;
		}

		private void SortDrawOrder()
		{
			PopupMenuOptions popupMenu = FindObjectOfType<PopupMenuOptions>();
			gameObject.SetSortingLayerRecursively(isOpened ? popupMenu.GetSortingLayer() : initialSortingLayer);
			// Opening adds the popup's order and closing subtracts it, so an open/close pair
			// restores the original. Example: popup order 20 moves a child from 3 to 23 and back
			// to 3.
			gameObject.IncSortingOrderRecursively(isOpened ? popupMenu.GetSortingOrder() : -popupMenu.GetSortingOrder());
		}
		
		public void UpdateMinSortingOrder()
		{
			// Four below the lowest child order; a lowest order of 10 gives 6.
			MinSortingOrder = gameObject.GetLowestSortingOrderInChildren() - 4;
		}
	}
}
