using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using HexMapTools;
using UnityEngine;

namespace MapMaker;

/// <summary>
/// Builds a map's hexes beside the grid the player is on, as copies of an
/// existing hex, and places the map's props on them.  The anchor keeps its own
/// height; the map's hexes carry their own heights, tiles and walkability.
/// </summary>
public static class MapBuilder
{
    public static readonly List<HexCell> Cells = new();
    private static readonly Dictionary<long, HexView> Views = new();
    private static readonly List<PropView> PropViews = new();

    // Free space required past the map's edge before the grid will be disturbed.
    private const float Margin = 40f;
    private const float DefaultDepth = 1.2f;

    private static HexCoordinates _origin;
    private static HexCell _anchor;
    private static Vector3 _anchorPos;
    private static HexCalculator _calc;
    private static PropCatalog.Terrain _terrain;
    private static Material _defaultTile;
    private static GameObject _decor;
    private static GameObject _staging;
    private static float _bottom;
    private static float _lift;

    public static MapFile Current { get; private set; }
    public static HexCellManager Grid { get; private set; }
    /// <summary>
    /// Gives 0,0 when no map is built.
    /// </summary>
    public static (int q, int r) Anchor => _anchor != null ? (_anchor.Coordinates.X, _anchor.Coordinates.Y) : (0, 0);
    public static (int x, int y) Origin => (_origin.X, _origin.Y);
    /// <summary>The object the map's sides and props hang under.</summary>
    internal static GameObject Decor => _decor;
    /// <summary>How far the map was raised.</summary>
    internal static float Lift => _lift;
    /// <summary>
    /// Cells[0] is a Unity object, and it reads as null once destroyed.
    /// </summary>
    public static bool Ready => Grid != null && Cells.Count > 0 && Cells[0] != null;
    public static string MapsFolder => Path.Combine(Plugin.Folder, "maps");

    public static List<string> Maps()
    {
        if (!Directory.Exists(MapsFolder)) return new List<string>();
        return Directory.GetFiles(MapsFolder, "*.json")
            .Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
    }

    internal static Material DefaultTile => _defaultTile;

    /// <summary>A map's file: named as a map, or already a path.</summary>
    public static string PathOf(string map) => File.Exists(map) ? map : Path.Combine(MapsFolder, map + ".json");

    public static string Build(string map)
    {
        var path = PathOf(map);
        if (!File.Exists(path))
            throw new FileNotFoundException($"no map '{map}' (maps: {string.Join(", ", Maps())})");
        return Build(MapFile.Load(path));
    }

    /// <summary>
    /// The hex grid a map belongs on: the town's normally, a quest island's when
    /// the player is on one.
    /// </summary>
    public static HexCellManager GridHere()
    {
        var island = PortalManager.Instance != null ? PortalManager.Instance.CurrentIsland : null;
        return island != null ? island.HexCellManager : HexCellManager.instance;
    }

