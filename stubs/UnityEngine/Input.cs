// Stands in for Unity's UnityEngine.Input (one pointer fed by Engine.SetPointer; keys fed by Input.SetKey).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly Queue<KeyValuePair<Vector2, bool>> s_Pending = new Queue<KeyValuePair<Vector2, bool>>();
		static Vector2 s_Pos, s_Delta;
		static bool s_Pressed, s_Down, s_Up;
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_KeysDown = new HashSet<KeyCode>(), s_KeysPending = new HashSet<KeyCode>();

		internal static void Feed(Vector2 pos, bool pressed) => s_Pending.Enqueue(new KeyValuePair<Vector2, bool>(pos, pressed));
		internal static void SetKeyDown(KeyCode key) => s_KeysPending.Add(key);
		internal static void BeginFrame()
		{
			s_Down = s_Up = false; s_Delta = Vector2.zero;
			s_KeysDown.Clear(); s_KeysDown.UnionWith(s_KeysPending); s_KeysPending.Clear();
			if (s_Pending.Count == 0) return;
			KeyValuePair<Vector2, bool> e = s_Pending.Dequeue();
			s_Delta = s_Pressed ? e.Key - s_Pos : Vector2.zero;
			s_Down = e.Value && !s_Pressed; s_Up = !e.Value && s_Pressed;
			s_Pos = e.Key; s_Pressed = e.Value;
		}
		internal static void Reset() { s_Pending.Clear(); s_Pressed = s_Down = s_Up = false; s_Pos = s_Delta = Vector2.zero; s_Keys.Clear(); s_KeysDown.Clear(); s_KeysPending.Clear(); }

		public static Vector3 mousePosition => s_Pos;
		public static bool mousePresent => true;
		public static bool touchSupported => true;
		public static bool multiTouchEnabled { get; set; }
		public static bool GetMouseButton(int button) => button == 0 && s_Pressed;
		public static bool GetMouseButtonDown(int button) => button == 0 && s_Down;
		public static bool GetMouseButtonUp(int button) => button == 0 && s_Up;
		public static int touchCount => s_Pressed || s_Up ? 1 : 0;
		public static Touch GetTouch(int index) => new Touch
		{
			fingerId = 0, position = s_Pos, deltaPosition = s_Delta, tapCount = 1,
			phase = s_Down ? TouchPhase.Began : s_Up ? TouchPhase.Ended : s_Delta != Vector2.zero ? TouchPhase.Moved : TouchPhase.Stationary
		};
		public static Touch[] touches => touchCount == 0 ? new Touch[0] : new[] { GetTouch(0) };
		public static bool GetKey(KeyCode key) => s_KeysDown.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_KeysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => false;
		public static bool anyKeyDown => s_KeysDown.Count > 0 || s_Down;
		public static string inputString => "";
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}
}
