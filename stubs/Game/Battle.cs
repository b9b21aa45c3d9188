// Plain stand-in for the game's battle side (Burst2Flame.Game, BattleInfo, CharacterInfo, GameLogic,
// characters, the network managers, PortalManager and the settings), written for this project with
// only the members the Map Maker mod calls. Not the game's code, and none of its rules: a battle opens
// around the event hex, puts the party and the rolled enemies on hexes, waits until every hero in it
// has ended the placement turn, and lasts until EndBattle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Burst2Flame;
using UnityEngine;

namespace Burst2Flame
{
    /// <summary>The game's data and where the quest stands.</summary>
    public class Game
    {
        public static Game Instance { get; set; }
        public int CurrentActiveGameLevel = 1;
        public RoomData[] Rooms = new RoomData[0];
        public List<CharacterInfo> Characters = new List<CharacterInfo>();
        public TerrainType CurrentRoomTerrainType;
        public TimeOfDay CurrentRoomTimeOfDay;

        public IEnumerable<RoomData> GetRooms(TerrainType terrain) => Rooms.Where(r => r && r.TerrainType == terrain && !r.Disabled);
    }

    public class BattleInfo : ScriptableObject
    {
        public BattleOverrideInfo battleOverrideInfo;
        public bool dontFillOutBattlePoints, IsFinalBattle, isTownBattle;
        public BattleInfo nextBattle;
        public float CalculatedBattlePointValue, CalculatedBattlePointValueWithoutBoss;
        public string bossName;
        public Dictionary<int, List<EnemyMod>> enemyMods = new Dictionary<int, List<EnemyMod>>();
        public List<CharacterInfo> enemies = new List<CharacterInfo>();
        public List<CharacterInfo> guaranteedEnemies = new List<CharacterInfo>();
    }

    /// <summary>A kind of character; BattlePoints is what one costs in a battle's points.</summary>
    public class CharacterInfo : ScriptableObject
    {
        public bool ExcludeFromBattlePool, Untargetable;
        public EnemyGroup EnemyGroup;
        public EnemyType enemyType;
        public int MinLevel = 1, MaxLevel = 30;
        public int BattlePoints = 10;
        public List<string> PossibleCharacterPrefabsResourceStrings = new List<string>();
    }
}

public enum EnemyGroup { Bandits = 0, Beasts = 1, Undead = 2, Goblins = 3, Spiders = 4 }
public enum EnemyType { Melee = 0, Ranged = 1 }
public enum TimeOfDay { Day = 0 }
public enum CharacterType { Player = 0, Enemy = 1 }

public class EnemyMod { }

public class Difficulty
{
    public float AdditionalBattlePointsPerc;
}

public class BattleOverrideInfo
{
    public bool ForceMap;
}

public class GlobalSettings : ScriptableObject
{
    /// <summary>The battle a test fight fills in.</summary>
    public BattleInfo testBattle;
    public float MixedEnemyGroupBattleChance = 25f;
    public int AdditionalBattlePointsPerPlayer = 10, GeneratedBattlePointTotal = 60, GeneratedBattlePointVariance = 10, HardBattlePointAdder = 30;
    /// <summary>The enemy groups met on each terrain.</summary>
    public Dictionary<TerrainType, List<EnemyGroup>> EnemyGroupsByTerrain = new Dictionary<TerrainType, List<EnemyGroup>>();

    /// <summary>The terrain's groups that have a character of that level.</summary>
    public List<EnemyGroup> GetPossibleEnemyGroups(TerrainType terrain, TimeOfDay time, int level)
    {
        if (!EnemyGroupsByTerrain.TryGetValue(terrain, out var groups)) return new List<EnemyGroup>();
        var chars = Game.Instance?.Characters ?? new List<Burst2Flame.CharacterInfo>();
        return groups.Where(g => chars.Any(c => c && c.EnemyGroup == g && c.MinLevel <= level && level <= c.MaxLevel)).ToList();
    }
}

public class GlobalSettingsManager : MonoBehaviour
{
    public static GlobalSettingsManager instance;
    public GlobalSettings globalSettings;

    private void Awake() { instance = this; }
}

public class Character : MonoBehaviour
{
    public string CharacterName;
    public int TeamIndex;
    public CharacterType CharacterType;
    public bool IsDead, SelectedForBattle, EndedTurn;
    /// <summary>What an enemy was made from.</summary>
    public Burst2Flame.CharacterInfo Info;
    private HexCell cell;