    /// <summary>
    /// Anchor/origin are in the grid's own coordinates.  Default origin sits
    /// clear of every hex already on the grid.  A given origin shifts the whole
    /// layout.  lift raises the map's hexes above the anchor.
    /// </summary>
    public static string Build(MapFile file, (int q, int r)? anchor = null, (int x, int y)? origin = null, float lift = 0f,
                               bool room = false)
    {
        var island = PortalManager.Instance != null ? PortalManager.Instance.CurrentIsland : null;
        var grid = GridHere()
            ?? throw new InvalidOperationException("no hex grid: a map hangs off the town's or a quest island's grid");
        if (!room && MapRoom.Placed) throw new InvalidOperationException(MapRoom.Busy);
        // The previous map is torn down first. This is why the room check comes before it: a
        // placed room would otherwise be forgotten along with the map.
        Discard();

        var terrain = PropCatalog.Of(file);
        var layout = file.Layout();
        if (layout.Count == 0) throw new InvalidOperationException($"map '{file.name}' has no hexes");
        int ax, ay;
        if (anchor.HasValue)
        {
            (ax, ay) = anchor.Value;
            _anchor = grid.FastCells.FirstOrDefault(c => c != null && c.Coordinates.X == ax && c.Coordinates.Y == ay);
        }
        else
        {
            _anchor = PickAnchor(grid);
        }
        if (_anchor == null)
            throw new InvalidOperationException(anchor.HasValue
                ? $"no island hex at {anchor} to copy (is everyone on the same island?)"
                : "no flat walkable hex here to copy");
        _calc = ((HexGrid)AccessTools.Field(typeof(HexCellManager), "hexGrid").GetValue(grid)).HexCalculator;
        _anchorPos = _calc.HexToPosition(_anchor.Coordinates);
        _lift = lift;
        _terrain = terrain;
        // Falls back in order: the map's named tile, then the anchor's own material, then the
        // terrain's most used tile.
        _defaultTile = TileMaterial(file.tile) ?? _anchor.GetComponent<MeshRenderer>()?.sharedMaterial
            ?? TileMaterial(PropCatalog.For(file.terrain).TileUse.OrderByDescending(kv => kv.Value).Select(kv => kv.Key).FirstOrDefault());
        if (origin.HasValue)
        {
            int ox, oy;
            (ox, oy) = origin.Value;
            _origin = new HexCoordinates(ox, oy, 0f);
        }
        else
        {
            var span = layout.Keys.Max(k => Distance(k.q, k.r, 0, 0));
            var step = (_calc.HexToPosition(new HexCoordinates(_anchor.Coordinates.X + 1, _anchor.Coordinates.Y, 0f))
                        - _anchorPos);
            // Only the horizontal spacing counts. Any height difference between neighbouring hex
            // positions would inflate the step and shorten the distance.
            step.y = 0f;
            float clear = 0f;
            // On an island only its own hexes are measured. The grid's list may also hold hexes
            // from elsewhere.
            foreach (var c in (island?.AllHexes ?? grid.FastCells))
                if (c != null) clear = Mathf.Max(clear, Vector3.Dot(c.transform.position - _anchor.transform.position, step.normalized));
            // Hex steps from the anchor to the map's centre. It clears the farthest existing hex
            // along +q, adds Margin, then adds the map's radius so the nearest edge also clears.
            // For example, with clear 30, Margin 40 and step 2, that is 35 steps plus a span of 6,
            // giving 41.
            var d = Mathf.CeilToInt((clear + Margin) / step.magnitude) + span;
            _origin = new HexCoordinates(_anchor.Coordinates.X + d, _anchor.Coordinates.Y, 0f);
        }

        _decor = new GameObject($"MapMaker {file.name}");
        _decor.transform.SetParent(grid.transform, false);
        _staging = new GameObject("staging");
        _staging.SetActive(false);
        _staging.transform.SetParent(_decor.transform, false);
        Grid = grid;
        Current = file;
        // The foot must be known before MakeHex, because each hex's side is stretched down to it.
        _bottom = Bottom(layout.Values);
        // Every hex is made before any is added to the grid, so the grid receives the whole set in
        // one call.
        foreach (var h in layout.Values) MakeHex(h);
        grid.AddCells(Cells);
        // Heights are set only after AddCells, because SetHeightValue reads from the grid the
        // cells now belong to.
        foreach (var cell in Cells) SetHeight(cell);
        grid.SetCameraBounds();
        var placed = 0;
        var skipped = new List<string>();
        foreach (var p in file.props)
        {
            if (AddProp(p, out var why) != null) placed++; else skipped.Add(why);
        }
        if (skipped.Count > 0)
            Plugin.ModLog.LogWarning($"MapMaker: '{file.name}': not placed: " + string.Join(", ", skipped));
        var note = $"'{file.name}' ({file.terrain}): {Cells.Count} hexes ({Cells.Count(c => !c.IsWalkable)} impassable), " +
                   $"{placed}/{file.props.Length} props, centre {WorldOf(0, 0, 0f)}";
        Plugin.ModLog.LogInfo($"MapMaker: built {note}");
        var cutOff = file.CutOffNote();
        if (cutOff != "") Plugin.ModLog.LogWarning($"MapMaker: '{file.name}': {cutOff}");
        return note;
    }

    /// <summary>An existing, flat, walkable hex on the grid, to copy from.</summary>
    internal static HexCell PickAnchor(HexCellManager grid)
    {
        var flat = grid.FastCells
            .Where(c => c != null && c.IsValid && c.IsWalkable && c.enabled
                        && Mathf.Abs(c.transform.localPosition.z) < 0.01f);
        // A bare hex is preferred: the copies would carry whatever stands on it.
        return flat.FirstOrDefault(Bare) ?? flat.FirstOrDefault();
    }

    /// <summary>
    /// No event, no navigation hex, and no cloned child standing on it.
    /// </summary>
    private static bool Bare(HexCell c)
    {
        if (c.isEvent || c.eventObj != null || c.GetComponent<NavigationHex>() != null) return false;
        for (var i = 0; i < c.transform.childCount; i++)
            if (c.transform.GetChild(i).name.EndsWith("(Clone)")) return false;
        return true;
    }

    /// <summary>
    /// The map's own transforms, its hexes and its decoration, with where each stands.
    /// </summary>
    internal static List<(Transform transform, Vector3 at)> Parts()
    {
        return Views.Values.Where(v => v.Cell != null).Select(v => v.Cell.transform)
            .Append(_decor.transform)
            .Select(t => (t, t.position)).ToList();
    }

