/*
 * Produces read-only text reports about the current island and the map MapBuilder has built, and
 * changes nothing in the scene. Heights and Rooms summarise hex heights, hex types and column
 * placement on the island and in room prefabs. Hover and Intruders probe the HexCell physics layer
 * to find what a ray or a box reaches instead of the map's own tiles. Prop sets a catalogued
 * source beside its copies under MapBuilder.Decor and any live copy, and LiveRooms compares placed
 * room rotations with their prefabs. Intruders and Prop throw until MapBuilder.Ready is true, and
 * Hover reads MapBuilder.Cells directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Burst2Flame;
using UnityEngine;

namespace MapMaker
{
    /// <summary>
    /// Read-only tools for pinning source facts down in the live game, and for
    /// working out why the last attempt at the maps came out wrong. It touches
    /// nothing.
    /// </summary>
    public static class MapProbe
    {
        /// <summary>
        /// Prints at most three decimals with a '.' separator in every locale and drops trailing
        /// zeros, so 1.5f gives "1.5" and 0.12345f gives "0.123".
        /// </summary>
        static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>Every island hex height in use, counts by height, type, and
        /// whether anything can be walked on.</summary>
        public static string Heights()
        {
            // If any link in the null-conditional chain is missing, the result is null and the
            // next line throws.
            var manager = PortalManager.Instance?.CurrentIsland?.HexCellManager;
            if (manager == null) throw new InvalidOperationException("no island");
            var cells = manager.FastCells.Where(c => c != null).ToList();
            // Multiplying by 20, rounding and dividing by 20 buckets heights to the nearest 0.05,
            // so y=1.37 becomes 27.4, then 27, then 1.35. A cell counts as "on" when its component
            // is enabled and as walkable when its islandHexType is None.
            var byHeight = cells.GroupBy(c => Mathf.Round(c.transform.position.y * 20f) / 20f).OrderBy(g => g.Key)
                .Select(g => $"y={F(g.Key)}: {g.Count()} ({g.Count(c => c.enabled)} on, {g.Count(c => c.islandHexType == IslandHexType.None)} walkable)");
            var byType = cells.GroupBy(c => c.islandHexType)
                .Select(g => $"{g.Key} {g.Count()}");
            return $"{cells.Count} cells on '{manager.name}': {string.Join(", ", byType)} | "
                 + string.Join("; ", byHeight);
        }

        /// <summary>Each room that can stand in a terrain: its heights, what is
        /// on them, and the columns under its edge cells with how far the modeller
        /// moved them off the hex centres.</summary>
        public static List<string> Rooms(string terrain = "FreewindForest")
        {
            // The match ignores case, and an unknown terrain name makes Enum.Parse throw
            // ArgumentException.
            var type = (TerrainType)Enum.Parse(typeof(TerrainType), terrain, true);
            var result = new List<string>();
            foreach (var data in Game.Instance.Rooms.Where(d => d != null && d.TerrainType == type))
            {
                // The prefab is looked up under Resources by the room data's name, and a room
                // without a prefab is skipped with no line.
                var prefab = Resources.Load<GameObject>("Room Prefabs/" + data.name);
                if (prefab == null) continue;
                var cells = prefab.GetComponentsInChildren<HexCell>(true);
                // Prefab heights are taken from localPosition.z, not y, and rounded to 0.05 as in
                // Heights.
                var heights = cells.Select(h => Mathf.Round(h.transform.localPosition.z * 20f) / 20f).Distinct().OrderBy(z => z).Select(F);
                var types = cells.GroupBy(h => h.islandHexType).Select(g => $"{g.Key} {g.Count()}");
                // Columns are found only by their name prefix, and inactive children are included.
                var columns = prefab.GetComponentsInChildren<Transform>(true)
                    .Where(t => t.name.StartsWith("SM_Tile_Hex_Column")).ToList();
                string offset = "no columns";
                if (columns.Count > 0)
                {
                    // Only the first column is measured, against the hex nearest to it in the XZ
                    // plane. Height is ignored when choosing the hex but kept in the reported gap.
                    var column = columns[0];
                    var centre = cells.OrderBy(h => Vector2.Distance(
                        new Vector2(h.transform.position.x, h.transform.position.z),
                        new Vector2(column.position.x, column.position.z))).First();
                    // The gap is a world-space difference, so its y part shows how far the column
                    // sits above or below the hex centre.
                    var gap = column.position - centre.transform.position;
                    offset = $"{columns.Count} columns, e.g. '{column.name}' under '{column.parent.name}': offset to nearest hex ({F(gap.x)}, {F(gap.y)}, {F(gap.z)}), "
                           + $"rot {column.rotation.eulerAngles}, scale {column.lossyScale}";
                }
                // The doubled braces print literal braces around the height list.
                result.Add($"{data.name}: root rot {prefab.transform.rotation.eulerAngles}, {cells.Length} hexes ({string.Join(", ", types)}), z {{" + string.Join(" ", heights) + "}, " + offset);
            }
            return result;
        }

        /// <summary>
        /// Walks up to the scene root and inserts each name at the front, so the path reads from
        /// the root down, for example "Island/Row/Hex".
        /// </summary>
        static string Path(Transform t)
        {
            var names = new List<string>();
            for (; t != null; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }

        /// <summary>
        /// Stops before reaching root, so root is left out of the path, and root itself prints as
        /// ".".
        /// </summary>
        static string Rel(Transform root, Transform t)
        {
            var names = new List<string>();
            for (; t != null && t != root; t = t.parent) names.Insert(0, t.name);
            return names.Count == 0 ? "." : string.Join("/", names);
        }

        /// <summary>
        /// Subtracts MapBuilder.Origin so that map hexes print in coordinates relative to the map's
        /// origin.
        /// </summary>
        static string Coords(HexCell c) => $"({c.Coordinates.X - MapBuilder.Origin.Item1}, {c.Coordinates.Y - MapBuilder.Origin.Item2})";

        /// <summary>For every cell, fire the ray the player's mouse fires and see
        /// what it actually reaches.</summary>
        public static List<string> Hover(bool poolOnly = false)
        {
            var camera = GUIManager.instance != null ? GUIManager.instance.MainCam : null;
            if (camera == null) camera = Camera.main;
            if (camera == null) throw new InvalidOperationException("no camera");
            var mask = 1 << LayerMask.NameToLayer("HexCell");
            // With poolOnly set, the game's placement pool is probed. The hits are still sorted
            // using the map's own cells.
            var cells = poolOnly && GameLogic.instance != null ? GameLogic.instance.PlacementHexPool : MapBuilder.Cells;
            var ours = new HashSet<HexCell>(MapBuilder.Cells.Where(c => c != null));
            var lines = new List<string>();
            int same = 0, off = 0, missed = 0;
            foreach (var c in cells)
            {
                if (c == null) continue;
                var at = c.transform.position;
                var screen = camera.WorldToScreenPoint(at);
                // A point behind the camera (z < 0) or outside the pixel rectangle is counted as
                // missed and not cast.
                if (screen.z < 0 || screen.x < 0 || screen.y < 0
                    || screen.x > Screen.width || screen.y > Screen.height) { missed++; continue; }
                // Casting from the projected screen point gives the same ray a mouse over that
                // hex's centre would produce.
                var ray = camera.ScreenPointToRay(screen);
                string hit;
                if (!Physics.Raycast(ray, out RaycastHit h, 1000f, mask))
                    hit = "nothing";
                else
                {
                    var close = h.collider.GetComponent<HexCell>();
                    // A ray that lands on its own cell is only counted and writes no line.
                    if (close == c) { same++; continue; }
                    hit = Path(h.collider.transform) + " [" + h.collider.GetType().Name + ", layer "
                        + LayerMask.LayerToName(h.collider.gameObject.layer) + "] "
                        + (close == null ? "no HexCell"
                           : ours.Contains(close) ? "map hex " + Coords(close)
                           : $"island hex {close.Coordinates.X},{close.Coordinates.Y}")
                        + " at " + F(h.distance) + $" (the hex's centre is at {F(Vector3.Distance(ray.origin, at))})";
                }
                // Rays that reach nothing and rays that reach another collider both count as off.
                // Only the first 40 get a line, but counting goes on.
                off++;
                if (lines.Count < 40) lines.Add(Coords(c) + " h=" + F(c.Coordinates.H) + " y=" + F(at.y) + " -> " + hit);
            }
            // The summary is inserted at the front after the loop so that its totals cover every
            // cell.
            lines.Insert(0, $"{same} hover as themselves, {off} don't, {missed} off screen (camera '{camera.name}' at {camera.transform.position}, {Screen.width}x{Screen.height})");
            return lines;
        }

        /// <summary>Every collider on the hex layer inside the map's own
        /// footprint that is not one of its own tiles.</summary>
        public static List<string> Intruders(float above = 5f)
        {
            if (!MapBuilder.Ready) throw new InvalidOperationException("no map built");
            var ours = new HashSet<HexCell>(MapBuilder.Cells.Where(c => c != null));
            // The bounds start as a zero-size box on the first cell, and each later cell grows
            // them.
            var bounds = new Bounds(MapBuilder.Cells[0].transform.position, Vector3.zero);
            foreach (var c in ours) bounds.Encapsulate(c.transform.position);
            // Expand adds the full amount to the size, so the box widens by 1.5 on each side in x
            // and z and by `above` up and down: 5 each way by default.
            bounds.Expand(new Vector3(3, above * 2, 3));
            var mask = 1 << LayerMask.NameToLayer("HexCell");
            // OverlapBox takes half-extents and the identity rotation, so the query matches the
            // axis-aligned bounds exactly.
            var found = Physics.OverlapBox(bounds.center, bounds.extents, Quaternion.identity, mask);
            var lines = new List<string>();
            int strays = 0;
            foreach (var c in found)
            {
                var cell = c.GetComponent<HexCell>();
                // Only the map's own HexCells are skipped, so a collider with no HexCell still
                // counts as a stray.
                if (cell != null && ours.Contains(cell)) continue;
                strays++;
                if (lines.Count < 60) lines.Add(Path(c.transform) + " [" + c.GetType().Name + ", " + (c.enabled ? "on" : "off") + "] "
                    + (cell == null ? "no HexCell" : $"island hex {cell.Coordinates.X},{cell.Coordinates.Y} valid={cell.IsValid}")
                    + $" bounds {c.bounds.min} .. {c.bounds.max}");
            }
            lines.Insert(0, $"{found.Length} HexCell-layer colliders in {bounds.min} .. {bounds.max}: {strays} not map hexes");
            return lines;
        }

        /// <summary>One named source, beside how our copies came out scaled, and
        /// how the game has it: so a call about the scale or the height is checked
        /// against evidence instead of against how it looked.</summary>
        public static List<string> Prop(string name)
        {
            if (!MapBuilder.Ready) throw new InvalidOperationException("no map built");
            // If the name isn't in the current terrain's catalog, the method throws
            // ArgumentException.
            var terrain = PropCatalog.Of(MapBuilder.Current);
            var prop = PropCatalog.Find(terrain, name) ?? throw new ArgumentException("no prop '" + name + "' in " + MapBuilder.Current.terrain);
            var lines = new List<string>();
            lines.Add($"== source: {Path(prop.Source.transform)} (room {prop.Room}, {prop.Copies.Count} uses) scale {prop.Source.transform.lossyScale}");
            lines.AddRange(Renderers(prop.Source.transform));
            var copies = new List<Transform>();
            // Only direct children of Decor are checked, matched to prop.Key without regard to
            // case.
            foreach (Transform t in MapBuilder.Decor.transform)
                if (string.Equals(t.name, prop.Key, StringComparison.OrdinalIgnoreCase)) copies.Add(t);
            lines.Add($"== on the map: {copies.Count} copies");
            foreach (var copy in copies.Take(2))
            {
                lines.Add($"-- {copy.name} at {copy.position} scale {copy.lossyScale} {(copy.gameObject.activeInHierarchy ? "active" : "inactive")}");
                lines.AddRange(Renderers(copy));
            }
            // The same thing as the game put it there, if the game has it.
            var live = UnityEngine.Object.FindObjectsOfType<Transform>(true).FirstOrDefault(t =>
                t.gameObject.scene.IsValid() && !t.IsChildOf(MapBuilder.Decor.transform)
                && string.Equals(PropCatalog.Key(t.name), prop.Key, StringComparison.OrdinalIgnoreCase));
            lines.Add(live == null ? "== no live copy on this island"
                                   : $"== live on the island: {Path(live)} scale {live.lossyScale} {(live.gameObject.activeInHierarchy ? "active" : "inactive")}");
            if (live != null) lines.AddRange(Renderers(live));
            return lines;
        }

        /// <summary>What each renderer is standing on: the mesh's own size, its own
        /// material and texture, and its LODs.</summary>
        static IEnumerable<string> Renderers(Transform root)
        {
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                var filter = r.GetComponent<MeshFilter>();
                // A MeshFilter's mesh is used first, and a SkinnedMeshRenderer's shared mesh is
                // the fallback.
                var mesh = filter != null ? filter.sharedMesh : (r as SkinnedMeshRenderer)?.sharedMesh;
                string m = "no mesh";
                if (mesh != null)
                {
                    m = $"mesh '{mesh.name}' {mesh.vertexCount} verts {mesh.subMeshCount} sub";
                    try
                    {
                        // UVs are read only from readable meshes, and any exception while reading
                        // them is caught and named rather than ending the report.
                        var uvs = mesh.isReadable ? mesh.uv : null;
                        // The line reports the smallest and largest u and v across all vertices.
                        m += uvs != null && uvs.Length > 0
                            ? $" uv u {F(uvs.Min(v => v.x))}..{F(uvs.Max(v => v.x))} v {F(uvs.Min(v => v.y))}..{F(uvs.Max(v => v.y))}"
                            : mesh.isReadable ? " no uv" : " uv not readable";
                    }
                    catch (Exception e) { m += " uv unreadable (" + e.GetType().Name + ")"; }
                }
                var mats = string.Join(" + ", r.sharedMaterials.Select(mat => mat == null ? "null"
                    : $"'{mat.name}' ({(mat.shader != null ? mat.shader.name : "?")}, {MainTex(mat)})"));
                // INACTIVE comes from the object's hierarchy state and DISABLED from the
                // renderer's own enabled flag, so either one or both can appear.
                yield return $"{Rel(root, r.transform)} [{r.GetType().Name}{(r.gameObject.activeInHierarchy ? "" : " INACTIVE")}{(r.enabled ? "" : " DISABLED")}] {m} | {mats}";
            }
            // LOD lines follow all renderer lines, and each gives the renderer count for every
            // level, joined by "/".
            foreach (var lod in root.GetComponentsInChildren<LODGroup>(true))
                yield return $"LODGroup on {Rel(root, lod.transform)}: {lod.lodCount} lods, renderers {string.Join("/", lod.GetLODs().Select(l => l.renderers.Length))}, {(lod.enabled ? "on" : "off")}";
        }

        static string MainTex(Material m)
        {
            // Checking the property first keeps mainTexture from being read on shaders that have
            // no _MainTex.
            if (!m.HasProperty("_MainTex")) return "no _MainTex";
            return "tex " + (m.mainTexture != null ? m.mainTexture.name : "none")
                 + " scale " + m.mainTextureScale + " offset " + m.mainTextureOffset;
        }

        /// <summary>Every room an island really has: where the game put it, what
        /// is asked of each pre-placed prefab, and where it came out.</summary>
        public static List<string> LiveRooms()
        {
            var island = PortalManager.Instance?.CurrentIsland ?? throw new InvalidOperationException("no island");
            return island.Rooms.Where(r => r != null).Select(r =>
            {
                // The "(Clone)" suffix Unity gives instantiated objects is removed and the name is
                // normalised with PropCatalog.Key before the prefab is loaded. A prefab that isn't
                // found prints "?".
                var prototype = Resources.Load<GameObject>("Room Prefabs/" + PropCatalog.Key(r.name.Replace("(Clone)", "")));
                // A room without a parent prints empty text for the parent's name and rotation.
                return $"{r.name}: world rot {r.transform.rotation.eulerAngles}, parent '{r.transform.parent?.name}' rot {r.transform.parent?.rotation.eulerAngles}, prefab rot {(prototype != null ? prototype.transform.rotation.eulerAngles.ToString() : "?")}";
            }).ToList();
        }
    }
}
