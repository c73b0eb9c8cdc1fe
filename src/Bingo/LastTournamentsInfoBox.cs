/*
 * Shows a details box for one past tournament and opens or closes it on the row that was tapped.
 * ShowOrHideBox compares the tapped row's transform with customParent. If it is the same row, the
 * box closes. Any other row refills the labels through Init and moves the box onto that row with a
 * bounce-in scale. customParent is the only state that records whether the box is open and where
 * it is attached.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace Bingo {
  public class LastTournamentsInfoBox : Node
  {
    public tk2dTextMesh TournamentNameLabel;
    public tk2dTextMesh RoomNameLabel;
    public tk2dTextMesh DateLabel;
    public tk2dTextMesh PositionLabel;
    public tk2dTextMesh PrizeLabel;
    public tk2dTextMesh WeeklyPointsLabel;
    public tk2dTextMesh IDLabel;
    public TaldaRio.GridLayout PrizeGrid, WeeklyPointsGrid;

    Transform customParent;

    protected override void OnAwake() {
      base.OnAwake();
      // Parks the box at the right edge of the screen (x equals the camera's visible width),
      // keeping its current y, until ShowBox reparents it.
      transform.position = new Vector2(CurrentScene.MainCamera.ScreenExtents.width, transform.position.y);
    }

    void Init(BingoTournamentPlayerHistory tournamentData) {

      transform.position = new Vector2(CurrentScene.MainCamera.ScreenExtents.width, transform.position.y);
      transform.localScale = Vector3.one;

      TournamentNameLabel.text = tournamentData.TournamentName;
      RoomNameLabel.text = tournamentData.TournamentRoom;
      
      var tournamentStart = tournamentData.TournamentStart;
      System.DateTime start = TimeUtils.DateTimeFromUnixTimestampMilliseconds(tournamentStart);
      // The start time arrives as a Unix timestamp in milliseconds and is shown as a two-digit
      // day/month/year date.
      DateLabel.text = string.Format("{0:dd/MM/yy}", start);
      PositionLabel.text = string.Format("#{0}", tournamentData.Position.ToString());
      PrizeLabel.text = tournamentData.Prize.ToStringLocale();
      WeeklyPointsLabel.text = "-";
      IDLabel.text = tournamentData.IdTournament;

      WeeklyPointsLabel.text = tournamentData.RankingPoints.ToStringLocale();
      // The label text has just changed, so both grids are asked to lay out again.
      WeeklyPointsGrid.LayoutLater();
      PrizeGrid.LayoutLater();

    }

    public void ShowOrHideBox(BingoTournamentPlayerHistory tournamentData, Transform _parent) {
      // customParent is null while the box is hidden, so any tap opens it; a second tap on the
      // same row's transform closes it.
      if (customParent != null && _parent.GetInstanceID() == customParent.GetInstanceID()) {
        HideBox();
      } else {
        Init(tournamentData);
        ShowBox(_parent);
      }     
    }

    void ShowBox(Transform _parent) {
      // Stops any running show or hide animation so the new scale animation does not compete with
      // it.
      StopAllActions();
      customParent = _parent;
      // The box starts at zero scale on the row's origin, so the 0.5 s bounce grows it to full
      // size.
      transform.localScale = Vector3.zero;
      transform.parent = customParent;
      transform.localPosition = Vector3.zero;

      var action1 = NodeActionScaleTo.Create(0.5f, 1f);
      action1.SetInterpolator(Interpolator.BounceOutInst);
      RunAction(action1);
    }

    void HideBox() {
      StopAllActions();
      // Clearing customParent means the next tap on this row opens the box again; the box stays
      // parented while it shrinks to zero over 0.3 s.
      customParent = null;
      var action1 = NodeActionScaleTo.Create(0.3f, 0, false);
      action1.SetInterpolator(Interpolator.BounceInInst);
      RunAction(action1);
    }

  }
}
