// Stand-in for Unity's UnityEngine engine: Input fed by the host (mouse position, keys).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow
	}

	public static class Input
	{
		private static readonly HashSet<KeyCode> s_Wanted = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Pulsed = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		private static Vector3 s_LastMouse;
		private static Vector3 s_MouseDelta;

		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;

		public static bool GetKey(KeyCode _key) { return s_Held.Contains(_key); }
		public static bool GetKeyDown(KeyCode _key) { return s_Down.Contains(_key); }
		public static bool GetKeyUp(KeyCode _key) { return s_Up.Contains(_key); }

		public static float GetAxis(string _axis)
		{
			return _axis == "Mouse X" ? s_MouseDelta.x * 0.1f : _axis == "Mouse Y" ? s_MouseDelta.y * 0.1f : 0f;
		}

		internal static void Press(KeyCode _key) { s_Pulsed.Add(_key); }

		internal static void Set(KeyCode _key, bool _down)
		{
			if (_down) { s_Wanted.Add(_key); } else { s_Wanted.Remove(_key); }
		}

		internal static void BeginFrame()
		{
			var held = new HashSet<KeyCode>(s_Wanted);
			held.UnionWith(s_Pulsed);
			s_Pulsed.Clear();
			s_Down.Clear();
			s_Up.Clear();
			foreach (KeyCode k in held) { if (!s_Held.Contains(k)) { s_Down.Add(k); } }
			foreach (KeyCode k in s_Held) { if (!held.Contains(k)) { s_Up.Add(k); } }
			s_Held = held;
			s_MouseDelta = mousePosition - s_LastMouse;
			s_LastMouse = mousePosition;
		}

		internal static void Reset()
		{
			s_Wanted.Clear();
			s_Pulsed.Clear();
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			mousePosition = s_LastMouse = s_MouseDelta = Vector3.zero;
			multiTouchEnabled = simulateMouseWithTouches = true;
		}
	}
}
