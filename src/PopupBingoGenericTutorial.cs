/*
 * Shows one tutorial step over the screen. Init reads the step's settings, and IntroTween then
 * lifts the chosen objects above the dim and adds the optional box widget and arrow. If the popup
 * eats input it clones touchable buttons; otherwise it filters global input so only touches inside
 * the highlighted objects pass. Init must run before IntroTween, because the fade, auto-close and
 * arrow all read its step data. OnDie drops the input listener, cancels pending delayed calls and
 * puts each highlighted object back on its earlier sorting layer.
 */
using System;
using UnityEngine;
using Bingo;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio;
using static TaldaRio.UI.UITypes;
using TaldaRio.UI.Events;

public class PopupBingoGenericTutorial:Popup
{
  private string[] initialSortingLayer;
  
  private GameObject[] highlightedObject;
  
  private tk2dSprite arrow;
  
  private int step;
  
  private InputData input;
  
  private TutorialData item;
  
  public GameObject TutorialWidget;
  
  
  protected override void OnAwake()
  {
    base.OnAwake();
    this.arrow = this.GetChildSprite("ArrowSprite");
    this.Closable = false;
  }
  
  /// <summary>
  /// Sets up step _step of tutorialData. _preCloseAction runs just before the popup is destroyed.
  /// Whether _onSkip is null sets EatInput, replacing the value read from the step.
  /// </summary>
  public void Init(GameObject[] _highlightedObj, int _step, TutorialDataList tutorialData, Action _preCloseAction = null, Action _onSkip = null)
  {
    this.step = _step;
    this.item = tutorialData.TutorialSteps[this.step];
    this.EatInput = this.item.EatInput;
    this.arrow.gameObject.SetActive(false);
    this.highlightedObject = _highlightedObj;
    // A delayed fade starts fully transparent and without dim, and FadeInDelayed brings both in
    // one second later.
    if (this.item.FadeIn == FadeIn.delayed)
    {
      this.applyDim = false;
      this.Invoke("FadeInDelayed", 1f);
      this.SetOpacity(0f);
    }
    else if (this.item.FadeIn == FadeIn.active)
    {
      this.applyDim = false;
    }
    this.EatInput = (_onSkip != null);
    this.OnPreDestroy += delegate (Popup _)
    {
      if (_preCloseAction != null)
      {
        _preCloseAction.Invoke();
      }
    };
    if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.ChatWidget != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.ChatWidget.IsChatUnrolled)
    {
      PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.ChatWidget.RequestToggleFullChat();
    }
  }
  
  /// <summary>
  /// Called from IntroTween. With objects to highlight, a null first entry closes the popup before
  /// anything is changed, and null entries after it are skipped.
  /// </summary>
  private void HighlightObjects()
  {
    if (!this.item.NoHighlightedObjects)
    {
      this.initialSortingLayer = new string[this.highlightedObject.Length];
      if (this.highlightedObject[0] == null)
      {
        this.Close();
        return;
      }
      if (this.highlightedObject != null)
      {
        for (int i = 0; i < this.highlightedObject.Length; i++)
        {
          if (this.highlightedObject[i] != null)
          {
            this.SetLayers(i);
            // When the popup eats input, each button gets a clone inside the popup so it can still
            // be pressed.
            if (this.EatInput)
            {
              this.CloneButton(i);
            }
          }
        }
        if (this.highlightedObject[0] == null)
        {
          this.Close();
          return;
        }
        this.ShowTutorial();
      }
      else
      {
        Debug.LogError("The object you want to highlight is null!");
        this.Close();
      }
    }
    else
    {
      this.ShowTutorial();
    }
    if (!this.EatInput && !this.item.DisableInputValidate)
    {
      PersistentEventManager<GlobalEventManager>.AddListener<InputValidateEvent>(new EventDelegate<InputValidateEvent>(this.InputValidator));
    }
  }
  
  private void ShowTutorial()
  {
    this.SetBoxWidget();
  }
  
  /// <summary>
  /// The arrow goes to the first highlighted object plus ArrowOffset when the step asks for it and
  /// that object exists; otherwise it goes to the fixed ArrowPosition.
  /// </summary>
  private void SetArrow()
  {
    if (this.item.HasArrow)
    {
      if (this.item.UseHighlightedObjectPosition && this.highlightedObject != null && this.highlightedObject.Length > 0 && this.highlightedObject[0] != null)
      {
        this.arrow.transform.position = this.highlightedObject[0].transform.position + this.item.ArrowOffset;
      }
      else
      {
        this.arrow.transform.position = this.item.ArrowPosition;
      }
      this.arrow.transform.eulerAngles = this.item.ArrowRotation;
      // Parenting keeps the arrow on the object if the object moves; Close moves it back under the
      // popup.
      if (!this.item.NoHighlightedObjects && this.item.UseHighlightedObjectPosition)
      {
        this.arrow.transform.SetParent(this.highlightedObject[0].transform);
      }
    }
  }
  
  private void SetBoxWidget()
  {
    if (this.item.HasBoxWidget)
    {
      GameObject boxWidget = this.InstantiateObject(this.TutorialWidget, base.transform);
      boxWidget.GetComponent<BingoTutorialWidget>().Init(this.item);
    }
  }
  
  public override void IntroTween()
  {
    this.HighlightObjects();
    if (this.applyDim)
    {
      NodeActionFadeIn fadeIn = NodeActionFadeIn.Create(0.5f, Interpolator.FadeInst);
      base.RunAction(fadeIn);
    }
    if (this.item.AutoClose)
    {
      this.Closable = false;
      this.Invoke("Close", this.item.AutoCloseTime);
    }
    if (this.item.HasArrow)
    {
      this.arrow.gameObject.SetActive(true);
    }
    this.SetArrow();
  }
  
  public override void OutroTween()
  {
    NodeActionFadeOut fadeOut = NodeActionFadeOut.Create(0.25f, Interpolator.FadeInst);
    NodeActionInvoke notifyPreDestroy = NodeActionInvoke.Create(delegate
    {
      if (this.OnPreDestroy != null)
      {
        this.OnPreDestroy.Invoke(this);
      }
    });
    NodeActionInvoke destroy = NodeActionInvoke.Create(delegate
    {
      UnityEngine.Object.Destroy(base.gameObject);
    });
    NodeActionSequence sequence = NodeActionSequence.Create(new NodeAction[]
    {
      fadeOut,
      notifyPreDestroy,
      destroy
    });
    bool started = base.RunAction(sequence);
    // If the sequence could not start, or the step asks for no fade-out, the OnPreDestroy notice
    // and the destruction happen at once.
    if (!started || this.item.FadeOut == FadeOut.inactive)
    {
      if (this.OnPreDestroy != null)
      {
        this.OnPreDestroy.Invoke(this);
      }
      TaldaRio.Utils.Destroy(base.gameObject, 0f);
    }
  }
  
  /// <summary>
  /// Only pressed-and-held touches are checked, and only while no PopupGeneric is open. Those pass
  /// only when they land inside a highlighted object, and all other input is let through.
  /// </summary>
  private void InputValidator(InputValidateEvent e)
  {
    if (e.InputData.IsDown && e.InputData.IsHeld && !this.FindPopup<PopupGeneric>(null))
    {
      e.Validate(this.CheckHighlightedPoint(e.InputData.TouchPos));
    }
    else
    {
      e.Validate(true);
    }
  }
  
  private void SaveInput(InputValidateEvent e)
  {
    this.input = e.InputData;
  }
  
  /// <summary>
  /// Tests the point against the 2D extent of each highlighted object's largest bounds. A step with
  /// no highlighted objects rejects every point.
  /// </summary>
  private bool CheckHighlightedPoint(Vector2 point)
  {
    if (!this.item.NoHighlightedObjects)
    {
      for (int i = 0; i < this.highlightedObject.Length; i++)
      {
        if (this.highlightedObject[i] != null && this.highlightedObject[i].GetMaxBounds(null).Contains2D(point))
        {
          return true;
        }
      }
    }
    return false;
  }
  
  protected override void OnActiveChanged(bool bEnable)
  {
    base.OnActiveChanged(bEnable);
    if (!bEnable)
    {
      this.arrow.Map(delegate(tk2dSprite sprite)
      {
        sprite.gameObject.SetActive(false);
      });
    }
  }
  
  protected override void OnDie()
  {
    PersistentEventManager<GlobalEventManager>.RemoveListener<InputValidateEvent>(new EventDelegate<InputValidateEvent>(this.InputValidator));
    this.CancelInvoke();
    if (this.highlightedObject != null)
    {
      for (int i = 0; i < this.highlightedObject.Length; i++)
      {
        // An error on one entry, such as a null object, is swallowed so the remaining entries are
        // still restored and base.OnDie still runs.
        try
        {
          this.highlightedObject[i].SetSortingLayerRecursively(this.initialSortingLayer[i]);
        }
        catch
        {
        }
      }
    }
    base.OnDie();
  }
  
  /// <summary>
  /// Keeps the object's sorting layer, or "UI" if it has none, then moves it to "Game popups" one
  /// order above the popup. Example: popup order 10 and object order 3 give an increase of 8, so
  /// the object ends at 11 and its children also rise by 8.
  /// </summary>
  private void SetLayers(int index)
  {
    if (this.highlightedObject[index].GetSortingLayer() != string.Empty)
    {
      this.initialSortingLayer[index] = this.highlightedObject[index].GetSortingLayer();
    }
    else
    {
      this.initialSortingLayer[index] = "UI";
    }
    this.highlightedObject[index].SetSortingLayerRecursively("Game popups");
    this.highlightedObject[index].IncSortingOrderRecursively(this.gameObject.GetSortingOrder() - this.highlightedObject[index].GetSortingOrder() + 1, null);
  }
  
  private void CloneButton(int index)
  {
    if (this.highlightedObject[index].GetComponent<Button>() != null)
    {
      GameObject copy = UnityEngine.Object.Instantiate<GameObject>(this.highlightedObject[index], base.gameObject.transform, true);
      copy.SetSortingLayerRecursively("Default");
      // The copy shares the original's touch handlers and also starts a touch on the original, so
      // pressing it acts like pressing the real button.
      copy.GetComponent<Button>().OnTouched = this.highlightedObject[index].GetComponent<Button>().OnTouched;
      copy.GetComponent<Button>().OnTouched += delegate (Button _)

      {
        this.highlightedObject[index].GetComponent<Button>().OnTouchBegan(null);
      };
    }
  }
  
  /// <summary>
  /// Runs by Invoke one second after Init for delayed steps. It fades in over 0.4 seconds, turns
  /// the dim on, then adjusts to the screen size.
  /// </summary>
  private void FadeInDelayed()
  {
    this.DoFadeIn();
    this.applyDim = true;
    this.AddDim();
    this.OnScreenSizeChanged();
  }
  
  private void DoFadeIn()
  {
    base.RunAction(NodeActionFadeIn.Create(0.4f, null));
  }
  
  /// <summary>
  /// Puts the arrow back under the popup so it is removed with the popup instead of being left on
  /// the highlighted object.
  /// </summary>
  public override void Close()
  {
    this.arrow.transform.SetParent(base.transform);
    base.Close();
  }
}
