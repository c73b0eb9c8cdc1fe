/*
 * Fills one winner row: an optional avatar, the nickname, the prize formatted for the locale, and
 * either a card icon or a coin icon.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;


public class GameWinnersWinnerWidget : Widget {

  public void Init(long idTalsavik, string nick, long price, bool showCard, bool showAvatar) {

    if (showAvatar) {
      // The avatar is drawn at 0.65 scale, one sorting order below the row.
      GetComponent<Avatar>().InitImage(idTalsavik, 0.65f, 0.65f, 0, Vector2.zero, "Game popups", gameObject.GetSortingOrder() - 1);
    } else {
      GetComponent<Avatar>().enabled = false;
    }
    GetChildLabel("LabelAvatarNickname").text = nick;
    GetChildLabel("LabelAvatarReward").text = price.ToStringLocale();

    GetChildSprite("SpriteAvatarCoin").SetActive(!showCard);
    GetChildSprite("SpriteAvatarCard").SetActive(showCard);
  }
}
