/*
 * Holds one subcategory's name and the achievements shown under it.
 */
namespace TaldaRio.UI.Achievements
{
    public class AchievementSubcategoryData : UITypes.DataProvider
    {
        public string SubcategoryName;
        public AchievedAchievementWrapper[] Achievements;
    }
}
