/*
 * Wraps a UserMission as a DataProvider. The mission is fixed at construction and is not checked
 * for null; a null mission is sorted last by UserMissionComparer.
 */
using static TaldaRio.UI.UITypes;
using TaldaRio.Extensions;

namespace TaldaRio.Quests
{
    public class UserMissionProvider : DataProvider
    {
        public UserMissionProvider(UserMission userMission)
        {
            UserMission = userMission;
        }

        public UserMission UserMission { get; private set; }
    }
}
