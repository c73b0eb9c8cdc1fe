/*
 * Hashable record for a graphic resource that maps the id, name and path keys to read-only
 * properties, with -1 and null as declared defaults.
 */
using UnityEngine;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class GraphicResources : Hashable
    {
        public GraphicResources()
        {
        }

        [HashableField("id", -1, "Id")] public int Id { get; private set; }

        [HashableField("name", null, "Name")] public string Name { get; private set; }

        [HashableField("path", null, "Path")] public string Path { get; private set; }
    }
}
