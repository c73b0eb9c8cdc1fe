/*
 * Fills a tutorial bubble from TutorialData with the localized message, the character sprite and
 * the world position.
 */
using UnityEngine;
using TaldaRio;

public class BingoTutorialWidget : Node {

  [SerializeField]
  private tk2dTextMesh LabelMessage = null;

  [SerializeField]
  private tk2dSprite CharacterSprite = null;

  public void Init(Bingo.TutorialData tutorialData) {
    LabelMessage.text = Locales.Instance.Get(tutorialData.MessageLocale);
    CharacterSprite.SetSprite(tutorialData.CharacterName);
    transform.position = tutorialData.BoxPosition;
  }
}
