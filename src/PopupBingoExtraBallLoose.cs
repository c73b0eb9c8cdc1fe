/*
 * Losing extra-ball popup that closes itself 3.5 seconds after it starts.
 */
using TaldaRio;
using UnityEngine;
using static TaldaRio.UI.UITypes;

public class PopupBingoExtraBallLoose : Popup
{
    protected override void OnStart()
    {
        base.OnStart();
        Invoke("Close", 3.5F);
    }
}
