/*
 * Animates a power-up help tooltip open and closed. While shown, it is moved under the current
 * scene; once hidden, it goes back to its original parent. Show and Hide are ordered against each
 * other: a request that arrives while the opposite animation runs is chained to that animation's
 * finish instead of cutting it off. Once open, the tooltip closes itself after
 * HelpBoxShowTimeSeconds, when touched, or when input lands outside it. InitTooltip must run
 * before Show, because showing reads the stored power-up.
 */
using System;
using UnityEngine;
using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;
using TaldaRio.Bingo;
using TaldaRio;

public class Bingo75TooltipWidget : Button {
    public bool IsOpen { get; private set; } 

    public GameObject PointingDownLayer;
    public GameObject PointingUpLayer;

    private float HelpBoxShowTimeSeconds = 5f;

    /// <summary>
    /// Each action field is non-null only while its animation runs, so these fields serve as the
    /// in-progress flags for Show and Hide.
    /// </summary>
    private NodeAction openHelpAction;
    private NodeAction closeHelpAction;

    private Transform initialParent;
    private Vector3 initialPos;

    private Bingo75PowerUp powerUp;

    public bool IsInGame = false;

    protected override void OnAwake() {
        base.OnAwake();

        OnTouched += (Button _) => {
            Hide();
        };

        // Captured so that the end of the close animation can restore the parent after Show moves
        // the tooltip under the scene.
        initialParent = transform.parent;
    }

    protected override void OnStart() {
        base.OnStart();
        initialPos = transform.position;
        // Starts collapsed to zero scale so the tooltip is not visible before it is shown.
        transform.localScale = Vector3.zero;
    }

    public override bool CanHandleInput(InputData inputData) {
        var canHandleInput = base.CanHandleInput(inputData);

        // Any input outside the open tooltip closes it, but the base result is still returned, so
        // that input is handled as usual.
        if (IsOpen && !ContainsPoint(inputData.TouchPos)) {
            Hide();
        }

        return canHandleInput;
    }

    public void InitTooltip(Bingo75PowerUp _powerUp) {
        powerUp = _powerUp;

        var titleLabel = GetChildLabel("HelpTitleLabel");
        var descLabel = GetChildLabel("HelpDescriptionLabel");

        titleLabel.Map(l => l.text = Bingo75GameScene.GetPowerUpName(powerUp.Uid));
        descLabel.Map(l => l.text = Bingo75GameScene.GetPowerUpDescription(powerUp.Uid, IsInGame));


        // If the tooltip's top edge would rise above the camera's visible area, it switches to the
        // downward-pointing layer and copies the title and description into that layer's labels.
        if (gameObject.GetMaxBounds().max.y > CurrentScene.MainCamera.ScreenExtents.yMax) {
            if (PointingDownLayer != null && PointingUpLayer != null && PointingUpLayer.activeInHierarchy) {
                PointingDownLayer.SetActive(true);

                GetChildLabel("DownHelpDescriptionLabel").Map(l => l.text = descLabel.text);
                GetChildLabel("DownHelpTitleLabel").Map(l => l.text = titleLabel.text);
                PointingUpLayer.SetActive(false);
            }

        }
    }

    private bool IsNotClosing() {
        return closeHelpAction == null;
    }

    public void Show() {
        if (!IsOpen) {
            if (IsTooltipHideActionRunning()) {
                ShowTooltipBoxAfterHideAction();
                return;
            }

            RunShowTooltipBoxAction();
        }
    }

    public void Hide() {
        if (IsOpen) {
            if (IsTooltipBoxShowActionRunning()) {
                HideTooltipBoxAfterShowAction();
            } else if (!IsTooltipHideActionRunning()) {
                RunHideTooltipBoxAction();
            }
        }
    }

    private bool IsTooltipBoxShowActionRunning() {
        return openHelpAction != null;
    }

    private void HideTooltipBoxAfterShowAction() {
        openHelpAction.OnFinish((NodeAction nodeAction) => {
            Hide();
        });
    }

    private void RunHideTooltipBoxAction() {
        // Cancels the pending auto-hide Invoke so it cannot call Hide a second time.
        CancelInvoke();
        UnTouch();

        var animation = GetComponent<Animation>();

        closeHelpAction = NodeActionPlayAnimation
                        .Create(animation)
                        .OnEnd((NodeAction nodeAction) => {
                            IsOpen = false;
                            closeHelpAction = null;
                            transform.SetParent(initialParent);
                            WidgetContainer.ClearInputCaches = true;
                        })
                        .SetReverse(true);

        RunAction(closeHelpAction);
    }

    private bool IsTooltipHideActionRunning() {
        return closeHelpAction != null;
    }

    private void ShowTooltipBoxAfterHideAction() {
        closeHelpAction.OnFinish(action => {
            Show();
        });
    }

    private void RunShowTooltipBoxAction() {
        // For DIRECT_MARK, the tooltip moves to AnimPiece10's position once that object's Animator
        // reports launched; otherwise it returns to the position captured in OnStart.
        if(powerUp.Uid.Equals("DIRECT_MARK")) {
            GetGameObject("AnimPiece10").Map(obj => {
                obj.GetComponent<Animator>().Map(anim => {
                    bool isLaunched = anim.GetBool("launched");
                    transform.position = !isLaunched ? initialPos : obj.transform.position;
                });
            });
        }
        
        WidgetContainer.ClearInputCaches = true;
        transform.SetParent(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.transform);
        transform.SetSiblingIndex(0);
        var animation = gameObject.GetComponent<Animation>();

        openHelpAction = NodeActionPlayAnimation
                        .Create(animation)
                        .OnEnd((NodeAction nodeAction) => {
                            openHelpAction = null;

                            CancelInvoke();
                            // Restarts the auto-close timer each time the open animation finishes.
                            Invoke("Hide", HelpBoxShowTimeSeconds);
                            IsOpen = true;
                        });

        RunAction(openHelpAction);
    }

    protected override void OnDie()
    {
        base.OnDie();
        
        // Stops a pending auto-hide from firing after the widget dies.
        CancelInvoke();
    }
}
