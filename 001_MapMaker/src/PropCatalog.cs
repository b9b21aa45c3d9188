/*
 * Builds, caches and exports per-terrain catalogs of the props and hex tile materials found in
 * room prefabs. For(type) loads each enabled room prefab of a terrain through Resources, walks its
 * children with Collect and Add to group objects under a copy-stripped key, and counts tile
 * materials from HexCell renderers; the result stays in Cache. Everything merges every terrain's
 * For result into one mixed catalog kept in MixedCache, and the requested terrain wins on shared
 * keys. Describe writes a text summary of a catalog, and Export writes JSON that includes each
 * prop's footprint and front from Footprint and Front, plus the enemy list and the current
 * island's hex axes.
 */
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace MapMaker
{
    /// <summary>
    /// The props a terrain's rooms are built from.
    /// Built by walking the room prefabs, NOT by reading the scene.
    /// </summary>
    public static class PropCatalog
    {
        /// <summary>
        /// One catalog per terrain, filled only by For, so repeated calls for a terrain return the
        /// same object.
        /// </summary>
        private static readonly Dictionary<TerrainType, Terrain> Cache = new Dictionary<TerrainType, Terrain>();
        /// <summary>
        /// Merged catalogs keyed by the terrain placed first in the merge; they share Prop objects
        /// with the per-terrain catalogs in Cache.
        /// </summary>
        private static readonly Dictionary<TerrainType, Terrain> MixedCache = new Dictionary<TerrainType, Terrain>();

        /// <summary>
        /// One catalog entry for all objects with the same key in a terrain's rooms; Add grows
        /// Count and Copies together, so they stay equal.
        /// </summary>
        public sealed class Prop
        {
            public string Key;                 // "SM_Decor_CardboardBox02"; copy suffixes stripped
            public GameObject Source;          // the first copy found in a room prefab
            /// <summary>
            /// Every transform found under this key in the order walked, Source's own transform
            /// first; Front takes one vote from each copy.
            /// </summary>
            public readonly List<Transform> Copies = new List<Transform>();
            /// <summary>
            /// The room in which the first copy was found.
            /// </summary>
            public string Room;
            /// <summary>
            /// The terrain whose rooms supplied this prop; in a mixed catalog it stays that
            /// terrain, which is how Terrain.Owns tells borrowed props apart.
            /// </summary>
            public TerrainType Terrain;
            public int Count;
            public bool BlocksSight;
            public bool HasCollider;
            /// <summary>
            /// Null until Offset is first read.
            /// </summary>
            private Vector3? _offset;
            // The source's footprint center, relative to the anchor and with height dropped.
            // Computed once, handlers run every frame.
            public Vector3 Offset
            {
                get
                {
                    if (!_offset.HasValue)
                    {
                        // Bounds centre minus pivot, e.g. a centre of (2,1,3) and a position of
                        // (1,0,1) give (1,0,2).
                        Vector3 a = MapBuilder.Bounds(Source).center - Source.transform.position;
                        _offset = new Vector3(a.x, 0f, a.z);
                    }
                    return _offset.Value;
                }
            }
        }

        /// <summary>
        /// One catalog: Tiles keeps the first material object seen per name, TileUse counts the
        /// hexes using each name, and TileFrom records the terrain that supplied it.
        /// </summary>
        public sealed class Terrain
        {
            public TerrainType Type;
            public readonly Dictionary<string, Prop> Props = new Dictionary<string, Prop>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, Material> Tiles = new Dictionary<string, Material>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, int> TileUse = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, TerrainType> TileFrom = new Dictionary<string, TerrainType>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// True only for catalogs built by Everything.
            /// </summary>
            public bool Mixed;
            /// <summary>
            /// Number of room prefabs that loaded; a mixed catalog holds the sum over all terrains.
            /// </summary>
            public int Rooms;
            /// <summary>
            /// Time For spent building; a mixed catalog adds up its parts' stored times, not the
            /// time of the merge.
            /// </summary>
            public float Seconds;
            public bool Owns(Prop p) { return p.Terrain == Type; }
            /// <summary>
            /// False for null or unknown names; in a per-terrain catalog every stored tile maps to
            /// Type, so any known tile is owned.
            /// </summary>
            public bool OwnsTile(string tile) { TerrainType t; return tile != null && TileFrom.TryGetValue(tile, out t) && t == Type; }
        }

        /// <summary>What a map may use: `anyTerrain` widens the catalog to every terrain's rooms, otherwise the build's.</summary>
        public static Terrain Of(MapFile map) { return map.anyTerrain ? Everything(map.terrain) : For(map.terrain); }

        /// <summary>Every terrain's rooms in one catalog, the given terrain first: the first terrain to hold a key
        /// keeps it, and TileFrom records whose copy stays.</summary>
        public static Terrain Everything(string terrain)
        {
            // Parses the name case-insensitively; a name that isn't a TerrainType makes Enum.Parse
            // throw.
            return Everything((TerrainType)Enum.Parse(typeof(TerrainType), terrain, true));
        }

        public static Terrain Everything(TerrainType type)
        {
            Terrain c;
            // Each first terrain is merged once and then served from MixedCache.
            if (MixedCache.TryGetValue(type, out c)) { return c; }
            c = new Terrain { Type = type, Mixed = true };
            // Order is the requested terrain, then the other values in enum order; For builds any
            // catalog not yet cached, so the first call loads every terrain's room prefabs.
            foreach (Terrain part in new[] { type }.Concat(((TerrainType[])Enum.GetValues(typeof(TerrainType))).Where(x => x != type)).Select(For))
            {
                foreach (KeyValuePair<string, Prop> kv in part.Props)
                {
                    // First terrain wins: if the requested terrain and another both hold
                    // "SM_Rock01", the kept Prop, with its Terrain and Copies, is the requested
                    // terrain's.
                    if (!c.Props.ContainsKey(kv.Key)) { c.Props[kv.Key] = kv.Value; }
                }
                foreach (KeyValuePair<string, Material> kv in part.Tiles)
                {
                    if (c.Tiles.ContainsKey(kv.Key)) { continue; }
                    c.Tiles[kv.Key] = kv.Value;
                    // The use count comes from the same terrain as the kept material and is not
                    // summed across terrains.
                    c.TileUse[kv.Key] = part.TileUse[kv.Key];
                    c.TileFrom[kv.Key] = part.Type;
                }
                c.Rooms += part.Rooms;
                c.Seconds += part.Seconds;
            }
            MixedCache[type] = c;
            Plugin.ModLog.LogInfo(string.Format("MapMaker: every terrain (for {0} maps): {1} props and {2} tile materials from {3} rooms",
                type, c.Props.Count, c.Tiles.Count, c.Rooms));
            return c;
        }

        /// <summary>`Barrel_01 (1)` and `Barrel_01` are the same prop: strip the copy suffix.</summary>
        private static readonly System.Text.RegularExpressions.Regex CopySuffix = new System.Text.RegularExpressions.Regex(@"(\s*\(\d+\))+$");

        public static string Key(string objectName)
        {
            // Null becomes empty; the pattern strips repeated numeric suffixes at the end, so
            // "Barrel_01 (1) (2)" gives "Barrel_01", while a suffix such as "(a)" stays.
            return CopySuffix.Replace(objectName ?? "", "").Trim();
        }

        public static Terrain For(TerrainType type)
        {
            Terrain cached;
            if (Cache.TryGetValue(type, out cached)) { return cached; }
            Terrain t = new Terrain { Type = type };
            // Wall-clock start, so Seconds includes the prefab loads.
            float start = Time.realtimeSinceStartup;
            // The rooms are loaded as prefabs: one asset load each, no scene objects created.
            foreach (RoomData room in Burst2Flame.Game.Instance.Rooms.Where(d => d != null && d.TerrainType == type && !d.Disabled))
            {
                // The path comes from the room asset's name; a missing prefab is logged and not
                // counted in Rooms.
                GameObject go = Resources.Load<GameObject>("Room Prefabs/" + room.name);
                if (go == null) { Plugin.ModLog.LogWarning("MapMaker: no room prefab '" + room.name + "'"); continue; }
                t.Rooms++;
                // Only the prefab's direct children enter Collect as top-level objects.
                foreach (Transform child in go.transform) { Collect(t, child, room.name, true); }
                // Inactive hexes are included, and each hex adds one use to its material.
                foreach (HexCell cell in go.GetComponentsInChildren<HexCell>(true))
                {
                    Material m = cell.GetComponent<MeshRenderer>()?.sharedMaterial;
                    if (m == null) { continue; }
                    // The first material with a given name (compared ignoring case) is stored;
                    // later ones with that name only raise its count.
                    if (!t.Tiles.ContainsKey(m.name)) { t.Tiles[m.name] = m; t.TileFrom[m.name] = type; }
                    int n;
                    t.TileUse[m.name] = t.TileUse.TryGetValue(m.name, out n) ? n + 1 : 1;
                }
            }
            t.Seconds = Time.realtimeSinceStartup - start;
            Cache[type] = t;
            Plugin.ModLog.LogInfo(string.Format("MapMaker: {0}: {1} props and {2} tile materials from {3} rooms in {4:0.00}s",
                type, t.Props.Count, t.Tiles.Count, t.Rooms, t.Seconds));
            return t;
        }

        public static Terrain For(string terrain)
        {
            return For((TerrainType)Enum.Parse(typeof(TerrainType), terrain, true));
        }

        private static void Collect(Terrain t, Transform tr, string room, bool topLevel)
        {
            // A hex is never a prop itself; its children are searched as nested, not top-level,
            // objects.
            if (tr.GetComponent<HexCell>() != null) { foreach (Transform child in tr) { Collect(t, child, room, false); } return; }
            string name = Key(tr.name);
            // Combined meshes are the flattened result of the props themselves: skip the "Combined Mesh*" containers.
            if (name.StartsWith("Combined Mesh", StringComparison.OrdinalIgnoreCase)) { return; }
            // An SM_ piece is a prop and doesn't nest; a top-level object counts as one too if anything under it renders.
            bool hasVisual = tr.GetComponentInChildren<Renderer>(true) != null;
            // This match is case-sensitive, unlike the "Combined Mesh" check above.
            bool named = name.StartsWith("SM_", StringComparison.Ordinal);
            // E.g. a top-level "Tree (3)" with a renderer below it is added as "Tree"; a nested
            // "Group" without the SM_ prefix is not added but is searched.
            if (hasVisual && (named || topLevel)) { Add(t, tr, name, room); }
            // An SM_ object ends the descent even when nothing under it renders.
            if (named) { return; }
            foreach (Transform child in tr) { Collect(t, child, room, false); }
        }

        /// <summary>
        /// The first copy of a key becomes Source and fixes the flags; later copies only raise
        /// Count and join Copies.
        /// </summary>
        private static void Add(Terrain t, Transform tr, string key, string room)
        {
            Prop p;
            if (t.Props.TryGetValue(key, out p)) { p.Count++; p.Copies.Add(tr); return; }
            t.Props[key] = p = new Prop
            {
                Key = key, Source = tr.gameObject, Room = room, Terrain = t.Type, Count = 1,
                BlocksSight = tr.GetComponentInChildren<LOSBlocker>(true) != null,
                HasCollider = tr.GetComponentInChildren<Collider>(true) != null,
            };
            p.Copies.Add(tr);
        }

        public static Prop Find(Terrain t, string name)
        {
            // Null or empty names find nothing.
            if (String.IsNullOrEmpty(name)) { return null; }
            Prop p;
            // The name is normalised with Key and matched ignoring case, so "sm_crate (2)" finds
            // "SM_Crate".
            return t.Props.TryGetValue(Key(name), out p) ? p : null;
        }

        /// <summary>The props and tile materials of every room of a terrain, written to catalog-&lt;terrain&gt;.txt.
        /// Sections: terrain / tiles / props.</summary>
        public static string Describe(string terrain = "FreewindForest")
        {
            // Builds the catalog on first use.
            Terrain t = For(terrain);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("# {0}: {1} props, {2} tile materials, {3} rooms, {4:0.00}s", t.Type, t.Props.Count, t.Tiles.Count, t.Rooms, t.Seconds));
            sb.AppendLine("## tiles (material: hexes using it)");
            // Tile lines run from most-used to least.
            foreach (KeyValuePair<string, int> kv in t.TileUse.OrderByDescending(kv => kv.Value)) { sb.AppendLine(string.Format("{0}: {1}", kv.Key, kv.Value)); }
            sb.AppendLine("## props (key: uses, first room, flags)");
            foreach (Prop p in t.Props.Values.OrderBy(p => p.Key))
            {
                // One line per prop, e.g. "SM_Crate: 4, RoomA, blocks sight, collider".
                sb.AppendLine(string.Format("{0}: {1}, {2}{3}{4}", p.Key, p.Count, p.Room, p.BlocksSight ? ", blocks sight" : "", p.HasCollider ? ", collider" : ""));
            }
            Directory.CreateDirectory(Plugin.Folder);
            string path = Path.Combine(Plugin.Folder, string.Format("catalog-{0}.txt", t.Type));
            // Overwrites any earlier file for the terrain.
            File.WriteAllText(path, sb.ToString());
            return string.Format("{0}: {1} props ({2} block sight), {3} tile materials, ", t.Type, t.Props.Count, t.Props.Values.Count(p => p.BlocksSight), t.Tiles.Count)
                + string.Format("{0} rooms, {1:0.00}s -> {2}", t.Rooms, t.Seconds, path);
        }

        public static List<string> DescribeAll()
        {
            // One Describe per TerrainType name, so every terrain is built and written, even those
            // with no rooms.
            return Enum.GetNames(typeof(TerrainType)).Select(Describe).ToList();
        }

        /// <summary>Writes the catalogue as JSON into the catalog folder: one file per terrain with rooms (enemy groups,
        /// tile materials and each prop's size, footprint, axis and front), the enemy list, and the current island's
        /// hex grid axes.</summary>
        public static string Export()
        {
            string folder = Path.Combine(Plugin.Folder, "catalog");
            Directory.CreateDirectory(folder);
            GlobalSettings settings = GlobalSettingsManager.instance.globalSettings;
            List<string> bits = new List<string>();
            foreach (TerrainType type in Enum.GetValues(typeof(TerrainType)))
            {
                Terrain t = For(type);
                // Terrains with no loaded rooms get no JSON file.
                if (t.Rooms == 0) { continue; }
                SortedSet<string> enemyGroups = new SortedSet<string>();
                foreach (TimeOfDay time in Enum.GetValues(typeof(TimeOfDay)))
                {
                    // Samples levels 1, 4, …, 28 for each time of day; the SortedSet removes
                    // duplicate group names.
                    for (int level = 1; level <= 30; level += 3)
                    {
                        // A null result counts as no groups, and a throwing sample is skipped
                        // without stopping the rest.
                        try { foreach (EnemyGroup g in settings.GetPossibleEnemyGroups(type, time, level) ?? new List<EnemyGroup>()) { enemyGroups.Add(g.ToString()); } }
                        catch (Exception) { /* no enemy data for this terrain at this level in this hour */ }
                    }
                }
                // Newtonsoft serialises the anonymous object's property names as the JSON keys.
                var list = new
                {
                    terrain = type.ToString(), rooms = t.Rooms, enemyGroups,
                    tiles = t.TileUse.OrderByDescending(kv => kv.Value)
                        .Select(kv => new { material = kv.Key, uses = kv.Value }),
                    props = t.Props.Values.OrderBy(p => p.Key)
                        .Select(p =>
                        {
                            Vector3 size = MapBuilder.Bounds(p.Source).size;
                            // Footprint works in world space on Source, so its axis is relative to
                            // the source copy's placement in its room.
                            var (length, width, axis) = Footprint(p.Source);
                            return new { key = p.Key, count = p.Count, blocksSight = p.BlocksSight, hasCollider = p.HasCollider,
                                size = new[] { Round(size.x), Round(size.y), Round(size.z) }, length = Round(length), width = Round(width), axis, front = Front(p, length, width, axis) };
                        }),
                };
                File.WriteAllText(Path.Combine(folder, type + ".json"), Newtonsoft.Json.JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.Indented));
                bits.Add(string.Format("{0}: {1} props, {2} tiles, {3} enemy groups", type, t.Props.Count, t.Tiles.Count, enemyGroups.Count));
            }
            // Keeps characters with at least one prefab string, then the first per name, sorted by
            // name.
            var chars = Burst2Flame.Game.Instance.Characters.Where(c => c != null && c.PossibleCharacterPrefabsResourceStrings != null && c.PossibleCharacterPrefabsResourceStrings.Count > 0)
                .GroupBy(c => c.name).Select(g => g.First()).OrderBy(c => c.name)
                .Select(c => new { name = c.name, group = c.EnemyGroup.ToString(), type = c.enemyType.ToString(), min = c.MinLevel, max = c.MaxLevel,
                    pool = !c.ExcludeFromBattlePool, untargetable = c.Untargetable }).ToList();
            File.WriteAllText(Path.Combine(folder, "enemies.json"), Newtonsoft.Json.JsonConvert.SerializeObject(chars, Newtonsoft.Json.Formatting.Indented));
            bits.Add(string.Format("{0} enemies -> {1}", chars.Count, folder));
            // The grid file is written only when a portal manager and a current island exist.
            Island isle = PortalManager.Instance != null ? PortalManager.Instance.CurrentIsland : null;
            if (isle != null)
            {
                // hexGrid is read by reflection through Harmony's AccessTools.
                HexMapTools.HexGrid hexGrid = (HexMapTools.HexGrid)AccessTools.Field(typeof(HexCellManager), "hexGrid").GetValue(isle.HexCellManager);
                HexMapTools.HexCalculator calc = hexGrid.HexCalculator;
                Vector3 a = calc.HexToPosition(new HexMapTools.HexCoordinates(0, 0, 0));
                // Offsets of one step along q and along r from hex (0,0,0); the height is dropped
                // when written.
                Vector3 dq = calc.HexToPosition(new HexMapTools.HexCoordinates(1, 0, 0)) - a, dr = calc.HexToPosition(new HexMapTools.HexCoordinates(0, 1, 0)) - a;
                var g = new { q = new[] { Round(dq.x), Round(dq.z) }, r = new[] { Round(dr.x), Round(dr.z) } };
                File.WriteAllText(Path.Combine(folder, "grid.json"), Newtonsoft.Json.JsonConvert.SerializeObject(g, Newtonsoft.Json.Formatting.Indented));
                bits.Add(string.Format("grid: q {0},{1}  r {2},{3}", g.q[0], g.q[1], g.r[0], g.r[1]));
            }
            Plugin.ModLog.LogInfo("MapMaker: catalogue exported: " + string.Join("; ", bits));
            return string.Join("\n", bits);
        }

        /// <summary>
        /// Rounds to two decimals, e.g. 1.23456 becomes 1.23.
        /// </summary>
        private static float Round(float v) { return (float)Math.Round(v, 2); }

        /// <summary>The prop's extents along and across its long axis, seen from above: the smallest rectangle over
        /// 5-degree steps around the corners of its shown meshes. Axis is in degrees, 0 to 175.</summary>
        internal static (float Length, float Width, int Axis) Footprint(GameObject go)
        {
            // Corners of each shown mesh's local bounds, carried to world space and projected onto
            // the x,z plane.
            List<Vector2> corners = new List<Vector2>();
            foreach (MeshFilter mesh in MapBuilder.ShownMeshes(go))
            {
                Bounds b = mesh.sharedMesh.bounds;
                // The three low bits of i pick each axis's sign, e.g. i = 5 gives (+, -, +).
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = mesh.transform.TransformPoint(b.center + Vector3.Scale(b.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                    corners.Add(new Vector2(p.x, p.z));
                }
            }
            // No shown meshes gives a zero footprint, and Front then returns -1.
            if (corners.Count == 0) { return (0, 0, 0); }
            float smallest = float.MaxValue, length = 0, width = 0;
            int axis = 0;
            // Tries 36 angles, 0 to 175 degrees.
            for (int deg = 0; deg < 180; deg += 5)
            {
                // (sin, cos) with the vector's y holding world z, so 0 degrees points along +z and
                // 90 along +x.
                Vector2 axisDir = new Vector2(Mathf.Sin(deg * Mathf.Deg2Rad), Mathf.Cos(deg * Mathf.Deg2Rad));
                Vector2 across = new Vector2(axisDir.y, -axisDir.x);
                float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
                foreach (Vector2 p in corners)
                {
                    float ua = Vector2.Dot(p, axisDir), ub = Vector2.Dot(p, across);
                    minA = Mathf.Min(minA, ua); maxA = Mathf.Max(maxA, ua);
                    minB = Mathf.Min(minB, ub); maxB = Mathf.Max(maxB, ub);
                }
                float a = maxA - minA, b = maxB - minB;
                // Only an area smaller by more than 1e-4 replaces the best, so ties keep the
                // earliest angle.
                if (a * b >= smallest - 1e-4f) { continue; }
                smallest = a * b;
                // Length is always the larger extent; a box 1 wide in x and 4 long in z gives
                // length 4, width 1, axis 0 at 0 degrees, and the equal area at 90 is skipped.
                if (a >= b) { length = a; width = b; axis = deg; }
                else { length = b; width = a; axis = (deg + 90) % 180; }
            }
            return (length, width, axis);
        }

        /// <summary>The yaw across a long prop's axis that its copies agree on, judged by the side of each copy on which
        /// the centre of its room's hexes lies; -1 when the prop is not long enough, has fewer than three copies in
        /// rooms, or the copies disagree.</summary>
        internal static int Front(Prop p, float length, float width, int axis)
        {
            // Not long enough: e.g. 3 by 2 returns -1 because 2 exceeds 1.5.
            if (width > 0.5f * length) { return -1; }
            int across = (axis + 90) % 360;
            Vector3 dir = new Vector3(Mathf.Sin(across * Mathf.Deg2Rad), 0f, Mathf.Cos(across * Mathf.Deg2Rad));
            // The world direction taken into Source's local frame, so each copy's rotation can
            // carry it to that copy's placement.
            Vector3 local = Quaternion.Inverse(p.Source.transform.rotation) * dir;
            int votes = 0, counted = 0;
            foreach (Transform copy in p.Copies)
            {
                // The root of the copy's hierarchy is its room; its hexes give the room centre.
                HexCell[] cells = copy.root.GetComponentsInChildren<HexCell>(true);
                // Copies with no hexes cast no vote and aren't counted.
                if (cells.Length == 0) { continue; }
                Vector3 toRoom = cells.Aggregate(Vector3.zero, (s, c) => s + c.transform.position) / cells.Length
                    - MapBuilder.Bounds(copy.gameObject).center;
                Vector3 facing = copy.rotation * local;
                // +1 when the room centre lies on the side the carried direction points to, -1
                // otherwise.
                votes += toRoom.x * facing.x + toRoom.z * facing.z >= 0f ? 1 : -1;
                counted++;
            }
            // Needs three counted copies and a margin of at least half: 5 copies split 4 to 1 give
            // votes 3 and pass (6 ≥ 5); 3 to 2 give 1 and fail.
            if (counted < 3 || Math.Abs(votes) * 2 < counted) { return -1; }
            // A tie cannot reach here, so a positive vote returns the yaw opposite the room side,
            // and a negative one returns across itself.
            return votes >= 0 ? (across + 180) % 360 : across;
        }
    }
}
