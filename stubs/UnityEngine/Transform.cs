// Stands in for Unity's UnityEngine.Transform (hierarchy and positions with real parent-child composition).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition, m_LocalScale = Vector3.one;
		Quaternion m_LocalRotation = Quaternion.identity;
		public bool hasChanged { get; set; }

		internal void CopyFrom(Transform t)
		{
			m_LocalPosition = t.m_LocalPosition; m_LocalScale = t.m_LocalScale; m_LocalRotation = t.m_LocalRotation;
			m_Parent = t.m_Parent;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(t)] = this;
			foreach (Transform c in t.m_Children) { c.m_Parent = this; m_Children.Add(c); }
			t.m_Children.Clear();
		}

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent) return;
			Vector3 pos = position, sc = lossyScale; Quaternion rot = rotation;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			p?.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(D(sc.x, ps.x), D(sc.y, ps.y), D(sc.z, ps.z));
			}
			hasChanged = true;
			Engine.Sync(gameObject);
		}
		static float D(float a, float b) => b == 0 ? 0 : a / b;

		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount => m_Children.Count;
		public Transform GetChild(int i) => m_Children[i];
		/// <summary>
		/// A root always reports index 0 and SetSiblingIndex ignores it, where Unity orders roots
		/// within their scene.
		/// </summary>
		public int GetSiblingIndex() => m_Parent != null ? m_Parent.m_Children.IndexOf(this) : 0;
		public void SetSiblingIndex(int i) { if (m_Parent == null) return; m_Parent.m_Children.Remove(this); m_Parent.m_Children.Insert(Mathf.Clamp(i, 0, m_Parent.m_Children.Count), this); }
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.m_Children) if (c.name == part) { next = c; break; }
				// Unlike Unity, a placeholder object answers a missing name with a deeper match or
				// a new blank child instead of null.
				if (next == null && t.gameObject.m_Placeholder) next = t.Below(part) ?? Resources.Blank(part, t);
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		// a blank's lookup takes an object of that name already below it (as the game's own deeper search would), not a new empty twin
		Transform Below(string n)
		{
			foreach (Transform c in m_Children) { Transform d = c.name == n ? c : c.Below(n); if (d != null) return d; }
			return null;
		}

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; hasChanged = true; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition; }
			set { localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation
		{
			get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
			set { localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;
		/// <summary>
		/// The setters of right and up ignore the value and reset the rotation to identity, where
		/// Unity turns the object so that axis points along the value.
		/// </summary>
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.identity; } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.identity; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 r = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
			return m_Parent != null ? m_Parent.TransformPoint(r) : r;
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			Vector3 r = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
			return new Vector3(D(r.x, m_LocalScale.x), D(r.y, m_LocalScale.y), D(r.z, m_LocalScale.z));
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.AngleAxis(angle, relativeTo == Space.Self ? TransformDirection(axis) : axis);
			rotation = q * rotation;
		}
		public void LookAt(Vector3 target)
		{
			Vector3 f = (target - position).normalized;
			if (f.sqrMagnitude < 1e-10f) return;
			float yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg, pitch = -(float)System.Math.Asin(f.y) * Mathf.Rad2Deg;
			rotation = Quaternion.Euler(pitch, yaw, 0);
		}
	}

	public enum Space { World, Self }
}
