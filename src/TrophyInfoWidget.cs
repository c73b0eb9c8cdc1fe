/*
 * Shows the player's trophy count and requests the ranking when touched, but only while the new
 * ranking setting is on; otherwise the widget deactivates itself in OnAwake.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using UnityEngine;

public class TrophyInfoWidget : Node {
    private tk2dTextMesh trophiesAmountLabel = null;

    protected override void OnAwake() {
        base.OnAwake();
        trophiesAmountLabel = GetChildLabel("trophiesAmountLabel");
        if (!DefaultGameServerSettings.NewRankingActive) {
            gameObject.SetActive(false);
        } else {
            gameObject.GetOrAddComponent<TaldaRio.Button>().OnTouched = b => {
                RankingManager.RequestRanking();
            };
        }
    }

    protected override void OnStart() {
        base.OnStart();
        if (trophiesAmountLabel) {
            // The count is written once here, so later trophy changes do not refresh it.
            trophiesAmountLabel.text = "{0}".Fmt(gameClient.Player.UserVariables.Trophies);
        }
    }
}
