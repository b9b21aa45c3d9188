// Plain stand-in for the game's hex grid (HexMapTools and the global hex, island and room types),
// written for this project with only the members the Map Maker mod calls. Not the game's code.
// Grid coordinates are axial (X = q, Y = r), pointy-top: x = s·√3·(q + r/2), z = −s·1.5·r, with y up.
// An island's hexes are children of its HexCellManager, whose transform is turned so that a hex's
// local z is its height.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HexMapTools;
using UnityEngine;

namespace HexMapTools
{
    public struct HexCoordinates
    {
        public HexCoordinates(int x, int y, float h) { X = x; Y = y; H = h; }
        public int X { get; }
        public int Y { get; }
        /// <summary>The hex's height, as HexUtility.SetHeightValue fills it in.</summary>
        public float H { get; }
        public override string ToString() => $"({X}, {Y})";
    }

    public class HexCalculator
    {
        private const float Sqrt3 = 1.7320508f;

        /// <param name="size">A hex's outer radius, centre to corner.</param>
        public HexCalculator(float size) { Size = size; }
        public float Size { get; }

        /// <summary>The hex's centre on the grid's ground plane (y is 0).</summary>
        public Vector3 HexToPosition(HexCoordinates c) => new Vector3(Size * Sqrt3 * (c.X + c.Y / 2f), 0f, -Size * 1.5f * c.Y);

        /// <summary>The hex a point of the ground plane lies in (y is ignored): the nearest hex by cube rounding.</summary>
        public HexCoordinates HexFromPosition(Vector3 p)
        {
            float r = -p.z / (1.5f * Size);
            float q = p.x / (Sqrt3 * Size) - r / 2f;
            float s = -q - r;
            int rq = (int)Math.Round(q), rr = (int)Math.Round(r), rs = (int)Math.Round(s);
            float dq = Math.Abs(rq - q), dr = Math.Abs(rr - r), ds = Math.Abs(rs - s);
            if (dq > dr && dq > ds) rq = -rr - rs;
            else if (dr > ds) rr = -rq - rs;
            return new HexCoordinates(rq, rr, 0f);
        }
    }

    public class HexGrid
    {
        public HexGrid(float size) { HexCalculator = new HexCalculator(size); }
        public HexCalculator HexCalculator { get; }
    }

    /// <summary>Hexes by their coordinates (the height is not part of the key).</summary>
    public class HexContainer<T> where T : class
    {
        private readonly Dictionary<(int, int), T> _items = new Dictionary<(int, int), T>();

        public T this[HexCoordinates c]
        {
            get => _items.TryGetValue((c.X, c.Y), out var v) ? v : null;
            set => _items[(c.X, c.Y)] = value;
        }

        public bool Remove(HexCoordinates c) => _items.Remove((c.X, c.Y));
    }
}

public enum IslandHexType { None = 0, Plain = 1, Impassable = 2, WalkableHex = 3, WaterHex = 4, EnemyPathSpot = 5, MinorEventNode = 6 }

/// <summary>The terrains; a terrain's rooms and enemies come from its name.</summary>
public enum TerrainType { FreewindForest = 0, Grasslands = 1, Desert = 2, Swamp = 3, Snow = 4 }

public class HexCell : MonoBehaviour
{
    public IslandHexType islandHexType = IslandHexType.None;
    public RoomInfo roomInfo;
    public List<HexCell> AttachedEventNodes = new List<HexCell>();
    public GameObject eventObj;
    public bool isEvent, isEventHexNeighbor, isJob, eventCompleted, shrineSpawn, spawnPointTeam1, spawnPointTeam2;
    internal HexCellManager manager;
    internal Character standing;
    private bool walkable;
    private bool neighborsSet;
    private List<HexCell> neighbors = new List<HexCell>();

    public HexCoordinates Coordinates { get; set; }

    /// <summary>Shown, switched on and not destroyed.</summary>
    public bool IsValid => this && enabled && gameObject.activeInHierarchy;
    /// <summary>As worked out by ProcessWalkable.</summary>
    public bool IsWalkable => walkable;
    /// <summary>The character standing on the hex (a copied hex has nobody).</summary>
    public Character Player => standing && standing.Cell == this ? standing : null;
    public bool IsEmpty => Player == null;
    public HexCell ValidEmptyNeighbor => Neighbors.FirstOrDefault(n => n.IsValid && n.IsWalkable && n.IsEmpty);

