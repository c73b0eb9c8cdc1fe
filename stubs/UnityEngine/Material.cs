// Stands in for Unity's Material and Shader: a material keeps its shader, colours, numbers and textures by property name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		internal bool m_Instance;
		readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; m_Name = shader != null ? shader.name : ""; }
		public Material(Material source) { shader = source.shader; m_Name = source.m_Name; foreach (KeyValuePair<string, object> kv in source.m_Props) m_Props[kv.Key] = kv.Value; renderQueue = source.renderQueue; }
		internal Material() : this((Shader)null) { }
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;
		public string[] shaderKeywords { get; set; } = new string[0];
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return (Vector4)Get("_MainTex_ST_Offset", Vector4.zero); } set { m_Props["_MainTex_ST_Offset"] = (Vector4)value; } }
		public Vector2 mainTextureScale { get { return (Vector4)Get("_MainTex_ST_Scale", Vector4.one); } set { m_Props["_MainTex_ST_Scale"] = (Vector4)value; } }
		object Get(string name, object def) => m_Props.TryGetValue(name, out object v) ? v : def;
		static string N(int id) => Shader.NameOf(id);
		public bool HasProperty(string name) => m_Props.ContainsKey(name) || name == "_Color" || name == "_MainTex";
		public bool HasProperty(int id) => HasProperty(N(id));
		public void SetColor(string name, Color value) => m_Props[name] = value;
		public void SetColor(int id, Color value) => SetColor(N(id), value);
		public Color GetColor(string name) => (Color)Get(name, Color.white);
		public Color GetColor(int id) => GetColor(N(id));
		public void SetFloat(string name, float value) => m_Props[name] = value;
		public void SetFloat(int id, float value) => SetFloat(N(id), value);
		public float GetFloat(string name) => System.Convert.ToSingle(Get(name, 0f));
		public float GetFloat(int id) => GetFloat(N(id));
		public void SetInt(string name, int value) => m_Props[name] = (float)value;
		public void SetInt(int id, int value) => SetInt(N(id), value);
		public int GetInt(string name) => (int)GetFloat(name);
		public void SetVector(string name, Vector4 value) => m_Props[name] = value;
		public void SetVector(int id, Vector4 value) => SetVector(N(id), value);
		public Vector4 GetVector(string name) => (Vector4)Get(name, Vector4.zero);
		public Vector4 GetVector(int id) => GetVector(N(id));
		public void SetTexture(string name, Texture value) => m_Props[name] = value;
		public void SetTexture(int id, Texture value) => SetTexture(N(id), value);
		public Texture GetTexture(string name) => Get(name, null) as Texture;
		public Texture GetTexture(int id) => GetTexture(N(id));
		public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST_Offset"] = (Vector4)value;
		public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST_Scale"] = (Vector4)value;
		public void EnableKeyword(string keyword) { }
		public void DisableKeyword(string keyword) { }
		public void CopyPropertiesFromMaterial(Material mat) { foreach (KeyValuePair<string, object> kv in mat.m_Props) m_Props[kv.Key] = kv.Value; }
	}

	public sealed class Shader : Object
	{
		static readonly List<string> s_Ids = new List<string>();
		internal static string NameOf(int id) => id >= 0 && id < s_Ids.Count ? s_Ids[id] : id.ToString();
		public static int PropertyToID(string name) { int i = s_Ids.IndexOf(name); if (i < 0) { s_Ids.Add(name); i = s_Ids.Count - 1; } return i; }
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name) { if (!s_Shaders.TryGetValue(name, out Shader s)) s_Shaders[name] = s = new Shader { m_Name = name }; return s; }
		public int renderQueue { get; set; } = 2000;
		public bool isSupported => true;
	}
}
