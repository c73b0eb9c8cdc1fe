/*
 * Notification button that opens the friend list when the friends feature is on. Its badge shows
 * received friend notifications, or 0 when the feature is off.
 */
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class FriendsCornerMenu : NotificationsButton
	{
		protected override void NotifyTouched()
		{
			base.NotifyTouched();

			if (GameClient.Instance.FeaturesFriends())
			{
				FriendListManager.Instance.WidgetFriendList.ShowWidget();
			}
		}

		protected override int GetNotificationNumber()
		{
			return GameClient.Instance.FeaturesFriends() ? FriendListManager.Instance.ReceivedNotificationsCount : 0;
		}
	}
}
