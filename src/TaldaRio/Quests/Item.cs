/*
 * Hashable record of a store item: an id, declared default -1, and a nested GraphicResources
 * object read from the storeGraphic key.
 */
using UnityEngine;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class Item : Hashable
    {
        public Item()
        {
        }

        [HashableField("id", -1, "Id")] public int Id { get; private set; }

        [HashableField("storeGraphic", null, "StoreGraphic")]
        public GraphicResources StoreGraphic { get; private set; }
    }
}
