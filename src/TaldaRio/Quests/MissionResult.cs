/*
 * Holds one mission evaluation: the combined status plus the per-quest results it was derived
 * from, both set once at construction.
 */
namespace TaldaRio.Quests
{
    public class MissionResult
    {
        public readonly QuestStatus Status;
        public readonly QuestResult[] QuestResults;

        public MissionResult(QuestStatus status, QuestResult[] questResults)
        {
            Status = status;
            QuestResults = questResults;
        }
    }
}
