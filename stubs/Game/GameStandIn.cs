// The scripted side of this project's plain stand-in for the game: what the game would have loaded and
// what its player would have clicked, for the example host and the mod's tests. Not part of the game.
//
//   GameStandIn.Boot(heroes)           the game at its main menu, from nothing (StandIn.Reset, no plugin
//                                      listed, off the ModNet bus, no Mods menu card): every manager, the
//                                      main camera, the room layouts (their prefabs in Resources "Room
//                                      Prefabs/<name>") and enemies of each terrain, the character and
//                                      difficulty screens (hidden), the town, the heroes to choose
//   GameStandIn.AddMod(guid, name, version)   a loaded plugin in Chainloader.PluginInfos (before the mod
//                                      loads: ModNetApi.Guid / ModsMenuApi.Guid switch its ModNet and
//                                      ModsMenu parts on)
//   GameStandIn.EnterTown()            a saved game: the party in town (GUIState.Locations)
//   GameStandIn.Island(terrain, rooms, radius)   a quest island entered: rooms of hexes in a row along +q,
//                                      each a copy of a layout the quest draws (GameStandIn.Quest), room 0
//                                      shown with the party on it, the others hidden until a navigation
//                                      circle raises them (GUIState.Island)
//   GameStandIn.Enemy(name, hex)       an island enemy standing on a hex
//   GameStandIn.Encounter(hex, battle) the party meets the encounter on that hex: its enemy, the event hex,
//                                      then PortalManager.BattleNodeActivate
//   GameStandIn.Multiplayer(host, ownerId, name)  this copy as a multiplayer host or guest on the ModNet bus
//   GameLogic.instance.EndBattle()     a battle won: back on the island (GameStandIn.PostBattle.SetActive
//                                      shows or hides the result window first)
//   GameStandIn.Navigation.Pick(type)  the party picks an option of the circle shown (Navigation.Offered,
//                                      from GetNavNodes, shown on arrival on an island and after each pick):
//                                      ActivateNavigationHex(type, null), the next room rises (a fight's room
//                                      with its enemy on the main event node)
//   TerrainManager.instance.RemoveRooms()   the rooms left behind fall and go
//   GameStandIn.Quest.GetUnusedRoomByTerrain(terrain, i)   the quest draws a room layout
//   ModsMenu.ModsMenuApi.Show(guid)    the Mods menu's card of a mod, as rows of buttons and toggles
//   MessageWindowManager.instance.ChatInputFocused   the chat box has the keyboard
// A battle's placement turn ends when every hero in it has ended it (PlayerMovement.EndTurn).
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Burst2Flame;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GameStandIn
{
    /// <summary>The layer of the hexes, named "HexCell".</summary>
    public const int HexLayer = 8;
    private static Mesh _hexMesh;
    private static readonly Dictionary<string, Material> Materials = new Dictionary<string, Material>();
    private static readonly List<Character> Heroes = new List<Character>();
    private static int _islands;

    public static Island Town { get; private set; }
    public static NavigationHexManager Navigation { get; private set; }
    public static ObservableQuestData Quest { get; private set; }
    /// <summary>The result window after a won battle (hidden; SetActive(true) shows it).</summary>
    public static GameObject PostBattle { get; private set; }

    public static void Boot(int heroes = 1)
    {
        StandIn.Reset();
        Chainloader.PluginInfos = new Dictionary<string, PluginInfo>();
        ModNet.ModNetApi.Reset();
        ModsMenu.ModsMenuApi.Reset();
        Materials.Clear();
        Heroes.Clear();
        _islands = 0;
        _hexMesh = new Mesh { name = "Hex", bounds = new Bounds(new Vector3(0f, 0f, -0.1f), new Vector3(1.732f, 2f, 0.2f)) };
        Quest = new ObservableQuestData();
        StandIn.SetLayerName(HexLayer, "HexCell");
        AddMod("com.stolenrealm.modapi", "Stolen Realm Mod API", "1.0.0");

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        var cam = camera.AddComponent<Camera>();
        camera.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        camera.AddComponent<CameraController>();

        var game = new GameObject("Game");
        game.AddComponent<GUIManager>().MainCam = cam;
        game.AddComponent<PortalManager>();
        game.AddComponent<NetworkingManager>();
        game.AddComponent<GameLogic>();
        game.AddComponent<TerrainManager>();
        game.AddComponent<WorldMapGenerator>();
        game.AddComponent<MessageWindowManager>();
        Navigation = game.AddComponent<NavigationHexManager>();
        (PostBattle = Child(game, "Post Battle", false)).AddComponent<PostBattleManager>();
        Child(game, "Battle Failure", true).AddComponent<BattleFailureWindow>().Content = Child(game, "Battle Failure Content", false);

        var settings = ScriptableObject.CreateInstance<GlobalSettings>();
        settings.testBattle = ScriptableObject.CreateInstance<BattleInfo>();
        settings.testBattle.name = "Test Battle";
        game.AddComponent<GlobalSettingsManager>().globalSettings = settings;
        Data(settings);

        Menus(heroes);
        Town = Build(TerrainType.Grasslands, 1, 6, "Town", false);
        Town.gameObject.SetActive(false);
    }

    /// <summary>A plugin the loader lists as loaded.</summary>
    public static void AddMod(string guid, string name, string version) =>
        Chainloader.PluginInfos[guid] = new PluginInfo { Metadata = new BepInPlugin(guid, name, version) };

    // Rooms, their prefabs and the enemies of every terrain.
    private static void Data(GlobalSettings settings)
    {
        var game = Game.Instance = new Game();
        var groups = new Dictionary<TerrainType, EnemyGroup[]>
        {
            [TerrainType.FreewindForest] = new[] { EnemyGroup.Bandits, EnemyGroup.Beasts },
            [TerrainType.Grasslands] = new[] { EnemyGroup.Bandits, EnemyGroup.Goblins },
            [TerrainType.Desert] = new[] { EnemyGroup.Bandits, EnemyGroup.Spiders },
            [TerrainType.Swamp] = new[] { EnemyGroup.Undead, EnemyGroup.Spiders },
            [TerrainType.Snow] = new[] { EnemyGroup.Beasts, EnemyGroup.Undead },
        };
        var rooms = new List<RoomData>();
        foreach (TerrainType t in System.Enum.GetValues(typeof(TerrainType)))
        {
            settings.EnemyGroupsByTerrain[t] = groups[t].ToList();
            for (int i = 1; i <= 3; i++)
            {
                var room = ScriptableObject.CreateInstance<RoomData>();
                room.name = $"{t} - Room {i}";
                room.TerrainType = t;
                room.DisallowAsFirstRoom = i == 3;
                rooms.Add(room);
                StandIn.AddResource("Room Prefabs/" + room.name, RoomPrefab(room.name, t, i));
            }
        }
        game.Rooms = rooms.ToArray();
        foreach (EnemyGroup g in System.Enum.GetValues(typeof(EnemyGroup)))
            foreach (var (kind, type, points) in new[] { ("Fighter", EnemyType.Melee, 10), ("Archer", EnemyType.Ranged, 15) })
            {
                var info = ScriptableObject.CreateInstance<Burst2Flame.CharacterInfo>();
                info.name = $"{g} {kind}";
                info.EnemyGroup = g;
                info.enemyType = type;
                info.BattlePoints = points;
                info.PossibleCharacterPrefabsResourceStrings.Add("Characters/" + info.name);
                game.Characters.Add(info);
            }
    }

    // A room layout as its prefab: hexes with the terrain's tiles, and props (SM_ pieces and a bush).
    private static GameObject RoomPrefab(string name, TerrainType t, int n)
    {
        var root = new GameObject(name);
        for (int i = 0; i < 7; i++)
        {
            var hex = Child(root, $"Hex ({i})", true);
            hex.transform.localPosition = new Vector3(i * 1.732f, 0f, 0f);
            hex.AddComponent<HexCell>();
            hex.layer = HexLayer;
            hex.AddComponent<MeshFilter>().sharedMesh = _hexMesh;
            hex.AddComponent<MeshRenderer>().sharedMaterial = Tile(t, i % 3 == 2 ? "Stone" : "Ground");
        }
        Prop(root, "SM_Rock_01", new Vector3(1.2f, 1f, 1.2f), blocksSight: true, collider: true);
        Prop(root, $"SM_{t}_Tree_0{n}", new Vector3(1f, 4f, 1f), blocksSight: true, collider: false);
        Prop(root, "SM_Crate_01", new Vector3(0.8f, 0.8f, 0.8f), blocksSight: false, collider: true);
        Prop(root, "SM_Crate_01 (1)", new Vector3(0.8f, 0.8f, 0.8f), blocksSight: false, collider: true);
        Prop(root, "Bush (1)", new Vector3(1f, 0.6f, 1f), blocksSight: false, collider: false);
        return root;
    }

    private static void Prop(GameObject room, string name, Vector3 size, bool blocksSight, bool collider)
    {
        var go = Child(room, name, true);
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(new Vector3(0f, size.y / 2, 0f), size) };
        go.AddComponent<MeshRenderer>().sharedMaterial = Tile(TerrainType.FreewindForest, "Props");
        if (collider) go.AddComponent<BoxCollider>().size = size;
        if (blocksSight) go.AddComponent<LOSBlocker>();
    }

    private static Material Tile(TerrainType t, string kind)
    {
        var key = $"{t}_{kind}";
        if (!Materials.TryGetValue(key, out var m))
        {
            Materials[key] = m = new Material(Shader.Find("Standard")) { name = key };
            m.SetColor("_Color", kind == "Stone" ? new Color(0.6f, 0.6f, 0.6f) : new Color(0.3f, 0.7f, 0.3f));
        }
        return m;
    }

    private static GameObject Child(GameObject parent, string name, bool active)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    // The main menu's first page and the hidden character and difficulty screens.
    private static void Menus(int heroes)
    {
        var menu = new GameObject("Main Menu").AddComponent<MainMenu>();
        menu.mainControls = Child(menu.gameObject, "Main Controls", true);
        var buttons = Child(menu.mainControls, "Buttons", true);
        foreach (var label in new[] { "Continue", "New Game", "Multiplayer", "Options", "Quit" })
        {
            var b = Child(buttons, $"Button ({label})", true);
            b.AddComponent<Button>();
            Child(b, "Text", true).AddComponent<TextMeshProUGUI>().text = label;
        }

        var choice = new GameObject("Character Screen");
        choice.SetActive(false);
        choice.AddComponent<CharacterChoiceManager>();
        CharacterChoiceManager.Screen = choice;
        for (int i = 0; i < heroes; i++)
        {
            var hero = new GameObject($"Hero {i + 1}").AddComponent<Character>();
            hero.CharacterName = $"Hero {i + 1}";
            hero.gameObject.AddComponent<PlayerMovement>();
            hero.transform.SetParent(choice.transform, false);
            Heroes.Add(hero);
            Child(choice, $"Item ({i})", true).AddComponent<CharacterChoiceItem>().Character = hero;
        }
        Child(choice, $"Item ({heroes})", true).AddComponent<CharacterChoiceItem>();

        var difficulty = new GameObject("Difficulty Screen");
        difficulty.SetActive(false);
        difficulty.AddComponent<DifficultySettingManager>();
        DifficultySettingManager.Screen = difficulty;
    }

    /// <summary>The party, as chosen on the character screen (or the saved one), in town.</summary>
    public static void EnterTown()
    {
        var net = NetworkingManager.Instance;
        if (net.PartyCharacters.Count == 0)
        {
            var party = net.PartyCharactersUnaccepted.Where(c => c).ToList();
            if (party.Count == 0) party.AddRange(Heroes);
            net.PartyCharacters.AddRange(party);
            net.MyPartyCharacters.AddRange(party);
            net.PartyCharactersUnaccepted.Clear();
            foreach (var hero in party)
            {
                hero.transform.SetParent(null, true);
                hero.gameObject.SetActive(true);
                hero.TeamIndex = 0;
                hero.CharacterType = CharacterType.Player;
                net.NetworkManager.Root.AllCharacters.Add(hero);
            }
        }
        if (global::MainMenu.Instance) global::MainMenu.Instance.mainControls.SetActive(false);
        Go(Town);
        GUIManager.instance.CurrentGuiState = GUIState.Locations;
    }

    /// <summary>A quest island of the terrain, entered: the party stands in room 0.</summary>
    public static Island Island(TerrainType terrain, int rooms = 4, int radius = 6)
    {
        if (NetworkingManager.Instance.PartyCharacters.Count == 0) EnterTown();
        var island = Build(terrain, rooms, radius, $"Island {++_islands} ({terrain})", true);
        island.transform.position = new Vector3(0f, 0f, 1000f * _islands);
        Go(island);
        GUIManager.instance.CurrentGuiState = GUIState.Island;
        return island;
    }

    // An island's rooms: room k is every hex within radius of (k·(2·radius+1), 0); its exit is its hex
    // nearest the next room, its main event node its centre. A quest island's rooms are copies of the
    // layouts the quest draws (named "<layout>(Clone)").
    private static Island Build(TerrainType terrain, int rooms, int radius, string name, bool quest)
    {
        var island = new GameObject(name).AddComponent<Island>();
        island.TerrainType = terrain;
        var gridObject = Child(island.gameObject, "Hexes", true);
        gridObject.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);    // a hex's local z is its height
        var grid = island.HexCellManager = gridObject.AddComponent<HexCellManager>();
        for (int k = 0; k < rooms; k++)
        {
            var layout = quest ? Quest.GetUnusedRoomByTerrain(terrain, k) : null;
            var room = Child(island.gameObject, layout ? layout.name + "(Clone)" : $"Room {k}", true).AddComponent<RoomInfo>();
            room.IsHidden = k > 0;
            int cq = k * (2 * radius + 1);
            for (int q = -radius; q <= radius; q++)
                for (int r = System.Math.Max(-radius, -q - radius); r <= System.Math.Min(radius, -q + radius); r++)
                {
                    var cell = Hex(grid, terrain, cq + q, r);
                    cell.roomInfo = room;
                    room.Hexes.Add(cell);
                    room._Walkables.Add(cell);
                    island.AllHexes.Add(cell);
                }
            HexCell At(int q, int r) => room.Hexes.First(h => h.Coordinates.X == cq + q && h.Coordinates.Y == r);
            room.connectionHex = At(radius, 0);
            room.MainEventNode = At(0, 0);
            room.EventNodes.Add(room.MainEventNode);
            room.MinorEventNodes.Add(At(0, -2));
            room._SpawnHexes.Add(At(-2, 0));
            if (room.IsHidden) foreach (var h in room.Hexes) h.gameObject.SetActive(false);
            else grid.AddCells(room.Hexes);
            island.Rooms.Add(room);
        }
        return island;
    }

    private static HexCell Hex(HexCellManager grid, TerrainType terrain, int q, int r)
    {
        var go = new GameObject($"Hex {q},{r}");
        go.transform.SetParent(grid.transform, false);
        go.layer = HexLayer;
        var cell = go.AddComponent<HexCell>();
        cell.Coordinates = new HexMapTools.HexCoordinates(q, r, 0f);
        go.transform.position = grid.WorldOf(q, r, 0f);
        go.AddComponent<MeshFilter>().sharedMesh = _hexMesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = Tile(terrain, "Ground");
        go.AddComponent<MeshCollider>().sharedMesh = _hexMesh;
        cell.ProcessWalkable();
        return cell;
    }

    // The party goes to the island: it is the current one, its rooms are the terrain manager's.
    private static void Go(Island island)
    {
        var portals = PortalManager.Instance;
        if (portals.CurrentIsland && portals.CurrentIsland != island) portals.CurrentIsland.gameObject.SetActive(false);
        island.gameObject.SetActive(true);
        portals.CurrentIsland = island;
        HexCellManager.instance = island.HexCellManager;
        TerrainManager.instance.GeneratedRooms = island.Rooms.ToList();
        WorldMapGenerator.instance.NextObsRoom = new ObservableRoom { RoomIndex = 1 };
        Navigation.Offer();
        Game.Instance.CurrentRoomTerrainType = island.TerrainType;
        var start = island.Rooms[0];
        foreach (var hero in NetworkingManager.Instance.PartyCharacters.Where(c => c))
        {
            var cell = start.Hexes.Where(h => h.IsValid && h.IsWalkable && h.IsEmpty && h != start.MainEventNode)
                .OrderBy(h => (h.transform.position - start.MainEventNode.transform.position).sqrMagnitude).First();
            hero.WarpToDestination(cell.transform.position, true, false, false);
        }
        CameraController.instance.SnapToCurrentlySelectedCharacter();
    }

    /// <summary>An island enemy of that kind (a name of Game.Instance.Characters) standing on the hex.</summary>
    public static Character Enemy(string name, HexCell at)
    {
        var info = Game.Instance.Characters.First(c => c.name == name);
        return Character.Spawn(info, at);
    }

    /// <summary>
    /// The party meets the encounter on the hex: the enemy standing there is the battle's own, the hex
    /// is the event hex, and the battle (given, or that enemy with a roll of the island's groups) opens.
    /// </summary>
    public static void Encounter(HexCell hex, BattleInfo battle = null)
    {
        var enemy = hex.Player && hex.Player.TeamIndex != 0 ? hex.Player : null;
        var root = NetworkingManager.Instance.NetworkManager.Root;
        if (!battle)
        {
            battle = ScriptableObject.CreateInstance<BattleInfo>();
            battle.name = "Encounter";
            if (enemy) battle.enemies.Add(enemy.Info);
            var settings = GlobalSettingsManager.instance.globalSettings;
            var game = Game.Instance;
            var groups = settings.GetPossibleEnemyGroups(PortalManager.Instance.CurrentIsland.TerrainType, game.CurrentRoomTimeOfDay, game.CurrentActiveGameLevel);
            battle.enemies.AddRange(GameLogic.GetEnemiesByGroupAndPoints(groups.Take(1).ToList(), settings.GeneratedBattlePointTotal, game.CurrentActiveGameLevel));
        }
        root.BattleObjectCharacter = enemy;
        GameLogic.instance.CurrentBattleObjectEnemyIndex = enemy ? 0 : -1;
        PortalManager.Instance.currentEventHex = hex;
        PortalManager.Instance.BattleNodeActivate(hex.transform.position, battle, null);
    }

    /// <summary>This copy of the game as a multiplayer host or guest, on the ModNet bus as that player.</summary>
    public static void Multiplayer(bool host, int ownerId, string name)
    {
        var net = NetworkingManager.Instance;
        net.IsPlayingAsSinglePlayer = false;
        net.IsServer = host;
        ModNet.ModNetApi.Join(ownerId, name);
    }
}
