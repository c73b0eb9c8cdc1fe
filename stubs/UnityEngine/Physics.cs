// Stands in for Unity's physics (Rigidbody, Rigidbody2D, colliders, Collision2D, Physics2D): bodies only turn, nothing collides.
// A 2D body turns by its angular velocity with angular drag; 2D point tests use the colliders' bounds.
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
		public float angularDrag { get; set; } = 0.05f;
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public float rotation { get { return transform.eulerAngles.z; } set { transform.eulerAngles = new Vector3(0, 0, value); } }
		public void MoveRotation(float angle) => rotation = angle;
		public void Sleep() { m_Sleeping = true; }
		public void WakeUp() { m_Sleeping = false; }
		public bool IsSleeping() => m_Sleeping;
		// one physics step: Unity's damping, then the turn
		internal static void StepAll(float dt)
		{
			foreach (Rigidbody2D b in Object.FindObjectsOfType<Rigidbody2D>())
			{
				if (b.m_Sleeping || b.angularVelocity == 0) continue;
				b.angularVelocity *= 1f / (1f + dt * b.angularDrag);
				b.rotation += b.angularVelocity * dt;
			}
		}
	}

	public class Collider : Component { }

	// a 2D collider: a unit shape around its transform's position, scaled by lossyScale
	public class Collider2D : Behaviour
	{
		public Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0)); } }
		public bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return isActiveAndEnabled && point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}
	}
	public class CircleCollider2D : Collider2D { }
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
	}
}
