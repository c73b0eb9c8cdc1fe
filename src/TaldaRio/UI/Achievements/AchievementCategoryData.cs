/*
 * Holds one category's name and its subcategories for the achievement list.
 */
namespace TaldaRio.UI.Achievements
{
    public class AchievementCategoryData : UITypes.DataProvider
    {
        public string CategoryName;
        public AchievementSubcategoryData[] Subcategories;
    }
}
