/*
 * Holds a mission title and its before and after results, and reduces them to event counts for a
 * progress display. When the after result has exactly one quest result, the counts come from that
 * quest's state result, and an Accepted status counts as complete. In every other case progress
 * falls to a 0-or-1 scale that depends only on whether each status is Accepted.
 */
using TaldaRio.Quests;
using UnityEngine;

namespace TaldaRio
{
    public class MissionNotificationData
    {
        public MissionNotificationData(string title, MissionResult statusBefore, MissionResult statusAfter)
        {
            Title = title;
            StatusBefore = statusBefore;
            StatusAfter = statusAfter;

            if (statusAfter.QuestResults.Length == 1)
            {
                MaxEvents = statusAfter.QuestResults[0].StateResult.MaxEvents;

                // An Accepted status shows as full: with MaxEvents 3, NumEventsBefore becomes 3
                // whatever count was recorded. The before result is indexed at 0 in the same way
                // as the after result.
                NumEventsBefore = statusBefore.Status != QuestStatus.Accepted 
                    ? statusBefore.QuestResults[0].StateResult.NumEvents 
                    : MaxEvents;

                NumEventsAfter = statusAfter.Status != QuestStatus.Accepted 
                    ? statusAfter.QuestResults[0].StateResult.NumEvents 
                    : MaxEvents;
            }
            else
            {
                MaxEvents = 1;
                NumEventsBefore = statusBefore.Status != QuestStatus.Accepted ? 0 : 1;
                NumEventsAfter = statusAfter.Status != QuestStatus.Accepted ? 0 : 1;
            }
        }

        public string Title { get; private set; }
        public int NumEventsBefore { get; private set; }
        public int NumEventsAfter { get; private set; }
        public int MaxEvents { get; private set; }
        public MissionResult StatusBefore { get; private set; }
        public MissionResult StatusAfter { get; private set; }
    }
}
