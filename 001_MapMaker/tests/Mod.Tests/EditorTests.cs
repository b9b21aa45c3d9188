using System;
using System.IO;
using System.Linq;
using MapMaker;
using UnityEngine;
using Xunit;

namespace Mod.Tests;

/// <summary>
/// Every job of the map editor, from the plugin's start: the window's Edit or Create, then the panel's
/// controls by label, the mouse over the map's hexes and the keys, as a player gives them.
/// </summary>
public class EditorTests
{
    private static HexEntry Hex(int q, int r) => MapBuilder.HexAt(q, r);
    private static string Line(string start) => StandIn.Shown.FirstOrDefault(l => l.StartsWith(start));

    [Fact]
    public void TilesAddHexesAtTheirNeighboursHeightSetTilesAndEraseWithTheFindList()
    {
        Player.Edit("arena", ("arena", Player.Map(hexes: "{ \"q\": 2, \"r\": 0, \"height\": 0.5 }",
            props: "{ \"name\": \"SM_Crate_01\", \"q\": 2, \"r\": 0 }")));
        Player.Do("click:Tiles", "click:1 hex");
        Player.Click(3, 0);
        Assert.Equal(0.5f, Hex(3, 0).height);
        Assert.Equal("(3, 0) hex added at 0.5", MapEditor.Message);

        Player.Do("type:Find=stone");
        Assert.Contains("[ ] FreewindForest_Stone", StandIn.Shown);
        Assert.DoesNotContain("[ ] FreewindForest_Ground", StandIn.Shown);
        Player.Do("click:FreewindForest_Stone");
        Player.Click(0, 0);
        Assert.Equal("FreewindForest_Stone", Hex(0, 0).tile);
        Assert.Equal("FreewindForest_Stone", MapBuilder.Cell(0, 0).GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.Equal("(0, 0) height 0, FreewindForest_Stone", Line("(0, 0) height"));

        // The secondary click erases the hex with what stands on it.
        Player.Click(2, 0, 1);
        Assert.Equal("(2, 0) hex erased", MapEditor.Message);
        Assert.Null(Hex(2, 0));
        Assert.Empty(MapEditor.File.props);
        Assert.Empty(MapEditor.File.enemies);
        Assert.Equal("19 of 1200 hexes, 0 objects, 1 hero spots, 0 enemy spots, no main event + 0 side events", Line("19 of 1200"));
    }

    [Fact]
    public void NoHexIsAddedPastTheSizeLimit()
    {
        Player.Edit("big", ("big", Player.Map("Big").Replace("\"radius\": 2", "\"radius\": 20")));
        Assert.Equal(1261, MapEditor.File.hexes.Length);
        Player.Do("click:Tiles", "click:1 hex");
        CameraController.instance.SetZoom(60f, true);
        Player.Click(21, 0);
        Assert.Equal("(21, 0) no hex added: the map is at the size limit of 1200 hexes", MapEditor.Message);
        Assert.Null(Hex(21, 0));
    }

    [Fact]
    public void BrushesPaintOneSevenOrNineteenHexesEachOncePerStroke()
    {
        Player.Edit("arena", ("arena", Player.Map()));
        Player.Do("click:Tiles", "click:7 hexes");
        Player.Click(6, 0);
        Assert.Equal("(6, 0) 7 of 7 hexes: hex added at 0", MapEditor.Message);
        Player.Do("click:19 hexes");
        Player.Click(6, 0);
        Assert.Equal("(6, 0) 12 of 19 hexes: hex added at 0", MapEditor.Message);
        Assert.Equal(19 + 19, MapEditor.File.hexes.Length);
        Assert.All(new[] { (6, 0), (8, 0), (4, 2), (7, -2), (6, -1) }, h => Assert.NotNull(Hex(h.Item1, h.Item2)));

        // Over the brush's overlap a drag raises each hex once.
        Player.Do("click:Height", "click:Raise", "click:0.25", "click:7 hexes");
        Player.Drag((6, 0), (7, 0));
        Assert.Equal(0.25f, Hex(6, 0).height);
        Assert.Equal(0.25f, Hex(8, 0).height);
        Assert.Equal(0f, Hex(9, 0)?.height ?? 0f);
        Assert.Equal(10, MapEditor.File.hexes.Count(h => h.height > 0));
    }

    [Fact]
    public void HeightRaisesLowersAndFlattensByTheStepWithinItsBounds()
    {
        Player.Edit("arena", ("arena", Player.Map()));
        Player.Do("click:Height", "click:Raise", "click:0.25", "click:1 hex");
        Player.Click(0, 0);
        Assert.Equal(0.25f, Hex(0, 0).height);
        Player.Do("click:1");
        Player.Click(0, 0);
        Assert.Equal("(0, 0) height 1.25: a cliff to 6 of the hexes around it (nobody can walk a step over 0.25)", MapEditor.Message);
        Player.Click(0, 0, 1);
        Assert.Equal(0.25f, Hex(0, 0).height);

        Player.Do("click:Lower", "click:0.5");
        Player.Click(1, 0);
        Player.Click(1, 0);
        Assert.Equal(-0.9f, Hex(1, 0).height);

        Player.Do("click:Flatten", "click:0", "click:+", "click:+");
        Assert.Contains("Height 0.5  [-]  [+]  [0]", StandIn.Shown);
        Player.Click(-1, 0);
        Assert.Equal(0.5f, Hex(-1, 0).height);
        // The secondary click takes the hex's height as the level height and changes nothing.
        Player.Click(0, 0, 1);
        Assert.Equal("(0, 0) level height 0.25", MapEditor.Message);
        Player.Click(-2, 1);
        Assert.Equal(0.25f, Hex(-2, 1).height);
        Assert.Equal(0.5f, Hex(-1, 0).height);
    }

    [Fact]
    public void WallsFollowTheFirstHexOfTheStroke()
    {
        Player.Edit("arena", ("arena", Player.Map()));
        Player.Do("click:Wall", "click:1 hex");
        Player.Click(0, 0);
        Assert.True(Hex(0, 0).Impassable);
        Assert.False(MapBuilder.Cell(0, 0).IsWalkable);
        Assert.EndsWith("(impassable)", MapBuilder.Cell(0, 0).GetComponent<MeshRenderer>().sharedMaterial.name);

        Player.Drag((-1, 0), (0, 0), (1, 0));
        Assert.All(new[] { -1, 0, 1 }, q => Assert.True(Hex(q, 0).Impassable));
        Player.Drag((0, 0), (0, 1), (1, 1));
        Assert.All(new[] { (0, 0), (0, 1), (1, 1) }, h => Assert.False(Hex(h.Item1, h.Item2).Impassable));
        Assert.True(Hex(1, 0).Impassable);
        Player.Click(1, 0, 1);
        Assert.Equal("(1, 0) walkable", MapEditor.Message);
        Assert.True(MapBuilder.Cell(1, 0).IsWalkable);
    }

    [Fact]
    public void HeroAndEnemySpotsToggleOnWalkableHexesOneKindAHex()
    {
        Player.Edit("arena", ("arena", Player.Map(hexes: "{ \"q\": 1, \"r\": 0, \"type\": \"Impassable\" }")));
        Player.Do("click:Heroes");
        Player.Click(0, 0);
        Assert.Equal("(0, 0) hero spot 2", MapEditor.Message);
        Player.Click(1, 0);
        Assert.Equal("(1, 0) spots go on walkable hexes", MapEditor.Message);
        Player.Click(2, 0);
        Assert.Equal("(2, 0) hero spot 3", MapEditor.Message);
        Assert.Empty(MapEditor.File.enemies);
        Assert.Equal(["P1", "P2", "P3"], StandIn.Shown.Take(3));
        Player.Click(0, 0);
        Assert.Equal("(0, 0) hero spot removed", MapEditor.Message);

        Player.Do("click:Enemies");
        Player.Click(-2, 0);
        Player.Click(0, 0);
        Assert.Equal(new[] { (2, 0) }, MapEditor.File.party.Select(s => (s.q, s.r)));
        Assert.Equal(new[] { (-2, 0), (0, 0) }, MapEditor.File.enemies.Select(s => (s.q, s.r)));
        Assert.Equal(["P1", "E1", "E2"], StandIn.Shown.Take(3));
        Player.Click(-2, 0, 1);
        Assert.Equal("(-2, 0) enemy spot removed", MapEditor.Message);
        Assert.Single(MapEditor.File.enemies);
    }

    [Fact]
    public void EventsTakeOneMainEventAndUpToFourSideEventsOnFreeHexes()
    {
        Player.Edit("arena", ("arena", Player.Map()));
        Player.Do("click:Events", "click:Main event");
        Player.Click(2, 0);
        Assert.Equal("(2, 0) main event", MapEditor.Message);
        Assert.Equal(["P1", "E1 (event)"], StandIn.Shown.Take(2));
        Player.Click(0, 0);
        Assert.Equal("(0, 0) main event: put an enemy spot here too, the encounter's enemy stands on the enemy spot nearest it", MapEditor.Message);
        Assert.Equal((0, 0), (MapEditor.File.mainEvent.q, MapEditor.File.mainEvent.r));

        Player.Do("click:Side events");
        foreach (var (q, r) in new[] { (1, 0), (-1, 0), (0, 1), (1, -1), (-1, 1) }) Player.Click(q, r);
        Assert.Equal("(-1, 1) 4 side events at most, like the game's rooms", MapEditor.Message);
        Assert.Equal(["P1", "E1", "event", "side", "=== Map Editor: Arena * ==="], StandIn.Shown.Take(5));
        Player.Click(0, 0);
        Assert.Equal("(0, 0) side events go on free hexes (not on a spot or the main event)", MapEditor.Message);
        Player.Click(-2, 0);
        Assert.Equal("(-2, 0) side events go on free hexes (not on a spot or the main event)", MapEditor.Message);
        Player.Click(1, 0);
        Assert.Equal("(1, 0) side event removed", MapEditor.Message);
        Player.Click(-1, 0, 1);
        Assert.Equal(new[] { (0, 1), (1, -1) }, MapEditor.File.lesserEvents.Select(s => (s.q, s.r)));

        Player.Do("click:Choose the side events again");
        Assert.Equal("4 side events, spread out", MapEditor.Message);
        Assert.Equal(4, MapEditor.File.lesserEvents.Length);
        Player.Do("ctrl+z");
        Assert.Equal(2, MapEditor.File.lesserEvents.Length);
    }
}
