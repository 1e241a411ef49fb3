// Stand-in for Unity's Input (keys, mouse buttons, pointer and axes, fed by the host or the tests through the stand-in-only methods below), written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_pendingDown = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_pendingUp = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_releaseAfter = new HashSet<KeyCode>();

		private static Vector3 s_mousePosition;
		private static Vector3 s_lastMousePosition;
		private static Vector2 s_mouseDelta;
		private static Vector2 s_pendingScroll;
		private static Vector2 s_scroll;

		// Mouse buttons ride on the keys Mouse0..Mouse6, as in Unity.
		private static KeyCode Button(int _button) => KeyCode.Mouse0 + _button;

		public static bool GetKey(KeyCode _key) => s_held.Contains(_key);

		public static bool GetKeyDown(KeyCode _key) => s_down.Contains(_key);

		public static bool GetKeyUp(KeyCode _key) => s_up.Contains(_key);

		public static bool GetMouseButton(int _button) => GetKey(Button(_button));

		public static bool GetMouseButtonDown(int _button) => GetKeyDown(Button(_button));

		public static bool GetMouseButtonUp(int _button) => GetKeyUp(Button(_button));

		public static Vector3 mousePosition => s_mousePosition;

		public static Vector2 mouseScrollDelta => s_scroll;

		// "Mouse X" and "Mouse Y" follow the pointer's move in the frame, "Mouse ScrollWheel" the wheel; others rest at 0.
		public static float GetAxis(string _axisName)
		{
			switch (_axisName)
			{
				case "Mouse X": return s_mouseDelta.x * 0.1f;
				case "Mouse Y": return s_mouseDelta.y * 0.1f;
				case "Mouse ScrollWheel": return s_scroll.y * 0.1f;
				default: return 0f;
			}
		}

		// ---- stand-in only: what the player does, seen from the next frame on ----

		// The key goes down at the next frame and stays held until ReleaseKey.
		public static void PressKey(KeyCode _key) => s_pendingDown.Add(_key);

		// The key comes up at the next frame.
		public static void ReleaseKey(KeyCode _key) => s_pendingUp.Add(_key);

		// Down at the next frame, up at the one after.
		public static void TapKey(KeyCode _key)
		{
			s_pendingDown.Add(_key);
			s_releaseAfter.Add(_key);
		}

		public static void PressMouseButton(int _button) => PressKey(Button(_button));

		public static void ReleaseMouseButton(int _button) => ReleaseKey(Button(_button));

		public static void ClickMouseButton(int _button) => TapKey(Button(_button));

		// Moves the pointer at once (screen pixels, origin bottom-left).
		public static void MoveMouse(Vector3 _position) => s_mousePosition = _position;

		// Turns the wheel during the next frame.
		public static void Scroll(Vector2 _delta) => s_pendingScroll += _delta;

		internal static void BeginFrame()
		{
			s_down.Clear();
			s_up.Clear();
			foreach (KeyCode key in s_pendingUp)
			{
				if (s_held.Remove(key))
				{
					s_up.Add(key);
				}
			}
			s_pendingUp.Clear();
			foreach (KeyCode key in s_pendingDown)
			{
				if (s_held.Add(key))
				{
					s_down.Add(key);
				}
			}
			s_pendingDown.Clear();
			s_pendingUp.UnionWith(s_releaseAfter);
			s_releaseAfter.Clear();
			s_scroll = s_pendingScroll;
			s_pendingScroll = Vector2.zero;
			s_mouseDelta = new Vector2(s_mousePosition.x - s_lastMousePosition.x, s_mousePosition.y - s_lastMousePosition.y);
			s_lastMousePosition = s_mousePosition;
		}

		internal static void Reset()
		{
			s_held.Clear();
			s_down.Clear();
			s_up.Clear();
			s_pendingDown.Clear();
			s_pendingUp.Clear();
			s_releaseAfter.Clear();
			s_mousePosition = Vector3.zero;
			s_lastMousePosition = Vector3.zero;
			s_mouseDelta = Vector2.zero;
			s_scroll = Vector2.zero;
			s_pendingScroll = Vector2.zero;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		B = 98,
		G = 103,
		M = 109,
		O = 111,
		Q = 113,
		R = 114,
		S = 115,
		U = 117,
		Keypad0 = 256,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		Keypad7 = 263,
		Keypad8 = 264,
		Keypad9 = 265,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		RightControl = 305,
		LeftControl = 306,
		RightCommand = 309,
		LeftCommand = 310,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
		Mouse3 = 326,
		Mouse4 = 327,
		Mouse5 = 328,
		Mouse6 = 329,
	}
}
