// Stands in for Unity's UnityEngine.ScriptableObject (data asset objects).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) => Create(type, null);
		internal static ScriptableObject Create(Type type, Action<ScriptableObject> load)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.m_Name = "";
			load?.Invoke(so);
			Engine.s_Assets.Add(so);
			Engine.Invoke(so, "Awake", null);
			Engine.Invoke(so, "OnEnable", null);
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
	}
}
