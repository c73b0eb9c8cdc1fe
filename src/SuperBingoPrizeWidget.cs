/*
 * Shows the Super Bingo jackpot offer: the prize amount, the last ball number that still
 * qualifies, and a touch-toggled help box. UpdateSuperBingoJackpot reads the "bingo" room
 * variables from the game client and redraws the labels. NotifyBallsDrawn then switches the widget
 * between active and inactive as balls come out, driving the grey shader, the text variants, the
 * fire animation and an optional listener. Touches open or close the help box through animation
 * actions. The actions are tracked in openHelpAction and closeHelpAction so that a request made
 * mid-animation is chained to run after the current one finishes.
 */
using UnityEngine;
using TaldaRio;
using static TaldaRio.UI.UITypes;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

public class SuperBingoPrizeWidget : Widget
{
    public delegate void OnActiveStateUpdateDelegate(bool isActive);

    public GameObject normalText;

    public GameObject disabledText;

    public tk2dTextMesh ballLabel;

    public tk2dTextMesh[] prizeAmountLabels;

    public CustomShader backgroundGreyShader;

    public GameObject fireAnimation;

    public GameObject boxHelp;

    private bool isActive;

    private int ballNumber;

    /// <summary>
    /// Ball count from which the fire animation may appear while the widget is active.
    /// </summary>
    private int superBingoHotBall;

    /// <summary>
    /// Non-null only while the open animation runs. Its finish callback clears it.
    /// </summary>
    private NodeAction openHelpAction;

    /// <summary>
    /// Non-null only while the reversed close animation runs. Its finish callback clears it and
    /// hides the box.
    /// </summary>
    private NodeAction closeHelpAction;

    private long superBingoJackpot;

    private CustomShader.CustomParam shaderAlphaParam;

    private BingoGameClient client;

    public float boxHelpShowTimeSeconds = 2f;

    public OnActiveStateUpdateDelegate OnActiveStateUpdate;

