/*
 * Adds the player's progress to an achievement record: whether it is achieved, the category and
 * subcategory order, the subcategory name, and a type decoded from a one-letter code. FromSfsArray
 * turns a raw array into wrappers and keeps only those that are valid and of type ACHIEVEMENT.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio.UI.Achievements
{
    public class AchievedAchievementWrapper : AchievementWrapper
    {
        public AchievedAchievementWrapper( object obj ) : base( obj )
        {
        }
        
        public bool Achieved { get; private set; }
        public int SubcategoryOrder { get; private set; }
        public int CategoryOrder { get; private set; }
        public string SubcategoryName { get; private set; }
        public AchievementType Type { get; private set; }


        public override void UpdateObject()
        {
            base.UpdateObject();

            Achieved = GetBool( "achieved", false );
            SubcategoryOrder = GetInt( "ord", 0 );
            CategoryOrder = GetInt( "c_ord", 0 );
            SubcategoryName = GetString( "subcategory", string.Empty );
            Type = AchievementType.FromString( GetString( "t", string.Empty ) );
        }

        public bool IsTypeA()
        {
            return Type == AchievementType.ACHIEVEMENT;
        }
        
        
        
        /// <summary>
        /// Input order is kept. Records without an id or title are dropped, as are records with
        /// codes such as 'C', 'S' or an unknown one. An empty array yields an empty result.
        /// </summary>
        public static AchievedAchievementWrapper[] FromSfsArray( ISFSArray array )
        {
            var achievements = new List<AchievedAchievementWrapper>();
            foreach ( var obj in array )
            {
                var achievement = new AchievedAchievementWrapper( obj );
                if ( achievement != null && achievement.IsValid() && achievement.IsTypeA() )
                {
                    achievements.Add( achievement );
                }
            }

            return achievements.ToArray();
        }
    }
}
