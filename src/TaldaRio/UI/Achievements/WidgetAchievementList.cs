/*
 * A pooled scroll list of achievement category elements that draws each spawned element above
 * itself.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Achievements
{
    public class
        WidgetAchievementList : ScrollListPooled<AchievementCategoryProvider, WidgetAchievementListElement>
    {
        protected override void CacheUiElements()
        {
            base.CacheUiElements();
            
        }

        /// <summary>
        /// Each element gets the list's sorting layer, and the list's sorting order plus one is
        /// passed on to its renderers, so a list at order 5 passes 6.
        /// </summary>
        protected override WidgetAchievementListElement PostSpawn( WidgetAchievementListElement item )
        {
            item = base.PostSpawn( item );
            item.gameObject.SetSortingLayerRecursively( this.GetSortingLayer() );
            item.gameObject.IncSortingOrderRecursively( this.GetSortingOrder() + 1 );
            return item;
        }
    }
}