    /// <summary>
    /// The client is cached before UpdateSuperBingoJackpot, which needs it to read room variables.
    /// </summary>
    protected override void OnAwake()
    {
        this.shaderAlphaParam = this.backgroundGreyShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0f));
        this.client = (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance as BingoGameClient);
        this.UpdateSuperBingoJackpot();
    }

    /// <summary>
    /// Fire shows only when the widget is active and ballNumber has reached superBingoHotBall. For
    /// example, with ball 45 and hot ball 40 the fire plays while active. The grey shader alpha is
    /// 1 when active and 0 when inactive.
    /// </summary>
    private void SetActiveState(bool state)
    {
        if (this.ballNumber >= this.superBingoHotBall && state)
        {
            this.fireAnimation.SetActive(true);
        }
        else
        {
            this.fireAnimation.SetActive(false);
        }
        this.isActive = state;
        this.shaderAlphaParam.FloatVal = (!state) ? 0 : 1;
        this.normalText.SetActive(state);
        this.disabledText.SetActive(!state);
        if (this.OnActiveStateUpdate != null)
        {
            this.OnActiveStateUpdate(state);
        }
    }

    /// <summary>
    /// The widget stays active while no more balls than ballNumber have been drawn. With ballNumber
    /// 40, drawing 40 keeps it active and drawing 41 deactivates it.
    /// </summary>
    public void NotifyBallsDrawn(int ballsDrawn)
    {
        this.SetActiveState(ballsDrawn <= this.ballNumber);
    }

    /// <summary>
    /// Re-reads the jackpot first, then shows the jackpot plus the given prize. For example, a
    /// jackpot of 1000 with a prize of 250 shows 1250.
    /// </summary>
    public void UpdateBestPrize(long prize)
    {
        this.UpdateSuperBingoJackpot();
        this.SetPrizeLabel(this.superBingoJackpot + prize);
    }

    private void SetPrizeLabel(long prize)
    {
        tk2dTextMesh[] labels = this.prizeAmountLabels;
        for (int i = 0; i < labels.Length; i++)
        {
            tk2dTextMesh label = labels[i];
            label.text = prize.ToStringLocale();
        }
    }

    /// <summary>
    /// Missing variables fall back to a jackpot of 0, ball -1 and hot ball 0. Every call resets the
    /// widget to active, and the whole object is hidden whenever the jackpot is not positive.
    /// </summary>
    private void UpdateSuperBingoJackpot()
    {
        ISFSObject roomVariables = this.client.GetRoomVariables("bingo");
        this.superBingoJackpot = roomVariables.GetLong("superBingoJackpot", 0L);
        this.ballNumber = (int)roomVariables.GetLong("superBingoBall", -1L);
        this.superBingoHotBall = roomVariables.GetInt("superBingoHotBall", 0);
        this.SetPrizeLabel(this.superBingoJackpot);
        this.ballLabel.text = this.ballNumber.ToString();
        this.SetActiveState(true);
        base.gameObject.SetActive(this.superBingoJackpot > 0L);
    }

    /// <summary>
    /// A touch closes the box only when it is visible and not already closing. Every other touch,
    /// including one during a close, goes through ShowBoxHelp.
    /// </summary>
    public override void OnTouchEnded(InputData input)
    {
        base.OnTouchEnded(input);
        if (this.boxHelp.IsActive() && this.IsNotClosing())
        {
            this.HideBoxHelp();
        }
        else
        {
            this.ShowBoxHelp();
        }
    }

    private bool IsNotClosing()
    {
        return this.closeHelpAction == null;
    }

    /// <summary>
    /// If a close is in progress, the show is deferred until that close finishes, rather than
    /// starting an open animation on top of it.
    /// </summary>
    private void ShowBoxHelp()
    {
        if (this.IsHelpBoxHideActionRunning())
        {
            this.ShowHelpBoxAfterHideAction();
        }
        else
        {
            this.RunShowHelpBoxAction();
        }
    }

    /// <summary>
    /// If the open animation is still running, the hide waits for it to finish first.
    /// </summary>
    private void HideBoxHelp()
    {
        if (this.IsHelpBoxShowActionRunning())
        {
            this.HideHelpBoxAfterShowAction();
        }
        else
        {
            this.RunHideHelpBoxAction();
        }
    }

    private bool IsHelpBoxShowActionRunning()
    {
        return this.openHelpAction != null;
    }

    private void HideHelpBoxAfterShowAction()
    {
        this.openHelpAction.OnFinish(delegate (NodeAction nodeAction)
        {
            this.HideBoxHelp();
        });
    }

    /// <summary>
    /// Plays the box animation in reverse. Only when it finishes is the box deactivated and
    /// closeHelpAction cleared, which is what IsNotClosing checks.
    /// </summary>
    private void RunHideHelpBoxAction()
    {
        Animation animation = this.boxHelp.GetComponent<Animation>();
        this.closeHelpAction = NodeActionPlayAnimation.Create(animation).OnFinish(delegate (NodeAction nodeAction)
        {
            this.boxHelp.SetActive(false);
            this.closeHelpAction = null;
        }).SetReverse(true);
        this.RunAction(this.closeHelpAction);
    }

    private bool IsHelpBoxHideActionRunning()
    {
        return this.closeHelpAction != null;
    }

    private void ShowHelpBoxAfterHideAction()
    {
        this.closeHelpAction.OnFinish(delegate (NodeAction action)
        {
            this.ShowBoxHelp();
        });
    }

    /// <summary>
    /// The box is activated and its text refreshed before the animation starts, so the help
    /// reflects the current active state and ball number.
    /// </summary>
    private void RunShowHelpBoxAction()
    {
        this.boxHelp.SetActive(true);
        this.boxHelp.GetComponentInChildren<tk2dTextMesh>().text = this.GetHelpLabelText();
        Animation animation = this.boxHelp.GetComponent<Animation>();
        this.openHelpAction = NodeActionPlayAnimation.Create(animation).OnFinish(delegate (NodeAction nodeAction)
        {
            this.openHelpAction = null;
        });
        this.RunAction(this.openHelpAction);
    }

    /// <summary>
    /// Active state: the help names the game mode (Tombola or Bingo) and the ball number, and
    /// returns an empty string if the client is not a BingoGameClient. Inactive state: a separate
    /// message with only the ball number.
    /// </summary>
    private string GetHelpLabelText()
    {
        string result = string.Empty;
        if (this.isActive)
        {
            BingoGameClient bingoGameClient = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance as BingoGameClient;
            if (bingoGameClient != null)
            {
                if (bingoGameClient.GetBingoRoomType(BingoGameClient.BingoGameMode.NONE) == BingoGameClient.BingoGameMode.TOMBOLA)
                {
                    string gameName = Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupBingoGameWinners.Tombola");
                    result = Singleton<Locales, SingletonNoFeatures>.Instance.Get("BingoGameScene.SuperBingoHelp", new object[]
                    {
                    gameName,
                    this.ballNumber
                    });
                }
                else
                {
                    string gameName = Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupBingoGameWinners.Bingo");
                    result = Singleton<Locales, SingletonNoFeatures>.Instance.Get("BingoGameScene.SuperBingoHelp", new object[]
                    {
                    gameName,

                    this.ballNumber
                    });
                }
            }
        }
        else
        {
            result = Singleton<Locales, SingletonNoFeatures>.Instance.Get("BingoGameScene.SuperBingoHelpInactive", new object[]
            {
            this.ballNumber
            });
        }
        return result;
    }
}