    /// <summary>The registered hexes around this one, looked up again after neighborsSet is cleared.</summary>
    public List<HexCell> Neighbors
    {
        get
        {
            if (!neighborsSet || neighbors.Any(n => !n))
            {
                neighbors = manager ? manager.Around(Coordinates).ToList() : new List<HexCell>();
                neighborsSet = true;
            }
            return neighbors;
        }
    }

    /// <summary>A plain hex becomes a walkable one; an island's ordinary (None) hexes are walkable, walls and water aren't.</summary>
    public void ProcessWalkable()
    {
        if (islandHexType == IslandHexType.Plain) islandHexType = IslandHexType.WalkableHex;
        walkable = islandHexType != IslandHexType.Impassable && islandHexType != IslandHexType.WaterHex;
    }

    internal void ForgetNeighbors() => neighborsSet = false;
}

/// <summary>One grid: its hexes by coordinates and in a list.</summary>
public class HexCellManager : MonoBehaviour
{
    public static HexCellManager instance;

    private HexGrid hexGrid = new HexGrid(1f);
    private HexContainer<HexCell> cells = new HexContainer<HexCell>();
    public List<HexCell> FastCells = new List<HexCell>();

    private void Awake() { instance = this; }

    internal HexCalculator Calculator => hexGrid.HexCalculator;

    /// <summary>Registers the hexes: by their coordinates and in FastCells; they and their neighbours look around again.</summary>
    public void AddCells(List<HexCell> cells)
    {
        foreach (var c in cells.ToList())
        {
            if (!c) continue;
            this.cells[c.Coordinates] = c;
            if (!FastCells.Contains(c)) FastCells.Add(c);
            c.manager = this;
            c.ForgetNeighbors();
            foreach (var n in Around(c.Coordinates)) n.ForgetNeighbors();
        }
    }

    internal void RemoveCell(HexCell c)
    {
        if (this.cells[c.Coordinates] == c) this.cells.Remove(c.Coordinates);
        FastCells.Remove(c);
    }

    /// <summary>This stand-in's camera keeps to no bounds: there is nothing to work out.</summary>
    public void SetCameraBounds() { }

    /// <summary>The registered hex whose ground the point stands over.</summary>
    public HexCell GetHexCellFromPos(Vector3 pos) => cells[Calculator.HexFromPosition(pos - transform.position)];

    internal HexCell At(int x, int y) => cells[new HexCoordinates(x, y, 0f)];

    internal IEnumerable<HexCell> Around(HexCoordinates c)
    {
        foreach (var (dq, dr) in new[] { (1, 0), (1, -1), (0, -1), (-1, 0), (-1, 1), (0, 1) })
        {
            var n = At(c.X + dq, c.Y + dr);
            if (n) yield return n;
        }
    }

    /// <summary>The world position of a hex of this grid at a height above the grid.</summary>
    internal Vector3 WorldOf(int x, int y, float height) =>
        transform.position + Calculator.HexToPosition(new HexCoordinates(x, y, 0f)) + Vector3.up * height;
}

public static class HexUtility
{
    /// <summary>The coordinates with H set to the height of the grid's hex there (unchanged when there is none).</summary>
    public static HexCoordinates SetHeightValue(HexCoordinates c, HexCellManager manager)
    {
        var cell = manager ? manager.At(c.X, c.Y) : null;
        return cell ? new HexCoordinates(c.X, c.Y, cell.transform.position.y - manager.transform.position.y) : c;
    }
}

public class Island : MonoBehaviour
{
    public HexCellManager HexCellManager;
    public List<HexCell> AllHexes = new List<HexCell>();
    public List<RoomInfo> Rooms = new List<RoomInfo>();
    public TerrainType TerrainType;
}

/// <summary>One room of an island: hidden below until the party's choice at a navigation circle raises it.</summary>
public class RoomInfo : MonoBehaviour
{
    public bool IsHidden, Removed;
    public HexCell connectionHex;
    public HexCell MainEventNode;
    public List<HexCell> Hexes = new List<HexCell>();
    public List<HexCell> EventNodes = new List<HexCell>();
    public List<HexCell> MinorEventNodes = new List<HexCell>();
    public List<HexCell> ShopNodes = new List<HexCell>();
    public List<HexCell> FishingNodes = new List<HexCell>();
    public List<HexCell> MiningNodes = new List<HexCell>();
    public List<HexCell> GatheringNodes = new List<HexCell>();
    public List<HexCell> _SpawnHexes = new List<HexCell>();
    public List<HexCell> _Walkables = new List<HexCell>();
    public List<GameObject> MergeObjs = new List<GameObject>();
}

