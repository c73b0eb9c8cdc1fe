// Stands in for Unity's UnityEngine.GameObject (components, activation, tags, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_Live, m_Placeholder, m_DontDestroy, m_ActiveSelf = true;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			m_Name = name;
			m_Live = Engine.s_TemplateDepth == 0;
			m_Transform = new Transform();
			Attach(m_Transform);
			if (m_Live) Engine.s_Objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is taken as a tag here; Unity throws when a tag is set that the project does
		/// not define.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			Engine.Sync(this);
		}

		void Attach(Component c) { c.m_GameObject = this; m_Components.Add(c); }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return m_Transform;
			// as in Unity, what a script requires comes with it (a copy being made brings its own)
			if (Engine.s_Suspend == 0)
				foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
					if (!r.m_Type.IsAbstract && GetComponent(r.m_Type) == null) AddComponent(r.m_Type);
			Component c = (Component)Activator.CreateInstance(type, true);
			// as in Unity, a new script's serialized strings, arrays, lists and [Serializable] classes are empty, not null, before Awake
			if (c is MonoBehaviour) Resources.Defaults(c, 0);
			if (c is Transform rt)
			{
				// a RectTransform takes the place of the plain Transform
				rt.CopyFrom(m_Transform);
				m_Components.Remove(m_Transform);
				m_Transform.m_Destroyed = true;
				m_Components.Insert(0, rt);
				rt.m_GameObject = this;
				m_Transform = rt;
				return rt;
			}
			Attach(c);
			Engine.Sync(this, c);
			return c;
		}

		public T GetComponent<T>() { foreach (Component c in m_Components) if (c is T t && c) return t; return m_Placeholder ? (T)(object)Resources.BlankComponent(this, typeof(T)) : default(T); }
		public Component GetComponent(Type type) { foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && c) return c; return m_Placeholder ? Resources.BlankComponent(this, type) : null; }
		public T[] GetComponents<T>() => m_Components.Where(c => c).OfType<T>().ToArray();

		internal IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform ch in m_Transform.m_Children.ToArray())
				foreach (GameObject g in ch.gameObject.Tree(includeInactive)) yield return g;
		}
		internal IEnumerable<GameObject> Ancestors() { for (Transform t = m_Transform; t != null; t = t.m_Parent) yield return t.gameObject; }

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		/// <summary>
		/// Inactive ancestors are searched too; Unity's GetComponentInParent() skips components on
		/// inactive objects.
		/// </summary>
		public T GetComponentInParent<T>() => Ancestors().Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
		/// <summary>
		/// includeInactive is ignored and every ancestor's components are returned; Unity, given
		/// false, leaves out inactive objects.
		/// </summary>
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => Ancestors().SelectMany(g => g.GetComponents<T>()).ToArray();


		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject r in Engine.RootObjects)
					if (r.name == parts[0] && r.activeInHierarchy)
					{
						Transform t = parts.Length > 1 ? r.transform.Find(parts[1]) : r.transform;
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			return Engine.s_Objects.FirstOrDefault(g => g && g.name == name && g.activeInHierarchy);
		}
		/// <summary>
		/// An undefined tag just yields an empty array here, whereas Unity throws for a tag the
		/// project does not define.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.s_Objects.Where(g => g && g.tag == tag && g.activeInHierarchy).ToArray();
	}

}
