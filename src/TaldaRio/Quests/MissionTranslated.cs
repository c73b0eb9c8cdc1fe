/*
 * Hashable record of a mission's localized texts. Title is read from the shortDescription key,
 * while description and cta map to properties with the same names.
 */
using UnityEngine;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class MissionTranslated : Hashable
    {
        public MissionTranslated()
        {
        }

        [HashableField("shortDescription", null, "ShortDescription")]
        public string Title { get; private set; }

        [HashableField("description", null, "Description")]
        public string Description { get; private set; }

        [HashableField("cta", null, "Cta")]
        public string Cta { get; private set; }
    }
}
