using TaldaRio.Extensions;

namespace TaldaRio.UI.Friends
{
	/// <summary>
	/// Notifications tab of the friends panel: shows how many friend requests were received.
	/// </summary>
	public class FriendsNotificationPanel : TabContent
	{
		private WidgetFriendList widgetFriendList;

		public void Init(WidgetFriendList friendList)
		{
			widgetFriendList = friendList;
			UpdateNotificationCount();
		}

		public void UpdateNotificationCount()
		{
			int count = widgetFriendList.FriendListManager.ReceivedNotificationsCount;
			GetChildLabel("LabelNotificationCount").text = count.ToString();
			GetChildGameObject("NoNotifications").SetActive(count == 0);
		}
	}
}
