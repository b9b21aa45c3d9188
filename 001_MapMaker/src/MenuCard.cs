using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ModsMenu;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MapMaker
{
    /// <summary>
    /// The custom-maps card in Mods → Options: the pool's maps to tick, under their terrain,
    /// and the game's own room layouts under theirs. The All buttons turn all custom maps or
    /// all game maps on or off.
    /// </summary>
    internal static class MenuCard
    {
        /// <summary>The dim note color, as ModsMenu's #rrggbb text.</summary>
        private const string Dim = "#9A8F85";

        /// <summary>
        /// The toggles on screen (name, switch) in order: a bulk tick sets each drawn one
        /// again from its switch (see All).
        /// </summary>
        private static readonly List<KeyValuePair<string, Func<bool>>> Shown =
            new List<KeyValuePair<string, Func<bool>>>();

        internal static void Register() => ModsMenuApi.AddSection(Plugin.PluginGuid, Build);

        private static void Build(SectionBuilder b)
        {
            // Build runs each time the card is drawn, so the list is reset to hold only this
            // drawing's toggles, in order.
            Shown.Clear();
            b.AddSubheader("Custom adventure maps");

            var maps = MapPool.PoolMaps();
            if (maps.Count == 0)
            {
                b.AddLabel($"<color={Dim}>No map is in the adventure pool yet (\"adventure\": true in its file).</color>");
            }
            else
            {
                b.AddLabel($"<color={Dim}>The pool's maps. Off: never picked for a room. Adventure maps (above) turns them all off at once.</color>");
                // Both bulk buttons share one setter; only the value passed to All differs. The
                // key list is taken from the maps read when the card was built.
                b.AddButton("All custom maps on", () => All(on =>
                    MapPool.SetAll(maps.Select(m => m.Key), null, on), true));
                b.AddButton("All custom maps off", () => All(on =>
                    MapPool.SetAll(maps.Select(m => m.Key), null, on), false));
                // GroupBy keeps the order in which each terrain first appears, so terrains come in
                // pool order.
                foreach (var terrain in maps.GroupBy(m => m.Terrain))
                {
                    b.AddLabel($"<b>{Spaced(terrain.Key)}</b>");
                    using (var group = terrain.GetEnumerator())
                        while (group.MoveNext())
                        {
                            var m = group.Current;
                            Toggle(b, m.Title + "  <color=" + Dim + ">" + m.Key + "</color>",
                                   () => MapPool.IsOn(m.Key), on => MapPool.Set(m.Key, on));
                        }
                }
            }

            b.AddSubheader("Game maps");
            var rooms = MapPool.GameRooms();
            // Null means the game's rooms are not loaded yet; no switches are drawn until they
            // are.
            if (rooms == null)
            {
                b.AddLabel($"<color={Dim}>The game hasn't loaded its rooms yet.</color>");
                return;
            }
            b.AddLabel($"<color={Dim}>The game's own room layouts. Off: islands get the terrain's others; with all of a terrain's off, custom maps take every room they fit. Counts from the next quest; in multiplayer the host's switches count.</color>");
            b.AddButton("All game maps on", () => All(on => MapPool.SetAll(null, rooms, on), true));
            b.AddButton("All game maps off", () => All(on => MapPool.SetAll(null, rooms, on), false));
            foreach (var terrain in rooms.GroupBy(r => r.TerrainType))
            {
                b.AddLabel($"<b>{Spaced(terrain.Key.ToString())}</b>");
                // Numbered names sort by their number, so 'Castle 9' comes before 'Castle 10';
                // names without a number go last and are then sorted by name.
                using (var group = terrain.OrderBy(r => Number(r.name)).ThenBy(r => r.name).GetEnumerator())
                    while (group.MoveNext())
                    {
                        var room = group.Current;
                        Toggle(b, Short(room.name), () => MapPool.IsOn(room), on => MapPool.Set(room, on));
                    }
            }
        }

        /// <summary>
        /// One checkbox: remember its switch (and name) in its place in the card, so a bulk
        /// tick can find and redraw the ones onscreen afterwards.
        /// </summary>
        private static void Toggle(SectionBuilder b, string label, Func<bool> get, Action<bool> set)
        {
            // The key must equal the GameObject name ModsMenu gives the checkbox, since All finds
            // the toggles by that name.
            Shown.Add(new KeyValuePair<string, Func<bool>>("Options Checkbox (" + label + ")", get));
            b.AddToggle(label, get, set);
        }

        /// <summary>
        /// A bulk toggle turns the card's switches on or off behind the drawn checkboxes. So
        /// after switching, find the ones onscreen (named after their label, running down the
        /// page in order) and set each from its switch without calling its listener.
        /// </summary>
        private static void All(Action<bool> set, bool on)
        {
            set(on);
            if (Shown.Count == 0) return;
            // Only the first toggle is looked up by name across the scene; the rest are found
            // among its siblings, so duplicate labels elsewhere are not picked.
            var first = Object.FindObjectsOfType<Toggle>().FirstOrDefault(t => t.name == Shown[0].Key);
            if (first == null) return;
            int next = 0;
            foreach (Transform child in first.transform.parent) // the row, in screen order
            {
                // Every recorded toggle is matched; the rest of the row is left alone.
                if (next == Shown.Count) return;
                var t = child.GetComponent<Toggle>();
                if (t == null) continue; // the title and the note
                // Siblings that do not match the next expected name are skipped, so the walk
                // depends on the card keeping the order of Shown.
                if (child.name == Shown[next].Key)
                    t.SetIsOnWithoutNotify(Shown[next++].Value());
            }
        }

        /// <summary>
        /// Splits at each lowercase-to-uppercase change: 'DarkForest' becomes 'Dark Forest'.
        /// </summary>
        private static string Spaced(string name) =>
            System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");

        /// <summary>'EN - Castle 4' → 'Castle 4' (names without the prefix keep theirs).</summary>
        private static string Short(string name)
        {
            int i = name.LastIndexOf(" - ", StringComparison.Ordinal);
            // Uses the last ' - ', so only the text after the final separator is kept.
            return i < 0 ? name : name.Substring(i + 3);
        }

        /// <summary>The number at the end of a name ('Castle 9' &lt; 'Castle 10').</summary>
        private static int Number(string name)
        {
            var m = System.Text.RegularExpressions.Regex.Match(name, @"(\d+)\s*$");
            // No trailing number gives int.MaxValue, placing such names after all numbered ones.
            return m.Success ? int.Parse(m.Groups[1].Value) : int.MaxValue;
        }
    }
}
