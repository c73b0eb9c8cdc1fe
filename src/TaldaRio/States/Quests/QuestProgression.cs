/*
 * Tracks progress through a quest and defines the event raised when that progress changes. A
 * progression stores the quest path, its state and the activities recorded so far. The Quest asset
 * is loaded lazily from the path and is not serialized. StartQuest sets the state to InProgress
 * and loads the asset. UpdateQuest then appends each counted activity, reruns the quest's
 * data-driven state over the whole list, maps Accepted or Rejected to Successful or Failed, and
 * raises QuestUpdatedEvent. On completion the activity list is cleared and the cached asset is
 * dropped.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Events;
using UnityEngine;

namespace TaldaRio.States.Quests
{
    public class QuestUpdatedEvent : IEvent
    {
        public readonly Quest Quest;
        public readonly QuestProgression Progress;
        public readonly DataDrivenState.DDStateResult State;
        public readonly object PayLoad; 

        public QuestUpdatedEvent(Quest quest, QuestProgression progress, DataDrivenState.DDStateResult state, object payLoad = null)
        {
            Quest = quest;
            Progress = progress;
            State = state;
            PayLoad = payLoad;
        }
    }
    [Serializable]
    public class QuestProgression : Hashable
    {
        
        public enum QuestState
        {
            NotStarted,
            InProgress,
            Successful,
            Failed
        }

        [HashableField("path", null, "Path"), SerializeField]
        private string path;
        /// <summary>
        /// This field carries neither SerializeField nor HashableField, so after deserialization it
        /// stays null until LoadQuest runs.
        /// </summary>
        private Quest quest;
        [HashableField("state", QuestState.NotStarted, "State"), SerializeField]
        private QuestState state;


        [HashableField("activities", null, "Activities"), SerializeField]
        private List<DataDrivenStateAtom> activities;

        public string Path
        {
            get { return path; }
        }

        public QuestState State
        {
            get { return state; }
        }

        public List<DataDrivenStateAtom> Activities
        {
            get { return activities; }
        }

        /// <summary>
        /// Returns this so that StartQuest can hand back the progression in one expression. A
        /// failed load is only logged and leaves quest null, which UpdateQuest then treats as "do
        /// nothing".
        /// </summary>
        private QuestProgression LoadQuest()
        {
            if (quest == null)
            {
                quest = Quest.LoadQuest(path);
                if (quest == null)
                {
                    PSLog.E(CommonLogCategories.Quests)(PSLog.Format("Failed to load quest '{0}'", path));
                }
                else if (quest.State == null)
                {
                    PSLog.E(CommonLogCategories.Quests)(PSLog.Format("Quest '{0}' has no valid DataDrivenState State set!", path));
                }
                    
            }

            return this;
        }

        public bool UpdateQuest(DataDrivenStateAtom Activity, object payLoad=null)
        {
            var ret= false;
            // The asset is loaded only for quests in progress; progressions in other states never
            // touch it.
            if (State == QuestState.InProgress)
            {
                LoadQuest();
            }
            // Blacklist inverts the Inputs test. With Blacklist false, only activities listed in
            // Inputs count. With Blacklist true, listed activities are ignored and every other
            // activity counts.
            if (quest &&
                quest.State != null &&
                State == QuestState.InProgress &&
                quest.Blacklist != (quest.Inputs.FindIndex(a => a.Atom.Equals(Activity)) != -1)
                )
            {
                ret=true;
                if (activities == null)
                {
                    activities = new List<DataDrivenStateAtom>();
                }

                activities.Add(Activity);
                // The whole history is replayed from index 0 on each call, so the result depends
                // on the full sequence of activities, not only the new one.
                var result = quest.State.RunState(activities, 0, -1, payLoad);
                // Any other Completion value leaves the state at InProgress.
                switch (result.Completion)
                {
                    case DataDrivenState.DDState.Accepted:
                        state = QuestState.Successful;
                        break;
                    case DataDrivenState.DDState.Rejected:
                        state = QuestState.Failed;
                        break;
                }   
                
                // The event is raised for every counted activity, including the one that ends the
                // quest, and it is raised before the activities are cleared.
                PersistentEventManager<GlobalEventManager>.TriggerEvent(new QuestUpdatedEvent(quest, this, result, payLoad));
                if (state == QuestState.Failed || state == QuestState.Successful)
                {
                    activities.Clear();
                    quest = null;
                }
            }

            // This is true whenever the activity was counted, whether or not the state changed;
            // QuestLog uses it to decide when to notify.
            return ret;
        }

        public static QuestProgression StartQuest(string path)
        {
            QuestProgression quest = new QuestProgression();
            quest.path = path;
            quest.state = QuestState.InProgress;
			return quest.LoadQuest ();

        }

		/// <summary>
		/// Restarts an existing progression in place and keeps its activity list as it is.
		/// </summary>
		public static QuestProgression StartQuest(QuestProgression quest)
		{
			quest.state = QuestState.InProgress;
			return quest.LoadQuest ();

		}
    }
}
