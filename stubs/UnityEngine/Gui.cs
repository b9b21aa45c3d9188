// A plain stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, styles, Event), written for
// this project with only the members its callers use. Nothing is drawn. Each control is matched against
// the clicks and typing the host queued by label (StandIn.ClickControl, StandIn.TypeInto), and what the
// windows show is recorded as text lines (StandIn.Shown).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public sealed class Event
    {
        /// <summary>The event OnGUI is handling; null outside OnGUI.</summary>
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public EventType rawType { get; internal set; }
        public int button { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public Vector2 mousePosition { get; set; }
        internal Vector2 screenPosition; // top-left origin, before GUI.matrix
        public void Use() => type = EventType.Used;
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            fixedHeight = other.fixedHeight;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }
        public GUIStyleState normal { get; set; } = new GUIStyleState { textColor = Color.white };
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        /// <summary>When above 0, the height GUILayout gives the control.</summary>
        public float fixedHeight { get; set; }
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
    }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public sealed class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle window { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle toggle { get; set; } = new GUIStyle();
    }

    public sealed class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text { get; set; }
        public GUIContent() : this("") { }
        public GUIContent(string text) { this.text = text; }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUIUtility
    {
        /// <summary>The id of the text field holding keyboard focus; 0 when none.</summary>
        public static int keyboardControl { get; set; }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() => Imgui.lastRect;
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();
        private static Matrix4x4 _matrix = Matrix4x4.identity;

        /// <summary>Setting it moves Event.current.mousePosition into the new coordinates, as the engine does.</summary>
        public static Matrix4x4 matrix
        {
            get => _matrix;
            set
            {
                _matrix = value;
                if (Event.current is Event e) e.mousePosition = (Vector2)value.inverse.MultiplyPoint(e.screenPosition) - Imgui.windowOffset;
            }
        }

        /// <summary>Runs the window's function at once, with GUILayout placing controls inside it.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            Imgui.BeginWindow(clientRect, text);
            try { func(id); }
            finally { Imgui.EndWindow(clientRect); }
            return clientRect;
        }

        public static void DragWindow(Rect position) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void Label(Rect position, string text, GUIStyle style) { if (Imgui.inWindow) Imgui.Show(text); }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) => new GUILayoutOption("w", w);
        public static GUILayoutOption Height(float h) => new GUILayoutOption("h", h);
        public static GUILayoutOption MinHeight(float h) => new GUILayoutOption("minh", h);
        public static GUILayoutOption MaxHeight(float h) => new GUILayoutOption("maxh", h);

        public static void Label(string text, params GUILayoutOption[] options) => Label(text, null, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Imgui.Place(text, style, options);
            Imgui.label = text;
            Imgui.Show(text);
        }

        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, null, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Imgui.Place(text, style, options);
            Imgui.Show(GUI.enabled ? "[" + text + "]" : "[" + text + "](disabled)");
            return Imgui.Clicked(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Toggle(value, new GUIContent(text), null, options);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Toggle(value, new GUIContent(text), style, options);
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            var text = content?.text ?? "";
            Imgui.Place(text, style, options);
            if (text.Length > 0 && Imgui.Clicked(text)) value = !value;
            if (text.Length > 0) Imgui.Show((value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) => SelectionGrid(selected, texts, texts.Length, options);
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            Imgui.Place(string.Concat(texts), null, options);
            for (int i = 0; i < texts.Length; i++)
                if (Imgui.Clicked(texts[i])) { selected = i; break; }
            Imgui.Show(string.Join(" ", texts.Select((t, i) => i == selected ? "[*" + t + "]" : "[" + t + "]")));
            return selected;
        }

        /// <summary>Returns the text the host typed into the field after the label it named, cut to maxLength.</summary>
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            Imgui.Place(text, null, options);
            var id = ++Imgui.controlId;
            if (Imgui.Typed(out var typed))
            {
                text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
                GUIUtility.keyboardControl = id;
            }
            Imgui.Show("<" + text + ">");
            return text;
        }

        public static void Space(float pixels) => Imgui.Space(pixels);
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) => Imgui.Begin(true);
        public static void EndHorizontal() => Imgui.End();
        public static void BeginVertical(params GUILayoutOption[] options) => Imgui.Begin(false);
        public static void EndVertical() => Imgui.End();
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { Imgui.Begin(false); return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style) { Imgui.Begin(false); return scrollPosition; }
        public static void EndScrollView() => Imgui.End();
    }

    /// <summary>The IMGUI pass: a simple stacking layout, the host's pending clicks and typing, the recorded text.</summary>
    internal static class Imgui
    {
        private sealed class Group
        {
            public bool horizontal;
            public float x0, y0, x, y, w, h;
            public StringBuilder line;
        }

        private static readonly Stack<Group> Groups = new Stack<Group>();
        internal static readonly List<string> clicks = new List<string>();
        internal static readonly List<(string label, string text)> typing = new List<(string, string)>();
        internal static List<string> shown = new List<string>();
        internal static Rect lastRect;
        internal static string label;
        internal static int controlId;
        internal static bool inWindow;
        internal static Vector2 windowOffset;

        internal static void BeginPass()
        {
            Groups.Clear();
            Groups.Push(new Group());
            shown = new List<string>();
            controlId = 0;
            label = null;
            inWindow = false;
            GUI.enabled = true;
            GUI.color = Color.white;
            GUI.matrix = Matrix4x4.identity;
        }

        internal static void BeginWindow(Rect rect, string title)
        {
            Flush();
            shown.Add("=== " + title + " ===");
            Groups.Push(new Group { y0 = 20, y = 20 });
            inWindow = true;
            label = null;
            var e = Event.current;
            windowOffset = rect.position;
            if (e != null) e.mousePosition -= rect.position;
        }

        internal static void EndWindow(Rect rect)
        {
            while (Groups.Count > 1) End();
            Flush();
            inWindow = false;
            windowOffset = Vector2.zero;
            var e = Event.current;
            if (e != null) e.mousePosition += rect.position;
        }

        internal static void Begin(bool horizontal)
        {
            var p = Groups.Peek();
            Groups.Push(new Group { horizontal = horizontal, x0 = p.x, y0 = p.y, x = p.x, y = p.y });
        }

        internal static void End()
        {
            if (Groups.Count <= 1) return;
            var g = Groups.Pop();
            if (g.line != null) Groups.Peek().line = Append(Groups.Peek().line, g.line.ToString());
            if (!Groups.Peek().horizontal) Flush();
            Advance(Math.Max(g.w, g.x - g.x0), Math.Max(g.h, g.y - g.y0));
        }

        private static StringBuilder Append(StringBuilder line, string text)
            => line == null ? new StringBuilder(text) : line.Append("  ").Append(text);

        // Outside a horizontal group each control ends its line.
        private static void Flush()
        {
            var g = Groups.Peek();
            if (g.line == null) return;
            shown.Add(g.line.ToString());
            g.line = null;
        }

        private static void Advance(float w, float h)
        {
            var g = Groups.Peek();
            lastRect = new Rect(g.x, g.y, w, h);
            if (g.horizontal) { g.x += w + 4; g.h = Math.Max(g.h, h); }
            else { g.y += h + 4; g.w = Math.Max(g.w, w); }
        }

        internal static void Place(string text, GUIStyle style, GUILayoutOption[] options)
        {
            float w = (text?.Length ?? 0) * 7 + 12, h = style?.fixedHeight > 0 ? style.fixedHeight : 20 * (1 + (text?.Count(c => c == '\n') ?? 0));
            foreach (var o in options ?? new GUILayoutOption[0])
                if (o.kind == "w") w = o.value;
                else if (o.kind == "h" || o.kind == "minh") h = o.value;
            Advance(w, h);
        }

        internal static void Space(float pixels)
        {
            var g = Groups.Peek();
            if (g.horizontal) g.x += pixels; else g.y += pixels;
        }

        internal static void Show(string text)
        {
            var g = Groups.Peek();
            g.line = Append(g.line, text);
            if (!g.horizontal) Flush();
        }

        /// <summary>True once for the first enabled control whose label a queued click names.</summary>
        internal static bool Clicked(string text)
        {
            if (!GUI.enabled || text == null) return false;
            var i = clicks.FindIndex(c => c == text || c.Trim() == text.Trim());
            if (i < 0) return false;
            clicks.RemoveAt(i);
            return true;
        }

        internal static bool Typed(out string text)
        {
            text = null;
            if (!GUI.enabled || label == null) return false;
            var i = typing.FindIndex(t => t.label.Trim() == label.Trim());
            if (i < 0) return false;
            text = typing[i].text;
            typing.RemoveAt(i);
            return true;
        }
    }
}
