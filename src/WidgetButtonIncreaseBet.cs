/*
 * A button that opens a single PopupIncreaseBet, initialised with the room's current bet, and
 * plays its own "increaseBet" sound on click. It is hidden when the server options disable it, or
 * in rookie rooms when rookie hiding is on.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Settings = TaldaRio.Settings;

public class WidgetButtonIncreaseBet : Button
{
    protected override void OnStart()
    {
        // It deactivates and returns before base.OnStart, so a disabled button never gets its
        // touch handler.
        if(!Settings.DefaultGameServerSettings.Options.IncreaseBetButtonEnabled)
        {
            this.gameObject.SetActive(false);
            return;
        }

        base.OnStart();
        
        OnTouched = delegate (Button button)
                    {
                        // The bet is read at touch time, so it reflects the room as it is then.
                        long userBet = gameClient.GetRoomBetCoins();

                        OpenPopupUnique<PopupIncreaseBet>(popup =>
                                                            {
                                                                popup.Init(userBet);
                                                            }
                                                         );
                    };

        bool rookieHide = Settings.DefaultGameServerSettings.Options.RookieHideButtons;
        if(rookieHide) {
            var room = gameClient.GetRoomVariables("r");
            // Missing "r" room variables count as not rookie, so the button stays visible.
            bool IsInRookie = room != null && room.GetBool("rookie", false);

            this.SetActive(!IsInRookie);
        }
    }

    protected override void SoundOnClick()
    {
        AudioManager.Instance.PlaySound("increaseBet");
    }
}
