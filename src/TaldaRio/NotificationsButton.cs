/*
 * Corner menu button that places a notification badge on itself and keeps its count current. On
 * start it subscribes to the scene's unread-count and update events, creates the badge from the
 * scene's template, puts it near a top corner of the button sprite, and asks the scene for a first
 * update. The count itself comes from GetNotificationNumber, which returns 0 here, so subclasses
 * supply the real number.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Corner menu button with notification counter
	/// </summary>
	public class NotificationsButton : CornerMenuButton
	{
		public bool NotificationsAtRight = true;

		public NotificationIcon NotifyIcon { get; private set; }

		public NotificationsButton()
		{
		}

		protected override void OnAwake()
		{
			base.OnAwake();
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Removing before adding keeps a repeated OnStart from subscribing twice.
			CurrentScene.OnGatherUnreadCount -= GetUnreadCount;
			CurrentScene.OnGatherUnreadCount += GetUnreadCount;

			CurrentScene.OnNoticicationsUpdated -= UpdateNotificationCount;
			CurrentScene.OnNoticicationsUpdated += UpdateNotificationCount;

			if( CurrentScene.NotifyIconTemplate != null )
			{
				var notification = GameObject.Instantiate( CurrentScene.NotifyIconTemplate );
				notification.name = this.name + "_NotifiationIconPosition";
				notification.transform.parent = this.transform;

				if( CurrentSprite != null )
				{
					Bounds butBounds = CurrentSprite.GetBounds();
					// The badge sits 10 units in from the top right corner of the sprite bounds,
					// or the top left when NotificationsAtRight is false.
					notification.transform.localPosition = new Vector3( NotificationsAtRight ? ( butBounds.max.x - 10.0f ) : ( butBounds.min.x + 10.0f ), butBounds.max.y - 10.0f, 0.0f );
				}

				notification.SetSortingLayerRecursively( this.GetSortingLayer() );
				// Five orders above the button keeps the badge drawn over it.
				notification.IncSortingOrderRecursively( this.GetSortingOrder() + 5 );

				NotifyIcon = notification.GetComponent<NotificationIcon>();
			}

			// First time notification update
			CurrentScene.UpdateNotifications();
		}

		public override void OnCornerMenuExpand( bool expand )
		{
			base.OnCornerMenuExpand( expand );

			// Force update of notification icon so it's animated smoothly
			// otherwise it would flash shortly as menu is toggled
			UpdateNotificationCount( CurrentScene.NotificationsCount );
		}

		public void UpdateNotificationCount( int newNotifications )
		{
			if( IsActive == false )
				return;

			// The shown number comes from GetNotificationNumber, not from the passed count.
			int notifications = GetNotificationNumber();

			// Show total number of notifications in corner menu button
			if( NotifyIcon != null )
			{
				// A count of zero or less hides the badge.
				NotifyIcon.SetActive( notifications > 0 );
				NotifyIcon.SetCount( notifications );
			}
		}

		public int GetUnreadCount()
		{
			// An inactive button adds nothing to the scene's unread total.
			return IsActive ? GetNotificationNumber() : 0;
		}

		protected virtual int GetNotificationNumber()
		{
			return 0;
		}
	}
}
