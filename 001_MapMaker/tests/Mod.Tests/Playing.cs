using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using MapMaker;
using MapMaker.Host;
using UnityEngine;
using Xunit;

// The stand-in engine and game are one world per process: no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mod.Tests;

/// <summary>
/// A player's game started afresh: the plugin loaded by the example host (ModHost.Start), at
/// the game's main menu, in a process of its own (see OwnProcess), with the given maps in its maps folder
/// and no settings file: what a new player has.
/// </summary>
public static class Play
{
    public static readonly List<string> Log = new();
    /// <summary>The folder the mod's dll is in: the plugin's folder.</summary>
    public static string Folder => Plugin.Folder;
    public static string Maps => Path.Combine(Folder, "maps");

    static Play() => BepInEx.Logging.Logger.LogEvent += (_, e) => Log.Add(e.Data?.ToString());

    /// <summary>A map of radius 3, its two hero spots west and three enemy spots east.</summary>
    public static string Arena(string name = "Arena", string terrain = "FreewindForest", bool adventure = true) => $$"""
        { "name": "{{name}}", "terrain": "{{terrain}}", "adventure": {{(adventure ? "true" : "false")}}, "radius": 3,
          "party": [ { "q": -2, "r": 0 }, { "q": -2, "r": 1 } ],
          "enemies": [ { "q": 2, "r": 0 }, { "q": 2, "r": -1 }, { "q": 1, "r": 1 } ] }
        """;

    /// <summary>
    /// The game at its main menu with the plugin loaded by the example host, with the mods (ModNet,
    /// ModsMenu) the loader lists beside it and the settings files a player left.
    /// </summary>
    public static List<BepInEx.BaseUnityPlugin> Start((string key, string json)[] maps, string[] mods = null, (string file, string text)[] config = null)
    {
        foreach (var dir in new[] { Maps, Path.Combine(Folder, "config") })
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(Maps);
        foreach (var (key, json) in maps) File.WriteAllText(Path.Combine(Maps, key + ".json"), json);
        Directory.CreateDirectory(Path.Combine(Folder, "config"));
        foreach (var (file, text) in config ?? []) File.WriteAllText(Path.Combine(Folder, "config", file), text);
        Log.Clear();
        return ModHost.Start(Folder, mods ?? []);
    }

    public static void Start(params (string key, string json)[] maps) => Start(maps, null);

    public static Character Hero => NetworkingManager.Instance.PartyCharacters[0];
    public static Root Root => NetworkingManager.Instance.NetworkManager.Root;
    public static GlobalSettings Settings => GlobalSettingsManager.instance.globalSettings;

    /// <summary>Frames until the condition holds, for at most that many seconds of game time.</summary>
    public static bool Until(Func<bool> done, float seconds = 5f)
    {
        for (var end = Time.realtimeSinceStartup + seconds; !done(); StandIn.Frame())
            if (Time.realtimeSinceStartup > end) return false;
        return true;
    }

    public static string Where(Component c) => MapBuilder.Where(c);
}

/// <summary>
/// A new player's session: the example host starts the plugin afresh from the game's main menu, with
/// these maps in its maps folder, the party goes where it says (town, an island of a terrain, or stays
/// at the menu) and F8 opens the Map Maker window. Input goes in as the host's command line takes it.
/// </summary>
public static class Player
{
    public static string Maps => Play.Maps;
    public static string Shown => StandIn.ShownText;

    /// <summary>A map of radius 2 with the given hexes, objects and events, a hero spot west and an enemy spot east.</summary>
    public static string Map(string name = "Arena", string hexes = "", string props = "", string more = "\"lesserEvents\": []") => $$"""
        { "name": "{{name}}", "terrain": "FreewindForest", "radius": 2, "hexes": [ {{hexes}} ], "props": [ {{props}} ],
          "party": [ { "q": -2, "r": 0 } ], "enemies": [ { "q": 2, "r": 0 } ], {{more}} }
        """;

    /// <summary>The editor and the window closed, as the next test (or the player quitting) finds them.</summary>
    public static void Stop()
    {
        if (MapEditor.Open) MapEditor.Close();
        if (MapWindow.Visible) MapWindow.Show(false);
    }

