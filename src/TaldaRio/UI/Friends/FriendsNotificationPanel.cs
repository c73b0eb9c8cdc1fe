using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
	/// <summary>
	/// Notifications tab of the friends panel: shows how many friend requests were received.
	/// </summary>
	public class FriendsNotificationPanel : TabContent
	{
		[SerializeField] tk2dTextMesh labelNotificationCount;

		private WidgetFriendList widgetFriendList;

		public void Init(WidgetFriendList friendList)
		{
			widgetFriendList = friendList;
			UpdateNotificationCount();
		}

		public void UpdateNotificationCount()
		{
			int count = widgetFriendList.FriendListManager.ReceivedNotificationsCount;
			labelNotificationCount.text = count.ToString();
			GetChildGameObject("NoNotifications").SetActive(count == 0);
		}
	}
}