    /// <summary>Carries objects to their places, a frame at a time.</summary>
    private static IEnumerator Glide(List<(Transform transform, Vector3 to)> parts,
        Func<bool> still, Action done)
    {
        var w = WorldMapGenerator.instance;
        var speed = w != null && w.riseSpeed > 0f ? w.riseSpeed : 4f;
        var snap = w != null && w.riseSnapDistance > 0f ? w.riseSnapDistance : 0.005f;
        while (still())
        {
            var moving = false;
            foreach (var (t, to) in parts)
            {
                if (t == null) continue;
                // Each frame covers a fraction of the remaining gap, deltaTime × speed. This eases
                // out and does not run at a fixed speed.
                var at = Vector3.Lerp(t.position, to, Time.deltaTime * speed);
                // Lerp alone never arrives exactly, so a part within the snap distance is placed
                // at its target. The loop ends once no part is still moving.
                if ((at - to).sqrMagnitude <= snap * snap) at = to; else moving = true;
                t.position = at;
            }
            if (!moving) break;
            yield return null;
        }
        done();
    }

    /// <summary>
    /// Removes the map, unless a room is placed on it; sink lets it drop away first.
    /// </summary>
    public static void Remove(bool sink = false)
    {
        if (MapRoom.Placed) { Plugin.ModLog.LogWarning($"MapMaker: not removed: {MapRoom.Busy}"); return; }
        Discard(sink);
    }

    internal static void Discard(bool sink = false)
    {
        MapRoom.Forget();
        // Sinking needs both a grid and a decor object. Without them it falls through to the
        // immediate teardown.
        if (sink && Grid != null && _decor != null)
        {
            // Cells leave the grid at once even while they are still visibly falling, so nothing
            // can path onto them.
            foreach (var cell in Cells) Unregister(cell);
            var parts = Parts();
            // Colliders off at once: a map nobody stands on must not stop anyone.
            foreach (var (t, _) in parts)
                foreach (var col in t.GetComponentsInChildren<Collider>()) col.enabled = false;
            var w = WorldMapGenerator.instance;
            var drop = w != null && w.fallDropY > 0f ? w.fallDropY : 30f;
            var down = parts.Select(p => (p.transform, p.at + Vector3.down * drop)).ToList();
            Plugin.Run(Glide(down, () => true, () =>
            {
                // Destroys happen only when the glide ends. Parts that were already destroyed are
                // skipped through the null check.
                foreach (var (t, _) in down) if (t != null) UnityEngine.Object.Destroy(t.gameObject);
            }), "map sink", true);
        }
        else
        {
            if (Grid != null)
            {
                foreach (var cell in Cells) Unregister(cell);
                foreach (var v in Views.Values)
                    if (v.Cell != null) UnityEngine.Object.Destroy(v.Cell.gameObject);
            }
            if (_decor != null) UnityEngine.Object.Destroy(_decor);
        }
        // State is cleared right away, even while a sink is still running. The coroutine holds
        // only its own list of transforms.
        Reset();
    }

    /// <summary>
    /// Hands the built decoration to the caller and forgets the map.
    /// </summary>
    internal static GameObject Detach()
    {
        Drop();
        var decor = _decor;
        // The decor survives. Hex cells are left untouched and still registered with the grid, and
        // the caller takes ownership of them.
        Reset();
        return decor;
    }

    private static void Reset()
    {
        _decor = null;
        Cells.Clear();
        Views.Clear();
        PropViews.Clear();
        _carried = null;
        Grid = null;
        Current = null;
        _anchor = null;
        _lift = 0f;
    }

    /// <summary>Sets a hex's variation, adding the hex if it is not there.</summary>
    public static HexCell SetHex(HexEntry h)
    {
        if (!Ready) throw new InvalidOperationException("no map built");
        // Heights are kept between -0.9 and 4.
        h.height = Mathf.Clamp(h.height, -0.9f, 4f);
        // The map's foot counts the hex being changed at its new height.
        var foot = Bottom(Views.Values.Select(v => v.Entry).Where(e => e.q != h.q || e.r != h.r).Append(h));
        if (Views.TryGetValue(Key(h.q, h.r), out var view))
        {
            // This is measured against the height last applied, not the entry. The entry may be
            // the same object that was edited in place through HexAt.
            var rise = h.height - view.Height;
            view.Entry = h;
            // A prop standing on the hex rides its rise.
            if (Mathf.Abs(rise) > 0.0001f)
                foreach (var pv in PropViews.Where(p => p.Entry.q == h.q && p.Entry.r == h.r && p.Go != null))
                    pv.Go.transform.position += Vector3.up * rise;
            Apply(view);
        }
        else
        {
            view = MakeHex(h);
            Grid.AddCells(new List<HexCell> { view.Cell });
            Grid.SetCameraBounds();
        }
        SetHeight(view.Cell);
        // Only when the foot moves are all sides rebuilt; otherwise only this hex's side was
        // redone in Apply.
        if (Mathf.Abs(foot - _bottom) > 0.0001f)
        {
            _bottom = foot;
            foreach (var v in Views.Values) Side(v);
        }
        return view.Cell;
    }

