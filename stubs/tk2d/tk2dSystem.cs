// Stands in for 2D Toolkit's tk2dSystem (current platform name, loading tk2d resources by name).
using UnityEngine;

public class tk2dSystem : ScriptableObject
{
	public static string CurrentPlatform { get; set; } = "";

	public static T LoadResourceByName<T>(string name) where T : Object
	{
		if (!typeof(Component).IsAssignableFrom(typeof(T))) return Resources.Load<T>(name);
		var go = Resources.Load<GameObject>(name);
		if (!go) return null;
		// A resource that is not shipped comes as a blank placeholder object, which gets the component asked for.
		return go.GetComponent<T>() ?? (T)(Object)go.AddComponent(typeof(T));
	}
}
