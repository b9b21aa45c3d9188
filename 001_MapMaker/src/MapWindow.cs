/*
 * Draws an IMGUI window that lists the map names from MapBuilder and describes the selected file,
 * with buttons to fight on it, preview it, edit it or create a new map. Show and Refresh reload
 * the list. Select loads the chosen MapFile and keeps either the file or its error message, and
 * Body reads these each frame. The plugin runner calls Draw from OnGUI under a scaled GUI matrix,
 * and Draw does nothing while MapEditor is open. All state is static and shared: _previewing
 * records whether a preview is built, and Plugin.Try and Plugin.Guard also write Status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace MapMaker
{
    /// <summary>The window: the maps, what one is made of, previewing it, editing it.</summary>
    public static class MapWindow
    {
        /// <summary>
        /// The same id goes to Ui.Resize and GUI.Window, so both refer to this one window.
        /// </summary>
        private const int WindowId = 1296909616;

        /// <summary>
        /// The rect is in unscaled GUI units, and a zero width means it has never been placed.
        /// </summary>
        internal static Rect Rect;

        public static bool Visible { get; private set; }

        public static void Show(bool show = true)
        {
            Visible = show;
            if (!show)
            {
                GUIUtility.keyboardControl = 0; // so the game's hotkeys work again
                if (_previewing) Plugin.Try(Preview); // and stop looking at one
                return;
            }
            Refresh();
            // The window is centred only the first time. At a width of 1920 and UiScale 2 the
            // screen is 960 units wide, so x = (960 - 620) / 2 = 170, which lands at 340 pixels,
            // the centre for a window 1240 pixels wide.
            if (Rect.width == 0)
            {
                const float w = 620, h = 470;
                Rect = new Rect((Screen.width / Plugin.UiScale - w) / 2f, (Screen.height / Plugin.UiScale - h) / 2f, w, h);
            }
        }

        public static void Toggle() => Show(!Visible);

        public static void Refresh()
        {
            _maps = MapBuilder.Maps();
            // The selection is kept if its file still exists. Otherwise the first map is chosen,
            // or null when the list is empty. Select always reloads the file, so changes made on
            // disk show up.
            Select(_maps.Contains(_selected) ? _selected : _maps.FirstOrDefault());
        }

        private static void Select(string map)
        {
            _selected = map;
            _info = null;
            _infoError = null;
            if (map == null) return;
            // A load error is kept as text for Body to show in place of the description.
            try { _info = MapFile.Load(MapBuilder.PathOf(map)); }
            catch (Exception e) { _infoError = e.Message; }
        }

        internal static bool MouseOver
        {
            get
            {
                if (!Visible || MapEditor.Open) return false;
                var m = Input.mousePosition;
                // Input.mousePosition counts y from the bottom and GUI counts it from the top, so
                // y is flipped before dividing by UiScale. At height 1080 and scale 2, a mouse at
                // (400, 80) becomes (200, 500).
                return Rect.Contains(new Vector2(m.x, Screen.height - m.y) / Plugin.UiScale);
            }
        }

        internal static void Draw()
        {
            if (!Visible || MapEditor.Open) return;
            // Ui.Resize gets the rect by ref before GUI.Window draws it.
            Ui.Resize(WindowId, ref Rect, new Vector2(460, 320));
            Rect = GUI.Window(WindowId, Rect, Body, "Map Maker", Ui.Window);
        }

        private static void Body(int _)
        {
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical(GUILayout.Width(200));
            GUILayout.Label($"Maps ({_maps.Count})", Ui.Bold);
            _listScroll = GUILayout.BeginScrollView(_listScroll, GUI.skin.box);
            foreach (string m in _maps)
                if (GUILayout.Toggle(m == _selected, m, Ui.ListItem) && m != _selected) Select(m);
            if (_maps.Count == 0)
                GUILayout.Label("No maps yet. Make one with New map, or put .json files in the maps folder.", Ui.Wrap);
            GUILayout.EndScrollView();
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Refresh")) Refresh();
            if (GUILayout.Button("Open folder")) Plugin.Try(() =>
            {
                Directory.CreateDirectory(MapBuilder.MapsFolder);
                Application.OpenURL("file:///" + MapBuilder.MapsFolder.Replace('\\', '/'));
            });
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.BeginVertical();
            _infoScroll = GUILayout.BeginScrollView(_infoScroll);
            if (_info != null)
                GUILayout.Label(Describe(_info, _selected), Ui.Wrap);
            else if (_infoError != null)
                GUILayout.Label("Can't read this map: " + _infoError, Ui.Wrap);
            GUILayout.EndScrollView();

            // A null reason means the action is allowed. Both reasons are read once per frame and
            // gate the buttons below through GUI.enabled.
            string noBattle = MapBattle.CannotStart(), noEdit = MapEditor.CannotEdit();
            GUI.enabled = _info != null && noBattle == null;
            if (GUILayout.Button("Fight on this map", GUILayout.Height(32)))
            {
                // The flag is cleared first so that Show(false) does not call Preview and tear
                // down the built map before the battle uses it.
                _previewing = false;
                Plugin.Run(MapBattle.Fight(_selected), "map battle");
                Show(false);
            }
            GUILayout.BeginHorizontal();
            GUI.enabled = _info != null && noEdit == null;
            if (GUILayout.Button(_previewing ? "Stop looking" : "Look at it")) Plugin.Try(Preview);
            // The flag is dropped without calling MapBuilder.Remove, and the editor's result
            // becomes the status line.
            if (GUILayout.Button("Edit")) Plugin.Try(() => { _previewing = false; Status = MapEditor.Begin(_selected); });
            GUI.enabled = true;
            GUILayout.EndHorizontal();
            GUILayout.Space(6);
            GUILayout.BeginHorizontal();
            GUILayout.Label("New map", GUILayout.Width(65));
            _newName = GUILayout.TextField(_newName, 40);
            GUI.enabled = noEdit == null;
            if (GUILayout.Button("Create", GUILayout.Width(70))) Plugin.Try(() =>
            {
                // The name is checked against a fresh listing, ignoring case. The throw reaches
                // Plugin.Try, which shows the message in Status.
                if (MapBuilder.Maps().Contains(_newName, StringComparer.OrdinalIgnoreCase))
                    throw new InvalidOperationException($"'{_newName}' exists already: pick another name.");
                _previewing = false;
                Status = MapEditor.Begin(_newName);
            });
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            // The editor's reason comes first. The battle reason is shown only when editing is
            // allowed.
            string why = noEdit ?? (noBattle != null ? "Fighting on a map needs a quest island: " + noBattle : null);
            // Empty lines are dropped, and Distinct removes a message that appears in both the
            // battle status and Status.
            GUILayout.Label(string.Join("\n", new[]
            {
                MapBattle.Active ? MapBattle.Status : null, Status, why
            }.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray()), Ui.Wrap);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Map Maker " + Plugin.PluginVersion
                + " · " + Plugin.Hotkey.Value + " opens this window (or Map Editor on the main menu)", Ui.Small);
            if (GUILayout.Button("Close", GUILayout.Width(80))) Show(false);
            GUILayout.Space(12); // keep the grip clear: resizing takes the button's click
            GUILayout.EndHorizontal();
            Ui.Grip(Rect);
            // Only a 20-unit strip across the top drags the window, so clicks on the body reach
            // its controls.
            GUI.DragWindow(new Rect(0, 0, 10000, 20));
        }

        /// <summary>
        /// Preview toggles. When on, it removes the built map and restores the camera. When off, it
        /// builds the selected map and points the camera at it.
        /// </summary>
        private static void Preview()
        {
            if (_previewing)
            {
                _previewing = false;
                MapBuilder.Remove();
                MapBuilder.Unlook();
                Status = "";
            }
            else
            {
                MapBuilder.Build(_selected);
                MapBuilder.Look(0, 0, 8f);
                _previewing = true;
                Status = "Looking at the map: move the camera as usual. Stop looking (or fight) to go back.";
            }
        }

        private static string Describe(MapFile m, string key)
        {
            var layout = m.Layout().Values.ToList();
            // An empty layout gives heights of 0 to 0, because Min and Max throw on an empty
            // sequence.
            float lo = layout.Count > 0 ? layout.Min(h => h.height) : 0, hi = layout.Count > 0 ? layout.Max(h => h.height) : 0;
            // The adventure line has three cases: not marked for the pool, in the pool and on, or
            // in the pool and switched off in MapPool.
            return $"<b>{m.name}</b>{(string.IsNullOrEmpty(m.author) ? "" : "  by " + m.author)}\n"
                 + $"{(string.IsNullOrEmpty(m.description) ? "" : m.description + "\n")}\n"
                 + $"Terrain: {m.terrain}{(m.anyTerrain ? " (objects and tiles from any terrain)" : "")}\n"
                 + $"{layout.Count} hexes ({layout.Count(h => h.Impassable)} impassable), heights {lo:0.##} to {hi:0.##}\n"
                 + $"{m.props.Length} props\nParty spots: {m.party.Length}\nEnemy spots: {m.enemies.Length}\n"
                 + "Adventures: " + (!m.adventure ? "not in the pool"
                     : MapPool.IsOn(key) ? "used (in the pool, on)" : "not used (in the pool, turned off)");
        }

        /// <summary>
        /// Written by this window, by Plugin.Try and by a failed Plugin.Run.
        /// </summary>
        public static string Status = "";

        private static List<string> _maps = new List<string>();
        private static string _selected;
        private static string _newName = "my-map";
        private static MapFile _info;
        private static string _infoError;
        private static Vector2 _listScroll, _infoScroll;
        private static bool _previewing;
    }
}