    public static void Start(string place, params (string key, string json)[] maps)
    {
        Stop();
        // A game started again is a new process: the mod's catalogue of the last one's room prefabs goes.
        foreach (var cache in new[] { "Cache", "MixedCache" })
            ((System.Collections.IDictionary)typeof(PropCatalog).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        Play.Start(maps);
        if (place != null) ModHost.Step(place);
        ModHost.Step("F8");
    }

    /// <summary>Starts on a FreewindForest island and opens the editor on the map (Edit, or Create for a new name).</summary>
    public static void Edit(string key, params (string key, string json)[] maps)
    {
        Start("island:FreewindForest", maps);
        if (maps.Any(m => m.key == key)) Do("click:" + key, "click:Edit");
        else Do("type:New map=" + key, "click:Create");
        Assert.True(MapEditor.Open, Shown);
    }

    public static void Do(params string[] inputs)
    {
        foreach (var input in inputs) ModHost.Step(input);
    }

    /// <summary>A click on the map's hex (or ground) q,r with the mouse button.</summary>
    public static void Click(int q, int r, int button = 0) => Do($"hover:{q},{r}", $"mouse:{button}");

    /// <summary>A press on the first hex, the mouse drawn over the others, let go on the last.</summary>
    public static void Drag(params (int q, int r)[] hexes)
    {
        Do($"hover:{hexes[0].q},{hexes[0].r}", "press:0");
        foreach (var (q, r) in hexes.Skip(1)) Do($"hover:{q},{r}");
        Do("release:0");
    }

    public static MapFile Saved(string key) => MapFile.Load(Path.Combine(Maps, key + ".json"));
}

/// <summary>
/// Another player's game beside this one: a second copy of the engine, the game and the mod (and
/// these tests), loaded from a folder of its own in a load context of its own, its side of a test
/// run by name in PeerSide.
/// </summary>
public sealed class World : AssemblyLoadContext, IDisposable
{
    private static readonly string[] Own = ["UnityEngine", "Assembly-CSharp", "BepInEx", "MapMakerMod", "ModHost", "Mod.Tests"];
    private readonly string _dir;
    private readonly Type _side;

    public World(string name) : base(name, true)
    {
        _dir = Path.Combine(LoadedPlugin.Folder, "worlds", name);
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        Directory.CreateDirectory(_dir);
        foreach (var dll in Own) File.Copy(Path.Combine(LoadedPlugin.Folder, dll + ".dll"), Path.Combine(_dir, dll + ".dll"));
        _side = LoadFromAssemblyPath(Path.Combine(_dir, "Mod.Tests.dll")).GetType(typeof(PeerSide).FullName, true);
    }

    protected override Assembly Load(AssemblyName name) =>
        Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(_dir, name.Name + ".dll")) : null;

    /// <summary>A PeerSide call in this World.</summary>
    public object Call(string method, params object[] args)
    {
        try { return _side.GetMethod(method).Invoke(null, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
    }

    /// <summary>Frames in both games, one after the other.</summary>
    public void Frames(int n)
    {
        for (var i = 0; i < n; i++) { StandIn.Frame(); Call(nameof(PeerSide.Frames), 1); }
    }

    public void Dispose() => Call(nameof(PeerSide.Leave));
}

/// <summary>A test's part in the other player's game; it runs inside that player's World.</summary>
public static class PeerSide
{
    /// <summary>The game started with ModNet (and Map Maker unless not), on an island of that radius, as a guest on the bus.</summary>
    public static void Start(int id, string name, bool mapMaker, int radius)
    {
        BepInEx.Logging.Logger.ToConsole = false;
        if (mapMaker) Play.Start([], [ModNet.ModNetApi.Guid]);
        else
        {
            GameStandIn.Boot();
            GameStandIn.AddMod(ModNet.ModNetApi.Guid, "ModNet", "1.0.0");
        }
        GameStandIn.Island(TerrainType.FreewindForest, 4, radius);
        GameStandIn.Multiplayer(false, id, name);
        StandIn.Frames(2);
    }

    public static void Frames(int n) => StandIn.Frames(n);
    public static void Leave() => ModNet.ModNetApi.Leave();
    public static void Join(int id, string name) => ModNet.ModNetApi.Join(id, name);
    public static string Logged(string start) => Play.Log.LastOrDefault(l => l.StartsWith(start));
    /// <summary>The built map: its name, hex count, anchor and origin, and whether a room holds it.</summary>
    public static string Built() => MapBuilder.Ready
        ? $"{MapBuilder.Current.name}: {MapBuilder.Cells.Count} hexes, anchor {MapBuilder.Anchor}, origin {MapBuilder.Origin}, room {MapRoom.Placed}"
        : "none";
    public static void OpenEditor(string name) => MapEditor.Begin(name);

    private static readonly List<string> Heard = new();

    /// <summary>
    /// In a game without Map Maker: what comes on its channel, each with the game's time, a map's
    /// build answered as built.
    /// </summary>
    public static void Listen() => ModNet.ModNetApi.Register("mapmaker", m =>
    {
        Heard.Add($"{Time.realtimeSinceStartup:0.000} {m.Payload}");
        if (m.Payload.StartsWith("build|")) ModNet.ModNetApi.Send("mapmaker", "built|" + m.Payload.Split('|')[1] + "|ok", null);
    });

    public static string[] Messages() => Heard.ToArray();
}