/// <summary>A room layout; its prefab is Resources "Room Prefabs/&lt;name&gt;".</summary>
public class RoomData : ScriptableObject
{
    public TerrainType TerrainType;
    public bool Disabled, DisallowAsFirstRoom;
}

public class ObservableRoom
{
    public int RoomIndex;
}

/// <summary>Generation settings, and the room the next navigation circle raises.</summary>
public class WorldMapGenerator : MonoBehaviour
{
    public static WorldMapGenerator instance;
    public float fallDropY = 40f, riseSnapDistance = 0.01f, riseSpeed = 4f;
    public ObservableRoom NextObsRoom = new ObservableRoom { RoomIndex = 1 };

    private void Awake() { instance = this; }
}

/// <summary>The current island's rooms: raised when chosen, dropped when left behind.</summary>
public class TerrainManager : MonoBehaviour
{
    public static TerrainManager instance;
    public List<RoomInfo> GeneratedRooms = new List<RoomInfo>();

    private void Awake() { instance = this; }

    /// <summary>The room's hexes join the grid, show, and rise from below into place.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowHiddenRoom(RoomInfo roomInfo)
    {
        if (!roomInfo || !roomInfo.IsHidden) return;
        roomInfo.IsHidden = false;
        var hexes = roomInfo.Hexes.Where(h => h).ToList();
        PortalManager.Grid.AddCells(hexes);
        var drop = WorldMapGenerator.instance.fallDropY;
        var parts = new List<(Transform t, Vector3 to)>();
        foreach (var h in hexes)
        {
            parts.Add((h.transform, h.transform.position));
            h.transform.position -= Vector3.up * drop;
            h.gameObject.SetActive(true);
        }
        StartCoroutine(Rise(parts));
    }

    private static IEnumerator Rise(List<(Transform t, Vector3 to)> parts)
    {
        var w = WorldMapGenerator.instance;
        float speed = w.riseSpeed, snap = w.riseSnapDistance;
        for (bool moving = true; moving;)
        {
            yield return null;
            moving = false;
            foreach (var (t, to) in parts)
            {
                if (!t) continue;
                var at = Vector3.Lerp(t.position, to, Time.deltaTime * speed);
                if ((at - to).sqrMagnitude <= snap * snap) at = to; else moving = true;
                t.position = at;
            }
        }
    }

    /// <summary>Every shown room before the last one shown leaves the grid, falls and goes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveRooms()
    {
        var shown = GeneratedRooms.Where(r => r && !r.IsHidden && !r.Removed).ToList();
        foreach (var room in shown.Take(shown.Count - 1))
        {
            room.Removed = true;
            var hexes = room.Hexes.Where(h => h).ToList();
            foreach (var h in hexes) if (h.manager) h.manager.RemoveCell(h);
            StartCoroutine(Fall(hexes));
        }
    }

    private static IEnumerator Fall(List<HexCell> hexes)
    {
        var drop = WorldMapGenerator.instance.fallDropY;
        var start = hexes.ToDictionary(h => h, h => h.transform.position.y);
        for (float speed = 0f, fallen = 0f; fallen < drop;)
        {
            yield return null;
            speed += 30f * Time.deltaTime;
            fallen = Math.Min(drop, fallen + speed * Time.deltaTime);
            foreach (var h in hexes) if (h) h.transform.position = new Vector3(h.transform.position.x, start[h] - fallen, h.transform.position.z);
        }
        foreach (var h in hexes) if (h) UnityEngine.Object.Destroy(h.gameObject);
    }
}

public class MapNodeSystem
{
    public enum NodeType
    {
        Exploration = 0, Combat = 1, Rest = 2, Event = 3, NonCombat_SpecialEvent = 4, NonCombat_General = 5,
        Combat_Normal = 6, Combat_Boss = 7
    }
}

public class PartyEvent { }

/// <summary>The navigation circles between rooms.</summary>
public class NavigationHexManager : MonoBehaviour
{
    private readonly System.Random _random = new System.Random();
    private MapNodeSystem.NodeType _last = MapNodeSystem.NodeType.Exploration;

    /// <summary>The options of the circle shown now: none in town or after an island's last room.</summary>
    public List<MapNodeSystem.NodeType> Offered { get; private set; } = new List<MapNodeSystem.NodeType>();

