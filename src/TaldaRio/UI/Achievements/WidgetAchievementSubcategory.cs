/*
 * A subcategory block of achievement icons. On its first update with data, it spawns one icon
 * widget per achievement into a grid and flags the icons that end a grid row. It routes their
 * touches to the user profile popup, lays out the grid and stretches the background to the content
 * height. Image downloads wait until SetVisible first receives true.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Achievements
{
    public class WidgetAchievementSubcategory : UIWidget
    {
        public GameObject achievementWidget;

        private bool spritesDownloaded;

        private AchievementSubcategoryData data;


        private GameObject achievementsParent;
        private GridLayout achievementsGrid;
        private tk2dSlicedSprite backgroundSprite;
        
        private List<WidgetAchievement> spawnedAchievements = new List<WidgetAchievement>();

        protected override void CacheUiElements()
        {
            base.CacheUiElements();
            achievementsParent = GetChildGameObject( "AchievementsGrid" );
            achievementsGrid = achievementsParent.GetComponent<GridLayout>();
            backgroundSprite = GetChildSlicedSprite( "Background" );
        }

        protected override void UpdateElements()
        {
            base.UpdateElements();

            // Data is fetched from GetData once and then kept; until it is an
            // AchievementSubcategoryData, the update does nothing.
            if ( data == null )
            {
                data = GetData() as AchievementSubcategoryData;
                if ( data == null )
                {
                    return;
                }
            }

            // Achievement widgets are spawned only once.
            if ( spawnedAchievements.Count == 0 )
            {
                SpawnAchievements();
            }
        }

        private void SpawnAchievements()
        {
            for ( var index = 0; index < data.Achievements.Length; index++ )
            {
                var achievement = data.Achievements[ index ];
                var go = InstantiateObject( achievementWidget, achievementsParent.transform );
                go.name = $"WidgetAchievement_({achievement.Title})";

                go.IncSortingOrderRecursively( this.GetSortingOrder() + 1 );
                go.SetSortingLayerRecursively( this.GetSortingLayer() );
                
                var widget = go.GetComponent<WidgetAchievement>();
                widget.Achievement = achievement;
                // Last marks the final icon of each grid row: with MaxCols 4, indexes 3 and 7 are
                // last, and 0 to 2 are not.
                widget.Last = ( index + 1 ) % achievementsGrid.MaxCols == 0;
                // Each touch looks up PopupUserProfile and hands it the button, the achievement
                // and the row-end flag.
                widget.OnWidgetTouched += ( button, ach, last ) =>
                {
                    PSLog.L( CommonLogCategories.Core ).Invoke( PSLog.Format( "Achievement touched!" ) );
                    var popup = FindPopup<PopupUserProfile>();
                    popup.AchievementListener( button, ach, last );
                };
                spawnedAchievements.Add( widget );
            }

            achievementsGrid.Layout();

            SetBackgroundSize();
        }

        private void SetBackgroundSize()
        {
            // For example, content 3 world units tall under a 0.01 vertical scale gives a
            // background height of 300.
            var bounds = GetMaxBounds();
            // Only the height follows the content (its full world height, in the sprite's own
            // units); the width stays as it is.
            backgroundSprite.dimensions = new Vector2( backgroundSprite.dimensions.x, bounds.size.y / backgroundSprite.transform.lossyScale.y );
        }

        public void SetVisible( bool visible )
        {
            // Downloads start once, on the first visible call, and later calls or hiding change
            // nothing. The flag is set even when no icons exist yet, so icons must be spawned
            // before the first visible call.
            if ( visible && !spritesDownloaded )
            {
                spritesDownloaded = true;
                foreach ( var spawnedAchievement in spawnedAchievements )
                {
                    spawnedAchievement.DownloadSprite();
                }
            }
        }
    }
}