    public HexCell Cell => cell;
    public PlayerMovement PlayerMovement => GetComponent<PlayerMovement>();

    /// <summary>A character stays on its hex when the hex moves (a room rising or falling).</summary>
    private void Update()
    {
        if (cell) transform.position = cell.transform.position;
    }

    /// <summary>Puts the character on the current grid's hex under the position (or at the position when none is there).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WarpToDestination(Vector3 pos, bool instant, bool snapCamera, bool tellOthers)
    {
        var grid = PortalManager.Grid;
        var to = grid ? grid.GetHexCellFromPos(pos) : null;
        cell = to;
        if (to) to.standing = this;
        transform.position = to ? to.transform.position : pos;
    }

    /// <summary>A new enemy of that kind on the hex, among all the characters.</summary>
    public static Character Spawn(Burst2Flame.CharacterInfo info, HexCell at)
    {
        var enemy = new GameObject(info.name).AddComponent<Character>();
        enemy.CharacterName = info.name;
        enemy.TeamIndex = 1;
        enemy.CharacterType = CharacterType.Enemy;
        enemy.Info = info;
        enemy.WarpToDestination(at.transform.position, true, false, false);
        NetworkingManager.Instance.NetworkManager.Root.AllCharacters.Add(enemy);
        return enemy;
    }
}

/// <summary>A hero's movement: a left click on a hex moves the selected hero there while exploring an island.</summary>
public class PlayerMovement : MonoBehaviour
{
    private Character Character => GetComponent<Character>();

    public void EndTurn() => Character.EndedTurn = true;

    private void Update()
    {
        if (!Input.GetMouseButtonDown(0) || !GUIManager.instance || GUIManager.instance.CurrentGuiState != GUIState.Island) return;
        if (NetworkingManager.Instance && NetworkingManager.Instance.MyPartyCharacters.FirstOrDefault(c => c) == Character) ProcessLeftMouseClick();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProcessLeftMouseClick()
    {
        var cam = Camera.main;
        var grid = PortalManager.Grid;
        if (!cam || !grid) return;
        var ray = cam.ScreenPointToRay(Input.mousePosition);
        if (!new Plane(Vector3.up, grid.transform.position).Raycast(ray, out var d)) return;
        var to = grid.GetHexCellFromPos(ray.GetPoint(d));
        if (to && to.IsValid && to.IsWalkable && to.IsEmpty) Character.WarpToDestination(to.transform.position, false, false, true);
    }
}

public class Root
{
    /// <summary>The enemy whose encounter opened the battle.</summary>
    public Character BattleObjectCharacter;
    public List<Character> AllCharacters = new List<Character>();
    public List<Character> CharactersInBattle = new List<Character>();
    public Vector3 SpawnPlacementOrigin;

    /// <summary>The battle screen opens and the current battle starts.</summary>
    public void SendOpenBattle()
    {
        GUIManager.instance.CurrentGuiState = GUIState.Battle;
        GameLogic.instance.StartCurrentBattle();
    }

    /// <summary>The placement turn begins around SpawnPlacementOrigin.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartSpawnPlacementForAll()
    {
        GameLogic.instance.CurrentlyPlacingCharacters = true;
    }
}

public class NetworkManager
{
    public Root Root = new Root();
}

/// <summary>Who plays: single player or a multiplayer host or guest, and the party.</summary>
public class NetworkingManager : MonoBehaviour
{
    public static NetworkingManager Instance;
    public bool IsPlayingAsSinglePlayer = true, IsServer = true;
    public NetworkManager NetworkManager = new NetworkManager();
    /// <summary>This player's heroes; the first one is the selected hero.</summary>
    public List<Character> MyPartyCharacters = new List<Character>();
    public List<Character> PartyCharacters = new List<Character>();
    /// <summary>The heroes picked on the character screen, before it is accepted.</summary>
    public List<Character> PartyCharactersUnaccepted = new List<Character>();

