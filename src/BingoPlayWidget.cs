/*
 * Runs the ball-draw panel. Each NewBall call steps every ball already on the spline, spawns a new
 * BallPrefab widget under the VirtualBalls mask, refreshes the ranking and drawn count, and passes
 * winners to BingoWinManager. OnStart loads the room's panel cover and derives AnimationTime from
 * the room's dB variable. Disabling the widget destroys all balls and resets the win manager,
 * while CanTriggerNewBall reports whether any ball is still stepping.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BingoPlayWidget : Node
{

	#region Properties

	public BingoBall CurrentBall { get; private set; }

	#endregion

	#region Inspector variables

	public GameObject BallPrefab;
	/// <summary>
	/// Private, so it is set only in OnStart from the room delay.
	/// </summary>
	float AnimationTime;

	#endregion

	#region Private members

	BingoGameClient bingoGameClient;
	BingoBuyWidget buyWidget;
	BSpline spline;
	List<BingoBallWidget> activeBalls = new List<BingoBallWidget>();
	tk2dTextMesh labelNumBalls;
	BingoWinManager bingoWinManager;
	GameObject ballsMask;

	const string REMOTE_URL_BALLS_COVER = "graphicsResources/mobile/{0}/rooms/{1}/ballspanel-cover";

	#endregion

	#region Methods
	protected override void OnAwake()
	{
		base.OnAwake();

		// The base game client must be a BingoGameClient, or this cast throws.
		bingoGameClient = (BingoGameClient)gameClient;
		spline = GetChildWidget<BSpline>("SplineBallPath");
		labelNumBalls = GetChildLabel("LabelNumBalls");
		var rankingWidget = GetChildWidget<Assets.Scripts.Bingo.Widgets.BingoRankingWidget>("RankingWidget");
		// Initialised here so its slots exist before the first NewBall updates the ranking.
		rankingWidget.Init();
		buyWidget = GetWidget<BingoBuyWidget>("BuyWidget");

		ballsMask = GetChildGameObject("VirtualBalls");
		bingoWinManager = GetWidget<BingoWinManager>("BingoWinManager");
    }

    protected override void OnStart()
    {
        base.OnStart();

		var name = gameClient ? gameClient.GetRoomName() : string.Empty;
		var ballsCoverUrl = string.Format(REMOTE_URL_BALLS_COVER, ProjectSettings.GetParentName(), name);

		var cover = GetChildGameObject("BallsPanel").GetComponent<RemoteSprite>();
		cover.SetSprite(ballsCoverUrl);

		var roomVariables = bingoGameClient.GetRoomVariables("bingo");
		int delayBalls = roomVariables.GetInt("dB", 1000);
		// Delay up to 600 gives 0.20, up to 800 gives 0.25, up to 1000 gives 0.30 and above that
		// 0.40; the default 1000 gives 0.30.
		AnimationTime = delayBalls > 600 ? (delayBalls > 800 ? (delayBalls > 1000 ? 0.40f : 0.30f) : 0.25f) : 0.20f;
	}

	protected override void OnActiveChanged(bool bEnable)
	{
		base.OnActiveChanged(bEnable);

		if (!bEnable)
		{
			if(labelNumBalls != null)
				labelNumBalls.text = "0";
			ResetWidget();
		}
	}

	public void ResetWidget()
	{
		for (int i = 0; i < activeBalls.Count; i++)
		{
			var ball = activeBalls[i];
			// Balls already destroyed by OnFinished compare as null and are skipped.
			if (ball != null)
				Utils.Destroy(ball.gameObject);
		}

		activeBalls.Clear();
		bingoWinManager.ResetManager();
	}

	public void NewBall(BingoBall newBall, bool isPendingBall = false)
	{
		// Without a prefab or a ball nothing changes, not even CurrentBall.
		if (BallPrefab == null || newBall == null) return;

		CurrentBall = newBall;

		// For tests

		byte[] drum = CurrentBall.GetDrum();

		// End tests

		for (int i = activeBalls.Count - 1; i >= 0; i--)
		{
			if (activeBalls[i] != null)
				activeBalls[i].DoStep(AnimationTime);
			else activeBalls.RemoveAt(i);
		}

		var objBall = Instantiate(BallPrefab);
		if (objBall != null)
		{
			var ballWidget = objBall.GetComponent<BingoBallWidget>();
			if (ballWidget != null)
			{
				// The index passed is the count before Add, so the first ball gets 0.
				ballWidget.Init(spline, CurrentBall.GetCurrentDrum(), AnimationTime, activeBalls.Count);
				ballWidget.DoStep(AnimationTime);
				objBall.transform.parent = ballsMask.transform;
							
				// Finished balls fade out and are destroyed; their null entries are removed on a
				// later NewBall.
				ballWidget.OnFinished = OnFinished;
				activeBalls.Add(ballWidget);
			}

			GetChildWidget<Assets.Scripts.Bingo.Widgets.BingoRankingWidget>("RankingWidget").AsClass<Assets.Scripts.Bingo.Widgets.BingoRankingWidget>().Map(b =>
			{
				b.UpdateRanking(CurrentBall.GetRanking());
			});
		}

		// Warns when only one ball is on the rails but the drum already holds more.
		if (activeBalls.Count == 1 && drum.Length > 1)
		{
			Debug.LogWarning("Place all needed balls on the rails!");
		}
		if(labelNumBalls != null)
			labelNumBalls.text = CurrentBall.GetDrum().Length.ToString();

		if (newBall.HasWinners)
		{
			// Pending balls update winners at once without animation; live balls wait
			// AnimationTime in ShowWinners first.
			if (isPendingBall) UpdateWinners(newBall.GetWinners(bingoGameClient.GetBingoRoomType()), false);
			else StartCoroutine(ShowWinners(newBall.GetWinners(bingoGameClient.GetBingoRoomType())));
		}
    }

	IEnumerator ShowWinners(List<BingoWinners> winners)
	{
		// Gift card use is reset before the winners are shown.
		buyWidget.ResetUseGiftCards();
		yield return new WaitForSeconds(AnimationTime);
		bingoWinManager.UpdateWinners(winners, CurrentBall);
	}

	public void UpdateWinners(List<BingoWinners> winners, bool anim)
	{
		bingoWinManager.UpdateWinners(winners, CurrentBall, anim);
	}

	public List<BingoWinners.Type> GetPricesAlreadyWon()
	{
		return bingoWinManager.GetPricesAlreadyWon();
	}

    public BingoWinners.Type GetNextTombolaPrize()
    {
        // No wins yet gives Duplo; a last win of Tombolino gives Tombolino again; any other last
        // win gives the next enum value.
        var winnedPrizes = bingoWinManager.GetPricesAlreadyWon();
        if (winnedPrizes != null && winnedPrizes.Count > 0)
        {
            var lastwin = winnedPrizes[winnedPrizes.Count - 1];
            if (lastwin == BingoWinners.Type.Tombolino)
                return BingoWinners.Type.Tombolino;
            else
                return lastwin + 1;
        }
        return BingoWinners.Type.Duplo;
    }

    public bool CanTriggerNewBall()
	{
		for (int i = activeBalls.Count - 1; i >= 0; i--)
		{
			// Any ball still stepping blocks the next draw.
			if (activeBalls[i] != null && activeBalls[i].IsStepping()) return false;
		}

		return true;
	}

	void OnFinished(BingoBallBase Ball)
	{
		// Fades for 0.4 seconds and then destroys the ball object.
		Ball.RunAction(NodeActionFadeOut.Create(0.4f).OnFinish((a) =>
		{
			Utils.Destroy(Ball.gameObject);
		}));
	}

    #endregion

}
