using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

/// <summary>
/// Chat button with a badge: the notification icon shows how many chat messages arrived
/// while the scene's chat was rolled up.
/// </summary>
public class ChatNotificationButton : Button
{
    [SerializeField] NotificationIcon notificationIcon;

    protected override void OnStart()
    {
        base.OnStart();

        UpdateCount(0);
        CurrentScene.ChatWidget.Map(chat =>
        {
            chat.OnMessagesUpdated -= OnMessagesUpdated;
            chat.OnMessagesUpdated += OnMessagesUpdated;
        });
    }

    void OnMessagesUpdated(WidgetChat chat)
    {
        UpdateCount(chat.UnreadMessages);
    }

    void UpdateCount(int unread)
    {
        notificationIcon.SetActive(unread > 0);
        notificationIcon.SetCount(unread);
    }
}
