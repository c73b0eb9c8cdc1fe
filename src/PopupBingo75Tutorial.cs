/*
 * Tutorial overlay that points at one or more scene objects for a numbered step. Init moves the
 * highlighted objects to the "System popups" sorting layer and places the arrow and message for
 * the step. When the popup does not eat input, Init also registers a global input validator that
 * rejects held presses falling outside those objects' bounds. OnDie undoes both: it removes the
 * listener and puts the objects back on the "UI" layer. OutroTween fades out over half a second,
 * then raises OnPreDestroy, then destroys the object.
 */
using TaldaRio.Bingo;
using UnityEngine;
using System;
using TaldaRio;
using TaldaRio.UI.Events;
using static TaldaRio.UI.UITypes;
using TaldaRio.Extensions;
using TaldaRio.Events;

public class PopupBingo75Tutorial : Popup
{
    public Transform[] ArrowPositions;
    public Transform[] MessagePositions;
    public String[] MessageLocales;

    /// <summary>
    /// Objects lifted above the overlay; CheckHighlightedPoint hit-tests against them and OnDie
    /// restores their layer.
    /// </summary>
    GameObject[] highlightedObject;
    tk2dSprite arrow;
    tk2dTextMesh messageLabel;
    tk2dSprite blankSprite;
    /// <summary>
    /// Tutorial step index; it picks the layout in Init, the anchors and locale key in the arrays
    /// above, and which steps close on touch.
    /// </summary>
    int step;

    /// <summary>
    /// Layer every highlighted object is set back to in OnDie, whatever layer it had before Init.
    /// </summary>
    string initialSortingLayer = "UI";

    protected override void OnAwake()
    {
        base.OnAwake();
        arrow = GetChildSprite("ArrowSprite");

        messageLabel = GetChildLabel("MessageLabel");

        blankSprite = GetChildSprite("Blank");
        blankSprite.SetActive(false);

        Closable = false;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    /// <summary>
    /// Precondition for the default branch: MessagePositions, ArrowPositions and MessageLocales
    /// must all have an entry at index step, and a Bingo75GameRankingManager must exist in the
    /// scene.
    /// </summary>
    public void Init(GameObject[] highlightedObj, int _step, Action preAutoCloseAction = null)
    {
        step = _step;
        highlightedObject = highlightedObj;
        if (highlightedObject != null)
        {
            for (int i = 0; i < highlightedObject.Length; ++i)
            {
                if (highlightedObject[i] != null)
                {
                    highlightedObject[i].SetSortingLayerRecursively("System popups");
                }
            }

            // Steps 4 and 6 hide the message and anchor to the first highlighted object, so
            // highlightedObj[0] must be non-null there.
            if (step == 4 || step == 6)
            {
                messageLabel.SetActive(false);
                Vector3 arrowPosition = highlightedObject[0].transform.position;
                // The arrow sits 95 world units above the object and is turned 90 degrees about z;
                // the blank sprite is centred on the object itself.
                arrowPosition.y += 95;
                arrow.transform.position = arrowPosition;
                arrow.transform.eulerAngles = new Vector3(0f, 0f, 90f);

                blankSprite.SetActive(true);
                blankSprite.transform.position = highlightedObject[0].transform.position;
            }
            else
            {
                Bingo75GameRankingManager rankingGame = UnityEngine.Object.FindObjectOfType<Bingo75GameRankingManager>();
                messageLabel.transform.parent = MessagePositions[step];
                // The locale text is a format string: {0} receives MaxBingos and {1} receives
                // BingoPrice, both read from the ranking manager.
                messageLabel.text = string.Format(Singleton<Locales, SingletonNoFeatures>.Instance.Get(MessageLocales[step]), rankingGame.MaxBingos, rankingGame.BingoPrice);
                arrow.transform.parent = ArrowPositions[step];
                // Reparenting and then zeroing the local position snaps the arrow onto its anchor;
                // the arrow also copies the anchor's rotation.
                arrow.transform.localPosition = Vector3.zero;
                arrow.transform.rotation = arrow.transform.parent.rotation;
                messageLabel.transform.localPosition = Vector3.zero;
            }
        }
        else
        {
            Debug.LogError("The object you want to highlight is null!");
        }

        // preAutoCloseAction is run through OnPreDestroy, which OutroTween raises just before
        // destroying the popup.
        OnPreDestroy += (p) =>
        {
            if (preAutoCloseAction != null)
                preAutoCloseAction();
        };
        // The validator is registered only when the popup does not swallow input itself; OnDie
        // removes it again.
        if (!EatInput)
            PersistentEventManager<GlobalEventManager>.AddListener<InputValidateEvent>(InputValidator);
    }

    protected override void OnTouchEnded(InputData input)
    {
        base.OnTouchEnded(input);
        // Steps 2 and 3 close on any touch release; the other steps stay open until closed
        // elsewhere.
        if (step == 2 || step == 3)
        {
            Close();
        }
    }

    public override void IntroTween()
    {
        NodeActionFadeIn introTween = NodeActionFadeIn.Create(0.5f, Interpolator.FadeInst);

        RunAction(introTween);
    }

    public override void OutroTween()
    {
        NodeActionFadeOut outroTween = NodeActionFadeOut.Create(0.5f, Interpolator.FadeInst);
        NodeActionInvoke callOPD = NodeActionInvoke.Create(() =>
        {
            if (OnPreDestroy != null) OnPreDestroy(this);
        });
        NodeActionInvoke invokeDestroy = NodeActionInvoke.Create(() =>
        {
            Destroy(gameObject);
        });
        NodeActionSequence sceneSequence = NodeActionSequence.Create(outroTween, callOPD, invokeDestroy);

        // If the sequence cannot be run, the pre-destroy callback and the destroy happen at once,
        // so preAutoCloseAction still fires.
        if (!RunAction(sceneSequence))
        {
            if (OnPreDestroy != null) OnPreDestroy(this);
            Utils.Destroy(gameObject, 0f);
        }
    }

    void InputValidator(InputValidateEvent e)
    {
        // Only presses that are down and held are hit-tested; every other input is validated as
        // true.
        if (e.InputData.IsDown && e.InputData.IsHeld)
        {
            e.Validate(CheckHighlightedPoint(e.InputData.TouchPos));
        }
        else
        {
            e.Validate(true);
        }
    }

    /// <summary>
    /// Returns true if the point lies inside the 2D extent of the max bounds of any non-null
    /// highlighted object; a null array yields false.
    /// </summary>
    bool CheckHighlightedPoint(Vector2 point)
    {
        if (highlightedObject != null)
        {   
            for (int i = 0; i < highlightedObject.Length; ++i)
            {
                if (highlightedObject[i] != null)
                {
                    Bounds b = highlightedObject[i].GetMaxBounds();
                    if (b.Contains2D(point))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    protected override void OnDie()
    {
        PersistentEventManager<GlobalEventManager>.RemoveListener<InputValidateEvent>(InputValidator);

        if (highlightedObject != null)
        {
            blankSprite.SetActive(false);

            for (int i = 0; i < highlightedObject.Length; ++i)
            {
                // Each object is restored inside its own try so that a failure on one object still
                // lets the rest be restored.
                try
                {
                    highlightedObject[i].SetSortingLayerRecursively(initialSortingLayer);
                }
                catch
                {
                }
            }
        }

        base.OnDie();
    }
}
