/*
 * Persisted settings group holding the list of quest progressions, found by path. StartQuest adds
 * a new progression or restarts a failed one. UpdateQuests passes an activity to every
 * progression. Each change marks the group dirty and reports questList as the changed property.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using TaldaRio.States.Quests.Settings;

namespace TaldaRio.States.Quests.Settings
{
    public class QuestLogChangedEvent : BaseSettingsChangedEvent<QuestLog>
    {
        public QuestLogChangedEvent(string name, QuestLog value) : base(name, value)
        {
		}
    }

    [Name("quest_log")]
	[Setting(true)]
    public class QuestLog : SettingsGroup<QuestLog, QuestLogChangedEvent>
    {
        [HashableField("questList", null, "QuestList")]
        private List<QuestProgression> questList;

        public static List<QuestProgression> QuestList {
            get { return Instance.questList; }
			// Assigning the whole list goes through SetProperty, while in-place changes below go
			// through NotifyQuestChanged instead.
			set { Instance.SetProperty(Instance.GetPropertyName(s => s.questList), ref Instance.questList, value); }
        }

		void NotifyQuestChanged()
		{
			if(ShouldNotifyChange()){
				IsDirty = true;
				// When notifyPending is set, earlier changed-property names are kept and questList
				// is added alongside them.
				if (!notifyPending)
				ChangedProperties.Clear();
				ChangedProperties.Add (GetPropertyName(s => s.questList));
				NotifyPropertyChanged ();
			}
		}

		public QuestProgression FindQuest(string path){
			// Paths are compared ignoring case; a missing list gives null instead of throwing.
			return questList == null ? null : questList.Find (q => q.Path.EqualsIgnoreCase (path));

		}

		public bool  StartQuest(string path){
			var quest = FindQuest (path);
			// Quests that are in progress or successful are left alone, and the method returns
			// false for them.
			if (quest == null || quest.State == QuestProgression.QuestState.Failed) {

				if (questList == null) {
					questList = new List<QuestProgression> ();
				}
				if (quest == null) {
					questList.Add (QuestProgression.StartQuest (path));
				} else {
					QuestProgression.StartQuest (quest);
				}
				NotifyQuestChanged ();
				return true;

			}

			return false;
		}

		public void UpdateQuests(DataDrivenStateAtom Activity)
		{
			if (questList == null) {
				return;
			}

			// Every progression receives the activity, so one call can send several notifications,
			// one for each quest that counted it.
			foreach (var quest in questList) {
				if (quest.UpdateQuest (Activity)) {
					NotifyQuestChanged ();
				}
			}

		}

		public override void Deserailize (Hashtable hash)
		{
			base.Deserailize (hash);
		}
	}

}