    /// <summary>Removes a hex and anything on it.  False if it was not there.</summary>
    public static bool RemoveHex(int q, int r)
    {
        if (!Views.TryGetValue(Key(q, r), out var view)) return false;
        // The list is copied with ToList because RemoveProp changes PropViews while it is being
        // walked.
        foreach (var pv in PropViews.Where(p => p.Entry.q == q && p.Entry.r == r).ToList()) RemoveProp(pv.Entry);
        // Unregister runs before the cell is dropped from Cells. Destroy is deferred to the end of
        // the frame, so the grid must let go of the cell first.
        Unregister(view.Cell);
        Cells.Remove(view.Cell);
        Views.Remove(Key(q, r));
        if (view.Cell != null) UnityEngine.Object.Destroy(view.Cell.gameObject);
        if (view.Side != null) UnityEngine.Object.Destroy(view.Side);
        return true;
    }

    /// <summary>The live entry for a hex of ours, to edit.</summary>
    public static HexEntry HexAt(int q, int r) => Views.TryGetValue(Key(q, r), out var v) ? v.Entry : null;

    private static HexView MakeHex(HexEntry h)
    {
        h.height = Mathf.Clamp(h.height, -0.9f, 4f);
        var go = UnityEngine.Object.Instantiate(_anchor.gameObject, Grid.transform);
        StripRuntimeAdditions(go);
        go.name = $"Map Hex {h.q},{h.r}";
        EnsureVisible(go);
        var cell = go.GetComponent<HexCell>();
        // Map coordinates are offsets from the origin, so map hex 0,0 lands on _origin.
        cell.Coordinates = new HexCoordinates(_origin.X + h.q, _origin.Y + h.r, 0f);
        cell.isEventHexNeighbor = cell.isEvent = cell.isJob = cell.eventCompleted = false;
        cell.spawnPointTeam1 = cell.spawnPointTeam2 = cell.shrineSpawn = false;
        cell.eventObj = null;
        StripRuntimeOverlays(cell);
        var view = new HexView { Entry = h, Cell = cell };
        Views[Key(h.q, h.r)] = view;
        Cells.Add(cell);
        Apply(view);
        return view;
    }

    /// <summary>Gives a copied hex a renderer of its collider's mesh when it has none.</summary>
    private static void EnsureVisible(GameObject go)
    {
        if (go.GetComponent<MeshRenderer>() != null) return;
        var mesh = go.GetComponent<MeshCollider>()?.sharedMesh
                   ?? throw new InvalidOperationException("the hexes here have no mesh to copy");
        if (go.GetComponent<MeshFilter>() == null) go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>();
    }

    /// <summary>Writes an entry onto its object: position, tile, walkability, side.</summary>
    private static void Apply(HexView view)
    {
        var h = view.Entry;
        var cell = view.Cell;
        var go = cell.gameObject;
        go.transform.position = WorldOf(h.q, h.r, h.height);
        view.Height = h.height;
        var tile = TileMaterial(h.tile) ?? _defaultTile;
        // An impassable hex shows a darkened copy of its tile. Both the material and the hex type
        // follow h.Impassable.
        go.GetComponent<MeshRenderer>().sharedMaterial = h.Impassable ? Blocked(tile) : tile;
        cell.islandHexType = h.Impassable ? IslandHexType.Impassable : IslandHexType.Plain;
        cell.enabled = true;
        go.SetActive(true);
        // Walkability is recomputed after islandHexType changes.
        cell.ProcessWalkable();
        Side(view);
    }

    /// <summary>
    /// The tile with its colours darkened, for an impassable hex.  Each tile
    /// gets its own copy, made once: a tile is shared, the tint must not be.
    /// </summary>
    private const float BlockedShade = 0.45f;
    private static readonly Dictionary<Material, Material> _blocked = new();

    private static Material Blocked(Material tile)
    {
        if (tile == null) return null;
        // The null check remakes the tint if a cached material was destroyed.
        if (_blocked.TryGetValue(tile, out var dark) && dark != null) return dark;
        dark = new Material(tile) { name = tile.name + " (impassable)" };
        foreach (var prop in new[] { "_Color", "_BaseColor", "_Tint" })
        {
            if (!dark.HasProperty(prop)) continue;
            var c = dark.GetColor(prop);
            dark.SetColor(prop, new Color(c.r * BlockedShade, c.g * BlockedShade, c.b * BlockedShade, c.a));
        }
        _blocked[tile] = dark;
        return dark;
    }

    private static void SetHeight(HexCell cell)
    {
        cell.Coordinates = HexUtility.SetHeightValue(cell.Coordinates, Grid);
    }

    /// <summary>
    /// A hex arrives as the anchor's full copy, with whatever was standing on
    /// it cloned along: its event scripts and cloned children are removed.
    /// </summary>
    private static void StripRuntimeAdditions(GameObject go)
    {
        foreach (var script in go.GetComponents<Component>())
            if (script is NavigationHex || script is EventClicker) UnityEngine.Object.DestroyImmediate(script);
        // Walks backward because children are removed during the loop.
        for (var i = go.transform.childCount - 1; i >= 0; i--)
        {
            var child = go.transform.GetChild(i);
            if (child.name.EndsWith("(Clone)") || child.GetComponentInChildren<EventClicker>(true) != null)
                UnityEngine.Object.DestroyImmediate(child.gameObject);
        }
    }

