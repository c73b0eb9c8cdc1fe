// The player: plays Unity's part (the scene map, the frame loop, taps and the display) and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PlayerHost
{
	public static class Player
	{
		public const float FrameTime = 1f / 30f;

		// Scene name (as the code loads it through SceneSettings / Traveler) -> the class that scene holds; null: a scene with its camera only.
		public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>
		{
			{ "StartupScene", "TaldaRio.StartupScene" },
			{ "TransitionScene", null },
			{ "EntryScene", "TaldaRio.EntryScene" },
			{ "LoginScene", "TaldaRio.LoginScene" },
			{ "LobbyScene", "Bingo.BingoLobbyScene" },
			{ "SpecialScene", "BingoLoungeScene" },
			{ "GameScene", "BingoGameScene" },
			{ "Bingo75GameScene", "TaldaRio.Bingo.Bingo75GameScene" },
		};

		static readonly Assembly game = Assembly.Load("Game");

		// Frames follow the clock; off, they run as fast as they can (tests).
		public static bool Paced = true;

		public static void Start(string dataPath = null)
		{
			Engine.Reset();
			ForgetSingletons();
			Engine.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
			Engine.DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "bingo-player");
			Engine.LoadSceneHook = BuildScene;
			Server.GameServer.Start();
			SceneManager.LoadScene("StartupScene");
		}

		// A start in a process that already ran the game (tests) begins a new app run: the game's singletons, which never come back
		// once destroyed within a run, are forgotten.
		static void ForgetSingletons()
		{
			foreach (var type in game.GetTypes())
				for (var t = type.BaseType; t != null && t.Assembly == game; t = t.BaseType)
					if (t.IsGenericType && !t.ContainsGenericParameters && (t.Name.StartsWith("PersistentSingleton`") || t.Name.StartsWith("Singleton`")))
						foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
		}

		// Builds a scene: its camera (every scene has one, the empty transition scene too) and a GameObject carrying the scene's class (Awake runs as it is added), or its content prefab.
		public static bool BuildScene(string name)
		{
			if (!Scenes.TryGetValue(name, out var typeName)) return false;
			var sceneClass = typeName == null ? null : game.GetType(typeName);
			if (typeName != null && sceneClass == null) return false;
			var camera = new GameObject("GameCamera");
			camera.tag = "MainCamera";
			foreach (var component in new[] { "UnityEngine.Camera", "tk2dCamera" })
				if (Type.GetType(component + ", Stubs") is Type type) camera.AddComponent(type);
			if (sceneClass == null) return true;
			// The scene's content, where the game needs it (Resources/Scenes/<name>.json, a prefab holding the scene's class); else the class alone.
			var content = File.Exists(Path.Combine(Engine.ResourcesPath, "Scenes", name + ".json")) ? Resources.Load<GameObject>("Scenes/" + name) : null;
			if (content != null) UnityEngine.Object.Instantiate(content).name = name;
			else new GameObject(name).AddComponent(sceneClass);
			return true;
		}

		public static void Frame()
		{
			var started = DateTime.UtcNow;
			Engine.Step(FrameTime);
			var left = TimeSpan.FromSeconds(FrameTime) - (DateTime.UtcNow - started);
			if (Paced && left > TimeSpan.Zero) Thread.Sleep(left);
		}

		public static void Wait(float seconds)
		{
			for (float t = 0; t < seconds; t += FrameTime) Frame();
		}

		// Runs frames until the condition holds or the game time is up; tells whether it held.
		public static bool WaitFor(Func<bool> condition, float seconds)
		{
			for (float t = 0; t < seconds; t += FrameTime)
			{
				if (condition()) return true;
				Frame();
			}
			return condition();
		}

		// A path of names from a root; `name[N]` is the N-th (from 0) of the children of that name, where several share it.
		public static GameObject Find(string path)
		{
			var names = path.Trim('/').Split('/');
			var root = Engine.RootObjects.FirstOrDefault(o => o != null && o.activeInHierarchy && o.name == names[0]);
			if (root == null || names.Length == 1) return root;
			var child = root.transform;
			foreach (var name in names.Skip(1))
			{
				var nth = System.Text.RegularExpressions.Regex.Match(name, @"^(.*)\[(\d+)\]$");
				child = !nth.Success ? child.Find(name) : child.Cast<Transform>().Where(c => c.name == nth.Groups[1].Value).ElementAtOrDefault(int.Parse(nth.Groups[2].Value));
				if (child == null) return null;
			}
			return child.gameObject;
		}

		// A touch down at the object's position (bounds center of its renderer/collider, else its transform), one frame, then up.
		public static bool Tap(string path)
		{
			var go = Find(path);
			if (go == null) return false;
			Vector3 at = go.transform.position;
			foreach (var c in go.GetComponents<Component>())
			{
				var bounds = c.GetType().GetProperty("bounds");
				if (bounds != null && bounds.PropertyType == typeof(Bounds)) { at = ((Bounds)bounds.GetValue(c)).center; break; }
			}
			var screen = new Vector2(at.x, at.y);
			Engine.SetPointer(screen, true);
			Frame();
			Engine.SetPointer(screen, false);
			Frame();
			return true;
		}

		// The active objects as an indented tree, with the texts on them.
		public static string Look()
		{
			var sb = new StringBuilder();
			foreach (var root in Engine.RootObjects.ToList())
				if (root != null && root.activeInHierarchy) Look(root.transform, 0, sb);
			return sb.ToString();
		}

		static void Look(Transform t, int depth, StringBuilder sb)
		{
			sb.Append(' ', depth * 2).Append(t.gameObject.name);
			foreach (var c in t.gameObject.GetComponents<Component>())
			{
				var text = c == null ? null : c.GetType().GetProperty("text", typeof(string));
				if (text != null && text.GetValue(c) is string s && s.Length > 0) sb.Append(" \"").Append(s.Replace("\n", "\\n")).Append('"');
			}
			sb.AppendLine();
			for (int i = 0; i < t.childCount; i++)
				if (t.GetChild(i).gameObject.activeSelf) Look(t.GetChild(i), depth + 1, sb);
		}
	}
}
