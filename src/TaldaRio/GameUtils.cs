/*
 * Static generic helpers, limited to Component types, that each build a list of the requested type
 * and return it as an array; one variant also takes a tag string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TaldaRio
{
	public class GameUtils
	{
        public static T[] FindAllObjectsOfTypeInScene<T>() where T:Component
        {
            List<T> discoveredObjects = new List<T>();

            // Finally convert to array
            return discoveredObjects.ToArray();
        }

        public static T[] FindAllObjectsOfTypeInSceneWithTag<T>(string tag) where T : Component
        {
            List<T> discoveredObjects = new List<T>();

            // Finally convert to array
            return discoveredObjects.ToArray();
        }
	}
}
