using System;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Events;
using static TaldaRio.UI.UITypes;
using TaldaRio.UI.Events;

/// <summary>
/// Mostrar la pantalla junto a un mensaje indicando información sobre cosas a pulsar. Para cada cosa con la que se interactúe
/// se muestra el siguiente mensaje hasta que pulse en el papel. Al pulsar en el papel el popup sale.
/// </summary>
public class PopupBingoBetsTutorial : Popup
{
    /// <summary>
    /// Label del título de la pantalla
    /// </summary>
    public tk2dTextMesh MessageLabel;
    /// <summary>
    /// Marcador de flecha de la pantalla
    /// </summary>
    public GameObject Arrow;
    /// <summary>
    /// Contenedor de la flecha y el mensaje. 
    /// </summary>
    public GameObject ArrowAndLabelContainer;
    /// <summary>
    /// Tag que identifica el paso del tutorial.
    /// </summary>
    public string TutorialTag { get; private set; }
    /// <summary>
    /// Capa inicial del objeto resaltado.
    /// </summary>
    private string initialSortingLayer;
    /// <summary>
    /// Objeto resaltado
    /// </summary>
    private GameObject highlightedObject;

    /// <summary>
    /// Custom awake
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        Closable = false;
    }
    /// <summary>
    /// Inicialización del popup. Inicializar  la pantalla en un punto detectará que has pulsado en algo
    /// distinto a la página indicando que pases al siguiente punto.
    /// </summary>
    /// <param name="highlightedObj">Objeto que se quiere resaltar</param>
    /// <param name="step">Paso del tutorial que se muestra.</param>
    /// <param name="_tag">Tag que identifica el paso pos el que se está indicando.</param>
    /// <param name="eatInput">Si el input sobre la pantalla coge o no luego extremo. En caso de cogerlo sólo se valida si clickas en la página</param>
    /// <param name="callBack">Callback recibiendo el popup</param>
    public void Init(GameObject highlightedObj, int step, string _tag = "", bool eatInput = false, Action<PopupBingoBetsTutorial> callBack = null)
    {
        TutorialTag = _tag;
        EatInput = eatInput;
        
        // Modificar capas del objeto resaltado en caso de haberlo
        highlightedObject = highlightedObj;
        if (highlightedObject != null)
        {
            // The layer and order are read before anything is changed, so the restore on close
            // gets the object's own layer.
            string initialLayer = highlightedObj.GetSortingLayer();
            // Excepcionalmente el editor de Unity en prefabs establece los sorting layer a "" aunque el material se modifica.
            initialSortingLayer = !initialLayer.Equals(string.Empty) ? initialLayer : "UI";
            // Moving the highlighted object onto the popup's sorting layer and one order above the
            // popup draws it over the dimmed overlay. Example: popup order 10 and object order 4
            // adds 7 to every child, putting the root at 11.
            highlightedObject.SetSortingLayerRecursively(gameObject.GetSortingLayer());
            // The increment is relative and applied to the whole hierarchy, so children keep their
            // order relative to the root.
            highlightedObject.IncSortingOrderRecursively(gameObject.GetSortingOrder() - highlightedObj.GetSortingOrder() + 1);
        }

        // Cambiar texto dependiendo del tag de tutorial inicializado en el popup
        switch (step)
        {
            case 1:
                Arrow.SetActive(false);
                // Step 1 has no target, so the message is centred at the world origin with the
                // arrow hidden, and highlightedObj may be null here.
                MessageLabel.transform.position = Vector3.zero;
                MessageLabel.text = Locales.Instance.Get("PopupBingoBetTutorial.Welcome");
                break;
            case 2:
                // Steps 2 to 7 read highlightedObj's position and need a non-null object.
                ArrowAndLabelContainer.transform.position = highlightedObj.transform.position;
                MessageLabel.text = Locales.Instance.Get("PopupBingoBetTutorial.Friends");
                break;
            case 3:
                ArrowAndLabelContainer.transform.position = highlightedObj.transform.position;
                MessageLabel.text = Locales.Instance.Get("PopupBingoBetTutorial.MaxCardsFriends");
                break;
            case 4:
                ArrowAndLabelContainer.transform.position = highlightedObj.transform.position;
                MessageLabel.text = Locales.Instance.Get("PopupBingoBetTutorial.KeepBeting");
                break;
            case 5:
                ArrowAndLabelContainer.transform.position = highlightedObj.transform.position;
                MessageLabel.text = Locales.Instance.Get("PopupBingoBetTutorial.Madrid");
                // Negating the local offset flips the label to the opposite side of the arrow for
                // this step only.
                MessageLabel.transform.localPosition *= -1;
                break;
            // Este 6 y 7 son dos opciones de étiqueta para en pantalla solamente poner una flecha
            case 6:
            case 7:
                ArrowAndLabelContainer.transform.position = highlightedObj.transform.position;
                MessageLabel.text = string.Empty;
                break;
            default:
                break;
        }

        // Eat input
        if (!EatInput)
        {
            // When input is not eaten, every touch is checked through InputValidator. The listener
            // is removed in OnDie, and Init should run only once per popup or the handler is added
            // twice.
            GlobalEventManager.AddListener<InputValidateEvent>(InputValidator);
        }

        if (callBack != null)
        {
            callBack.Invoke(this);
        }

        // Only the sorting layer is restored. The sorting order raised above stays as it is after
        // close.
        OnClosed += delegate
        {
            if (highlightedObject != null)
            {
                highlightedObject.SetSortingLayerRecursively(initialSortingLayer);
            }
        };

        // The popup always closes by itself after four seconds. OnDie cancels this Invoke if it is
        // destroyed first.
        Invoke("Close", 4.0f);
    }

    /// <summary>
    /// Validamos el input si se recibe éxito en el input y en el último frame se ha pulsado o la pantalla está pulsada.
    /// </summary>
    /// <param name="e">Evento escuchado</param>
    private void InputValidator(InputValidateEvent e)
    {
        bool success = false;
        // Only a touch that is both down and held is filtered. Every other input phase is let
        // through.
        if (e.InputData.IsDown && e.InputData.IsHeld)
        {
            // A touch outside the highlighted object is still accepted while a PopupLevelUp is
            // open, so that popup stays usable.
            success = CheckHighlightedPoint(e.InputData.TouchPos) || IsPopupOpen<PopupLevelUp>();
            e.Validate(success);
        }
        else
        {
            e.Validate(true);
        }
    }

    /// <summary>
    /// Entrada del popup
    /// </summary>
    public override void IntroTween()
    {
        var introAct = NodeActionFadeIn.Create(0.5f, Interpolator.FadeInst);
        RunAction(introAct);
    }

    /// <summary>
    /// Salida del popup.
    /// </summary>
    public override void OutroTween()
    {
        var act1 = NodeActionFadeOut.Create(0.5f, Interpolator.FadeInst);
        var act2 = NodeActionInvoke.Create(delegate
        {
            if (OnPreDestroy != null)
            {
                OnPreDestroy(this);
            }
        });
        var act3 = NodeActionInvoke.Create(delegate
        {
            Destroy(gameObject);
        });

        var sequence = NodeActionSequence.Create(act1, act2, act3);
        // If the sequence cannot run, the same pre-destroy notification and destroy happen at
        // once, so OnPreDestroy fires in both paths.
        if (!RunAction(sequence))
        {
            if (OnPreDestroy != null)
            {
                OnPreDestroy(this);
            }
            Utils.Destroy(gameObject, 0f);
        }
    }

    /// <summary>
    /// Input al soltar la pantalla
    /// </summary>
    /// <param name="input">Input de la pantalla</param>
    protected override void OnTouchEnded(InputData input)
    {
        base.OnTouchEnded(input);
    }

    /// <summary>
    /// Chequear si el punto está contenido en algún objeto.
    /// </summary>
    /// <returns>Si está contenido o no hay objeto resaltado</returns>
    /// <param name="point">Punto chequeado</param>
    private bool CheckHighlightedPoint(Vector2 point)
    {
        // With no highlighted object, every point counts as inside.
        return highlightedObject == null || highlightedObject.GetMaxBounds().Contains2D(point);
    }

    protected override void OnDie()
    {
        // Cancelling the pending Close and removing the global listener stops callbacks into a
        // destroyed popup.
        CancelInvoke();
        GlobalEventManager.RemoveListener<InputValidateEvent>(InputValidator);
        base.OnDie();
    }
}
