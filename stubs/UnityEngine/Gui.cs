// A plain stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, styles, Event), written for
// this project with only the members its callers use. Nothing is drawn. GUILayout stacks controls in rows
// and columns of rough sizes; a control is clicked by the host's label clicks and typing
// (StandIn.ClickControl, StandIn.TypeInto) or by a mouse press and release inside its rect, and what the
// windows show is recorded as text lines (StandIn.Shown) and places (StandIn.WhereShown).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, Repaint = 7, Used = 12 }
    public enum FontStyle { Normal = 0, Bold = 1 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, MiddleLeft = 3, MiddleCenter = 4 }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public sealed class Event
    {
        /// <summary>The event OnGUI is handling; null outside OnGUI.</summary>
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public EventType rawType { get; internal set; }
        public int button { get; internal set; }
        public Vector2 mousePosition { get; set; }
        internal Vector2 screenPosition; // from the screen's top-left corner, before GUI.matrix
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
        public GUIStyle box { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle window { get; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
    }

    public sealed class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text { get; set; }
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
            set { _matrix = value; Imgui.MoveMouse(); }
        }

        /// <summary>Runs the window's function at once, with GUILayout placing controls inside it.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            Imgui.BeginWindow(clientRect, text);
            try { func(id); }
            finally { Imgui.EndWindow(); }
            return clientRect;
        }

        public static void DragWindow(Rect position) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        /// <summary>Recorded in StandIn.WhereShown and StandIn.Shown; outside windows, the same text drawn
        /// twice in a row (a shadow under it) is one line.</summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Imgui.Where(text, position);
            if (Imgui.inWindow || Imgui.shown.Count == 0 || Imgui.shown[Imgui.shown.Count - 1] != text) Imgui.Show(text);
        }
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
            Imgui.Where(text, Imgui.Place(text, style, options));
            Imgui.label = text;
            Imgui.Show(text);
        }

        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, null, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var r = Imgui.Place(text, style, options);
            Imgui.Where(text, r);
            Imgui.Show(GUI.enabled ? "[" + text + "]" : "[" + text + "](disabled)");
            return Imgui.Pressed(r) | Imgui.Clicked(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Toggle(value, new GUIContent(text), null, options);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Toggle(value, new GUIContent(text), style, options);
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            var text = content?.text ?? "";
            var r = Imgui.Place(text, style, options);
            if (Imgui.Pressed(r) | (text.Length > 0 && Imgui.Clicked(text))) value = !value;
            if (text.Length == 0) return value;
            Imgui.Where(text, r);
            Imgui.Show((value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) => SelectionGrid(selected, texts, texts.Length, options);
        /// <summary>The cells share the control's rect, xCount to a row.</summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            var r = Imgui.Place(string.Concat(texts), null, options);
            int cols = Math.Max(1, xCount), rows = (texts.Length + cols - 1) / cols;
            for (int i = 0; i < texts.Length; i++)
            {
                var cell = new Rect(r.x + r.width / cols * (i % cols), r.y + r.height / Math.Max(1, rows) * (i / cols), r.width / cols, r.height / Math.Max(1, rows));
                Imgui.Where(texts[i], cell);
                if (Imgui.Pressed(cell) | Imgui.Clicked(texts[i])) selected = i;
            }
            Imgui.Show(string.Join(" ", texts.Select((t, i) => i == selected ? "[*" + t + "]" : "[" + t + "]")));
            return selected;
        }

        /// <summary>Returns the text the host typed into the field after the label it named, cut to maxLength.
        /// A mouse press on the field gives it keyboard focus, as typing does.</summary>
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            var r = Imgui.Place(text, null, options);
            var id = ++Imgui.controlId;
            if (Imgui.Pressed(r)) GUIUtility.keyboardControl = id;
            if (Imgui.Typed(out var typed))
            {
                text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
                GUIUtility.keyboardControl = id;
            }
            Imgui.Where(text, r);
            Imgui.Show("<" + text + ">");
            return text;
        }

        public static void Space(float pixels) => Imgui.Space(pixels);
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) => Imgui.Begin(true);
        public static void EndHorizontal() => Imgui.End();
        public static void BeginVertical(params GUILayoutOption[] options) => Imgui.Begin(false);
        public static void EndVertical() => Imgui.End();
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => Imgui.BeginScroll(scrollPosition, options);
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style) => Imgui.BeginScroll(scrollPosition, null);
        public static void EndScrollView() => Imgui.End();
    }

    /// <summary>
    /// The IMGUI pass: a simple stacking layout, the host's pending clicks and typing, the mouse's press
    /// and release on controls, the recorded text and where it was shown.
    /// </summary>
    internal static class Imgui
    {
        private sealed class Group
        {
            public bool horizontal;
            public float x0, y0, x, y, w, h;
            public StringBuilder line;
            // A scroll view: its content has its own coordinates, shown through a clip of the view's size.
            public bool scroll;
            public Vector2 outerOrigin;
            public float minHeight, maxHeight = float.PositiveInfinity;
            public Rect clip;
        }

        private static readonly Stack<Group> Groups = new Stack<Group>();
        private static readonly List<float> ScrollHeights = new List<float>(); // each scroll view's shown height, last pass
        private static int _scrolls;
        internal static readonly List<string> clicks = new List<string>();
        internal static readonly List<(string label, string text)> typing = new List<(string, string)>();
        internal static List<string> shown = new List<string>();
        internal static List<(string text, Rect rect)> places = new List<(string, Rect)>();
        internal static Rect lastRect;
        internal static string label;
        internal static int controlId, hot;
        internal static bool inWindow;
        /// <summary>Where the current coordinates start, in GUI coordinates under GUI.matrix.</summary>
        private static Vector2 _origin;

        internal static void BeginPass()
        {
            Groups.Clear();
            Groups.Push(new Group());
            shown = new List<string>();
            places = new List<(string, Rect)>();
            controlId = 0;
            _scrolls = 0;
            label = null;
            inWindow = false;
            _origin = Vector2.zero;
            GUI.enabled = true;
            GUI.color = Color.white;
            GUI.matrix = Matrix4x4.identity;
        }

        internal static void Clear()
        {
            clicks.Clear();
            typing.Clear();
            ScrollHeights.Clear();
            hot = 0;
        }

        /// <summary>A release ends any press, on a control or not.</summary>
        internal static void EndPass(Event e)
        {
            if (e.rawType == EventType.MouseUp) hot = 0;
        }

        internal static void MoveMouse()
        {
            if (Event.current is Event e) e.mousePosition = (Vector2)GUI.matrix.inverse.MultiplyPoint(e.screenPosition) - _origin;
        }

        internal static void BeginWindow(Rect rect, string title)
        {
            Flush();
            shown.Add("=== " + title + " ===");
            Where(title, rect);
            Groups.Push(new Group { y0 = 20, y = 20 });
            inWindow = true;
            label = null;
            _origin = rect.position;
            MoveMouse();
        }

        internal static void EndWindow()
        {
            while (Groups.Count > 1) End();
            Flush();
            inWindow = false;
            _origin = Vector2.zero;
            MoveMouse();
        }

        internal static void Begin(bool horizontal)
        {
            var p = Groups.Peek();
            Groups.Push(new Group { horizontal = horizontal, x0 = p.x, y0 = p.y, x = p.x, y = p.y });
        }

        internal static Vector2 BeginScroll(Vector2 position, GUILayoutOption[] options)
        {
            var p = Groups.Peek();
            var g = new Group { scroll = true, outerOrigin = _origin, x0 = p.x, y0 = p.y };
            foreach (var o in options ?? new GUILayoutOption[0])
                if (o.kind == "minh") g.minHeight = o.value;
                else if (o.kind == "maxh") g.maxHeight = o.value;
            var height = _scrolls < ScrollHeights.Count ? ScrollHeights[_scrolls] : float.PositiveInfinity;
            g.clip = new Rect(position.x, position.y, float.PositiveInfinity, height);
            Groups.Push(g);
            _origin += new Vector2(p.x, p.y) - position;
            MoveMouse();
            return position;
        }

        internal static void End()
        {
            if (Groups.Count <= 1) return;
            var g = Groups.Pop();
            if (g.line != null) Groups.Peek().line = Append(Groups.Peek().line, g.line.ToString());
            if (!Groups.Peek().horizontal) Flush();
            float w = Math.Max(g.w, g.x - g.x0), h = Math.Max(g.h, g.y - g.y0);
            if (g.scroll)
            {
                h = Math.Min(g.maxHeight, Math.Max(g.minHeight, g.y));
                while (ScrollHeights.Count <= _scrolls) ScrollHeights.Add(float.PositiveInfinity);
                ScrollHeights[_scrolls++] = h;
                _origin = g.outerOrigin;
                MoveMouse();
            }
            Advance(w, h);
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

        /// <summary>Gives the next control its rect: the option sizes, else a size from its text.</summary>
        internal static Rect Place(string text, GUIStyle style, GUILayoutOption[] options)
        {
            float w = (text?.Length ?? 0) * 7 + 12, h = style?.fixedHeight > 0 ? style.fixedHeight : 20 * (1 + (text?.Count(c => c == '\n') ?? 0));
            foreach (var o in options ?? new GUILayoutOption[0])
                if (o.kind == "w") w = o.value;
                else if (o.kind == "h" || o.kind == "minh") h = o.value;
            Advance(w, h);
            return lastRect;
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

        /// <summary>Records where a text was shown, in GUI points from the screen's top-left corner.</summary>
        internal static void Where(string text, Rect local)
        {
            if (string.IsNullOrEmpty(text)) return;
            Vector2 a = GUI.matrix.MultiplyPoint(local.position + _origin), b = GUI.matrix.MultiplyPoint(new Vector2(local.xMax, local.yMax) + _origin);
            places.Add((text, new Rect(a.x, a.y, b.x - a.x, b.y - a.y)));
        }

        /// <summary>
        /// A left press inside the rect (and inside the scroll view's clip) takes the control and uses the
        /// event; the release inside the same control's rect clicks it.
        /// </summary>
        internal static bool Pressed(Rect r)
        {
            var id = ++controlId;
            var e = Event.current;
            if (e == null || !GUI.enabled || e.button != 0) return false;
            var p = e.mousePosition;
            var g = Groups.FirstOrDefault(x => x.scroll);
            var inside = r.Contains(p) && (g == null || (p.y >= g.clip.y && p.y < g.clip.y + g.clip.height));
            if (e.type == EventType.MouseDown && inside) { hot = id; e.Use(); }
            else if (e.type == EventType.MouseUp && hot == id) { hot = 0; e.Use(); return inside; }
            return false;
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