    private void Awake() { Instance = this; }
}

public class GameLogic : MonoBehaviour
{
    public static GameLogic instance;
    public bool CurrentlyPlacingCharacters, GameStarted;
    public BattleInfo CurrentBattle;
    public Difficulty CurrentDifficulty = new Difficulty();
    public int CurrentBattleObjectEnemyIndex = -1;
    /// <summary>The hexes the battle is set up on.</summary>
    public List<HexCell> PlacementHexPool = new List<HexCell>();
    /// <summary>The shrines and destructibles of the battle, each standing on a hex.</summary>
    public List<GameObject> BattleObjects = new List<GameObject>();
    /// <summary>How many hexes around the event hex a battle on the island takes.</summary>
    public int BattleRadius = 4;
    private Coroutine setupGameCoroutine;
    private readonly List<Character> spawned = new List<Character>();

    private void Awake() { instance = this; }

    /// <summary>Sets the current battle up on the island's walkable hexes around the event hex.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartCurrentBattle()
    {
        var hex = PortalManager.Instance.currentEventHex;
        var grid = PortalManager.Grid;
        var cells = grid.FastCells.Where(c => c && c.IsValid && c.IsWalkable && hex &&
            Distance(c.Coordinates.X, c.Coordinates.Y, hex.Coordinates.X, hex.Coordinates.Y) <= BattleRadius).ToList();
        setupGameCoroutine = StartCoroutine(SetupGame(CurrentBattle, cells));
    }

    private static int Distance(int q1, int r1, int q2, int r2) => (Math.Abs(q1 - q2) + Math.Abs(r1 - r2) + Math.Abs(q1 + r1 - q2 - r2)) / 2;

    /// <summary>
    /// The party onto the first free hexes, the battle's enemies onto spawn points, a shrine and
    /// destructibles on free hexes, then the placement turn.
    /// </summary>
    public IEnumerator SetupGame(BattleInfo battle, List<HexCell> cells)
    {
        var root = NetworkingManager.Instance.NetworkManager.Root;
        PlacementHexPool = cells.ToList();
        root.CharactersInBattle.Clear();
        foreach (var hero in NetworkingManager.Instance.PartyCharacters.Where(c => c && !c.IsDead).ToList())
        {
            hero.SelectedForBattle = true;
            hero.EndedTurn = false;
            var at = PlacementHexPool.FirstOrDefault(c => c && c.IsValid && c.IsWalkable && (c.IsEmpty || c.Player == hero));
            if (at) hero.WarpToDestination(at.transform.position, true, false, false);
            root.CharactersInBattle.Add(hero);
        }
        yield return null;

        var own = root.BattleObjectCharacter;
        if (own && !own.IsDead)
        {
            own.SelectedForBattle = true;
            root.CharactersInBattle.Add(own);
        }
        var none = new List<Burst2Flame.CharacterInfo>();
        var infos = (battle ? (battle.guaranteedEnemies ?? none).Concat((battle.enemies ?? none).Where((e, i) => !own || i != CurrentBattleObjectEnemyIndex))
            : none).Where(i => i).ToList();
        foreach (var info in infos)
        {
            var at = GetSpawnPoint();
            if (!at) break;                                          // no hex left: the rest stay out
            var enemy = Character.Spawn(info, at);
            enemy.SelectedForBattle = true;
            spawned.Add(enemy);
            root.CharactersInBattle.Add(enemy);
        }
        yield return SpawnShrines(FreeHexes());
        yield return SpawnDestructables(FreeHexes());

        var origin = PortalManager.Instance.currentEventHex;
        root.SpawnPlacementOrigin = origin ? origin.transform.position : Vector3.zero;
        root.StartSpawnPlacementForAll();
    }

    private List<HexCell> FreeHexes() =>
        PlacementHexPool.Where(c => c && c.IsValid && c.IsWalkable && c.IsEmpty && !BattleObjects.Any(o => o && o.transform.position == c.transform.position)).ToList();

