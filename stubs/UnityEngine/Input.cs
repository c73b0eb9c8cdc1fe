// Stands in for Unity's UnityEngine.Input: one pointer (mouse button 0 and touch 0) fed by Engine.SetPointer; no keyboard.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly Queue<KeyValuePair<Vector2, bool>> s_Pending = new Queue<KeyValuePair<Vector2, bool>>();
		static Vector2 s_Pos;
		static bool s_Pressed, s_Down, s_Up, s_Moved;

		internal static void Feed(Vector2 pos, bool pressed) => s_Pending.Enqueue(new KeyValuePair<Vector2, bool>(pos, pressed));
		// one change of the pointer per frame, so a down and an up fed together are seen on two frames
		internal static void BeginFrame()
		{
			s_Down = s_Up = s_Moved = false;
			if (s_Pending.Count == 0) return;
			KeyValuePair<Vector2, bool> e = s_Pending.Dequeue();
			s_Moved = s_Pressed && e.Key != s_Pos;
			s_Down = e.Value && !s_Pressed; s_Up = !e.Value && s_Pressed;
			s_Pos = e.Key; s_Pressed = e.Value;
		}
		internal static void Reset() { s_Pending.Clear(); s_Pressed = s_Down = s_Up = s_Moved = false; s_Pos = Vector2.zero; }

		public static Vector3 mousePosition => s_Pos;
		public static bool GetMouseButton(int button) => button == 0 && s_Pressed;
		public static bool GetMouseButtonDown(int button) => button == 0 && s_Down;
		public static bool GetMouseButtonUp(int button) => button == 0 && s_Up;
		public static int touchCount => s_Pressed || s_Up ? 1 : 0;
		public static Touch GetTouch(int index) => new Touch
		{
			position = s_Pos,
			phase = s_Down ? TouchPhase.Began : s_Up ? TouchPhase.Ended : s_Moved ? TouchPhase.Moved : TouchPhase.Stationary
		};
		public static bool GetKeyDown(KeyCode key) => false;
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, Escape = 27 }
}