    /// <summary>
    /// Clears the overlay fields a copy shares with its anchor, so the hex
    /// makes its own overlays on its next refresh.
    /// </summary>
    private static readonly string[] OverlayObjects = { "overlay", "overlayBorderObj", "_AreaIndicator" };
    private static readonly string[] OverlayRefs =
        { "overlayHighlight", "overlayBorderHighlight", "overlayBorderObjMaterial", "_AreaIndicatorRenderer", "overlayLight" };

    private static void StripRuntimeOverlays(HexCell cell)
    {
        foreach (var name in OverlayObjects)
        {
            var f = AccessTools.Field(typeof(HexCell), name);
            if (f == null) continue;
            // Only an overlay parented under this copy is destroyed. An overlay still pointing at
            // the anchor's object is only unlinked.
            if (f.GetValue(cell) is GameObject overlay && overlay != null && overlay.transform.IsChildOf(cell.transform))
                UnityEngine.Object.DestroyImmediate(overlay);
            f.SetValue(cell, null);
        }
        foreach (var name in OverlayRefs)
        {
            var f = AccessTools.Field(typeof(HexCell), name);
            if (f == null) continue;
            // A reference into this copy's own children is kept. Only references reaching outside
            // the copy, which are shared with the anchor, are cleared.
            if (f.GetValue(cell) is Component c && c != null && c.transform.IsChildOf(cell.transform)) continue;
            f.SetValue(cell, null);
        }
        AccessTools.Field(typeof(HexCell), "overlayMarkersSet")?.SetValue(cell, false);
    }

    /// <summary>
    /// A map hex removed from the grid: out of its key slot and its list,
    /// or the grid keeps computing against a hex that is no longer there.
    /// </summary>
    internal static void Unregister(HexCell c)
    {
        if (c == null || Grid == null) return;
        var keys = AccessTools.Field(typeof(HexCellManager), "cells").GetValue(Grid);
        ((HexContainer<HexCell>)keys)?.Remove(c.Coordinates);
        Grid.FastCells.Remove(c);
    }

    /// <summary>The map's foot, below its lowest hex.</summary>
    private static float Bottom(IEnumerable<HexEntry> hexes) =>
        Mathf.Min(0f, hexes.Select(e => e.height).DefaultIfEmpty(0f).Min())
        - (Current?.depth > 0f ? Current.depth : DefaultDepth);

    private static Material TileMaterial(string name)
    {
        if (string.IsNullOrEmpty(name) || _terrain == null) return null;
        if (_terrain.Tiles.TryGetValue(name, out var m)) return m;
        Plugin.ModLog.LogWarning($"MapMaker: no tile material '{name}' in {Where(_terrain)}");
        return null;
    }

    private static string Where(PropCatalog.Terrain t) =>
        t == null ? "no terrain" : t.Mixed ? "any terrain's rooms" : $"{t.Type}'s rooms";

    // ------------------------------------------------------------------
    // The map's sides: a copy of each hex's tile, stretched down to the
    // map's foot.
    // ------------------------------------------------------------------

    private static void Side(HexView view)
    {
        var cell = view.Cell;
        if (view.Side != null) UnityEngine.Object.Destroy(view.Side);
        var go = cell.gameObject;
        var side = new GameObject("Map Hex Side");
        side.transform.SetParent(_decor.transform, false);
        side.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        var skin = new GameObject("tile");
        skin.transform.SetParent(side.transform, false);
        skin.transform.SetPositionAndRotation(go.transform.position, go.transform.rotation);
        skin.transform.localScale = go.transform.localScale;
        skin.AddComponent<MeshFilter>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
        var mr = skin.AddComponent<MeshRenderer>();
        mr.sharedMaterials = go.GetComponent<MeshRenderer>().sharedMaterials;
        var box = Bounds(skin);
        // Moves the tile so its top centre sits at the side object's origin. Scaling the side on y
        // then stretches the tile downward from its top face and leaves that face in place.
        skin.transform.position -= new Vector3(box.center.x, box.max.y, box.center.z);
        // The distance from the hex's top down to the map's foot, which is _bottom below the
        // raised anchor height. A hex at height 2 with a foot of -1.2 gives a depth of about 3.2
        // plus the tile's own offset.
        var depth = box.max.y - (_anchor.transform.position.y + _lift + _bottom);
        // Sits 0.005 below the hex top, so the stretched copy stays under the real hex's face
        // instead of fighting it for the same depth.
        side.transform.position = new Vector3(box.center.x, box.max.y - 0.005f, box.center.z);
        // Never shrinks a tile: the scale is at least 1. The 0.01 floor keeps a flat mesh from
        // dividing by zero.
        side.transform.localScale = new Vector3(1f, Mathf.Max(depth, box.size.y) / Mathf.Max(box.size.y, 0.01f), 1f);
        view.Side = side;
    }

