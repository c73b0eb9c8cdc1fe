using TaldaRio;

/// <summary>
/// Base of the end-of-match popups: reports the result to the campaigns and offers leaving to the
/// lobby or playing again.
/// </summary>
public class PopupEndGameBase : Popup
{
    protected void InitCommon(bool isWinner)
    {
        CampaignManager.KnocGameEndDecisionPoint(isWinner);
    }

    protected void ExitGame()
    {
        // The match is over, so the exit is not a leave during play.
        gameClient.RequestExitRoom(true);
        Close();
    }

    protected void RepeatGame()
    {
        gameClient.RequestRepeat();
        Close();
    }
}
