/*
 * An info panel for a mini-game table that shows the game type, sprite, bag amount and mode.
 * OnStart records the panel's position and caches the mode label, which ChangeModeLabel needs. It
 * also hides the Mode child and sends the quit button to the scene's back handling. Touching the
 * scene's "ButtonMiniGameInfo" slides the panel between its starting position and the
 * "MiniGameInfoPosition" marker.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class MiniGameInfo : Node {
  private Vector3 originalPosition;
  private bool isActive = false;

  private tk2dTextMesh modeValue;

  protected override void OnStart() {
    originalPosition = transform.localPosition;
    modeValue = GetChildLabel("LabelModeValue");
    GameObject Mode = GetChildGameObject("Mode");
    if (Mode) {
      GetChildGameObject("Mode").SetActive(false);
    }

    // The toggle button is looked up by name across the scene, not among this node's children.
    GameObject.Find("ButtonMiniGameInfo").Map(buttonMiniGameInfo => {
      buttonMiniGameInfo.GetComponent<Button>().Map(buttonComponent => {
        buttonComponent.OnTouched = delegate { ToggleWidget(); };
      });
    });

    Button ButtonQuit = GetChildButton("ButtonQuit");
    if (ButtonQuit) {
      ButtonQuit.OnTouched = delegate {
        if (Node.CurrentScene != null) {
          Node.CurrentScene.OnBackButtonPressed();
        }
      };
    }
  }

  public void UpdateLabels(bool fast, bool pairs, long bag) {
    tk2dTextMesh typeValueLabel = GetChildLabel("LabelTypeValue");
    tk2dTextMesh label = GetChildLabel("LabelBagValue");
    tk2dSprite sprite = GetChildSprite("SpriteType");

    var typeStr = Locales.GetInstance().Get("MiniGameInfo.typeNormal");
    if (sprite != null) {
      sprite.SetSprite("normal");
    }

    // With fast and pairs both true, the fast-pairs text is shown but the sprite stays "normal";
    // fast alone gives "turbo", and pairs alone gives "pairs".
    if (fast && pairs != false) {
      typeStr = Locales.GetInstance().Get("MiniGameInfo.typeFastPairs");
    } else if (fast) {
      typeStr = Locales.GetInstance().Get("MiniGameInfo.typeTurbo");
      if (sprite != null) {
        sprite.SetSprite("turbo");
      }
    } else if (pairs) {
      typeStr = Locales.GetInstance().Get("MiniGameInfo.typePairs");
      if (sprite != null) {
        sprite.SetSprite("pairs");
      }
    }

    typeValueLabel.text = typeStr;
    // The bag is written with locale formatting through ToStringLocale.
    label.text = bag.ToStringLocale();
  }

  public void ChangeTypeLabel(string type) {
    tk2dTextMesh typeValueLabel = GetChildLabel("LabelTypeValue");
    typeValueLabel.text = type;
  }

  public void ChangeModeLabel(string mode) {
    GameObject Mode = GetChildGameObject("Mode");
    if (Mode) {
      GetChildGameObject("Mode").SetActive(false);
    }

    // modeValue is cached in OnStart, so this depends on OnStart having run.
    modeValue.text = mode;
  }

  private void ToggleWidget() {
    // When inactive, the panel moves to the marker's local position; when active, it returns to
    // originalPosition. Either move takes 0.3 s.
    var newPosition = isActive ? originalPosition : GameObject.Find("MiniGameInfoPosition").transform.localPosition;
    RunAction(NodeActionMoveTo.Create(.3f, newPosition, false).SetInterpolator(Interpolator.FadeInst));
    isActive = !isActive;
  }
}
