// Stands in for Unity's physics (Rigidbody, Rigidbody2D, colliders, Collision2D, Physics2D): bodies keep their values; 2D point tests use the colliders' bounds.
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public float mass { get; set; } = 1f;
		bool m_Sleeping;
		public void Sleep() { m_Sleeping = true; }
		public void WakeUp() { m_Sleeping = false; }
		public bool IsSleeping() => m_Sleeping;
		public void AddForce(Vector3 force) { velocity += force / mass * Time.fixedDeltaTime; }
	}

	public sealed class Rigidbody2D : Component
	{
		bool m_Sleeping;
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float gravityScale { get; set; } = 1f;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
		public RigidbodyType2D bodyType { get; set; }
		public bool simulated { get; set; } = true;
		public bool freezeRotation { get; set; }
		public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
		public float rotation { get { return transform.eulerAngles.z; } set { transform.eulerAngles = new Vector3(0, 0, value); } }
		public void MovePosition(Vector2 p) => position = p;
		public void MoveRotation(float angle) => rotation = angle;
		public void MoveRotation(Quaternion angle) => rotation = angle.eulerAngles.z;
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime; }
		public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) { angularVelocity += mode == ForceMode2D.Impulse ? torque / mass : torque / mass * Time.fixedDeltaTime; }
		public void Sleep() { m_Sleeping = true; }
		public void WakeUp() { m_Sleeping = false; }
		public bool IsSleeping() => m_Sleeping;
		public bool IsAwake() => !m_Sleeping;
	}
	public enum RigidbodyType2D { Dynamic, Kinematic, Static }
	public enum ForceMode2D { Force, Impulse }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
	}

	// a 2D collider: a shape around its transform's position, scaled by lossyScale
	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public bool usedByEffector { get; set; }
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
		internal virtual Vector2 Size => Vector2.one;
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(Size.x * s.x), Mathf.Abs(Size.y * s.y), 0));
			}
		}
		public bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return isActiveAndEnabled && point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}
	}
	public class BoxCollider2D : Collider2D
	{
		Vector2? m_Size;
		// unset, it fits the renderer on its object, as Unity sizes a new box collider
		public Vector2 size { get { return m_Size ?? (GetComponent<Renderer>() is Renderer r ? (Vector2)r.m_Size : Vector2.one); } set { m_Size = value; } }
		internal override Vector2 Size => size;
	}
	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		internal override Vector2 Size => new Vector2(radius * 2, radius * 2);
	}
	public class CapsuleCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(0.5f, 1f);
		internal override Vector2 Size => size;
	}
	public class PolygonCollider2D : Collider2D { }

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Collider2D otherCollider { get; internal set; }
		public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
		public GameObject gameObject => collider != null ? collider.gameObject : null;
		public Transform transform => collider != null ? collider.transform : null;
		public Vector2 relativeVelocity { get; internal set; }
	}

	public static class Physics2D
	{
		static Collider2D[] All(Vector2 point) => Object.FindObjectsOfType<Collider2D>().Where(c => c.OverlapPoint(point)).ToArray();
		public static Collider2D OverlapPoint(Vector2 point) => All(point).FirstOrDefault();
		public static Collider2D[] OverlapPointAll(Vector2 point) => All(point);
		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
		{
			Collider2D[] all = All(point);
			int n = System.Math.Min(all.Length, results.Length);
			System.Array.Copy(all, results, n);
			return n;
		}
		public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
	}
}
