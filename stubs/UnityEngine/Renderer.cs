// Stands in for Unity's renderers (Renderer, SpriteRenderer, MeshRenderer, MeshFilter, Mesh): they keep what is set on them and draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;
		internal Vector3 m_Size = new Vector3(1, 1, 0);
		public bool enabled { get; set; } = true;
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
		// the renderer's bounds: its transform's position and a kept size (1x1 unless set) scaled by lossyScale
		public Bounds bounds
		{
			get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Mathf.Abs(m_Size.x * s.x), Mathf.Abs(m_Size.y * s.y), Mathf.Abs(m_Size.z * s.z))); }
			set { Vector3 s = transform.lossyScale; m_Size = new Vector3(D(value.size.x, s.x), D(value.size.y, s.y), D(value.size.z, s.z)); }
		}
		static float D(float a, float b) => b == 0 ? 0 : Mathf.Abs(a / b);
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		// as in Unity, the first use of material gives this renderer its own copy
		public Material material
		{
			get
			{
				if (m_Material == null) m_Material = new Material((Shader)null) { m_Instance = true };
				else if (!m_Material.m_Instance) m_Material = new Material(m_Material) { m_Instance = true, m_Name = m_Material.name + " (Instance)" };
				return m_Material;
			}
			set { m_Material = value; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; if (value != null) m_Size = value.bounds.size; } }
		public Color color { get; set; } = Color.white;
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		public Bounds bounds { get; set; }
		// as in Unity, setting the vertices fits the bounds to them
		public Vector3[] vertices
		{
			get { return m_Vertices; }
			set
			{
				m_Vertices = value;
				if (value.Length == 0) { bounds = new Bounds(); return; }
				Bounds b = new Bounds(value[0], Vector3.zero);
				foreach (Vector3 v in value) b.Encapsulate(v);
				bounds = b;
			}
		}
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
	}
}
