// The host's side of this project's plain stand-in for the Unity engine: what the engine's player loop,
// the operating system's input and the screen do in the game. The example host and the mod's tests use it.
//
//   StandIn.Frame()                    one frame: input comes in, Start/Update, coroutines, end-of-frame
//                                      destruction, then one OnGUI pass (Event.current set), destruction again
//   StandIn.Frames(n), RunFor(seconds) many frames; FrameSeconds is the time one frame takes (1/60 s)
//   StandIn.PressKey/ReleaseKey/TapKey(KeyCode)  keys for the next frame (a tap is down one frame, up the next)
//   StandIn.MoveMouse(x, y)            the pointer, in pixels from the screen's bottom-left corner
//   StandIn.MoveMouseGui(x, y)         the pointer at a GUI point (from the top-left corner); a move while a
//                                      button is held is a MouseDrag event in that frame's OnGUI
//   StandIn.PressMouse/ReleaseMouse/ClickMouse(button)  mouse buttons, like keys
//   StandIn.ClickControl(label)        the next frame's first enabled Button, Toggle, Toolbar or SelectionGrid
//                                      entry with that text acts as clicked (a left press and release inside a
//                                      control's rect clicks it too; the press is a used MouseDown event)
//   StandIn.TypeInto(label, text)      the next frame's TextField after the Label with that text returns text
//   StandIn.Shown / ShownText          what the GUI showed in the last frame, one line per row ("=== title ==="
//                                      per window, "[Button]", "[x] toggle", "<text field>", labels as they are)
//   StandIn.WhereShown(text)          where the last frame showed that text (control, window title, GUI.Label),
//                                      a Rect in GUI points as MoveMouseGui takes them, or null
//   StandIn.SetScreen(width, height)   the screen size (1920×1080 at start)
//   StandIn.AddResource(path, asset)   what Resources.Load(path) finds; a GameObject leaves the scene
//   StandIn.Output                     where Debug and the stand-in write (the console), with
//                                      a line for each click or typing of the last frame that no control took
//   StandIn.SetLayerName(layer, name)  a layer name for LayerMask
//   StandIn.OpenedUrls                 what Application.OpenURL was asked to open
//   StandIn.Reset()                    destroys every object and clears input, the GUI's state and resources
// Camera.main is the first enabled Camera on an object tagged "MainCamera".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class StandIn
    {
        private static List<(KeyCode key, bool down)> _next = new List<(KeyCode, bool)>(), _after = new List<(KeyCode, bool)>();
        private static Vector3 _lastMouse;
        private static Event _event;

        public static Action<string> Output { get; } = Console.WriteLine;
        public static float FrameSeconds { get; } = 1f / 60;
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static IReadOnlyList<string> Shown => Imgui.shown;
        public static string ShownText => string.Join("\n", Imgui.shown);

        /// <summary>Where the last frame showed a text (a control's label or content, a window title, a
        /// GUI.Label), in GUI points from the screen's top-left corner as MoveMouseGui takes them; null if nowhere.</summary>
        public static Rect? WhereShown(string text)
        {
            foreach (var (t, r) in Imgui.places)
                if (t == text || t.Trim() == text.Trim()) return r;
            return null;
        }

        public static void Frame()
        {
            Time.deltaTime = FrameSeconds;
            Time.realtimeSinceStartup += FrameSeconds;
            Time.frameCount++;
            Input.down.Clear();
            Input.up.Clear();
            foreach (var (key, down) in _next)
                if (down && Input.held.Add(key)) Input.down.Add(key);
                else if (!down && Input.held.Remove(key)) Input.up.Add(key);
            _next = _after;
            _after = new List<(KeyCode, bool)>();
            Engine.Frame(BeginGui);
            Imgui.EndPass(_event);
            foreach (var c in Imgui.clicks) Output($"[StandIn] no enabled control took the click on \"{c}\"");
            foreach (var (label, _) in Imgui.typing) Output($"[StandIn] no enabled text field after \"{label}\" took the typing");
            Imgui.clicks.Clear();
            Imgui.typing.Clear();
        }

        // One OnGUI pass a frame: a mouse press or release, else a drag (a button held while the pointer
        // moved), else a key press, else a repaint.
        private static void BeginGui()
        {
            Imgui.BeginPass();
            var gui = new Vector2(Input.mouse.x, Screen.height - Input.mouse.y);
            var e = new Event { type = EventType.Repaint, mousePosition = gui, screenPosition = gui };
            var changed = Enumerable.Range(0, 7).Where(b => Input.down.Contains(KeyCode.Mouse0 + b) || Input.up.Contains(KeyCode.Mouse0 + b)).DefaultIfEmpty(-1).First();
            var held = Enumerable.Range(0, 7).Where(b => Input.held.Contains(KeyCode.Mouse0 + b)).DefaultIfEmpty(-1).First();
            if (changed >= 0) { e.type = Input.down.Contains(KeyCode.Mouse0 + changed) ? EventType.MouseDown : EventType.MouseUp; e.button = changed; }
            else if (held >= 0 && Input.mouse != _lastMouse) { e.type = EventType.MouseDrag; e.button = held; }
            else if (Input.down.FirstOrDefault(k => k < KeyCode.Mouse0) != KeyCode.None) e.type = EventType.KeyDown;
            e.rawType = e.type;
            _lastMouse = Input.mouse;
            Event.current = _event = e;
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>Runs frames until the clock has moved on by at least this long.</summary>
        public static void RunFor(float seconds)
        {
            var end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end) Frame();
        }

        public static void PressKey(KeyCode key) => _next.Add((key, true));
        public static void ReleaseKey(KeyCode key) => _next.Add((key, false));
        public static void TapKey(KeyCode key) { _next.Add((key, true)); _after.Add((key, false)); }
        public static void PressMouse(int button) => PressKey(KeyCode.Mouse0 + button);
        public static void ReleaseMouse(int button) => ReleaseKey(KeyCode.Mouse0 + button);
        public static void ClickMouse(int button) => TapKey(KeyCode.Mouse0 + button);
        public static void MoveMouse(float x, float y) => Input.mouse = new Vector3(x, y, 0);
        /// <summary>The pointer at a GUI point: from the screen's top-left corner, before any GUI.matrix.</summary>
        public static void MoveMouseGui(float x, float y) => MoveMouse(x, Screen.height - y);

        public static void ClickControl(string label) => Imgui.clicks.Add(label);
        public static void TypeInto(string label, string text) => Imgui.typing.Add((label, text));

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        public static void AddResource(string path, Object asset)
        {
            if (asset is GameObject go)
                foreach (var g in Engine.Tree(go, true)) g.asset = true;
            Resources.assets[path] = asset;
        }

        public static void SetLayerName(int layer, string name) => LayerMask.names[layer] = name ?? "";

        public static void Reset()
        {
            foreach (var g in Engine.objects.Where(g => g.transform.parent is null).ToList()) Object.DestroyImmediate(g);
            Engine.objects.Clear();
            _next.Clear();
            _after.Clear();
            Input.held.Clear();
            Input.down.Clear();
            Input.up.Clear();
            Input.mouse = _lastMouse = Vector3.zero;
            Imgui.Clear();
            Resources.assets.Clear();
            GUIUtility.keyboardControl = 0;
            OpenedUrls.Clear();
        }
    }
}
