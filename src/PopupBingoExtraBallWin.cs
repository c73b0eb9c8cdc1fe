/*
 * Shows the extra-ball coins won in RewardLabel and closes itself 3.5 seconds after it starts.
 */
using TaldaRio;
using UnityEngine;

public class PopupBingoExtraBallWin : Popup
{
    protected override void OnStart()
    {
        base.OnStart();
        Invoke("Close", 3.5F);
    }

    public void Init(float coinsWon)
    {
        GetChildLabel("RewardLabel").text = coinsWon.ToString();
    }
}
