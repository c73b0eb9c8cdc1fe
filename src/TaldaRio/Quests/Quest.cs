/*
 * A quest pairs a unique id with a root state that evaluates a list of atoms, plus a timestamp so
 * that only newer copies are accepted. Eval maps the root state's completion to a quest status.
 * When a rejected quest repeats, Eval drops the consumed atoms and evaluates again. Equality
 * compares Uid only.
 */
using System.Collections.Generic;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class Quest : Hashable
    {
        [HashableField("uid")]
        public readonly string Uid;

        public Quest()
        {
        }

        public Quest(string uid, QState initialState, bool repeatOnReject, long timestamp = 0 )
        {
            Uid = uid;
            Root = initialState;
            RepeatOnReject = repeatOnReject;
            Timestamp = timestamp;
        }

        [HashableField("root")]
        public QState Root { get; private set; }

        [HashableField("timestamp", 0L)]
        public long Timestamp { get; private set; }

        [HashableField("repeatOnReject", true)]
        public bool RepeatOnReject { get; private set; }

        public void UpdateQuest(Quest quest)
        {
            // Only a strictly newer timestamp replaces the state, so an equal timestamp keeps the
            // current copy; Uid never changes.
            if (quest.Timestamp > Timestamp)
            {
                Root = quest.Root;
                RepeatOnReject = quest.RepeatOnReject;
                Timestamp = quest.Timestamp;
            }
        }

        public QuestResult Eval( List<QAtom> listAtoms)
        {
            QStateResult result = Root.Eval(listAtoms);

            switch (result.Completion)
            {
                // Any completion value not listed here is treated as still in progress.
                default:
                case QStateCompletion.MoreAtomsRequired:
                    return BuildResult(QuestStatus.InProgress, this, result, listAtoms);
                case QStateCompletion.Accepted:
                    return BuildResult(QuestStatus.Accepted, this, result, listAtoms);
                case QStateCompletion.Rejected:
                    if (RepeatOnReject)
                    {
                        // Atoms before the top index are removed from the caller's own list, so
                        // the progression passed in shrinks and evaluation restarts on what
                        // remains. For example, with 5 atoms and top index 3, the retry sees the
                        // last 2.
                        int remIdx = result.GetTopIndex();
                        listAtoms.RemoveRange(0, remIdx);
                        return Eval(listAtoms);
                    }
                    else
                    {
                        return BuildResult(QuestStatus.Rejected, this, result, listAtoms);
                    }
            }
        }

        public List<QAtom> GetAcceptedAtoms()
        {
            return Root.AcceptedAtoms;
        }

        public static QuestResult BuildEmptyResult(Quest quest = null)
        {
            // An in-progress result over a new empty atom list with no state data, used as the
            // starting point before any evaluation.
            return BuildResult(QuestStatus.InProgress, quest, new QStateResult(QStateCompletion.MoreAtomsRequired, null, null, null, null), new List<QAtom>());
        }

        private static QuestResult BuildResult(QuestStatus status, Quest quest, QStateResult result, List<QAtom> progression)
        {
            return new QuestResult(status, quest, result, progression);
        }

        public override bool Equals(object obj)
        {
            // Matches only objects whose runtime type is exactly Quest (not subclasses) and whose
            // Uid is the same.
            return (obj != null) && (obj.GetType() == typeof(Quest)) && (((Quest)obj).Uid == Uid);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsContainedIn(List<Quest> listQuests)
        {
            // False for a null or empty list; otherwise true if any element has the same Uid.
            return (listQuests != null) && (listQuests.Count > 0) && (listQuests.FindIndex(m => Equals(m)) != -1);
        }
    }
}
