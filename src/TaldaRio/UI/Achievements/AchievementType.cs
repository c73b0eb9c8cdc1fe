/*
 * A string enum of achievement types; the private constructor limits instances to the four static
 * ones.
 */
namespace TaldaRio.UI.Achievements
{
    public class AchievementType : StringEnumBase
    {
        public static AchievementType ACHIEVEMENT = new AchievementType( "ACHIEVEMENT" );
        public static AchievementType CAMPAIGN = new AchievementType( "CAMPAIGN" );
        public static AchievementType HIDDEN = new AchievementType( "HIDDEN" );
        public static AchievementType UNKNOWN = new AchievementType( "UNKNOWN" );
        
        private AchievementType( string name ) : base( name )
        {
        }

        /// <summary>
        /// Maps the one-letter code case-sensitively: 'A', 'C' and 'S' give the matching type, and
        /// any other string, the empty one included, gives UNKNOWN. Because shared instances are
        /// returned, callers can compare types by reference.
        /// </summary>
        public static AchievementType FromString( string str )
        {
            switch ( str )
            {
                case "A":
                    return ACHIEVEMENT;
                case "C":
                    return CAMPAIGN;
                case "S":
                    return HIDDEN;
            }

            return UNKNOWN;
        }
    }
}
