// Stands in for 2D Toolkit's tk2dSystem (current platform name, loading tk2d resources by name).
using UnityEngine;

public class tk2dSystem : ScriptableObject
{
	public static string CurrentPlatform { get; set; } = "";

	public static T LoadResourceByName<T>(string name) where T : Object
	{
		Object o = Resources.Load(name, typeof(T));
		return o as T ?? (o is GameObject go ? go.GetComponent<T>() : null);
	}
}
