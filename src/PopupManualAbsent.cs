/*
 * Shows the manual-absence popup above other popups and asks the game client to turn manual
 * absence off when the ready button is pressed, when the popup closes or when it is destroyed.
 * Dismiss keeps asking until one request returns true, and after that it only returns true. On
 * that first success it also clears ManualAbsentActive on the current GameScene, if there is one.
 * The robot and ready button are found in OnAwake, and the intro and outro tweens then animate
 * them. The outro schedules the popup's own destruction.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class PopupManualAbsent : Popup
{
    Transform robot;
    Transform button;

    /// <summary>
    /// Set only after RequestManualAbsent(false) returns true; from then on Dismiss makes no more
    /// requests.
    /// </summary>
    bool dismissed;

    public override void PreInit()
    {
        base.PreInit();
        AlwaysOnTop = true;
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        // Every close route leads to Dismiss; the dismissed flag keeps this from repeating a
        // request that already succeeded from the button.
        OnClosed += (p) => Dismiss();

        robot = GetChildTransform("Robot");
        button = GetChildTransform("ButtonReady");

        button.GetComponent<Button>().OnTouched = (p) => Dismiss();
    }

    protected override void OnStart()
    {
        base.OnStart();

        //Corregimos el antialising del popup
        UpdateAnchorCameras();
    }

    protected override void OnDie()
    {
        base.OnDie();

        Dismiss();
    }

    private void UpdateAnchorCameras()
    {
        // Both anchors are pointed at the Camera component of the game camera; each Find expects
        // the named child to exist.
        var anchorMiddleCenter = transform.Find("AnchorMiddleCenter").GetComponent<tk2dCameraAnchor>();
        var anchorLowerLeft = transform.Find("AnchorLowerLeft").GetComponent<tk2dCameraAnchor>();

        var uiCamera = ScreenUtils.GetGameCamera().GetComponent<Camera>();

        anchorMiddleCenter.AnchorCamera = uiCamera;
        anchorLowerLeft.AnchorCamera = uiCamera;
    }

    /// <summary>
    /// Returns whether a dismissal has ever succeeded. A false result from the request leaves
    /// dismissed unset, so the next close, destroy or button press tries again.
    /// </summary>
    private bool Dismiss()
    {
        // Como ProcessObservationMessage usa el contenido del flag "ManualAbsentActive"
        // del GameScene no podemos jugar con el IsActive del popup en el rearme del timer
        if (!dismissed && gameClient != null && gameClient.RequestManualAbsent(false))
        {
            // The scene flag is cleared only when the current scene is a GameScene; anywhere else
            // only the local flag is set.
            var game = Node.CurrentScene as GameScene;
            if (game != null)
            {
                game.ManualAbsentActive = false;
            }

            dismissed = true;
        }

        return dismissed;
    }

    #region Basic Tweens
    public override void IntroTween()
    {
        //Robber.
        Vector3 pos = this.robot.localPosition;
        // The robot is placed 800 units below its laid-out spot and then tweened back up to the
        // captured position over half a second.
        NodeActionMoveTo moveT = NodeActionMoveTo.Create(0.5f, pos, false,Interpolator.Elastic2OutInst);
        this.robot.localPosition = new Vector3(pos.x, -800f, pos.z);
        this.robot.GetOrAddComponent<Node>().RunAction(moveT);

        //Button
        Vector3 scale = this.button.localScale;
        // The original scale is read before it is zeroed, so the tween grows the button back to
        // its design size.
        NodeActionScaleTo scaleT = NodeActionScaleTo.Create(0.5f, scale.x, scale.y, false, 1.0f);
        scaleT.Interpolator = Interpolator.Elastic06OutInst;
        this.button.localScale = Vector2.zero;
        this.button.GetOrAddComponent<Node>().RunAction(scaleT);
    }

    public override void OutroTween()
    {
        //Robber.
        Vector3 pos = this.robot.localPosition;
        Vector3 end = new Vector3(pos.x, -800f, pos.z);
        // On the way out the robot falls back to y = -800 with an exponential ease-in.
        NodeActionMoveTo moveT = NodeActionMoveTo.Create(0.5f, end, false, Interpolator.Exp10In);
        robot.GetOrAddComponent<Node>().RunAction(moveT);

        //Button
        NodeActionScaleTo scaleT = NodeActionScaleTo.Create(0.5f, 0, 0, false, 1.0f);
        scaleT.Interpolator = Interpolator.ElasticInInst;
        button.GetOrAddComponent<Node>().RunAction(scaleT);

        //The outro tween duration is not exact to is necessary
        //remove invoke methods
        NodeActionDelay rTComplete = NodeActionDelay.Create(0.45f);
        NodeActionInvoke rTDelegate = NodeActionInvoke.Create(() => {
            if (OnPreDestroy != null)
                OnPreDestroy(this);
        });
        NodeActionInvoke rTDestroy = NodeActionInvoke.Create(() => {
            Utils.Destroy(gameObject);
        });

        // The sequence waits 0.45 s, calls the OnPreDestroy listeners and then destroys the
        // object, so destruction comes just before the 0.5 s tweens end.
        NodeActionSequence rTSequence = NodeActionSequence.Create(new NodeAction[] { rTComplete, rTDelegate, rTDestroy });
        // If the popup's own node cannot run the sequence, the same two steps run at once, without
        // the delay.
        if (!RunAction(rTSequence))
        {
            // Para debug no deberia ocurrir mas
            Debug.LogWarning(string.Format("Popup {0} failed to play outro so we will just destroy it.", name));

            if (OnPreDestroy != null)
                OnPreDestroy(this);

            Utils.Destroy(gameObject);
        }
    }
    #endregion
}
