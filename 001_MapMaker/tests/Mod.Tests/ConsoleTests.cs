/*
 * Drives the mod's console calls against a started game with a FreewindForest island: the MapProbe
 * reports, the PropCatalog text and JSON exports, and MapEditor's scripted Use, Move and UndoStep.
 * Each test returns at once when OwnProcess.Run(this) is true. Otherwise it starts play, raises
 * the island and then calls the static mod classes. Later calls rely on that order: Play.Start,
 * then GameStandIn.Island, then MapEditor.Begin.
 */
using System.IO;
using System.Linq;
using MapMaker;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Mod.Tests;

/// <summary>The public calls a player makes from the game's console: probes, the catalogue, scripted editing.</summary>
public class ConsoleTests
{
    [Fact]
    public void TheProbesReportTheLiveIslandAndTheBuiltMap()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(("arena", Play.Arena()));
        GameStandIn.Island(TerrainType.FreewindForest);
        // The whole probe line is one string: 127 hexes, all at height 0, all on and walkable. Any
        // change to its wording fails here.
        Assert.Equal("127 cells on 'Hexes': None 127 | y=0: 127 (127 on, 127 walkable)", MapProbe.Heights());
        var rooms = MapProbe.Rooms();
        Assert.Equal(3, rooms.Count);
        Assert.StartsWith("FreewindForest - Room 1: root rot (", rooms[0]);
        Assert.Contains(", 7 hexes (None 7), z {0}, no columns", rooms[0]);
        // LiveRooms reads clones in the scene, while Rooms reads the island's room list. The two
        // are checked apart: four live clones against three rooms.
        Assert.Equal(4, MapProbe.LiveRooms().Count(l => l.StartsWith("FreewindForest - Room ") && l.Contains("(Clone): world rot ")));

        MapEditor.Begin("arena");
        // Read after Begin has built the arena: the 33 that hover and the 4 off screen make the 37
        // colliders counted next.
        Assert.StartsWith("33 hover as themselves, 0 don't, 4 off screen (camera 'Main Camera' at ", MapProbe.Hover()[0]);
        Assert.StartsWith("37 HexCell-layer colliders in ", MapProbe.Intruders()[0]);
        Assert.EndsWith(": 0 not map hexes", MapProbe.Intruders()[0]);
        MapEditor.PropName = "SM_Rock_01";
        // The rock is placed through Use before the probe runs, so the probe's map section reports
        // exactly one copy.
        MapEditor.Use(MapEditor.Tool.Prop, 0, 0);
        var prop = MapProbe.Prop("SM_Rock_01");
        Assert.StartsWith("== source: FreewindForest - Room 1/SM_Rock_01 (room FreewindForest - Room 1, 3 uses)", prop[0]);
        Assert.Contains("== on the map: 1 copies", prop);
    }

    [Fact]
    public void TheCatalogueIsWrittenNextToTheMod()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start();
        GameStandIn.Island(TerrainType.FreewindForest);
        var file = Path.Combine(Play.Folder, "catalog-FreewindForest.txt");
        Assert.Equal($"FreewindForest: 6 props (4 block sight), 2 tile materials, 3 rooms, 0.00s -> {file}", PropCatalog.Describe());
        var text = File.ReadAllLines(file);
        Assert.Equal(["## tiles (material: hexes using it)", "FreewindForest_Ground: 15", "FreewindForest_Stone: 6",
                      "## props (key: uses, first room, flags)"], text[1..5]);
        Assert.Contains("SM_Crate_01: 6, FreewindForest - Room 1, collider", text);
        // DescribeAll covers five terrains and leaves a catalogue file for each, as the Snow file
        // shows.
        Assert.Equal(5, PropCatalog.DescribeAll().Count);
        Assert.True(File.Exists(Path.Combine(Play.Folder, "catalog-Snow.txt")));

        Assert.EndsWith("grid: q 1.73,0  r 0.87,-1.5", PropCatalog.Export());
        var folder = Path.Combine(Play.Folder, "catalog");
        var forest = JObject.Parse(File.ReadAllText(Path.Combine(folder, "FreewindForest.json")));
        // The groups are sorted descending, so the check holds whatever order the JSON lists them
        // in.
        Assert.Equal(["Beasts", "Bandits"], forest["enemyGroups"].Select(g => (string)g).OrderByDescending(g => g));
        var rock = forest["props"].Single(p => (string)p["key"] == "SM_Rock_01");
        Assert.Equal([1.2f, 1f, 1.2f], rock["size"].Select(v => (float)v));
        Assert.Equal(10, JArray.Parse(File.ReadAllText(Path.Combine(folder, "enemies.json"))).Count);
        Assert.Equal("{\"q\":[1.73,0.0],\"r\":[0.87,-1.5]}", JObject.Parse(File.ReadAllText(Path.Combine(folder, "grid.json"))).ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public void UseAndMoveEditTheOpenMapAsClicksWould()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(("arena", Play.Arena()));
        GameStandIn.Island(TerrainType.FreewindForest);
        // Use throws before Begin has opened a map, rather than editing anything.
        Assert.Throws<System.InvalidOperationException>(() => MapEditor.Use(MapEditor.Tool.Wall, 0, 0));
        MapEditor.Begin("arena");
        MapEditor.PropName = "SM_Rock_01";
        MapEditor.Use(MapEditor.Tool.Prop, 0, 0);
        var rock = Assert.Single(MapEditor.File.props);
        Assert.True(MapBuilder.HexAt(0, 0).Impassable);             // a rock blocks its hex
        // For a position with no hex, Move returns a message and leaves the rock where it is.
        Assert.Equal("no hex there", MapEditor.Move(rock, 9, 9));
        MapEditor.Move(rock, 1, 0);
        Assert.Equal((1, 0), (rock.q, rock.r));
        // The wall moves with the rock: the old hex becomes passable and the new one impassable.
        Assert.False(MapBuilder.HexAt(0, 0).Impassable);
        Assert.True(MapBuilder.HexAt(1, 0).Impassable);
        MapEditor.UndoStep();
        Assert.Equal((0, 0), (MapEditor.File.props[0].q, MapEditor.File.props[0].r));
        // A PropEntry that is not in the open file is refused with an exception, not a message.
        Assert.Throws<System.ArgumentException>(() => MapEditor.Move(new PropEntry(), 1, 0));
    }
}
