// Stands in for Unity's physics (Rigidbody, Rigidbody2D, colliders, Collision2D, Physics2D): bodies only turn, and only 2D triggers meet.
// A 2D body turns by its angular velocity with angular drag; 2D point tests use the colliders' bounds; an enabled collider whose
// bounds come to overlap an enabled trigger's (or a trigger's another's) sends OnTriggerEnter2D to both objects' scripts, once per meeting.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		bool m_Sleeping;
		public bool detectCollisions { get; set; } = true;
		public void Sleep() { m_Sleeping = true; }
		public void WakeUp() { m_Sleeping = false; }
		public bool IsSleeping() => m_Sleeping;
	}

	public sealed class Rigidbody2D : Component
	{
		bool m_Sleeping;
		public float angularVelocity { get; set; }
		[SerializeField] float m_AngularDrag = 0.05f;
		public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public float rotation { get { return transform.eulerAngles.z; } set { transform.eulerAngles = new Vector3(0, 0, value); } }
		public void MoveRotation(float angle) => rotation = angle;
		public void Sleep() { m_Sleeping = true; }
		public void WakeUp() { m_Sleeping = false; }
		public bool IsSleeping() => m_Sleeping;
		// one physics step: Unity's damping (of a dynamic body; a kinematic one keeps its speed), then the turn
		internal static void StepAll(float dt)
		{
			foreach (Rigidbody2D b in Object.FindObjectsOfType<Rigidbody2D>())
			{
				if (b.m_Sleeping || b.angularVelocity == 0) continue;
				if (!b.isKinematic) b.angularVelocity *= 1f / (1f + dt * b.angularDrag);
				b.rotation += b.angularVelocity * dt;
			}
		}
	}

	public class Collider : Component { }

	// a 2D collider: a unit shape around its transform's position, scaled by lossyScale and turned with its transform
	public class Collider2D : Behaviour
	{
		[SerializeField] internal bool m_IsTrigger;
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale, x = transform.rotation * new Vector3(s.x, 0, 0), y = transform.rotation * new Vector3(0, s.y, 0);
				return new Bounds(transform.position, new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x), Mathf.Abs(x.y) + Mathf.Abs(y.y), 0));
			}
		}
		public bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return isActiveAndEnabled && point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}
	}
	public class CircleCollider2D : Collider2D { }
	public class BoxCollider2D : Collider2D { }
	public class CapsuleCollider2D : Collider2D { }

	public class Collision2D
	{
		public GameObject gameObject { get; internal set; }
	}

	public static class Physics2D
	{
		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
		{
			Collider2D[] all = Object.FindObjectsOfType<Collider2D>().Where(c => c.OverlapPoint(point)).ToArray();
			int n = System.Math.Min(all.Length, results.Length);
			System.Array.Copy(all, results, n);
			return n;
		}

		// the pairs of colliders that overlap, so a meeting is told once
		static readonly HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();
		internal static void Reset() => s_Touching.Clear();
		// after the bodies move: pairs that start to overlap, one of them a trigger, tell both objects' scripts
		internal static void StepTriggers()
		{
			Collider2D[] all = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToArray();
			s_Touching.RemoveWhere(p => !all.Contains(p.Item1) || !all.Contains(p.Item2) || !Overlap(p.Item1.bounds, p.Item2.bounds));
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider2D a = all[i], b = all[j];
					if (!(a.m_IsTrigger || b.m_IsTrigger) || a.gameObject == b.gameObject || !Overlap(a.bounds, b.bounds) || !s_Touching.Add((a, b))) continue;
					foreach (MonoBehaviour m in a.GetComponents<MonoBehaviour>()) Engine.Invoke(m, "OnTriggerEnter2D", b);
					foreach (MonoBehaviour m in b.GetComponents<MonoBehaviour>()) Engine.Invoke(m, "OnTriggerEnter2D", a);
				}
		}
		static bool Overlap(Bounds a, Bounds b) => a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;
	}
}
