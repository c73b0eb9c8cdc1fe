/*
 * A user's copy of a mission: status, timing and ordering data, plus one QuestProgression for each
 * of the mission's parallel quests. Incoming atoms go to every progression while the mission is
 * active and unexpired. OnMissionUpdated fires with the mission id when any progression reports
 * pending atoms. EvalQuests folds the per-quest results into one MissionResult, and
 * UpdateUserMission merges another copy, adding, updating or dropping progressions to match its
 * quest list.
 */
using TaldaRio.Extensions;

using System;
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class UserMission : Hashable
    {
        public Action<int> OnMissionUpdated;

        [HashableField("id", -1)]
        public int Id { get; private set; }

        [HashableField("position", -1)]
        public int Position { get; private set; }

        [HashableField("status", null, "Status")]
        private string status;
        public MissionStatus Status
        {
            get
            {
                // Maps the raw string by exact, case-sensitive match, so "active", null or any
                // other text gives Unknown.
                switch(status)
                {
                    case "ACTIVE":
                        return MissionStatus.Active;

                    case "COMPLETED":
                        return MissionStatus.Completed;

                    case "COLLECTED":
                        return MissionStatus.Collected;

                    case "EXPIRED":
                        return MissionStatus.Expired;

                    default:
                        return MissionStatus.Unknown;
                }
            }
        }

        [HashableField("created", 0L)]
        public long Created { get; private set; }

        [HashableField("updated", 0L)]
        public long Updated { get; private set; }

        [HashableField("expired", false)]
        public bool Expired { get; private set; }

        [HashableField("expirationDate", 0L)]
        public long ExpirationDate { get; private set; }

        [HashableField("mission", null)]
        public Mission Mission { get; private set; }

        [HashableField("shown", false)]
        public bool Shown { get; private set; }

        [HashableField("userQuestsProgression", null)]
        public List<QuestProgression> UserQuestsProgression { get; private set; }

        public MissionResult LastEvaluationResult;

        public UserMission()
        {
        }

        public UserMission(Hashtable hash)
        {
            FromHash(hash);
        }

        public UserMission(int id, string status, long created, long updated, bool expired, long expirationDate, Mission mission)
        {
            Id = id;
            this.status = status;
            Created = created;
            Updated = updated;
            Expired = expired;
            ExpirationDate = expirationDate;
            Mission = mission;
            // Builds one progression for each parallel quest of the given mission.
            CreateQuestsProgression();
        }

        public override void FromHash(Hashtable hash, bool dataOnly = false)
        {
            base.FromHash(hash, dataOnly);
            // Runs after the base has filled the fields, so progressions restored from the hash
            // are kept; new ones are built only when none were restored.
            CreateQuestsProgression();
            // The cached result starts as in progress, whatever data was restored.
            LastEvaluationResult = BuildEmptyResult();
        }

        public static MissionResult BuildEmptyResult()
        {
            return BuildResult(QuestStatus.InProgress, new QuestResult[] { Quest.BuildEmptyResult() });
        }

        private static MissionResult BuildResult(QuestStatus status, QuestResult[] results)
        {
            return new MissionResult(status, results);
        }

        public void UpdateStatus(string status)
        {
            // Null or empty values are ignored, and the current status is kept.
            if (!string.IsNullOrEmpty(status))
            {
                this.status = status;
            }
        }

        public void UpdatePosition(int position)
        {
            Position = position;
        }

        public void UpdateShown(bool shown)
        {
            Shown = shown;
        }

        public void UpdateUserMission(UserMission userMission)
        {
            // Status is always copied, even from an older copy; the timing fields change only when
            // the incoming Updated value is strictly newer.
            status = userMission.status;

            if (userMission.Updated > Updated)
            {
                Created = userMission.Created;
                Updated = userMission.Updated;
                Expired = userMission.Expired;
                ExpirationDate = userMission.ExpirationDate;
            }

            // The mission is merged before its quest list is synced, and Position and Shown are
            // not touched here.
            Mission.UpdateMission(userMission.Mission);

            UpdateQuests(userMission.Mission.ParallelQuests);
        }

        private void UpdateQuests(List<Quest> newQuests)
        {
            // A null list leaves the progressions unchanged; otherwise they end up mirroring the
            // new list. For example, current A, B and new B, C gives B updated in place, C added
            // to the mission with a fresh progression, and A removed.
            if  (newQuests != null)
            {
                foreach (Quest newQuest in newQuests)
                {
                    if ((UserQuestsProgression != null) &&
                        (UserQuestsProgression.Count > 0) &&
                        (UserQuestsProgression.FindIndex(q => newQuest.Equals(q.Quest)) != -1))
                    {
                        QuestProgression questProgression = UserQuestsProgression.Find(q => newQuest.Equals(q.Quest));
                        // Matching is by quest Uid, and the existing progression is kept; it takes
                        // the new quest only if that quest's timestamp is newer.
                        questProgression.Map(q => q.UpdateQuest(newQuest));
                    }
                    else
                    {
                        Mission.AddQuest(newQuest);
                        AddQuestProgression(newQuest);
                    }
                }

                // Removals are collected first because removing from UserQuestsProgression while
                // enumerating it would throw.
                List<QuestProgression> toBeRemovedList = new List<QuestProgression>();

                foreach (QuestProgression uqp in UserQuestsProgression)
                {
                    if  (!uqp.Quest.IsContainedIn(newQuests))
                    {
                        toBeRemovedList.Add(uqp);
                    }
                }

                RemoveQuests(toBeRemovedList);
            }
        }

        private void RemoveQuests(List<QuestProgression> questsList)
        {
            if ((questsList != null) && (questsList.Count > 0))
            {
                foreach (QuestProgression uqp in questsList)
                {
                    // List.Remove uses Quest.Equals, so the mission's quest with the same Uid is
                    // the one removed.
                    Mission.ParallelQuests.Remove(uqp.Quest);
                    UserQuestsProgression.Remove(uqp);
                }
            }
        }

        private void CreateQuestsProgression()
        {
            if (UserQuestsProgression == null)
            {
                UserQuestsProgression = new List<QuestProgression>();
            }

            // Fills the list only when the mission has quests and no progressions exist yet, so
            // calling this again never adds duplicates.
            if (!(Mission == null || Mission.ParallelQuests == null || Mission.ParallelQuests.Count == 0 || UserQuestsProgression.Count > 0))
            {
                foreach (Quest quest in Mission.ParallelQuests)
                {
                    AddQuestProgression(quest);
                }
            }
        }

        private void AddQuestProgression(Quest quest)
        {
            UserQuestsProgression.Add(new QuestProgression(quest));
        }

        public void AddAtoms(List<QAtom> listAtoms)
        {
            // Atoms are taken only while Status is Active and either no expiration is set (0 or
            // less) or the current time is before the value GetOffsetedTimeSpanInMiliSeconds
            // returns for ExpirationDate.
            if (Status == MissionStatus.Active && (ExpirationDate <= 0 || TimeUtils.CurrentTimeMillis() < TimeUtils.GetOffsetedTimeSpanInMiliSeconds(ExpirationDate)))
            {
                bool missionUpdated = false;

                foreach (QuestProgression questProgression in UserQuestsProgression)
                {
                    // The |= operator is used rather than || so every progression receives the
                    // atoms, not only those up to the first one that returns true.
                    missionUpdated |= questProgression.AddAtoms(listAtoms);
                }

                if (missionUpdated)
                {
                    OnMissionUpdated?.Invoke(Id);
                }
            }
        }

        public MissionResult EvalQuests(bool forceEval)
        {
            // An empty progression list gives an empty array and an Accepted mission.
            QuestResult[] results = new QuestResult[UserQuestsProgression.Count];

            QuestStatus finalStatus = QuestStatus.Accepted;

            for (int i = 0; i < UserQuestsProgression.Count; i++)
            {
                results[i] = UserQuestsProgression[i].Eval(forceEval);

                // The mission status is the last non-Accepted quest status in list order, or
                // Accepted if every quest accepts. For example, Accepted, Rejected, InProgress
                // gives InProgress.
                if (results[i].Status != QuestStatus.Accepted)
                {
                    finalStatus = results[i].Status;
                }
            }

            LastEvaluationResult = new MissionResult(finalStatus, results);

            return LastEvaluationResult;
        }

        public override bool Equals(object obj)
        {
            // Missions are equal when both are exactly UserMission and have the same Id.
            return (obj != null) && (obj.GetType() == typeof(UserMission)) && (((UserMission)obj).Id == Id);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsContainedIn(List<UserMission> listUserMissions)
        {
            return (listUserMissions != null) && (listUserMissions.Count > 0) && (listUserMissions.FindIndex(m => Equals(m)) != -1);
        }

        public enum MissionStatus
        {
            Unknown,
            Active,
            Completed,
            Collected,
            Expired,
        }
    }
}
