// Stands in for Unity's UnityEngine.Rect (2D rectangle with real arithmetic).
using System;

namespace UnityEngine
{
	/// <summary>
	/// min and max give the true lower and upper edges even when width or height is negative.
	/// Setting xMin or yMin keeps the opposite edge fixed: x 0 and width 10 with xMin set to 4
	/// gives x 4 and width 6.
	/// </summary>
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		[SerializeField, Newtonsoft.Json.JsonProperty("x")] float m_X;
		[SerializeField, Newtonsoft.Json.JsonProperty("y")] float m_Y;
		[SerializeField, Newtonsoft.Json.JsonProperty("width")] float m_W;
		[SerializeField, Newtonsoft.Json.JsonProperty("height")] float m_H;
		public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_W = width; m_H = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
		public float x { get { return m_X; } set { m_X = value; } }
		public float y { get { return m_Y; } set { m_Y = value; } }
		public float width { get { return m_W; } set { m_W = value; } }
		public float height { get { return m_H; } set { m_H = value; } }
		public Vector2 position { get { return new Vector2(m_X, m_Y); } set { m_X = value.x; m_Y = value.y; } }
		public Vector2 size { get { return new Vector2(m_W, m_H); } set { m_W = value.x; m_H = value.y; } }
		public Vector2 center { get { return new Vector2(m_X + m_W / 2f, m_Y + m_H / 2f); } set { m_X = value.x - m_W / 2f; m_Y = value.y - m_H / 2f; } }
		public Vector2 min { get { return new Vector2(xMin, yMin); } set { xMin = value.x; yMin = value.y; } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } set { xMax = value.x; yMax = value.y; } }
		public float xMin { get { return Math.Min(m_X, m_X + m_W); } set { float o = xMax; m_X = value; m_W = o - m_X; } }
		public float yMin { get { return Math.Min(m_Y, m_Y + m_H); } set { float o = yMax; m_Y = value; m_H = o - m_Y; } }
		public float xMax { get { return Math.Max(m_X, m_X + m_W); } set { m_W = value - m_X; } }
		public float yMax { get { return Math.Max(m_Y, m_Y + m_H); } set { m_H = value - m_Y; } }
		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		public bool Contains(Vector3 p) => Contains((Vector2)p);
		public static bool operator ==(Rect a, Rect b) => a.Equals(b);
		public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
		public bool Equals(Rect o) => m_X == o.m_X && m_Y == o.m_Y && m_W == o.m_W && m_H == o.m_H;
		public override bool Equals(object o) => o is Rect r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(m_X, m_Y, m_W, m_H);
		public override string ToString() => string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_X, m_Y, m_W, m_H);
	}
}