    /// <summary>The free hex of the pool farthest down the list, or null.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public HexCell GetSpawnPoint() => PlacementHexPool.LastOrDefault(c => c && c.IsValid && c.IsWalkable && c.IsEmpty);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator SpawnShrines(List<HexCell> possibleSpawns)
    {
        var free = possibleSpawns.Where(c => c && c.IsEmpty).ToList();
        if (free.Count > 0)
        {
            var cell = free[UnityEngine.Random.Range(0, free.Count)];
            cell.shrineSpawn = true;
            Place("Shrine", cell);
        }
        yield return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator SpawnDestructables(List<HexCell> possibleSpawns)
    {
        var free = possibleSpawns.Where(c => c && c.IsEmpty).ToList();
        for (int i = 0; i < 2 && free.Count > 0; i++)
        {
            var cell = free[UnityEngine.Random.Range(0, free.Count)];
            free.Remove(cell);
            Place("Destructable", cell);
        }
        yield return null;
    }

    private void Place(string what, HexCell cell)
    {
        var go = new GameObject(what);
        go.transform.position = cell.transform.position;
        BattleObjects.Add(go);
    }

    /// <summary>The placement turn ends once every hero in the battle has ended it; then the fight is on.</summary>
    private void Update()
    {
        if (!CurrentlyPlacingCharacters || !NetworkingManager.Instance) return;
        var heroes = NetworkingManager.Instance.PartyCharacters.Where(c => c && !c.IsDead && c.SelectedForBattle).ToList();
        if (heroes.Count == 0 || !heroes.All(c => c.EndedTurn)) return;
        foreach (var c in heroes) c.EndedTurn = false;
        CurrentlyPlacingCharacters = false;
        GameStarted = true;
    }

    /// <summary>The fight is over: the enemies it brought and its objects go, and the game is back on the island.</summary>
    public void EndBattle()
    {
        if (setupGameCoroutine != null) StopCoroutine(setupGameCoroutine);
        setupGameCoroutine = null;
        var root = NetworkingManager.Instance.NetworkManager.Root;
        foreach (var enemy in spawned.Where(e => e))
        {
            enemy.IsDead = true;
            root.AllCharacters.Remove(enemy);
            Destroy(enemy.gameObject);
        }
        spawned.Clear();
        foreach (var o in BattleObjects.Where(o => o)) Destroy(o);
        BattleObjects.Clear();
        root.CharactersInBattle.Clear();
        CurrentlyPlacingCharacters = GameStarted = false;
        CurrentBattle = null;
        GUIManager.instance.CurrentGuiState = GUIState.Island;
    }

    /// <summary>Enemies of the groups and level, drawn at random until the points are spent.</summary>
    public static List<Burst2Flame.CharacterInfo> GetEnemiesByGroupAndPoints(List<EnemyGroup> groups, int points, int level)
    {
        var pool = Game.Instance.Characters.Where(c => c && !c.ExcludeFromBattlePool && groups.Contains(c.EnemyGroup)
            && c.MinLevel <= level && level <= c.MaxLevel && c.BattlePoints > 0).ToList();
        var drawn = new List<Burst2Flame.CharacterInfo>();
        for (var fits = pool; (fits = fits.Where(c => c.BattlePoints <= points).ToList()).Count > 0;)
        {
            var pick = fits[UnityEngine.Random.Range(0, fits.Count)];
            drawn.Add(pick);
            points -= pick.BattlePoints;
        }
        return drawn;
    }
}

/// <summary>Where the party is: the town or a quest island, and the event hex of the encounter at hand.</summary>
public class PortalManager : MonoBehaviour
{
    public static PortalManager Instance;
    public Island CurrentIsland;
    public bool OpeningIsland;
    public HexCell currentEventHex;

    private void Awake() { Instance = this; }

    /// <summary>The grid the party stands on.</summary>
    internal static HexCellManager Grid => Instance && Instance.CurrentIsland ? Instance.CurrentIsland.HexCellManager : HexCellManager.instance;

    /// <summary>The party met the encounter at currentEventHex: its battle opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BattleNodeActivate(Vector3 cellPos, BattleInfo battleInfo, BattleOverrideInfo battleOverrideInfo)
    {
        GameLogic.instance.CurrentBattle = battleInfo;
        NetworkingManager.Instance.NetworkManager.Root.SendOpenBattle();
    }
}

/// <summary>The result window after a won battle.</summary>
public class PostBattleManager : MonoBehaviour
{
    private static PostBattleManager instance;
    public static bool IsNotNullAndIsActive => instance && instance.gameObject.activeInHierarchy;

    private void Awake() { instance = this; }
}

/// <summary>The window after a lost battle.</summary>
public class BattleFailureWindow : MonoBehaviour
{
    public static BattleFailureWindow instance;
    public GameObject Content;

    private void Awake() { instance = this; }
}
