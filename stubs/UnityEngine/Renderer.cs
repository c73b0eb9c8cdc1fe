// Stands in for Unity's renderers (Renderer, SpriteRenderer, MeshRenderer, MeshFilter): they keep what is set on them and draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material m_Material;
		Material[] m_Materials;
		internal Vector3 m_Size = new Vector3(1, 1, 0);
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isVisible => m_Enabled && gameObject.activeInHierarchy;
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }
		public bool receiveShadows { get; set; }
		// the renderer's bounds: its transform's position, a kept size (1x1 by default) scaled by lossyScale
		public Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.Scale(m_Size, Abs(transform.lossyScale))); }
			set { Vector3 s = Abs(transform.lossyScale); m_Size = new Vector3(D(value.size.x, s.x), D(value.size.y, s.y), D(value.size.z, s.z)); }
		}
		static Vector3 Abs(Vector3 v) => new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
		static float D(float a, float b) => b == 0 ? 0 : a / b;
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		public Material material
		{
			get { if (m_Material == null) m_Material = new Material((Shader)null); else if (!m_Material.m_Instance) m_Material = new Material(m_Material) { m_Instance = true }; return m_Material; }
			set { m_Material = value; }
		}
		public Material[] sharedMaterials { get { return m_Materials ?? (m_Material != null ? new[] { m_Material } : new Material[0]); } set { m_Materials = value; m_Material = value != null && value.Length > 0 ? value[0] : null; } }
		public Material[] materials { get { return m_Materials ?? new[] { material }; } set { sharedMaterials = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; if (value != null) m_Size = value.bounds.size; } }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public Vector2 size { get { return m_Size; } set { m_Size = value; } }
		public SpriteDrawMode drawMode { get; set; }
	}
	public enum SpriteDrawMode { Simple, Sliced, Tiled }

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh()); } set { m_Mesh = value; } }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public int vertexCount => vertices.Length;
		public Bounds bounds { get; set; }
		public void Clear() { vertices = normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals() { }
		public void MarkDynamic() { }
	}
}
