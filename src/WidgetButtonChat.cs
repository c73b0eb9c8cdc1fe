/*
 * A chat button that toggles the full view of the "GameChat" widget on touch. It hides itself in
 * rookie rooms when the server options ask for that.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Settings = TaldaRio.Settings;

public class WidgetButtonChat : ChatNotificationButton {

    protected override void OnStart()
    {
        base.OnStart();
        
        // The chat is looked up once at start; if it is missing, touches do nothing.
        WidgetChat chat = GetWidget<WidgetChat>("GameChat");

        OnTouched = delegate (Button button)
        {
            if(chat != null)
                chat.RequestToggleFullChat();
         };

        bool rookieHide = Settings.DefaultGameServerSettings.Options.RookieHideButtons;
        if(rookieHide) {
            var room = gameClient.GetRoomVariables("r");
            bool IsInRookie = room != null && room.GetBool("rookie", false);

            this.SetActive(!IsInRookie);
        }

    }
}
