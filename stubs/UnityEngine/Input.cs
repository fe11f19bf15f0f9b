// Stands in for UnityEngine.Input (keys, mouse, axes, touches), fed by the player loop from typed commands.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode {
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<KeyCode> release = new List<KeyCode>();
		static readonly List<Action> pending = new List<Action>();
		internal static readonly List<Event> events = new List<Event>();
		static Vector3 pos, lastPos, delta;
		static bool jumped;
		static string typed = "";

		public static Vector3 mousePosition { get { return pos; } }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetKey(string name) { return held.Contains(KeyByName(name)); }
		public static bool GetKeyDown(string name) { return down.Contains(KeyByName(name)); }
		public static bool GetKeyUp(string name) { return up.Contains(KeyByName(name)); }
		public static bool GetMouseButton(int b) { return held.Contains(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonDown(int b) { return down.Contains(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonUp(int b) { return up.Contains(KeyCode.Mouse0 + b); }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }
		public static string inputString { get { return typed; } }
		/// <summary>
		/// Fire1 to Fire3 follow only mouse buttons 0 to 2 here; Unity's default input settings
		/// also bind keys to them, such as left Ctrl to Fire1.
		/// </summary>
		public static bool GetButton(string name) { return GetMouseButton(Button(name)); }
		static int Button(string name) {
			switch (name) {
			case "Fire1": return 0;
			case "Fire2": return 1;
			case "Fire3": return 2;
			}
			throw new ArgumentException("Input Button " + name + " is not setup.\n To change the input settings use: Edit -> Project Settings -> Input");
		}
		public static float GetAxis(string name) {
			switch (name) {
			case "Mouse X": return delta.x * 0.1f;
			case "Mouse Y": return delta.y * 0.1f;
			// Always 0 here; Unity reports the scroll wheel's movement.
			case "Mouse ScrollWheel": return 0;
			}
			throw new ArgumentException("Input Axis " + name + " is not setup.\n To change the input settings use: Edit -> Project Settings -> Input");
		}
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
		public static bool multiTouchEnabled { get; set; } = true;

		internal static KeyCode KeyByName(string name) {
			KeyCode k;
			name = name.Trim();
			if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
			var n = name.Replace(" ", "").Replace("ctrl", "control");
			if (Enum.TryParse(n, true, out k) && !char.IsDigit(n[0])) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
		/// <summary>
		/// Letters always come out lower case, since shift is not consulted; Unity's inputString
		/// carries the character actually typed.
		/// </summary>
		static char Character(KeyCode k) {
			if (k >= KeyCode.A && k <= KeyCode.Z) return (char)k;
			if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return (char)('0' + (k - KeyCode.Alpha0));
			switch (k) {
			case KeyCode.Space: return ' ';
			case KeyCode.Tab: return '\t';
			case KeyCode.Return: return '\n';
			case KeyCode.Backspace: return '\b';
			}
			return '\0';
		}
		static Vector2 GuiPos { get { return new Vector2(pos.x, Screen.height - pos.y); } }

		/// <summary>
		/// A queued key goes down at the next BeginFrame and up at the one after, so it is held for
		/// one frame only; Unity holds a key while it is physically down.
		/// </summary>
		internal static void QueueKey(KeyCode k) {
			pending.Add(() => {
				down.Add(k); held.Add(k); release.Add(k);
				char c = Character(k);
				if (c != '\0') typed += c;
				events.Add(new Event { type = EventType.KeyDown, keyCode = k, character = c, mousePosition = GuiPos });
			});
		}
		internal static void QueueMouse(string action, float x, float y, int button) {
			pending.Add(() => {
				jumped |= action != "move";
				pos = new Vector3(x, y, 0);
				var k = KeyCode.Mouse0 + button;
				if (action == "down") { down.Add(k); held.Add(k); events.Add(new Event { type = EventType.MouseDown, button = button, mousePosition = GuiPos }); }
				else if (action == "up") { up.Add(k); held.Remove(k); events.Add(new Event { type = EventType.MouseUp, button = button, mousePosition = GuiPos }); }
				else for (int b = 0; b < 3; b++)
					if (held.Contains(KeyCode.Mouse0 + b)) { events.Add(new Event { type = EventType.MouseDrag, button = b, mousePosition = GuiPos }); break; }
			});
		}
		internal static void BeginFrame() {
			down.Clear(); up.Clear(); events.Clear(); typed = "";
			foreach (var k in release) { held.Remove(k); up.Add(k); events.Add(new Event { type = EventType.KeyUp, keyCode = k, mousePosition = GuiPos }); }
			release.Clear();
			var todo = pending.ToArray();
			pending.Clear();
			foreach (var a in todo) a();
			delta = jumped ? Vector3.zero : pos - lastPos;
			lastPos = pos;
			jumped = false;
		}
		internal static void Reset() {
			held.Clear(); down.Clear(); up.Clear(); release.Clear(); pending.Clear(); events.Clear();
			pos = lastPos = delta = Vector3.zero; typed = ""; jumped = false;
		}
	}
}
