/*
 * Orders mission providers for display: entries without a mission go last, and different mission
 * types sort by descending Type. Within a type, collected missions go after the rest, and Position
 * decides the order otherwise.
 */
using System.Collections.Generic;

namespace TaldaRio.Quests
{
    public class UserMissionComparer : IComparer<UserMissionProvider>
    {
        public UserMissionComparer()
        {
        }

        public int Compare(UserMissionProvider x, UserMissionProvider y)
        {
            if (x.UserMission == null)
            {
                return y.UserMission == null ? 0 : 1;
            }
            else if (y.UserMission == null)
            {
                return -1;
            }
            else
            {
                if (x.UserMission.Mission.Type == y.UserMission.Mission.Type)
                {
                    if (x.UserMission.Status == y.UserMission.Status)
                    {
                        return x.UserMission.Position.CompareTo(y.UserMission.Position);
                    }
                    else
                    {
                        // Example: two missions of the same type, one Active at position 1 and one
                        // Collected at position 0; the Collected one sorts after the other despite
                        // its lower position.
                        if (x.UserMission.Status == UserMission.MissionStatus.Collected)
                        {
                            return 1;
                        }
                        else if (y.UserMission.Status == UserMission.MissionStatus.Collected)
                        {
                            return -1;
                        }
                        else
                        {
                            return x.UserMission.Position.CompareTo(y.UserMission.Position);
                        }
                    }
                }
                else
                {
                    // The arguments are swapped here so that Type sorts in descending order.
                    return y.UserMission.Mission.Type.CompareTo(x.UserMission.Mission.Type);
                }
            }
        }
    }
}
