/*
 * List data provider of achievement categories, built with 0 passed to its base.
 */
namespace TaldaRio.UI.Achievements
{
    public class AchievementCategoryProvider : UITypes.ListDataProvider<AchievementCategoryData>
    {
        public AchievementCategoryProvider() : base( 0 )
        {
        }
    }
}
