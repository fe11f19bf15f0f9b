// Stands in for Unity's immediate-mode GUI and low-level drawing (Event, GUI, GUILayout, GUIStyle, GUISkin, GL,
// Graphics): events are real, drawing does nothing but keep the labels of the last repaint (`look` shows them);
// a GUILayout window runs its function.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12 }

	public sealed class Event
	{
		public static Event current { get; internal set; }
		public EventType type { get; internal set; }
		public Vector2 mousePosition { get; internal set; }
		public int button { get; internal set; }
		public KeyCode keyCode { get; internal set; }
		public char character { get; internal set; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public void Use() { type = EventType.Used; }
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
	}

	public sealed class GUISkin : Object { }

	public sealed class GUILayoutOption { }

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static GUISkin skin { get; set; }
		internal static readonly List<KeyValuePair<GameObject, string>> labels = new List<KeyValuePair<GameObject, string>>();
		public static void Label(Rect position, string text, GUIStyle style) {
			if (Event.current != null && Event.current.type == EventType.Repaint && Player.drawing != null) labels.Add(new KeyValuePair<GameObject, string>(Player.drawing.gameObject, text));
		}
	}

	public static class GUILayout
	{
		static Rect window = new Rect(0, 0, 1, 1);
		internal static Rect last;
		/// <summary>
		/// Every element reports the whole current window as its rect, so GetLastRect gives that;
		/// Unity gives the element's own laid-out rect.
		/// </summary>
		static void Element() { last = new Rect(0, 0, window.width, window.height); }
		public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) {
			var outer = window;
			window = clientRect;
			try { func(id); } finally { window = outer; }
			return clientRect;
		}
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void Space(float pixels) { Element(); }
		public static void Box(Texture image, params GUILayoutOption[] options) { Element(); }
		/// <summary>
		/// Never reports a click, unlike Unity, which returns true on the frame the button is
		/// clicked.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options) { Element(); return false; }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
	}

	public static class GUILayoutUtility
	{
		public static Rect GetLastRect() { return GUILayout.last; }
	}

	public static class GL
	{
		public const int LINES = 1;
		public static bool wireframe { get; set; }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture) { }
	}
}
