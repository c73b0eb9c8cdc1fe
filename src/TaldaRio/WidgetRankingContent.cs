/*
 * Fills a ranking layout from a server array, placing one user widget per row under the child
 * named VirtualPlayerPos followed by the 1-based position.
 */
using TaldaRio.Extensions;
using TaldaRio.Model;
using TaldaRio.Model.Ranking;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    public class WidgetRankingContent : Node
    {
        #region Editor Vars

        public GameObject       WidgetRankingUserTop;
        public GameObject       WidgetRankingUser;

        #endregion
        
        #region Public methods

        public void Init(ISFSArray rankingPlayers, int _defaultZ)
        {
            this.defaultZ = _defaultZ;

            for (int i = 0; i < rankingPlayers.Count; i++)
            {
                var posContainer = GetChildGameObject("VirtualPlayerPos" + (i + 1));
                GameObject widget;
                // Rows 0 to 2 get the top widget and rows 3 to 10 the regular one. The loop stops
                // at row 11, so at most eleven players are shown.
                if (i < 3)
                {
                    widget = InstantiateObject(WidgetRankingUserTop, posContainer.transform);
                }
                else if (i < 11)
                {
                    widget = InstantiateObject(WidgetRankingUser, posContainer.transform);
                }
                else
                {
                    break;
                }

                // Each row is itself an array: index 0 is passed as the user id, 1 as the
                // nickname, 4 as the level and 3 as the week points, with position i + 1.
                var userData = rankingPlayers.GetSFSArray(i);

                widget.GetComponent<WidgetRankingUser>()
                    .Init(userData.GetLong(0, 0L), i + 1, userData.GetUtfString(1), userData.GetInt(4, 0), userData.GetInt(3, 0), this.defaultZ);
            }
        }
        
        #endregion
    }
}