    // ------------------------------------------------------------------
    // Props
    // ------------------------------------------------------------------

    private const float CarryLift = 0.35f;
    private static GameObject _carried;
    private const float TrunkWidth = 1.4f;
    private const float WideBlocker = 2.2f;
    private static readonly string[] Plants = { "Tree", "Bush", "Hedge", "Plant" };

    /// <summary>Places a prop on its hex; null, with the reason, if it cannot.</summary>
    public static GameObject AddProp(PropEntry p, out string why)
    {
        why = null;
        var prop = PropCatalog.Find(_terrain, p.name);
        if (prop == null)
        {
            why = $"{p.name} (not in {Where(_terrain)})";
            return null;
        }
        if (!Views.TryGetValue(Key(p.q, p.r), out var view))
        {
            why = $"{p.name}@{p.q},{p.r} (no hex)";
            return null;
        }
        var scale = p.scale > 0f ? p.scale : 1f;
        var turn = Quaternion.AngleAxis(p.rot, Vector3.up);
        var at = view.Cell.transform.position;
        // Offset is rotated and scaled so the prop's pivot lands where it should on the hex. The
        // dx and dz nudges are applied after turning, in world axes.
        var go = Copy(prop, at - turn * prop.Offset * scale + new Vector3(p.dx, 0f, p.dz),
            turn * prop.Source.transform.rotation, prop.Source.transform.lossyScale * scale, at.y);
        PropViews.Add(new PropView { Entry = p, Go = go });
        return go;
    }

    /// <summary>Removes a placed prop.  False if it was not placed.</summary>
    public static bool RemoveProp(PropEntry p)
    {
        var view = PropViews.FirstOrDefault(v => ReferenceEquals(v.Entry, p));
        if (view == null) return false;
        if (view.Go != null) UnityEngine.Object.Destroy(view.Go);
        PropViews.Remove(view);
        return true;
    }

    /// <summary>Shows a prop hovering over a hex, without colliders, as it is being placed.</summary>
    public static bool Carry(PropEntry p, int q, int r, out string why)
    {
        why = null;
        if (!Ready)
        {
            why = "no map built";
            return false;
        }
        var prop = PropCatalog.Find(_terrain, p.name);
        if (prop == null)
        {
            why = $"{p.name} (not in {Where(_terrain)})";
            return false;
        }
        var scale = p.scale > 0f ? p.scale : 1f;
        var turn = Quaternion.AngleAxis(p.rot, Vector3.up);
        var ground = HexAt(q, r)?.height ?? 0f;
        var at = WorldOf(q, r, ground) - turn * prop.Offset * scale + new Vector3(p.dx, CarryLift, p.dz);
        // The copy is reused while the same prop is carried and rebuilt when the prop changes.
        // Carry's name check depends on Copy naming the object prop.Key.
        if (_carried == null || _carried.name != prop.Key)
        {
            Drop();
            _carried = Copy(prop, at, turn * prop.Source.transform.rotation, prop.Source.transform.lossyScale * scale, ground);
            foreach (var col in _carried.GetComponentsInChildren<Collider>(true)) col.enabled = false;
        }
        else
        {
            _carried.transform.SetPositionAndRotation(at, turn * prop.Source.transform.rotation);
            _carried.transform.localScale = prop.Source.transform.lossyScale * scale;
        }
        return true;
    }

    public static void Drop()
    {
        if (_carried != null) UnityEngine.Object.Destroy(_carried);
        _carried = null;
    }

    /// <summary>
    /// A prop's copy, its sightline blockers given box colliders; a plant's
    /// blockers are trimmed to a trunk.
    /// </summary>
    private static GameObject Copy(PropCatalog.Prop prop, Vector3 position, Quaternion rotation, Vector3 scale, float ground)
    {
        // The copy is made under an inactive parent, so no Awake or OnEnable runs before its
        // colliders are reworked.
        var go = UnityEngine.Object.Instantiate(prop.Source, position, rotation, _staging.transform);
        go.name = prop.Key;
        go.transform.localScale = scale;
        foreach (var quality in go.GetComponentsInChildren<MaterialsByQualityObject>(true))
            UnityEngine.Object.DestroyImmediate(quality);
        var tall = Plants.Any(word => prop.Key.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0);
        foreach (var blocker in go.GetComponentsInChildren<LOSBlocker>(true))
        {
            var shapes = new List<Bounds>();
            var mesh = blocker.GetComponent<MeshFilter>();
            if (mesh != null && mesh.sharedMesh != null) shapes.Add(mesh.sharedMesh.bounds);
            var colliders = blocker.GetComponents<Collider>();
            if (colliders.Length > 0)
            {
                // A blocker that already has colliders is left alone unless it is a plant.
                if (!tall) continue;
                var kept = false;
                foreach (var col in colliders)
                {
                    if (!Shape(col, out var b)) continue;
                    shapes.Add(b);
                    // A collider wide across the ground is replaced by the trimmed box.
                    if (Wide(blocker.transform, b)) { col.enabled = false; kept = true; }
                }
                if (!kept) continue;
            }
            if (shapes.Count == 0) continue;
            var fit = shapes[0];
            foreach (var b in shapes) fit.Encapsulate(b);
            var box = blocker.gameObject.AddComponent<BoxCollider>();
            box.center = fit.center;
            box.size = fit.size;
            if (tall) Trunk(box, ground);
        }
        go.SetActive(true);
        // worldPositionStays is true, so the position worked out in world space survives the move
        // under decor.
        go.transform.SetParent(_decor.transform, true);
        return go;
    }

