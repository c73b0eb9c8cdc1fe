/*
 * Enumerates quest completion results and quest status values.
 */
namespace TaldaRio.Quests
{
    public enum QStateCompletion
    {
        Accepted,
        Rejected,
        MoreAtomsRequired
    }

    public enum QuestStatus
    {
        Accepted,
        Rejected,
        InProgress
    }
}
