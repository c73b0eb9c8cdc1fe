// Stands in for Unity's Material and Shader: a material keeps its texture, colours and numbers by property name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		internal bool m_Instance;
		readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
		public Material(Shader shader) { m_Name = shader != null ? shader.name : ""; }
		public Material(Material source) { m_Name = source.m_Name; foreach (KeyValuePair<string, object> kv in source.m_Props) m_Props[kv.Key] = kv.Value; }
		internal Material() : this((Shader)null) { }
		public Texture mainTexture { get { return m_Props.TryGetValue("_MainTex", out object t) ? (Texture)t : null; } set { m_Props["_MainTex"] = value; } }
		// no shader declares anything here: a property is there once it was set
		public bool HasProperty(string name) => m_Props.ContainsKey(name);
		public void SetFloat(string name, float value) => m_Props[name] = value;
		public void SetColor(string name, Color value) => m_Props[name] = value;
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name) { if (!s_Shaders.TryGetValue(name, out Shader s)) s_Shaders[name] = s = new Shader { m_Name = name }; return s; }
	}
}
