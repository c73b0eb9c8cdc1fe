/*
 * Hashable mission definition filled from keyed data: identifiers, type, schedule, limits, call to
 * action, graphics, parallel quests, benefits and translated texts. UpdateMission merges a copy
 * with a newer timestamp into this one field by field. Equality depends on Id alone, and
 * IsContainedIn uses it to search lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class Mission : Hashable
    {
        public Mission()
        {
        }

        [HashableField("id", -1, "Id")] public int Id { get; private set; }

        [HashableField("uid", null, "Uid")] public string Uid { get; private set; }

        [HashableField("type", null, "Type")] private readonly string type;

        public enum MissionType
        {
            Unknown = -1,
            Normal = 1,
            /// <summary>
            /// Implicitly takes the value 2, the value after Normal.
            /// </summary>
            Event

        }

        public MissionType Type
        {
            get
            {
                // Only the exact uppercase strings match. Any other value, including null, gives
                // Unknown.
                switch (type)
                {
                    case "NORMAL":
                        return MissionType.Normal;
                    case "EVENT":
                        return MissionType.Event;
                    default:
                        return MissionType.Unknown;
                }
            }
        }

        [HashableField("startDate", 0L, "StartDate")]
        public long StartDate { get; private set; }

        [HashableField("endDate", 0L, "EndDate")]
        public long EndDate { get; private set; }

        [HashableField("maxDurationMins", 0, "MaxDurationMins")]
        public int MaxDurationMins { get; private set; }

        [HashableField("maxRepetitions", 0, "MaxRepetitions")]
        public int MaxRepetitions { get; private set; }

        [HashableField("cancelable", false, "Cancelable")]
        public bool Cancelable { get; private set; }

        [HashableField("cta", null, "Cta")]
        public MissionCta Cta { get; private set; }

        [HashableField("graphicResources", null, "GraphicResources")]
        public GraphicResources GraphicResources { get; private set; }

        [HashableField("parallelQuests", null, "ParallelQuests")]
        public List<Quest> ParallelQuests { get; private set; }

        [HashableField("benefits", null, "Benefits")]
        public List<MissionBenefit> Benefits { get; private set; }

        [HashableField("translated", null, "Translated")]
        public MissionTranslated Translated { get; private set; }

        [HashableField("timestamp", 0L, "Timestamp")]
        public long Timestamp { get; private set; }

        public void UpdateMission(Mission mission)
        {

            // The comparison is strict, so an equal timestamp changes nothing. Id, type, Cta and
            // ParallelQuests are never copied and keep their current values.
            if (mission.Timestamp > this.Timestamp)
            {
                this.Uid = mission.Uid;
                this.StartDate = mission.StartDate;
                this.EndDate = mission.EndDate;
                this.MaxDurationMins = mission.MaxDurationMins;
                this.MaxRepetitions = mission.MaxRepetitions;
                this.Cancelable = mission.Cancelable;
                this.GraphicResources = mission.GraphicResources;
                this.Benefits = mission.Benefits;
                this.Timestamp = mission.Timestamp;
                this.Translated = mission.Translated;
            }
        }

        public void AddQuest(Quest quest)
        {
            // Appends to the deserialized list in place.
            ParallelQuests.Add(quest);
        }

        public override bool Equals(object obj)
        {
            // The runtime type must be exactly Mission, so an instance of a subclass never equals
            // a Mission even when the Ids match.
            return obj != null
                   && obj.GetType() == typeof(Mission)
                   && ((Mission)obj).Id == this.Id;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsContainedIn(List<Mission> listMissions)
        {
            // True when any element has the same Id, through Equals above.
            return !(listMissions.FindIndex(m => { return Equals(m); }) == -1);
        }

        public bool HasCta()
        {
            // A Cta object whose Call is empty counts as no call to action.
            return Cta != null && !string.IsNullOrEmpty(Cta.Call);
        }
    }
}
