/*
 * Shows a two-player team at the end of a game. Both players are initialized with pairs set to
 * true, so they hide their own points, and this widget shows the team's combined total and
 * per-round sums instead. There are three round labels, "LabelPairsPointsRound1" to
 * "LabelPairsPointsRound3".
 */
using TaldaRio.Extensions;
using UnityEngine;

public class WidgetEndGameDoublePlayer : TaldaRio.Node {
    
    private tk2dTextMesh labelTotalPairsPoints;
    private WidgetEndGamePlayer player1;
    private WidgetEndGamePlayer player2;

    protected override void OnAwake()
    {
      base.OnAwake();

      labelTotalPairsPoints = GetChildLabel("LabelTotalPairsPoints");
      player1 = GetChildWidget<WidgetEndGamePlayer>("Player1");
      player2 = GetChildWidget<WidgetEndGamePlayer>("Player2");
    }

    public void Init(TaldaRio.Pair<PlayerPoints,PlayerPoints> players , int numRound , int defaultZ, int position, bool hasPoints = true, bool endGame = true)
    {
      this.defaultZ = defaultZ;
      player1.Init(players.First, numRound, defaultZ, true, position, hasPoints, endGame);
      player2.Init(players.Second, numRound, defaultZ, true, position, hasPoints, endGame);

      // With no points, both the total and all three round labels are hidden; the round labels
      // only when numRound is above 0.
      if (!hasPoints)
      {
        labelTotalPairsPoints.SetActive(false);
        if (numRound > 0)
        {
          for (int i = 1; i < 4; i++)
          {
            GetChildLabel("LabelPairsPointsRound" + i).SetActive(false);
          }
        }
      }
      else
      {
        // The total is the sum of both players' FinalPoints, formatted for the current locale.
        labelTotalPairsPoints.text = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.Instance.Get("PopupEndGame.NumPoints", (players.First.FinalPoints + players.Second.FinalPoints).ToStringLocale());

        if (numRound > 0)
        {
          for (int i = 0; i < 3; i++)
          {
            // A round label is filled only when both players have a value for that round;
            // otherwise it keeps its old text.
            if (players.First.RoundPoints.Length > i && players.Second.RoundPoints.Length > i)
            {
              GetChildLabel("LabelPairsPointsRound" + (i + 1)).text = (players.First.RoundPoints[i] + players.Second.RoundPoints[i]).ToStringLocale();
            }
            
            // Rounds past numRound are hidden: with numRound 2, only the third label is turned
            // off.
            if (numRound < i + 1)
            {
              GetChildLabel("LabelPairsPointsRound" + (i + 1)).SetActive(false);
            }
          }
        }
      }
    }
}
