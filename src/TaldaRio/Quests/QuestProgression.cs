/*
 * Tracks one user's atoms toward a quest and caches the last evaluation. AddAtoms keeps only the
 * atoms the quest accepts and marks the progression pending. Eval re-runs the quest only when
 * forced, or when atoms are pending and the status is still in progress. Status is read from the
 * cached result, so a fresh or deserialized progression reports InProgress.
 */
using System.Collections.Generic;
using System.Collections;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class QuestProgression : Hashable
    {
        public QuestProgression() { }

        public QuestProgression(Quest quest)
        {
            Quest = quest;
            Reset();
        }

        [HashableField("quest")]
        public Quest Quest { get; private set; }

        [HashableField("progression")]
        public List<QAtom> Progression { get; private set; }
        
        private bool pendingAtoms = false;

        public QuestResult LastEvaluationResult;

        public override void FromHash(Hashtable hash, bool dataOnly = false)
        {
            base.FromHash(hash, dataOnly);
            // After deserialization the cached result is rebuilt as empty, so status reads
            // InProgress until the next Eval, whatever the restored atoms would produce.
            LastEvaluationResult = Quest.BuildEmptyResult(Quest);
        }

        public void UpdateQuest(Quest quest)
        {
            // Accepts only a copy with the same Uid and a strictly newer timestamp; marking it
            // pending lets the next Eval rerun the new definition on the existing atoms.
            if ((quest != null) && (quest.Uid == Quest.Uid) && (quest.Timestamp > Quest.Timestamp))
            {
                Quest = quest;
                pendingAtoms = true;
            }
        }

        public QuestResult Eval(bool forceEval)
        {
            if (forceEval || (HasPendingAtoms() && (GetStatus() == QuestStatus.InProgress)))
            {
                pendingAtoms = false;
                LastEvaluationResult = Quest.Eval(Progression);
                // Quest.Eval may trim the list on a repeated rejection, so the stored list is
                // taken back from the result.
                Progression = LastEvaluationResult.Progression;
            }

            return LastEvaluationResult;
        }

        public bool AddAtoms(List<QAtom> atoms)
        {
            if (GetStatus() != QuestStatus.InProgress)
            {
                return false;
            }

            // Null or empty input filters to nothing; otherwise only atoms contained in the
            // quest's accepted atoms are kept.
            List<QAtom> filtered = ((atoms != null) && (atoms.Count > 0)) ? atoms.FindAll(a => a.IsContainedIn(Quest.GetAcceptedAtoms())) : new List<QAtom>();
            if (filtered.Count > 0)
            {
                Progression.AddRange(filtered);
                pendingAtoms = true;
                PSLog.L(CommonLogCategories.Missions).Invoke(PSLog.Format("Quest: {0}, Progression: {1}", Quest.Uid, Progression.Count));
            }

            // Returns the pending flag, so the result can be true even when none of these atoms
            // were kept, if earlier atoms are still unevaluated.
            return pendingAtoms;
        }

        private void Reset()
        {
            Progression = new List<QAtom>();
            // Built without a quest reference.
            LastEvaluationResult = Quest.BuildEmptyResult();
            pendingAtoms = false;
        }

        public bool HasPendingAtoms()
        {
            return pendingAtoms;
        }

        public QuestStatus GetStatus()
        {
            return LastEvaluationResult.Status;
        }

        public override bool Equals(object obj)
        {
            return (obj != null) && (obj.GetType() == typeof(QuestProgression)) && ( ((QuestProgression) obj).Quest.Uid == Quest.Uid);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsContainedIn(List<QuestProgression> listQuests)
        {
            return (listQuests != null) && (listQuests.Count > 0) && (listQuests.FindIndex(m => Equals(m)) != -1);
        }
    }
}
