/*
 * Fills a crowns ranking layout from a list of UserRank entries, one widget per entry under the
 * matching VirtualPlayerPos container.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Model.Ranking;
using UnityEngine;

namespace TaldaRio
{
    public class WidgetRankingCrownsContent : Node
    {
        #region Editor Vars

        public GameObject       WidgetRankingUserTop;
        public GameObject       WidgetRankingUser;

        #endregion
        
        #region Public methods

        public void Init(List<UserRank> rankingPlayers, int _defaultZ)
        {
            this.defaultZ = _defaultZ;
            for (var i = 0; i < rankingPlayers.Count; i++)
            {
                var posContainer = GetChildGameObject("VirtualPlayerPos{0}".Fmt(i + 1));
                // Entries without a matching container are skipped, so the number of containers in
                // the layout limits how many players appear.
                if (posContainer == null)
                {
                    continue;
                }
                
                // The first three entries use the top prefab and every later entry uses the
                // regular one.
                var widget = InstantiateObject(i < 3 ? WidgetRankingUserTop : WidgetRankingUser, posContainer.transform);
                widget.GetComponent<WidgetRankingCrownsUser>().Init(rankingPlayers[i], this.defaultZ);
            }
        }
        
        #endregion
    }
}
