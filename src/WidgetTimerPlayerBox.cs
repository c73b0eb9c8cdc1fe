/*
 * Adds an animated countdown label to a player box. Each UpdateTime tick shrinks the label, swaps
 * in the remaining seconds and grows it back. StartCountdown and StopCountdown reset the label and
 * show or hide it. The label is looked up again when a countdown method runs before Init, and
 * every method returns early if no Label is found.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

public class WidgetTimerPlayerBox : WidgetPlayerBox
{
    protected Label labelTimer;
    protected Color originalLabelTimerColor;

    public override void Init(GameScene currentGameScene)
    {
        base.Init(currentGameScene);
        InitComponents();
    }

    private void InitComponents()
    {
        Transform labelTimerContainer =GetChildTransform("LabelTimer");
        labelTimer = labelTimerContainer.GetComponent<Label>();
        // Cyan is kept only when no Label exists, and then nothing reads it because every user
        // returns early.
        originalLabelTimerColor = labelTimer != null ? labelTimer.color : Color.cyan;
    }

    protected override void UpdateTime()
    {
        base.UpdateTime();
        if (labelTimer == null)
            return;

        var secondsLeft = GetRemainingTurnTime();
        // Negative remaining time shows as 0, for example -2 becomes 0.
        secondsLeft = secondsLeft >= 0 ? secondsLeft : 0;

        var hideAction = NodeActionScaleTo.Create(0.25f, 0, false)
            .SetInterpolator(Interpolator.ElasticInInst);

        // The text changes while the label is scaled to zero, between the 0.25 second shrink and
        // the 0.45 second growth to 1.1 scale.
        var invokeAction = NodeActionInvoke.Create(() =>
        {
            labelTimer.text = secondsLeft.ToStringLocale();
        });

        var getBiggerAction = NodeActionScaleTo.Create(0.45f, 1.1f, false)
            .SetInterpolator(Interpolator.Elastic05OutInst);

        var changeTimerAction = NodeActionSequence.Create(new[]
        {
                hideAction, 
                invokeAction,
                getBiggerAction
        });
        labelTimer.RunAction(changeTimerAction);
    }

    public override void StartCountdown(bool showLabel = true)
    {
        if (labelTimer == null)
        {
            InitComponents();
        }

        base.StartCountdown(showLabel);
        if (labelTimer == null)
            return;

        var remainingTime = GetRemainingTurnTime();
        // Stopping running actions keeps an unfinished tick sequence from later overwriting the
        // text just set.
        labelTimer.StopAllActions();
        labelTimer.text = remainingTime.ToStringLocale();
        labelTimer.color = originalLabelTimerColor;

        ShowTimer(showLabel);
    }

    public override void StopCountdown(bool init = false)
    {
        base.StopCountdown();

        if (labelTimer == null)
        {
            InitComponents();
        }

        if (labelTimer == null)
            return;

        // With init true, the label's visibility is left as it is.
        if (!init)
        {
            ShowTimer(false);
        }
    }

    protected virtual void ShowTimer(bool show)
    {
        labelTimer.gameObject.SetActive(show);
    }

}
