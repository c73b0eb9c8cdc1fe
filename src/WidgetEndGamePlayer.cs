/*
 * Shows one player's end-of-game result: nickname, avatar, position medal, crown and points. An
 * empty nickname triggers a request for the player's basic variables, and the label stays empty
 * until SetNick is called with a name. In pairs mode the medal and point labels are hidden because
 * WidgetEndGameDoublePlayer shows the team values.
 */
using System.Globalization;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.Assertions;

public class WidgetEndGamePlayer : TaldaRio.Node {
    private TaldaRio.AvatarRemoteSprite avatar;
    private tk2dSprite spriteCrown;
    private tk2dTextMesh labelName;
    public PlayerPoints Player { get; private set; }
    private tk2dTextMesh labelTotalPoints;

    protected override void OnAwake()
    {
      base.OnAwake();

      avatar = GetChildGameObject("SpriteAvatar").GetComponent<TaldaRio.AvatarRemoteSprite>();
      spriteCrown = GetChildSprite("SpriteCrown");
      labelName = GetChildLabel("LabelName");
      labelTotalPoints = GetChildLabel("LabelTotalPoints");
    }

    public void Init(PlayerPoints player , int numRound , int defaultZ, bool pairs,int position, bool hasPoints = true, bool endGame = true)
    {
      Player = player;

      this.defaultZ = defaultZ;

      if (string.IsNullOrEmpty(player.Nickname))
      {
        gameClient.RequestBasicVariables(player.TalsavikId,string.Empty);
      }
      SetNick(player.Nickname);
      avatar.SetAvatarSprite(player.TalsavikId, TaldaRio.AvatarRemoteSprite.AvatarType.MediumAvatar,null);
      tk2dSprite positionSprite = GetChildSprite("SpriteIconPosition");
      // A medal appears only outside pairs mode, with points, at the end of the game, and for a
      // position below 4. Position 1 gets "avatar_oro", 2 gets "avatar_plata", and any other value
      // below 4 (3, 0 or a negative) gets "avatar_bronce".
      if (!pairs && position < 4 && hasPoints != false && endGame != false)
      {
        switch (position)
        {
          case 1: positionSprite.SetSprite("avatar_oro");
                  break;
          case 2: positionSprite.SetSprite("avatar_plata");
                  break;
          default: positionSprite.SetSprite("avatar_bronce");
                  break;
        }
      }
      else
      {
        positionSprite.SetActive(false);
      }
      // The crown shows only for position 1, and only when endGame is true.
      spriteCrown.SetActive(position == 1 ? endGame : false);
      
      // Pairs mode hides the player's own totals, since the pair widget shows the combined ones.
      if (pairs || !hasPoints)
      {
        labelTotalPoints.SetActive(false);
        if (numRound > 0)
        {
          for (int i = 1; i < 4; i++)
          {
            GetChildLabel("LabelPointsRound" + i).SetActive(false);
          }
        }
      }
      else
      {
        labelTotalPoints.text = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.Instance.Get("PopupEndGame.NumPoints", player.FinalPoints.ToString());

        if (numRound > 0)
        {
          for (int i = 0; i < 3; i++)
          {
            if (player.RoundPoints.Length > i)
            {
              // Round values use the invariant culture, while the total above uses the default
              // ToString.
              GetChildLabel("LabelPointsRound" + (i + 1)).text = player.RoundPoints[i].ToString(CultureInfo.InvariantCulture);
            }

            // Labels for rounds past numRound are hidden; with numRound 1, rounds 2 and 3 are
            // turned off.
            if (numRound < i + 1)
            {
              GetChildLabel("LabelPointsRound" + (i + 1)).SetActive(false);
            }
          }
        }
      }
    }

    public void SetNick(string nick)
    {
      labelName.text = nick;
    }

    private void OnButtonInfoTouched()
    {
    }

}