    private static int Vertical(Transform t)
    {
        var axis = t.InverseTransformDirection(Vector3.up);
        var x = Mathf.Abs(axis.x);
        var y = Mathf.Abs(axis.y);
        var z = Mathf.Abs(axis.z);
        // Returns the local axis, 0, 1 or 2, that lies closest to world up.
        return x > y ? (x > z ? 0 : 2) : (y > z ? 1 : 2);
    }

    /// <summary>
    /// Whether a shape reaches further than a blocker may along either of the
    /// object's horizontal axes.
    /// </summary>
    private static bool Wide(Transform t, Bounds shape)
    {
        var up = Vertical(t);
        for (var a = 0; a < 3; a++)
        {
            if (a == up) continue;
            // Widths are compared in world units: local size times that axis's scale, against 2.2.
            if (shape.size[a] * Mathf.Abs(t.lossyScale[a]) > WideBlocker) return true;
        }
        return false;
    }

    private static bool Shape(Collider collider, out Bounds shape)
    {
        shape = default;
        if (collider is MeshCollider mc && mc.sharedMesh != null) shape = mc.sharedMesh.bounds;
        else if (collider is BoxCollider bc) shape = new Bounds(bc.center, bc.size);
        else return false;
        return true;
    }

    /// <summary>
    /// Narrows a blocker to a trunk's width and stretches it down to the ground.
    /// </summary>
    private static void Trunk(BoxCollider box, float ground)
    {
        var t = box.transform;
        var scale = t.lossyScale;
        var center = box.center;
        var size = box.size;
        var up = Vertical(t);
        for (var a = 0; a < 3; a++)
        {
            if (a == up)
            {
                // The vertical extent reaches the ground.
                var low = t.InverseTransformPoint(new Vector3(t.position.x, ground, t.position.z))[a];
                // The box is extended down to the ground point, or up to it if the box lies below
                // it, without losing its own extent.
                var lo = Mathf.Min(center[a] - size[a] / 2, low);
                var hi = Mathf.Max(center[a] + size[a] / 2, low);
                center[a] = (lo + hi) / 2;
                size[a] = hi - lo;
                continue;
            }
            // TrunkWidth is in world units, so it is divided by the axis scale to get local units.
            // The 0.01 floor guards against a zero scale.
            var width = TrunkWidth / Mathf.Max(Mathf.Abs(scale[a]), 0.01f);
            if (size[a] <= width) continue;
            var half = (size[a] - width) / 2;
            // This moves the centre as close to the pivot as the old box allows while keeping the
            // narrowed box inside it. For example, a centre of 3, a size of 4 and a width of 1
            // give a clamp between 1.5 and 4.5, which becomes 1.5.
            center[a] = Mathf.Clamp(0f, center[a] - half, center[a] + half);
            size[a] = width;
        }
        box.center = center;
        box.size = size;
    }

    /// <summary>
    /// The meshes of an object that are shown: none under an inactive child.
    /// </summary>
    internal static IEnumerable<MeshFilter> ShownMeshes(GameObject go)
    {
        foreach (var mf in go.GetComponentsInChildren<MeshFilter>(true))
        {
            if (mf.sharedMesh == null) continue;
            var hidden = false;
            // A mesh counts as hidden only if something between it and go is inactive. go's own
            // active state is ignored, which lets staged copies be measured.
            for (var t = mf.transform; t != null && t != go.transform; t = t.parent)
                if (!t.gameObject.activeSelf) { hidden = true; break; }
            if (!hidden) yield return mf;
        }
    }

    internal static Bounds Bounds(GameObject go)
    {
        Bounds? all = null;
        foreach (var mf in ShownMeshes(go))
        {
            var local = mf.sharedMesh.bounds;
            for (var i = 0; i < 8; i++)
            {
                var world = mf.transform.TransformPoint(local.center + Vector3.Scale(local.extents,
                    new Vector3(i % 2 == 0 ? -1 : 1, (i / 2) % 2 == 0 ? -1 : 1, i < 4 ? -1 : 1)));
                if (all == null) all = new Bounds(world, Vector3.zero);
                else { var b = all.Value; b.Encapsulate(world); all = b; }
            }
        }
        // With no shown mesh, the result is a zero-size box at the object.
        return all ?? new Bounds(go.transform.position, Vector3.zero);
    }

