// Stands in for Unity's UnityEngine.Resources: assets read from Engine.ResourcesPath as plain files.
// Format of `<path>.json` (path relative to the resources folder, '/' separated):
//   settings asset: {"type":"ProjectSettings","fields":{...}} -> ScriptableObject.CreateInstance(type by full or simple name),
//     fields filled by Unity's rules (public and [SerializeField] fields, nested [Serializable] classes, lists, enums by name or number).
//   prefab: {"name":"X","active":true,"tag":"T","position":[x,y,z],"rotation":[ex,ey,ez],"scale":[x,y,z],
//     "components":[{"type":"GameController","enabled":true,"fields":{...}}],"children":[{...}],"blank":false}  (all keys optional)
//     -> a template GameObject, not live until Instantiate copies it; a "blank" object is filled as a missing prefab is (see Placeholder).
//   In fields, a value for an Object-typed field is either "other/resource/path" (loaded with Resources.Load) or
//   {"ref":"child/path"} naming an object of the same prefab ("" is its root).
// Any other file `<path>.<ext>` (.txt, .xml, .bytes, or a .json of another shape) loads as a TextAsset.
// A missing prefab is a blank placeholder (see Placeholder): its looked-up children (each at a place of its own) and the components asked of it are made on demand;
// a missing sprite, texture, clip or material is a blank one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		[ThreadStatic] static GameObject s_Root;
		internal static void Reset() => s_Cache.Clear();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		// one asset per path, as in Unity: a prefab is the same template whether asked as an object, a GameObject or a component
		public static Object Load(string path, Type type)
		{
			bool prefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			string key = path + "|" + (prefab ? "" : type.FullName);
			if (!s_Cache.TryGetValue(key, out Object o) || !o)
			{
				o = LoadFile(path, prefab ? typeof(Object) : type);
				if (o != null) s_Cache[key] = o;
			}
			return o is GameObject go ? AsType(go, type) : type.IsInstanceOfType(o) ? o : null;
		}
		public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest { m_Asset = Load(path, type) };
			r.Finish();
			return r;
		}
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Finish(); return op; }
		public static void UnloadAsset(Object assetToUnload) { }

		static Object LoadFile(string path, Type type)
		{
			string full = Path.Combine(Engine.ResourcesPath, path);
			string json = full + ".json";
			string dir = Path.GetDirectoryName(full);
			string other = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault(f => !f.EndsWith(".json") && !f.EndsWith(".meta")) : null;
			if (type == typeof(TextAsset) && other == null && File.Exists(json)) other = json;
			if (File.Exists(json) && type != typeof(TextAsset))
			{
				if (TryAsset(File.ReadAllText(json), Path.GetFileName(path), type, out Object asset)) return asset;
				other = json;
			}
			if (other != null && (type == typeof(TextAsset) || type == typeof(Object)))
				return new TextAsset(File.ReadAllBytes(other)) { m_Name = Path.GetFileName(path) };
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
				return AsType(Placeholder(path), type);
			if (type.Assembly == typeof(Object).Assembly && type != typeof(TextAsset) && !typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				Object blank = (Object)Engine.New(type);
				blank.m_Name = Path.GetFileName(path);
				return blank;
			}
			return null;
		}
		// a file of an asset bundle, in the same format
		internal static Object FromBytes(string fileName, byte[] bytes, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(fileName);
			if (fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase) && type != typeof(TextAsset) && TryAsset(System.Text.Encoding.UTF8.GetString(bytes), name, type, out Object asset)) return asset;
			return type == typeof(TextAsset) || type == typeof(Object) ? new TextAsset(bytes) { m_Name = name } : null;
		}
		static bool TryAsset(string text, string name, Type type, out Object asset)
		{
			asset = null;
			JObject jo;
			try { jo = JObject.Parse(text); } catch (JsonReaderException) { return false; }
			if (jo["components"] != null || jo["children"] != null || (jo["name"] != null && jo["type"] == null))
			{
				asset = AsType(BuildPrefab(jo), type);
				return true;
			}
			if (jo["type"] == null || jo["fields"] == null) return false;
			Type t = Engine.FindType((string)jo["type"]);
			if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t)) { Debug.LogError("Resources: unknown asset type " + jo["type"] + " in " + name); return true; }
			ScriptableObject so = ScriptableObject.Create(t, x => { x.m_Name = name; Populate(x, jo["fields"] as JObject, null); });
			asset = type.IsInstanceOfType(so) ? so : null;
			return true;
		}
		static Object AsType(GameObject go, Type type) => type == typeof(Object) || type == typeof(GameObject) ? go : go.GetComponent(type);

		// a template object tree from the prefab format above
		static GameObject BuildPrefab(JObject jo)
		{
			Engine.s_TemplateDepth++;
			try
			{
				List<KeyValuePair<Component, JObject>> fields = new List<KeyValuePair<Component, JObject>>();
				GameObject root = Node(jo, null, fields);
				foreach (KeyValuePair<Component, JObject> kv in fields)
				{
					Populate(kv.Key, kv.Value, root);
					if (kv.Key.gameObject.m_Placeholder && kv.Key is MonoBehaviour) FillBlanks(kv.Key, 3);
				}
				return root;
			}
			finally { Engine.s_TemplateDepth--; }
		}
		static GameObject Node(JObject jo, Transform parent, List<KeyValuePair<Component, JObject>> fields)
		{
			GameObject go = new GameObject((string)jo["name"] ?? "GameObject");
			go.m_ActiveSelf = (bool?)jo["active"] ?? true;
			if (jo["tag"] != null) go.tag = (string)jo["tag"];
			if (parent != null) go.transform.SetParent(parent, false);
			if (jo["position"] is JArray p) go.transform.localPosition = new Vector3((float)p[0], (float)p[1], p.Count > 2 ? (float)p[2] : 0);
			if (jo["rotation"] is JArray r) go.transform.localEulerAngles = new Vector3((float)r[0], (float)r[1], (float)r[2]);
			if (jo["scale"] is JArray s) go.transform.localScale = new Vector3((float)s[0], (float)s[1], s.Count > 2 ? (float)s[2] : 1);
			foreach (JObject c in (jo["components"] as JArray ?? new JArray()).OfType<JObject>())
			{
				Type t = Engine.FindType((string)c["type"]);
				if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogWarning("Resources: unknown component " + c["type"]); continue; }
				Component comp = go.GetComponent(t) ?? go.AddComponent(t);
				if (comp is Behaviour b && c["enabled"] != null) b.m_Enabled = (bool)c["enabled"];
				if (!(comp is Transform) || comp is RectTransform) fields.Add(new KeyValuePair<Component, JObject>(comp, c["fields"] as JObject ?? new JObject()));
			}
			// blank only after its own components are on it, so their fields are filled after the file's (and its children's) values, not before
			go.m_Placeholder = (bool?)jo["blank"] ?? false;
			foreach (JObject ch in (jo["children"] as JArray ?? new JArray()).OfType<JObject>()) Node(ch, go.transform, fields);
			return go;
		}

		static void Populate(object target, JObject fields, GameObject root)
		{
			GameObject old = s_Root;
			s_Root = root;
			try { if (fields != null && fields.HasValues) JsonSerializer.Create(Settings).Populate(fields.CreateReader(), target); }
			finally { s_Root = old; }
			Defaults(target, 0);
		}

		// Unity's serializer never leaves a serialized string, array, list or [Serializable] class null
		internal static void Defaults(object target, int depth)
		{
			if (depth > 5) return;
			foreach (FieldInfo f in Engine.Fields(target.GetType(), false))
			{
				Type t = f.FieldType;
				object v = f.GetValue(target);
				if (v == null)
				{
					if (t == typeof(string)) v = "";
					else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
					else if (Engine.IsSerializableClass(t)) v = Engine.New(t);
					else continue;
					f.SetValue(target, v);
				}
				if (Engine.IsSerializableClass(v.GetType())) Defaults(v, depth + 1);
				else if (v is IList l && !(v is Object)) foreach (object e in l) if (e != null && Engine.IsSerializableClass(e.GetType())) Defaults(e, depth + 1);
			}
		}

		// a missing prefab: a blank object named like it, carrying the game's script of that name with its object fields filled by blanks
		internal static GameObject Placeholder(string path)
		{
			Engine.s_TemplateDepth++;
			try
			{
				string name = path.Split('/').Last();
				GameObject go = new GameObject(name) { m_Placeholder = true };
				Type t = Engine.FindType(name);
				if (t != null && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters) FillBlanks(go.AddComponent(t), 3);
				return go;
			}
			finally { Engine.s_TemplateDepth--; }
		}
		static void FillBlanks(Component c, int depth)
		{
			Defaults(c, 0);
			if (depth <= 0) return;
			foreach (FieldInfo f in Engine.Fields(c.GetType(), false))
			{
				Type t = f.FieldType;
				if (f.GetValue(c) != null || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))) continue;
				if (t != typeof(GameObject) && (t.IsAbstract || t.ContainsGenericParameters)) continue;
				Transform child = Blank(f.Name, c.transform);
				if (t == typeof(GameObject)) f.SetValue(c, child.gameObject);
				else if (t == typeof(Transform)) f.SetValue(c, child);
				else { Component added = child.gameObject.AddComponent(t); f.SetValue(c, added); if (added is MonoBehaviour) FillBlanks(added, depth - 1); }
			}
		}
		// a blank object asked for a component gets it (a script filled the same way); not a camera, a transform or physics,
		// whose presence the code reads as a fact, nor a bare tag script (straight from MonoBehaviour, nothing of its own)
		static readonly Type[] s_NotBlank = { typeof(Transform), typeof(Camera), typeof(Rigidbody), typeof(Rigidbody2D), typeof(Collider), typeof(Collider2D) };
		internal static Component BlankComponent(GameObject go, Type type)
		{
			// tk2d's abstract base sprite is blanked as a plain sprite, bare (a RemoteSprite lays its image over the sprite it sits on)
			bool sprite = type == typeof(tk2dBaseSprite);
			if (sprite) type = typeof(tk2dSprite);
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters || s_NotBlank.Any(t => t.IsAssignableFrom(type))) return null;
			if (type.BaseType == typeof(MonoBehaviour) && type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).All(m => m is ConstructorInfo)) return null;
			bool template = !go.m_Live;
			if (template) Engine.s_TemplateDepth++;
			try { Component c = go.AddComponent(type); if (c is MonoBehaviour && !sprite) FillBlanks(c, 2); return c; }
			finally { if (template) Engine.s_TemplateDepth--; }
		}
		internal static Transform Blank(string name, Transform parent)
		{
			bool template = !parent.gameObject.m_Live;
			if (template) Engine.s_TemplateDepth++;
			try
			{
				GameObject go = new GameObject(name) { m_Placeholder = true };
				// a place of its own beside its parent's other children, as a real layout gives each, so a touch at one is not another's
				go.transform.localPosition = new Vector3(2 * (parent.childCount + 1), 0, 0);
				go.transform.SetParent(parent, false);
				return go.transform;
			}
			finally { if (template) Engine.s_TemplateDepth--; }
		}

		// Newtonsoft with Unity's field rules
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityContractResolver(),
			Converters = { new ObjectRefConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};
		class UnityContractResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type t) => Engine.Fields(t, false).Cast<MemberInfo>().ToList();
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
			{
				JsonProperty p = base.CreateProperty(member, ms);
				p.Readable = p.Writable = true;
				return p;
			}
			protected override JsonObjectContract CreateObjectContract(Type t)
			{
				JsonObjectContract c = base.CreateObjectContract(t);
				if (c.DefaultCreator == null && !t.IsAbstract && !t.IsInterface) c.DefaultCreator = () => Engine.New(t);
				return c;
			}
			// a RectTransform's fields, not the children it enumerates
			protected override JsonContract CreateContract(Type t) => t == typeof(RectTransform) ? CreateObjectContract(t) : base.CreateContract(t);
		}
		class ObjectRefConverter : JsonConverter
		{
			public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
			public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
			{
				JToken tok = JToken.Load(reader);
				if (tok.Type == JTokenType.String) return Load((string)tok, t);
				if (tok is JObject o && o["ref"] != null && s_Root != null)
				{
					string rp = (string)o["ref"];
					Transform tr = rp == "" || rp == "." ? s_Root.transform : s_Root.transform.Find(rp);
					if (tr == null) return null;
					return t == typeof(GameObject) ? tr.gameObject : t == typeof(Transform) || t == typeof(Object) ? (object)tr : tr.GetComponent(t);
				}
				return null;
			}
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteStartObject(); writer.WritePropertyName("instanceID"); writer.WriteValue(((Object)value).GetInstanceID()); writer.WriteEndObject();
			}
		}
	}
}
