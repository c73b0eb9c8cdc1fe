// Stands in for the Unity player loop: the hooks the console player and tests use to run frames, feed taps and load scenes (not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string DataPath = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
		public static Func<string, bool> LoadSceneHook;
		public static IEnumerable<GameObject> RootObjects => s_Objects.Where(g => g && g.transform.m_Parent == null).ToArray();

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Object> s_Assets = new List<Object>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		internal static int s_TemplateDepth, s_Suspend;
		static string s_PendingScene;
		static AsyncOperation s_PendingOp;

		static readonly System.Collections.Concurrent.ConcurrentQueue<Action> s_MainThread = new System.Collections.Concurrent.ConcurrentQueue<Action>();
		// work finished on other threads (web requests) is handed to the game at the start of the next frame, as Unity does
		internal static void Post(Action action) => s_MainThread.Enqueue(action);

		internal class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }

		public static void SetPointer(Vector2 screenPosition, bool pressed) => Input.Feed(screenPosition, pressed);
		// a line typed into the open on-screen keyboard; false when none is open
		public static bool TypeLine(string line) => TouchScreenKeyboard.Type(line);

		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);
			Input.BeginFrame();
			while (s_MainThread.TryDequeue(out Action posted)) posted();
			for (int guard = 0; guard < 10; guard++)
			{
				MonoBehaviour[] starting = s_Behaviours.Where(b => !b.m_Started && Ready(b)).ToArray();
				if (starting.Length == 0) break;
				foreach (MonoBehaviour b in starting)
					if (!b.m_Started && Ready(b)) { b.m_Started = true; if (Invoke(b, "Start", null) is IEnumerator e) StartCoroutine(b, e, "Start"); }
			}
			// Bodies and triggers are stepped here before FixedUpdate runs; in Unity FixedUpdate
			// comes first and the physics step follows it.
			Rigidbody2D.StepAll(Time.deltaTime);
			Physics2D.StepTriggers();
			// FixedUpdate runs exactly once per Step whatever deltaTime is; Unity calls it once
			// per fixed timestep, so zero, one or several times a frame.
			Each("FixedUpdate");
			Resume(1);
			Each("Update");
			foreach (Invocation i in s_Invokes.ToArray())
			{
				if (!i.owner) { s_Invokes.Remove(i); continue; }
				if (i.at > Time.time) continue;
				if (i.repeat < 0) s_Invokes.Remove(i); else i.at += Math.Max(i.repeat, 0.0001f);
				Invoke(i.owner, i.method, null);
			}
			Resume(0);
			Animator.StepAll(Time.deltaTime);
			Each("LateUpdate");
			Resume(2);
			foreach (KeyValuePair<Object, float> d in s_DestroyQueue.ToArray())
				if (d.Value <= Time.time) { s_DestroyQueue.Remove(d); DestroyNow(d.Key); }
			if (s_PendingScene != null) LoadPendingScene();
		}

		public static void Reset()
		{
			foreach (GameObject g in RootObjects) DestroyNow(g);
			s_Objects.Clear(); s_Assets.Clear(); s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_DestroyQueue.Clear();
			s_PendingScene = null; s_PendingOp = null; s_TemplateDepth = s_Suspend = 0;
			Time.Reset(); Input.Reset(); PlayerPrefs.Reset(); Resources.Reset(); SceneManagement.SceneManager.Reset(); SystemInfo.s_Id = null; Physics2D.Reset();
		}

		static bool Ready(MonoBehaviour b) => b && b.m_Awoken && b.m_Enabled && b.gameObject.activeInHierarchy;
		static void Each(string message)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_Started && Ready(b)) Invoke(b, message, null);
		}

		// messages: found by name on the script's class or its bases, public or not
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		static MethodInfo FindMethod(Type type, string name, int args)
		{
			if (s_Methods.TryGetValue((type, name, args), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
			return s_Methods[(type, name, args)] = m;
		}
		// a message with an argument goes to a method taking one (or none); without, only to a method taking none, as in Unity
		internal static object Invoke(object target, string name, object arg)
		{
			MethodInfo m = arg != null ? FindMethod(target.GetType(), name, 1) ?? FindMethod(target.GetType(), name, 0) : FindMethod(target.GetType(), name, 0);
			return m == null ? null : Call(target, m, arg);
		}
		static object Call(object target, MethodInfo m, object arg)
		{
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		// activation: Awake on first activity, OnEnable/OnDisable as enabled && activeInHierarchy changes
		// (only: a component just added, whose Awake runs at once, as in Unity, before the object's others not yet awoken)
		internal static void Sync(GameObject go, Component only = null)
		{
			if (s_Suspend > 0 || go is null || !go.m_Live || go.m_Destroyed) return;
			foreach (GameObject g in go.Tree(true).ToArray())
				foreach (Component c in g.m_Components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.m_Destroyed || g.m_Destroyed || (only != null && c != only)) continue;
					if (g.activeInHierarchy && !mb.m_Awoken) { mb.m_Awoken = true; s_Behaviours.Add(mb); Invoke(mb, "Awake", null); }
					bool on = mb.m_Awoken && g.activeInHierarchy && mb.m_Enabled && !mb.m_Destroyed;
					if (on && !mb.m_OnEnableCalled) { mb.m_OnEnableCalled = true; Invoke(mb, "OnEnable", null); }
					else if (!on && mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Invoke(mb, "OnDisable", null); }
					if (!g.activeInHierarchy) mb.StopAllCoroutines();
				}
		}

		// coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_Method = method };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Run(c);
			return c;
		}
		static void Run(Coroutine c)
		{
			c.m_LastFrame = Time.frameCount; c.m_Ready = null; c.m_Phase = 0; c.m_WaitingOn = null;
			while (!c.m_Done)
			{
				if (c.m_Stack.Count == 0)
				{
					c.Stop();
					foreach (Coroutine w in s_Coroutines.ToArray()) if (w.m_WaitingOn == c && !w.m_Done) Run(w);
					return;
				}
				IEnumerator e = c.m_Stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); c.Stop(); return; }
				if (c.m_Done) return;
				if (!more) { c.m_Stack.Pop(); continue; }
				switch (e.Current)
				{
					case IEnumerator n: c.m_Stack.Push(n); continue;
					case WaitForSeconds w: float until = Time.time + w.m_Seconds; c.m_Ready = () => Time.time >= until; return;
					case WaitForFixedUpdate _: c.m_Phase = 1; return;
					case WaitForEndOfFrame _: c.m_Phase = 2; return;
					case Coroutine o: c.m_Ready = () => o.m_Done; c.m_WaitingOn = o; return;
					case AsyncOperation op: c.m_Ready = () => op.isDone; return;
					default: return;
				}
			}
		}
		static void Resume(int phase)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done || c.m_Phase != phase) continue;
				if (!c.m_Owner || !c.m_Owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
				if (phase != 2 && c.m_LastFrame == Time.frameCount) continue;
				if (c.m_Ready != null && !c.m_Ready()) continue;
				Run(c);
			}
		}

		// destruction
		internal static void QueueDestroy(Object obj, float t) => s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				DestroyTree(go);
				go.transform.m_Parent?.m_Children.Remove(go.transform);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.gameObject.m_Components.Remove(c);
			}
			else
			{
				if (obj is ScriptableObject) Invoke(obj, "OnDestroy", null);
				obj.m_Destroyed = true;
				s_Assets.Remove(obj);
			}
		}
		static void DestroyTree(GameObject go)
		{
			foreach (Transform ch in go.transform.m_Children.ToArray()) DestroyTree(ch.gameObject);
			foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
			go.m_Destroyed = true;
			s_Objects.Remove(go);
		}
		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Invoke(mb, "OnDisable", null); }
				if (mb.m_Awoken) Invoke(mb, "OnDestroy", null);
				mb.StopAllCoroutines();
				s_Behaviours.Remove(mb);
			}
			c.m_Destroyed = true;
		}

		// scenes
		internal static void RequestScene(string name, AsyncOperation op) { s_PendingScene = name; s_PendingOp = op; }
		static void LoadPendingScene()
		{
			string name = s_PendingScene; AsyncOperation op = s_PendingOp;
			s_PendingScene = null; s_PendingOp = null;
			// kept: objects marked DontDestroyOnLoad, and those flagged DontSave (Unity keeps them out of scenes)
			foreach (GameObject r in RootObjects) if (!r.m_DontDestroy && (r.hideFlags & HideFlags.DontSaveInBuild) == 0) DestroyNow(r);
			SceneManagement.SceneManager.SetActive(name);
			if (LoadSceneHook == null || !LoadSceneHook(name))
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			op?.Finish();
		}

		// copies of objects (Instantiate): the tree, its components and their serialized fields
		internal static Object Clone(Object original, Transform parent, bool worldStays, Tuple<Vector3, Quaternion> at)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (!(original is GameObject) && !(original is Component))
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, map);
				copy.m_Name = original.m_Name + "(Clone)";
				s_Assets.Add(copy);
				return copy;
			}
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			int depth = s_TemplateDepth;
			s_TemplateDepth = 0;
			s_Suspend++;
			GameObject root;
			try
			{
				root = CloneTree(src, map);
				root.m_Name = src.name + "(Clone)";
				foreach (KeyValuePair<object, object> kv in map.ToArray())
					if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map);
				Transform t = root.transform;
				if (worldStays) { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; t.localScale = src.transform.lossyScale; }
				if (parent != null) t.SetParent(parent, worldStays);
				if (at != null) { t.position = at.Item1; t.rotation = at.Item2; }
			}
			finally { s_Suspend--; s_TemplateDepth = depth; }
			Sync(root);
			return (Object)map[original];
		}
		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name) { tag = src.tag };
			go.m_ActiveSelf = src.m_ActiveSelf; go.m_Placeholder = src.m_Placeholder;
			if (src.transform.GetType() != typeof(Transform)) go.AddComponent(src.transform.GetType());
			map[src] = go; map[src.transform] = go.transform;
			CopyFields(src.transform, go.transform, map);
			go.transform.localPosition = src.transform.localPosition; go.transform.localRotation = src.transform.localRotation; go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || !c) continue;
				Component n = go.AddComponent(c.GetType());
				if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				map[c] = n;
			}
			foreach (Transform ch in src.transform.m_Children.ToArray())
				CloneTree(ch.gameObject, map).transform.SetParent(go.transform, false);
			return go;
		}
		static readonly HashSet<Type> s_CoreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(object) };
		internal static bool IsSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);
		internal static IEnumerable<FieldInfo> Fields(Type type, bool all)
		{
			for (Type t = type; t != null && !s_CoreTypes.Contains(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (all ? !f.IsStatic : IsSerialized(f)) yield return f;
		}
		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
		{
			bool all = src.GetType().Assembly == typeof(Object).Assembly;
			foreach (FieldInfo f in Fields(src.GetType(), all))
				if (all || IsSerializableType(f.FieldType)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
		}
		internal static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") && !typeof(Object).IsAssignableFrom(t);
		static bool IsSerializableType(Type t) =>
			t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsSerializableClass(t)
			|| (t.IsArray && IsSerializableType(t.GetElementType()))
			|| (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0]));
		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return n;
			}
			if (v is IDictionary d && t.IsGenericType)
			{
				IDictionary n = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) n[e.Key] = CopyValue(e.Value, map, depth);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) n.Add(CopyValue(e, map, depth));
				return n;
			}
			if (IsSerializableClass(t) && depth < 10)
			{
				object n = New(t);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return v;
		}

		internal static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

		// types named by assets: by full or simple name, the game's assembly first
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		internal static Type FindType(string name)
		{
			if (s_Types.TryGetValue(name, out Type found)) return found;
			IEnumerable<Assembly> asms = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.GetName().Name == "Game" ? 0 : a == typeof(Object).Assembly ? 1 : 2);
			foreach (Assembly asm in asms)
			{
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				found = types.FirstOrDefault(x => x.FullName == name) ?? types.FirstOrDefault(x => x.Name == name && !x.IsNested);
				if (found != null) break;
			}
			return s_Types[name] = found;
		}
	}
}
