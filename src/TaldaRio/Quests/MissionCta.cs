/*
 * Hashable call to action for a mission: a call name, a hashtable of parameters and an SfsAction
 * flag whose declared default is true. Mission.HasCta treats an empty Call as absent.
 */
using System.Collections;
using UnityEngine;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class MissionCta : Hashable
    {
        public MissionCta()
        {
        }

        [HashableField("call", null, "Call")]
        public string Call { get; private set; }

        [HashableField("params", null, "Params")]
        public Hashtable Params { get; private set; }

        [HashableField("sfsAction", true, "SfsAction")]
        public bool SfsAction { get; private set; }
    }
}
