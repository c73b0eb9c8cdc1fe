// Stands in for Unity's UnityEngine.Object (null semantics for destroyed objects, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		internal bool m_Destroyed;
		internal string m_Name = "";
		readonly int m_Id = System.Threading.Interlocked.Increment(ref s_NextId);
		public HideFlags hideFlags { get; set; }
		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string n) { m_Name = n; }
		internal virtual bool Alive => !m_Destroyed;
		public int GetInstanceID() => m_Id;
		public override int GetHashCode() => m_Id;
		public override bool Equals(object o) => o is Object other ? this == other : o == null && !Alive;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static implicit operator bool(Object o) => !(o is null) && o.Alive;
		public static bool operator ==(Object a, Object b)
		{
			bool an = !a, bn = !b;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!(obj is null)) Engine.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (!(obj is null)) Engine.DestroyNow(obj); }
		/// <summary>
		/// allowDestroyingAssets is ignored, so assets are destroyed either way; Unity refuses to
		/// destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.m_DontDestroy = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, worldPositionStays, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, false, Tuple.Create(position, rotation));
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, Tuple.Create(position, rotation));
		public static Object Instantiate(Object original) => Engine.Clone(original, null, false, null);
		public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, parent, false, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, false, Tuple.Create(position, rotation));
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Engine.Clone(original, parent, false, Tuple.Create(position, rotation));

		/// <summary>
		/// Loaded assets are added after the scene objects, unlike Unity's FindObjectOfType and
		/// FindObjectsOfType, which return only objects in loaded scenes and leave assets out.
		/// </summary>
		static IEnumerable<Object> FindAll(Type type) =>
			Engine.s_Objects.Where(g => g && g.activeInHierarchy).SelectMany(g => type == typeof(GameObject) ? new Object[] { g } : g.m_Components.Where(c => type.IsInstanceOfType(c)).Cast<Object>())
				.Concat(Engine.s_Assets.Where(a => a && type.IsInstanceOfType(a)));
		public static T FindObjectOfType<T>() where T : Object => (T)FindAll(typeof(T)).FirstOrDefault();
		public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => FindAll(type).ToArray();
	}

	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