    /// <summary>
    /// Packs q into the high 32 bits and r into the low 32 bits, so each pair gets its own key.
    /// Casting r to uint keeps a negative r from sign-extending over q: (1, -1) gives 0x1_FFFFFFFF,
    /// not -1.
    /// </summary>
    private static long Key(int q, int r) => (long)q << 32 ^ (uint)r;

    /// <summary>
    /// The map's hex under a character or hex, as the pair a prop is placed by;
    /// null if the hex is not one of ours (the game's hexes share the grid).
    /// </summary>
    public static (int q, int r)? QR(object hexOrCharacter)
    {
        var cell = (hexOrCharacter as HexCell)
            ?? (hexOrCharacter as Character)?.Cell;
        if (cell == null || !Ready) return null;
        var q = cell.Coordinates.X - _origin.X;
        var r = cell.Coordinates.Y - _origin.Y;
        // A hex sitting under another island's coordinates must not pass.
        return Views.TryGetValue(Key(q, r), out var view) && view.Cell == cell ? (q, r) : null;
    }

    public static string Where(object hexOrCharacter)
    {
        var qr = QR(hexOrCharacter);
        return qr is { } p ? $"{p.q},{p.r}" : null;
    }

    /// <summary>
    /// A map hex's centre at a height, placed relative to the anchor hex.
    /// </summary>
    public static Vector3 WorldOf(int q, int r, float height)
    {
        return _anchor.transform.position + (_calc.HexToPosition(new HexCoordinates(_origin.X + q, _origin.Y + r, 0f))
            - _anchorPos) + Vector3.up * (height + _lift);
    }

    /// <summary>
    /// The hex under a ray: ours at their own heights first, highest first,
    /// ground after.
    /// </summary>
    public static bool Pick(Ray ray, out int q, out int r, out bool exists)
    {
        q = r = 0;
        exists = false;
        if (!Ready) return false;
        // Tests each distinct hex height from the top down. A ray hits the highest hex it crosses
        // before a lower one behind it.
        foreach (var h in Views.Values.Select(v => v.Entry.height).Distinct().OrderByDescending(h => h))
        {
            if (HexOnPlane(ray, h, out q, out r)
                && Views.TryGetValue(Key(q, r), out var view)
                && Mathf.Abs(view.Entry.height - h) < 0.001f)
            {
                exists = true;
                return true;
            }
        }
        // Falls back to the height-zero plane. The q,r found there may not be one of ours, which
        // exists reports as false.
        return HexOnPlane(ray, 0f, out q, out r);
    }

    private static bool HexOnPlane(Ray ray, float height, out int q, out int r)
    {
        q = r = 0;
        var plane = new Plane(Vector3.up, _anchor.transform.position + Vector3.up * (height + _lift));
        if (!plane.Raycast(ray, out var d)) return false;
        // Moves the hit point into the calculator's frame relative to the anchor. This mirrors
        // WorldOf, which adds the same offset the other way.
        var local = ray.GetPoint(d) - _anchor.transform.position + _anchorPos;
        local.y = _anchorPos.y;
        var c = _calc.HexFromPosition(local);
        q = c.X - _origin.X;
        r = c.Y - _origin.Y;
        return true;
    }

    /// <summary>Axial distance between two hexes.</summary>
    public static int Distance(int q1, int r1, int q2, int r2)
    {
        var x = q1 - q2;
        var y = r1 - r2;
        // The cube distance with z = -x - y. From 0,0 to 2,-1 is (2+1+1)/2 = 2.
        return (Math.Abs(x) + Math.Abs(y) + Math.Abs(x + y)) / 2;
    }

    /// <summary>
    /// A look at the built map: the camera released from the player, zoomed
    /// and centred on hex q,r.
    /// </summary>
    public static string Look(int q = 0, int r = 0, float zoom = 6f)
    {
        var cam = CameraController.instance;
        AccessTools.Method(typeof(CameraController), "BreakFromPlayerLock").Invoke(cam, null);
        cam.SetZoom(zoom, true);
        // An unbuilt hex falls back to its place at height zero.
        cam.SnapToPosition(Cell(q, r)?.transform.position ?? WorldOf(q, r, 0));
        return $"camera on ({q}, {r}), zoom {zoom}";
    }

    public static void Unlook() => CameraController.instance.SnapToCurrentlySelectedCharacter();

    /// <summary>A map's hex at a QR.</summary>
    public static HexCell Cell(int q, int r) => Views.TryGetValue(Key(q, r), out var v) ? v.Cell : null;

    private sealed class HexView
    {
        public HexEntry Entry;
        public HexCell Cell;
        public GameObject Side;
        public float Height;
    }

    private sealed class PropView
    {
        public PropEntry Entry;
        public GameObject Go;
    }
}
