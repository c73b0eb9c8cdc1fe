/*
 * One category row in the pooled achievement list. Each update shows the category name, removes
 * the subcategory widgets made for the previous data, and instantiates one widget per subcategory
 * from the prefab into a grid before laying the grid out. Visibility changes from the list are
 * passed to every spawned subcategory, which starts its image downloads when first shown.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Achievements
{
    [UIWidget( "UICoreLib", "Achievements" )]
    [UIWidgetPooled( initialSize: 10 )]
    public class WidgetAchievementListElement : ScrollListPooledElement<AchievementCategoryData>
    {
        public GameObject widgetAchievementSubcategory;

        private tk2dTextMesh categoryNameLabel;
        private GameObject subcategoriesGrid;
        private GridLayout subcategoriesLayout;
        private List<WidgetAchievementSubcategory> spawnedSubcategories = new List<WidgetAchievementSubcategory>();

        protected override void CacheUiElements()
        {
            base.CacheUiElements();
            categoryNameLabel = GetChildLabel( "LabelCategoryName" );
            subcategoriesGrid = GetChildGameObject( "GridSubcategories" );
            subcategoriesLayout = subcategoriesGrid.GetComponent<GridLayout>();
        }

        protected override bool CanUpdateElements()
        {
            return true;
        }

        protected override void UpdateElements()
        {
            base.UpdateElements();
            // Each update removes earlier subcategory widgets before adding new ones.
            foreach ( var spawnedSubcategory in spawnedSubcategories )
            {
                // Entries whose objects were already destroyed compare equal to null in Unity and
                // are skipped.
                if ( spawnedSubcategory == null )
                {
                    continue;
                }
                var oldGo = spawnedSubcategory.gameObject;
                oldGo.SetActive( false );
                // Destroy only removes the object at the end of the frame. Deactivating and
                // detaching it first takes the old widget out of the grid right away, before the
                // new layout runs.
                oldGo.transform.SetParent( null, false );
                UnityEngine.Object.Destroy( oldGo );
            }
            spawnedSubcategories.Clear();
            SpawnSubcategories();
        }

        private void SpawnSubcategories()
        {
            categoryNameLabel.text = Data.CategoryName;
            foreach ( var subcategory in Data.Subcategories )
            {
                SpawnSubcategoryWidget( subcategory );
            }

            subcategoriesLayout.Layout();
        }

        private void SpawnSubcategoryWidget( AchievementSubcategoryData subcategory )
        {
            var go = InstantiateObject( widgetAchievementSubcategory, subcategoriesGrid.transform );
            go.name = $"WidgetAchievementSubcategory_{subcategory.SubcategoryName}";

            var widget = go.GetComponent<WidgetAchievementSubcategory>();

            // Subcategories use this row's sorting layer and its order plus one, so they draw
            // above the row.
            go.SetSortingLayerRecursively( this.GetSortingLayer() );
            go.IncSortingOrderRecursively( this.GetSortingOrder() + 1 );
            
            widget.SetData( subcategory );
            spawnedSubcategories.Add( widget );
        }

        public override void OnVisibilityUpdated( UITypes.VisibilityRangeType visibility )
        {
            base.OnVisibilityUpdated( visibility );
            foreach ( var spawnedSubcategory in spawnedSubcategories )
            {
                // Only the Visible range counts as visible; any other range passes false.
                spawnedSubcategory.SetVisible( visibility == UITypes.VisibilityRangeType.Visible );
            }
        }
    }
}
