// Part of the Unity 4 engine stand-in (own code, not Unity's): the immediate-mode GUI. Nothing is drawn: each
// call of the repaint pass is recorded for the example's `screen`; in an input event's pass a Button returns true
// for a click on its text, and a value control returns the value set on its number.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine {
	public enum EventType { MouseDown, MouseUp, KeyDown, KeyUp, Repaint, Layout, Used }

	public enum KeyCode {
		None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Event {
		public static Event current;
		public EventType type;
		public KeyCode keyCode;
		internal string click, value;
		internal int control = -1;
		public Event(EventType type) { this.type = type; }
	}

	public class GUIContent {
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public class RectOffset {
		public int left, right, top, bottom;
	}

	public class GUIStyleState {
		public Texture2D background;
		public Color textColor;
	}

	public class GUIStyle {
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), onHover = new GUIStyleState();
		public RectOffset padding = new RectOffset();
		public TextAnchor alignment;
		public int fontSize;
	}

	public class GUISkin {
		public GUIStyle label = new GUIStyle(), button = new GUIStyle(), box = new GUIStyle(), textField = new GUIStyle();
	}

	public static class GUI {
		public static Color color = Color.white;
		public static GUISkin skin = new GUISkin();
		internal static List<string> lines = new List<string>();
		static List<string> drawing;
		static Event pass;
		static int controls;
		static string focus, nextName;

		internal static void BeginPass(Event e) {
			pass = e;
			controls = 0;
			color = Color.white;
			if (e.type == EventType.Repaint) drawing = new List<string>();
		}

		internal static void EndPass() {
			if (pass.click != null) Console.Error.WriteLine("click: no button \"" + pass.click + "\" was drawn");
			if (pass.type == EventType.Repaint) lines = drawing;
		}

		static string Text(string text) { return (text ?? "").Replace("\n", "\\n"); }
		static void Record(string kind, Rect r, string text) {
			if (pass.type != EventType.Repaint) return;
			Vector2 o = GUILayout.Offset();
			drawing.Add(kind + " " + new Rect(r.x + o.x, r.y + o.y, r.width, r.height) + (text == null ? "" : " " + Text(text)));
		}

		// Value controls are numbered in draw order; a `set` on a number gives that control its value.
		static string Value(string kind, Rect r, string current, string label) {
			int n = controls++;
			string value = current;
			if (pass.control == n) {
				value = pass.value;
				pass.control = -1;
			}
			Record(kind + "#" + n, r, value + (label == null ? "" : " " + label));
			return value;
		}

		static float Number(string text, float current) {
			float v;
			return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : current;
		}
		static string Number(float v) { return v.ToString(CultureInfo.InvariantCulture); }

		public static void Label(Rect position, string text) { Record("Label", position, text); }
		public static void Box(Rect position, string text) { Record("Box", position, text); }
		public static void DrawTexture(Rect position, Texture image) {
			Record("Texture", position, (image == null ? "none" : image.name) + (color == Color.white ? "" : " " + color));
		}

		/// <summary>
		/// Only the content's text is used here. Unity's button also shows the content's image.
		/// </summary>
		public static bool Button(Rect position, GUIContent content) { return Button(position, content.text); }
		public static bool Button(Rect position, string text) {
			Record("Button", position, text);
			if (pass.click != null && pass.click == text) {
				pass.click = null;
				return true;
			}
			return false;
		}

		public static string TextField(Rect position, string text) { return Value("TextField", position, text, null); }
		public static bool Toggle(Rect position, bool value, string text) {
			string v = Value("Toggle", position, value.ToString(), text);
			return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
		}
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return Slider(position, value, leftValue, rightValue); }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return Slider(position, value, topValue, bottomValue); }
		static float Slider(Rect position, float value, float a, float b) {
			float v = Number(Value("Slider", position, Number(value), null), value);
			return Mathf.Clamp(v, Mathf.Min(a, b), Mathf.Max(a, b));
		}

		/// <summary>
		/// The name and the focus are only stored and are never read in this stub. In Unity, the
		/// name goes to the next control and FocusControl moves keyboard focus to that control.
		/// </summary>
		public static void SetNextControlName(string name) { nextName = name; }
		public static void FocusControl(string name) { focus = name; }
	}

	public static class GUILayout {
		static Stack<Rect> areas = new Stack<Rect>();
		static float cursor;

		internal static void Reset() { areas.Clear(); cursor = 0; }
		internal static Vector2 Offset() { return areas.Count == 0 ? new Vector2(0, 0) : new Vector2(areas.Peek().x, areas.Peek().y); }

		public static void BeginArea(Rect screenRect) { BeginArea(screenRect, null); }
		/// <summary>
		/// The text is ignored here, where Unity shows it in the area.
		/// </summary>
		public static void BeginArea(Rect screenRect, string text) {
			Vector2 o = Offset();
			areas.Push(new Rect(screenRect.x + o.x, screenRect.y + o.y, screenRect.width, screenRect.height));
			cursor = 0;
		}
		public static void EndArea() { if (areas.Count > 0) areas.Pop(); }
		/// <summary>
		/// Both are empty here, where Unity opens and closes a vertical layout group.
		/// </summary>
		public static void BeginVertical() {}
		public static void EndVertical() {}
		public static void Space(float pixels) { cursor += pixels; }
		/// <summary>
		/// Every button is 20 pixels high and moves the cursor 24 pixels, where Unity sizes a
		/// layout button from its style and text.
		/// </summary>
		public static bool Button(string text) {
			float width = areas.Count == 0 ? Screen.width : areas.Peek().width;
			bool clicked = GUI.Button(new Rect(0, cursor, width, 20), text);
			cursor += 24;
			return clicked;
		}
	}

	// Turning the GUI matrix only matters for drawing, which the stand-in does not do.
	public static class GUIUtility {
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) {}
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) {}
	}
}
