/*
 * Shows one experience ranking entry: avatar, nickname, localized level, weekly points with an XP
 * suffix, position and medal. Callers pass plain values to Init. With UseLocalPlayerAvatar set,
 * OnStart fills these values from the local player, using position 0 and defaultZ 0.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class WidgetRankingUser : Node
    {
        #region Editor vars

        public bool UseLocalPlayerAvatar;

        #endregion

        #region Protected methods
        
        protected override void OnStart()
        {
            base.OnStart();
            
            if (UseLocalPlayerAvatar)
            {
                // Position 0 hides the position label; defaultZ 0 keeps the widget's existing
                // value.
                Init(
                    gameClient.GetPlayerTalsavikId(),
                    0,
                    gameClient.GetPlayerName(), 
                    gameClient.Player.UserVariables.Level,
                    gameClient.Player.UserVariables.WeekPoints,
                    0
                );
            }
        }
        
        #endregion
        
        #region Public methods

        public void Init(
            long userId, 
            int pos, 
            string nickName, 
            long level,
            long weekPoints,
            int _defaultZ = 0
        )
        {
            defaultZ = _defaultZ != 0 ? _defaultZ : defaultZ; 
            
            
            
            GameObject defaultUserAvatar = GetChildGameObject("UserAvatar");
            if (defaultUserAvatar)
            {
                AvatarRemoteSprite userAvatarRemoteSprite = defaultUserAvatar.GetComponent<AvatarRemoteSprite>();
                // Only a component on UserAvatar itself is used; without one, the avatar is left
                // unchanged.
                if (userAvatarRemoteSprite != null)
                {
                    userAvatarRemoteSprite.SetAvatarSprite(userId, AvatarRemoteSprite.AvatarType.MediumAvatar, success =>
                    {
                        // Aplicamos un ligero offset.
                        if (userAvatarRemoteSprite.RemoteRenderer)
                        {
                            // The current scale is multiplied, so 1.0 becomes 0.9. This also runs
                            // when the load fails, and every run shrinks the scale again.
                            var scale = userAvatarRemoteSprite.RemoteRenderer.transform.localScale.x * 0.9f;
                            userAvatarRemoteSprite.RemoteRenderer.transform.localScale = new Vector2(scale, scale);
                        }
                    });
                }
            }
            
            tk2dTextMesh labelUserNick = GetChildLabel("LabelUserNick");
            if (labelUserNick)
            {
                labelUserNick.text = nickName;
            }

            tk2dTextMesh labelLevel = GetChildLabel("LabelLevel");
            if (labelLevel)
            {
                // The level is passed as an argument to the PopupRanking.Level text, so the locale
                // entry decides where the number appears.
                labelLevel.text = Singleton<Locales>.Instance.Get("PopupRanking.Level", level.ToString());
            }

            var labelExp = GetChildLabel("LabelExp");
            if (labelExp)
            {                
                labelExp.text = weekPoints.ToStringLocale() + " " + "XP";             
            }

            var labelPosition = GetChildLabel("LabelPosition");
            if (labelPosition)
            {
                if (pos == 0)
                {
                    labelPosition.SetActive(false);
                }
                else
                {
                    labelPosition.text = pos.ToString();
                }
            }

            var spriteMedal = GetChildSprite("SpriteMedal");
            if (spriteMedal)
            {
                // Positions above 3 hide the medal. Positions 1 and 2 pick the gold and silver
                // sprites, and any other value, including 0 for the local player, picks bronze.
                if (pos > 3)
                {
                    spriteMedal.SetActive(false);
                }
                else
                {
                    spriteMedal.SetSprite(pos == 1 ? "avatar_oro" :
                        pos == 2 ? "avatar_plata" : "avatar_bronce");
                }
            }
        }
        #endregion
        
    }
}
