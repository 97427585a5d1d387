// Stand-in for Unity's UnityEngine engine: Input fed by the host (mouse position, keys).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha1 = 49, Alpha2, Alpha3, L = 108, W = 119,
		Keypad1 = 257, Keypad2, Keypad3, UpArrow = 273, DownArrow, RightArrow, LeftArrow
	}

	public static class Input
	{
		private static readonly HashSet<KeyCode> s_Pulsed = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		private static Vector3 s_LastMouse;
		private static Vector3 s_MouseDelta;

		/// <summary>
		/// Settable here, while Unity's mousePosition is read-only.
		/// </summary>
		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;

		public static bool GetKey(KeyCode _key) { return s_Held.Contains(_key); }
		public static bool GetKeyDown(KeyCode _key) { return s_Down.Contains(_key); }
		public static bool GetKeyUp(KeyCode _key) { return s_Up.Contains(_key); }

		public static float GetAxis(string _axis)
		{
			// Any other axis name gives 0 here; Unity reads configured axes such as Horizontal
			// from keys and throws for an undefined name.
			return _axis == "Mouse X" ? s_MouseDelta.x * 0.1f : _axis == "Mouse Y" ? s_MouseDelta.y * 0.1f : 0f;
		}

		internal static void Press(KeyCode _key) { s_Pulsed.Add(_key); }

		internal static void BeginFrame()
		{
			var held = new HashSet<KeyCode>(s_Pulsed);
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
			s_Pulsed.Clear();
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			mousePosition = s_LastMouse = s_MouseDelta = Vector3.zero;
			multiTouchEnabled = simulateMouseWithTouches = true;
		}
	}
}
