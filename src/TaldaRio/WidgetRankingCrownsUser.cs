/*
 * Shows one crowns ranking entry: avatar, nickname, weekly trophies, position and medal. Init does
 * all the drawing. When UseLocalPlayerAvatar is set, OnStart builds a UserRank for the local
 * player from a hashtable with position 0 and passes it to Init. RefreshRankingMark is virtual, so
 * subclasses can change how the medal is drawn.
 */
using System.Collections;
using TaldaRio.Extensions;
using TaldaRio.Model.Ranking;
using UnityEngine;

namespace TaldaRio
{
    public class WidgetRankingCrownsUser : Node
    {
        #region Editor vars

        /// <summary>
        /// Set in the editor for a widget that shows the local player on start instead of waiting
        /// for a ranking list to call Init.
        /// </summary>
        public bool UseLocalPlayerAvatar;

        #endregion

        #region Private methods

        protected override void OnStart()
        {
            base.OnStart();

            if (UseLocalPlayerAvatar)
            {
                var playerData = new Hashtable();
                playerData.Add("idUser", gameClient.GetPlayerTalsavikId());
                playerData.Add("nickname", gameClient.GetPlayerName());
                // Position 0 makes Init hide the position label.
                playerData.Add("position", 0);
                playerData.Add("weekTrophies", gameClient.Player.UserVariables.Trophies);
                var player = SFSObjectWrapper<UserRank>.CreateOrEmpty(playerData);
                Init(player);
            }
        }

        /// <summary>
        /// Positions above 3 hide the medal. Position 1 gets gold, 2 gets silver, and any other
        /// value, including 0, gets bronze.
        /// </summary>
        protected virtual void RefreshRankingMark(UserRank player)
        {
            var spriteMedal = GetChildSprite("SpriteMedal");
            if (spriteMedal)
            {
                if (player.Position > 3)
                {
                    spriteMedal.SetActive(false);
                }
                else
                {
                    spriteMedal.SetSprite(player.Position == 1 ? "gold" :
                        player.Position == 2 ? "silver" : "bronze");
                }
            }
        }
        
        #endregion

        #region Public methods

        public void Init(UserRank player, int _defaultZ = 0)
        {
            // A value of 0 keeps the widget's current defaultZ.
            defaultZ = _defaultZ != 0 ? _defaultZ : defaultZ; 
            
            GameObject defaultUserAvatar = GetChildGameObject("UserAvatar");
            if (defaultUserAvatar)
            {
                AvatarRemoteSprite userAvatarRemoteSprite = defaultUserAvatar.GetComponent<AvatarRemoteSprite>();
                if (userAvatarRemoteSprite == null)
                {
                    // The avatar component may be on the UserAvatar object itself or on one of its
                    // children.
                    userAvatarRemoteSprite = defaultUserAvatar.GetComponentInChildren<AvatarRemoteSprite>();
                }
                if (userAvatarRemoteSprite != null)
                {
                    userAvatarRemoteSprite.SetAvatarSprite(player.IdUser, AvatarRemoteSprite.AvatarType.MediumAvatar, success =>
                    {
                        // Aplicamos un ligero offset.
                        if (userAvatarRemoteSprite.RemoteRenderer)
                        {
                            // The scale is multiplied from its current value, so 1.0 becomes 0.9.
                            // This runs whether or not the load succeeded, and each run shrinks
                            // the scale by another tenth.
                            var scale = userAvatarRemoteSprite.RemoteRenderer.transform.localScale.x * 0.9f;
                            userAvatarRemoteSprite.RemoteRenderer.transform.localScale = new Vector2(scale, scale);
                        }
                    });
                }
            }

            tk2dTextMesh labelUserNick = GetChildLabel("LabelUserNick");
            if (labelUserNick)
            {
                labelUserNick.text = player.Nickname;
            }

            var labelTrophies = GetChildLabel("LabelTrophies");
            if (labelTrophies)
            {
                labelTrophies.text = player.WeekTrophies.ToString();
            }

            var labelPosition = GetChildLabel("LabelPosition");
            if (labelPosition)
            {
                // Position 0 marks an unranked entry, such as the local player, and hides the
                // label.
                if (player.Position == 0)
                {
                    labelPosition.SetActive(false);
                }
                else
                {
                    labelPosition.text = player.Position.ToString();
                }
            }

            RefreshRankingMark(player);
        }

        #endregion
    }
}
