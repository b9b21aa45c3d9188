/*
 * Loads the plugin once, as a host would, with one readable map, one broken map and a changed
 * setting. It checks what loading, the settings file and the F8 window show, and separately checks
 * MapFile's round trip through JSON on disk. LoadedPlugin is an xUnit collection fixture, so every
 * test in the "plugin" collection shares the one load and its state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MapMaker;
using MapMaker.Host;
using UnityEngine;
using Xunit;

namespace Mod.Tests;

/// <summary>
/// The plugin as the example host loads it: from this folder, with a maps folder beside it holding
/// a readable map and a broken one, and a settings file a player has changed.
/// </summary>
public sealed class LoadedPlugin
{
    /// <summary>
    /// The test assembly's folder; the settings file is read back from the config folder under it.
    /// </summary>
    public static readonly string Folder = AppContext.BaseDirectory;

    /// <summary>
    /// Radius 3 gives 37 hexes. Erasing (3,0) leaves 36, one of them impassable, with heights from
    /// 0 to 0.5, which is the summary the window shows for this map.
    /// </summary>
    public const string Arena = """
        { "name": "Forest arena", "author": "me", "terrain": "FreewindForest", "adventure": true, "radius": 3,
          "hexes": [ { "q": 0, "r": 0, "height": 0.5 }, { "q": 1, "r": -1, "type": "Impassable" }, { "q": 3, "r": 0, "remove": true } ],
          "props": [ { "name": "SM_Prop_Barrel_01", "q": 1, "r": 0, "rot": 60.0, "scale": 1.0, "dx": 0.1, "dz": -0.2 } ],
          "party": [ { "q": -2, "r": 0 } ], "enemies": [ { "q": 2, "r": 0 } ], "lesserEvents": [] }
        """;

    public List<string> Log => Play.Log;
    /// <summary>
    /// The second map's JSON is cut off mid-string so it can't be parsed, and the config sets only
    /// Fixed map chance.
    /// </summary>
    public readonly List<BepInEx.BaseUnityPlugin> Plugins = Play.Start([("forest-arena", Arena), ("broken", "{ \"name\": \"Snow")],
        config: [("com.belretec.mapmaker.cfg", "[Adventures]\nFixed map chance = 30\n")]);
}

[CollectionDefinition("plugin")]
public sealed class PluginCollection : ICollectionFixture<LoadedPlugin> { }

[Collection("plugin")]
public class PluginTests(LoadedPlugin host)
{
    [Fact]
    public void PluginLoadsBindsItsSettingsAndLogsItsMaps()
    {
        Assert.IsType<Plugin>(Assert.Single(host.Plugins));
        // Maps are listed in name order, the unreadable one included.
        Assert.Contains("Map Maker v0.13.0 loaded. Maps: broken, forest-arena", host.Log);
        // The player's value is kept, every other setting is written with its default.
        Assert.Equal(30, MapAdventure.FixedChance.Value);
        var saved = File.ReadAllText(Path.Combine(LoadedPlugin.Folder, "config", "com.belretec.mapmaker.cfg"));
        foreach (var line in new[] { "Enabled = true", "Hotkey = F8", "Window size = 1", "Adventure maps = true", "Fixed map chance = 30" })
            Assert.Contains(line, saved);
    }

    [Fact]
    public void F8OpensTheMapMakerWindowWithTheMapsOfTheFolder()
    {
        ModHost.Step("F8");
        Assert.True(MapWindow.Visible);
        var shown = StandIn.Shown;
        // The first map in the list is the one selected, even when it can't be read.
        Assert.Equal(["=== Map Maker ===", "Maps (2)", "[x] broken", "[ ] forest-arena"], shown.Take(4));
        Assert.Contains(shown, l => l.StartsWith("Can't read this map: ") && l.Contains("broken.json"));

        ModHost.Step("click:forest-arena");
        Assert.Contains("36 hexes (1 impassable), heights 0 to 0.5", StandIn.ShownText);

        ModHost.Step("F8");
        Assert.False(MapWindow.Visible);
        Assert.Empty(StandIn.Shown);
    }
}

public class MapFileTests
{
    [Fact]
    public void MapFileRoundTripsAMapFile()
    {
        // A fresh folder under the temp path keeps runs apart, and it is deleted at the end.
        var path = Path.Combine(Path.GetTempPath(), $"map-{Guid.NewGuid():N}", "arena.json");
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.GetDirectoryName(path)).FullName, "arena.json"), LoadedPlugin.Arena);
        var map = MapFile.Load(path);
        var json = map.ToJson();
        map.Save(path);
        var again = MapFile.Load(path);
        Assert.Equal(json, again.ToJson());
        // The text from ToJson(true) also reads back to the same map.
        Assert.Equal(json, MapFile.FromJson(again.ToJson(true)).ToJson());
        // An empty list of side events stays apart from an unchosen one, as does a missing main event.
        Assert.Empty(again.lesserEvents);
        Assert.Null(again.mainEvent);
        Assert.Null(MapFile.FromJson("{}").lesserEvents);
        Assert.Equal(("SM_Prop_Barrel_01", 60f, 0.1f, -0.2f), (again.props[0].name, again.props[0].rot, again.props[0].dx, again.props[0].dz));

        // Unparsable text throws InvalidDataException, with the given file name leading the
        // message.
        var bad = Assert.Throws<InvalidDataException>(() => MapFile.FromJson("{ \"name\": ", "broken.json"));
        Assert.StartsWith("broken.json: ", bad.Message);
        Directory.Delete(Path.GetDirectoryName(path), true);
    }
}
