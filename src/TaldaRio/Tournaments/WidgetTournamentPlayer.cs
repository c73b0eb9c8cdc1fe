/*
 * Fills one tournament player slot, or hides the whole slot when the player is null. For a real
 * player it starts an asynchronous avatar load and fills the winner marker, nickname, level and a
 * localized result label. InitNotPresented uses the same label setup with a localized placeholder
 * name and level 0.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Tournaments
{
    public class WidgetTournamentPlayer : Node
    {
        public ShaderPreset presetWinner;
        public ShaderPreset presetLoser;

        public void Init(TournamentPlayer player)
        {
            if (player == null)
            {
                gameObject.SetActive(false);
                return;
            }

            AvatarRemoteSprite avatar = GetChildGameObject("AvatarPlayer").GetComponent<AvatarRemoteSprite>();
            if (avatar != null)
            {
                avatar.SetAvatarSprite(player.IdUser, AvatarRemoteSprite.AvatarType.MediumAvatar,
                    delegate(bool success)
                    {
                        if (avatar.RemoteRenderer)
                        {
                            // Runs when the avatar load finishes and shrinks the loaded renderer
                            // to 89% of its current scale, so a scale of 1.0 becomes 0.89.
                            avatar.RemoteRenderer.transform.localScale *= 0.89f;
                        }
                    });

                // Sits inside the avatar check, so the labels are filled only when the
                // "AvatarPlayer" child carries an AvatarRemoteSprite.
                SetPlayerInfo(player.Winner, player.Nickname, (int)player.Level);
            }
        }

        public void InitNotPresented()
        {
            SetPlayerInfo(false, Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupTournamentWinners.NotPresented"),0);
        }

        private void SetPlayerInfo(bool winner,string nickname,int level)
        {
            GetChildSprite("SpriteWinnerPlayer").SetActive(winner);
            
            GetChildLabel("LabelNicknamePlayer").text = nickname;
            var labelLevel = GetChildLabel("LabelLevel");
            labelLevel.text = level.ToString();
            // The text is always written, but a level of 0 or less hides the label;
            // InitNotPresented relies on this by passing 0.
            labelLevel.SetVisible(level > 0);

            tk2dTextMesh labelResult = GetChildLabel("LabelResultPlayer");
            labelResult.text = Singleton<Locales, SingletonNoFeatures>.Instance.Get(winner ? "PopupTournamentWinners.Winner" : "PopupTournamentWinners.Loser");
            // The shader preset follows the same winner flag as the text, so the wording and the
            // look of the result label always agree.
            labelResult.GetComponent<CustomShader>().SetPreset(winner ? presetWinner : presetLoser);
        }
    }
}