    /// <summary>The circle to the next room shows, if a room is left: its options come from GetNavNodes.</summary>
    internal void Offer()
    {
        PartyEvent forced = null;
        Offered = WorldMapGenerator.instance.NextObsRoom.RoomIndex < TerrainManager.instance.GeneratedRooms.Count
            ? GetNavNodes(_random, _last, 4, ref forced) : new List<MapNodeSystem.NodeType>();
    }

    /// <summary>
    /// The party picks one of the circle's options: the room of its kind rises (a fight for Combat_*, an
    /// event for NonCombat_SpecialEvent, a rest for NonCombat_General), then the next circle shows.
    /// </summary>
    public void Pick(MapNodeSystem.NodeType nodeType)
    {
        if (!Offered.Contains(nodeType))
            throw new ArgumentException($"the circle offers {(Offered.Count > 0 ? string.Join(", ", Offered) : "nothing")}, not {nodeType}");
        _last = nodeType;
        ActivateNavigationHex(nodeType switch
        {
            MapNodeSystem.NodeType.Combat_Normal or MapNodeSystem.NodeType.Combat_Boss => MapNodeSystem.NodeType.Combat,
            MapNodeSystem.NodeType.NonCombat_SpecialEvent => MapNodeSystem.NodeType.Event,
            MapNodeSystem.NodeType.NonCombat_General => MapNodeSystem.NodeType.Rest,
            _ => nodeType,
        }, null);
        Offer();
    }

    /// <summary>The party chose a circle: the next room of the island rises (a fight's with its enemy).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActivateNavigationHex(MapNodeSystem.NodeType nodeType, string forcedEventGuidString)
    {
        var gen = WorldMapGenerator.instance;
        var rooms = TerrainManager.instance.GeneratedRooms;
        int index = gen.NextObsRoom.RoomIndex;
        if (index < 0 || index >= rooms.Count) return;
        var room = rooms[index];
        TerrainManager.instance.ShowHiddenRoom(room);
        gen.NextObsRoom = new ObservableRoom { RoomIndex = index + 1 };
        // A fight's room has its enemy standing on the main event node.
        var node = room.MainEventNode;
        if (!node || (nodeType != MapNodeSystem.NodeType.Combat && nodeType != MapNodeSystem.NodeType.Combat_Normal && nodeType != MapNodeSystem.NodeType.Combat_Boss)) return;
        node.isEvent = true;
        var game = Burst2Flame.Game.Instance;
        var groups = GlobalSettingsManager.instance.globalSettings.GetPossibleEnemyGroups(game.CurrentRoomTerrainType, game.CurrentRoomTimeOfDay, game.CurrentActiveGameLevel);
        var info = game.Characters.FirstOrDefault(c => c && !c.ExcludeFromBattlePool && groups.Contains(c.EnemyGroup));
        if (info && node.IsEmpty) Character.Spawn(info, node);
    }

    /// <summary>The options of the next circle: count different node types drawn with the random.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<MapNodeSystem.NodeType> GetNavNodes(System.Random random, MapNodeSystem.NodeType lastNodeType, int count, ref PartyEvent forcedEvent)
    {
        var all = new[] { MapNodeSystem.NodeType.Exploration, MapNodeSystem.NodeType.Combat, MapNodeSystem.NodeType.Rest, MapNodeSystem.NodeType.Event };
        return all.OrderBy(_ => random.Next()).Take(Math.Max(1, Math.Min(count, all.Length))).ToList();
    }
}

/// <summary>Which room layouts the quest has used.</summary>
public class ObservableQuestData
{
    public List<int> UsedRoomIndexes = new List<int>();

    /// <summary>A layout of the terrain not used yet (the first room excludes those not allowed first); used ones repeat when none is left.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public RoomData GetUnusedRoomByTerrain(TerrainType terrainType, int roomIndex)
    {
        var game = Burst2Flame.Game.Instance;
        var candidates = game.GetRooms(terrainType).Where(r => roomIndex != 0 || !r.DisallowAsFirstRoom)
            .Select(r => Array.IndexOf(game.Rooms, r)).ToList();
        if (candidates.Count == 0) return null;
        var unused = candidates.Where(i => !UsedRoomIndexes.Contains(i)).ToList();
        if (unused.Count == 0) unused = candidates;
        int pick = unused[UnityEngine.Random.Range(0, unused.Count)];
        UsedRoomIndexes.Add(pick);
        return game.Rooms[pick];
    }
}

// Scripts of the game the mod only looks for or removes.
public class NavigationHex : MonoBehaviour { }
public class EventClicker : MonoBehaviour { }
public class LOSBlocker : MonoBehaviour { }
public class MaterialsByQualityObject : MonoBehaviour { }
