/*
 * Plays the map editor as a player would, through Player and StandIn. A test opens a map with
 * Player.Edit or Player.Start, then gives clicks by panel label, mouse presses over hexes, drags
 * and keys. It checks MapEditor.Message, the lines recorded in StandIn.Shown and the open file in
 * MapEditor.File. Player.Map builds the map JSON most tests start from; its radius of 2 holds
 * 3·2·3+1 = 19 hexes, and the counts below follow from that. Player.Click(q, r, 1) is the
 * secondary click. Dispose stops the player after every test, because xUnit builds a fresh
 * instance per test and disposes it, so no editor or map carries over.
 */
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
public class EditorTests : IDisposable
{
    public void Dispose() => Player.Stop();

    /// <summary>
    /// Returns null when (q, r) has no hex, which the erase checks rely on.
    /// </summary>
    private static HexEntry Hex(int q, int r) => MapBuilder.HexAt(q, r);
    /// <summary>
    /// Returns the first shown line with that prefix, or null when there is none, so a status line
    /// can be pinned by its start.
    /// </summary>
    private static string Line(string start) => StandIn.Shown.FirstOrDefault(l => l.StartsWith(start));

    [Fact]
    public void TilesAddHexesAtTheirNeighboursHeightSetTilesAndEraseWithTheFindList()
    {
        Player.Edit("arena", ("arena", Player.Map(hexes: "{ \"q\": 2, \"r\": 0, \"height\": 0.5 }",
            props: "{ \"name\": \"SM_Crate_01\", \"q\": 2, \"r\": 0 }")));
        Player.Do("click:Tiles", "click:1 hex");
        // The checkbox is a toggle, so it is clicked only when the setting is off; a blind click
        // could turn matching off.
        if (!MapEditor.MatchHeight) Player.Do("click:New hexes take the height of the hex next to them");
        var hero = NetworkingManager.Instance.MyPartyCharacters[0];
        var heroAt = hero.transform.position;
        Player.Click(3, 0);
        // (3, 0) borders (2, 0), which is at 0.5, so with matching on the new hex takes 0.5.
        Assert.Equal(0.5f, Hex(3, 0).height);
        Assert.Equal("(3, 0) hex added at 0.5", MapEditor.Message);
        // This turns matching off, resets the level height to 0 and raises it one 0.25 step, so
        // the next hex gets 0.25 whatever its neighbours.
        Player.Do("click:New hexes take the height of the hex next to them", "click:0", "click:+");
        Assert.Contains("Height 0.25  [-]  [+]  [0]", StandIn.Shown);
        Player.Click(4, 0);
        Assert.Equal(0.25f, Hex(4, 0).height);
        // The map's clicks don't walk the hero.
        Assert.Equal(heroAt, hero.transform.position);

        // 'stone' still matches FreewindForest_Stone, so the find filter ignores case; Ground
        // tiles leave the list.
        Player.Do("type:Find=stone");
        Assert.Contains("[ ] FreewindForest_Stone", StandIn.Shown);
        Assert.DoesNotContain("[ ] FreewindForest_Ground", StandIn.Shown);
        Player.Do("click:FreewindForest_Stone");
        Player.Click(0, 0);
        Assert.Equal("FreewindForest_Stone", Hex(0, 0).tile);
        // The tile is written to the file and also shown as the built cell's material.
        Assert.Equal("FreewindForest_Stone", MapBuilder.Cell(0, 0).GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.Equal("(0, 0) height 0, FreewindForest_Stone", Line("(0, 0) height"));

        // The secondary click erases the hex with what stands on it.
        Player.Click(2, 0, 1);
        Assert.Equal("(2, 0) hex erased", MapEditor.Message);
        Assert.Null(Hex(2, 0));
        // Erasing (2, 0) also takes the crate and the enemy spot standing on it, so both lists end
        // empty.
        Assert.Empty(MapEditor.File.props);
        Assert.Empty(MapEditor.File.enemies);
        // 19 hexes + 2 added − 1 erased = 20.
        Assert.Equal("20 of 1200 hexes, 0 objects, 1 hero spots, 0 enemy spots, no main event + 0 side events", Line("20 of 1200"));

        // A right drag turns the camera and erases nothing; Shift and a left drag erase many.
        Player.Do("hover:1,0", "press:1");
        StandIn.MoveMouse(Input.mousePosition.x + 20, Input.mousePosition.y);
        Player.Do("release:1");
        Assert.NotNull(Hex(1, 0));
        StandIn.PressKey(KeyCode.LeftShift);
        Player.Drag((1, 0), (1, -1), (0, -1));
        StandIn.ReleaseKey(KeyCode.LeftShift);
        StandIn.Frame();
        Assert.All(new[] { (1, 0), (1, -1), (0, -1) }, h => Assert.Null(Hex(h.Item1, h.Item2)));
        // The Shift drag erases 3 more: 20 − 3 = 17.
        Assert.Equal(17, MapEditor.File.hexes.Length);
    }

    [Fact]
    public void NoHexIsAddedPastTheSizeLimit()
    {
        Player.Edit("big", ("big", Player.Map("Big").Replace("\"radius\": 2", "\"radius\": 20")));
        // Radius 20 holds 3·20·21+1 = 1261 hexes, already past the 1200 limit, so any add is
        // refused.
        Assert.Equal(1261, MapEditor.File.hexes.Length);
        Player.Do("click:Tiles", "click:1 hex");
        // The zoom is set before clicking (21, 0), one ring past the map's edge.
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
        // The 7 brush at (6, 0) adds 7 new hexes. The 19 brush there finds those 7 already present
        // and adds 12, so the total is 19 + 7 + 12 = 38.
        Assert.Equal(19 + 19, MapEditor.File.hexes.Length);
        Assert.All(new[] { (6, 0), (8, 0), (4, 2), (7, -2), (6, -1) }, h => Assert.NotNull(Hex(h.Item1, h.Item2)));

        // Over the brush's overlap a drag raises each hex once.
        Player.Do("click:Height", "click:Raise", "click:0.25", "click:7 hexes");
        // The 7-hex brushes at (6, 0) and (7, 0) share 4 hexes: both centres and their two common
        // neighbours. The stroke touches 7 + 7 − 4 = 10 hexes, and each is raised once to 0.25,
        // not 0.5.
        Player.Drag((6, 0), (7, 0));
        Assert.Equal(0.25f, Hex(6, 0).height);
        Assert.Equal(0.25f, Hex(8, 0).height);
        // (9, 0) is two steps from (7, 0), outside the second brush; the ?? covers it having no
        // hex.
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
        // This sets the step to 1, so the next raise gives 0.25 + 1 = 1.25, a cliff against the
        // six neighbours at 0.
        Player.Do("click:1");
        Player.Click(0, 0);
        Assert.Equal("(0, 0) height 1.25: a cliff to 6 of the hexes around it (nobody can walk a step over 0.25)", MapEditor.Message);
        // The secondary click does the opposite action: 1.25 lowered by 1 gives 0.25 again.
        Player.Click(0, 0, 1);
        Assert.Equal(0.25f, Hex(0, 0).height);

        Player.Do("click:Lower", "click:0.5");
        Player.Click(1, 0);
        Player.Click(1, 0);
        // Two lowers of 0.5 from 0 would reach −1, but the height stops at −0.9, its lower bound.
        Assert.Equal(-0.9f, Hex(1, 0).height);

        // "0" resets the level height and each "+" adds 0.25, so Flatten sets hexes to 0.5.
        Player.Do("click:Flatten", "click:0", "click:+", "click:+");
        Assert.Contains("Height 0.5  [-]  [+]  [0]", StandIn.Shown);
        Player.Click(-1, 0);
        Assert.Equal(0.5f, Hex(-1, 0).height);
        // The secondary click takes the hex's height as the level height and changes nothing.
        Player.Click(0, 0, 1);
        Assert.Equal("(0, 0) level height 0.25", MapEditor.Message);
        Player.Click(-2, 1);
        Assert.Equal(0.25f, Hex(-2, 1).height);
        // The pick changed only the level height; (-1, 0), flattened before, keeps 0.5.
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

        // The stroke starts on (-1, 0), which is walkable, so every hex on it becomes a wall, (0,
        // 0) included though it already was one.
        Player.Drag((-1, 0), (0, 0), (1, 0));
        Assert.All(new[] { -1, 0, 1 }, q => Assert.True(Hex(q, 0).Impassable));
        // This stroke starts on the wall at (0, 0), so all its hexes become walkable; (1, 0), off
        // the stroke, stays a wall.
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
        // (1, 0) is impassable in this map, so spots are refused there.
        Player.Edit("arena", ("arena", Player.Map(hexes: "{ \"q\": 1, \"r\": 0, \"type\": \"Impassable\" }")));
        Player.Do("click:Heroes");
        Player.Click(0, 0);
        // This is spot 2 because the map already holds one hero spot.
        Assert.Equal("(0, 0) hero spot 2", MapEditor.Message);
        Player.Click(1, 0);
        Assert.Equal("(1, 0) spots go on walkable hexes", MapEditor.Message);
        Player.Click(2, 0);
        // (2, 0) held the map's enemy spot; the hero spot takes the hex, and the enemy list
        // empties, one kind per hex.
        Assert.Equal("(2, 0) hero spot 3", MapEditor.Message);
        Assert.Empty(MapEditor.File.enemies);
        // The first shown lines are the spot markers, numbered in list order.
        Assert.Equal(["P1", "P2", "P3"], StandIn.Shown.Take(3));
        Player.Click(0, 0);
        Assert.Equal("(0, 0) hero spot removed", MapEditor.Message);

        Player.Do("click:Enemies");
        Player.Click(-2, 0);
        Player.Click(0, 0);
        // (-2, 0) held the map's first hero spot; the enemy spot replaced it, leaving only (2, 0)
        // as a hero spot.
        Assert.Equal(new[] { (2, 0) }, MapEditor.File.party.Select(s => (s.q, s.r)));
        Assert.Equal(new[] { (-2, 0), (0, 0) }, MapEditor.File.enemies.Select(s => (s.q, s.r)));
        // After the removals the markers renumber: P1 is (2, 0), and E1 and E2 are the new enemy
        // spots.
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
        // The map's main event sits on its enemy spot at (2, 0), so that marker reads "E1
        // (event)".
        Assert.Equal(["P1", "E1 (event)"], StandIn.Shown.Take(2));
        Player.Click(0, 0);
        // The main event is moved to (0, 0), which has no enemy spot; the move is kept, but the
        // message warns.
        Assert.Equal("(0, 0) main event: put an enemy spot here too, the encounter's enemy stands on the enemy spot nearest it", MapEditor.Message);
        Assert.Equal((0, 0), (MapEditor.File.mainEvent.q, MapEditor.File.mainEvent.r));

        Player.Do("click:Side events");
        foreach (var (q, r) in new[] { (1, 0), (-1, 0), (0, 1), (1, -1), (-1, 1) }) Player.Click(q, r);
        // After four side events are placed, the fifth click, at (-1, 1), is refused.
        Assert.Equal("(-1, 1) 4 side events at most, like the game's rooms", MapEditor.Message);
        Assert.Equal(["P1", "E1", "event", "side", "=== Map Editor: Arena * ==="], StandIn.Shown.Take(5));
        Player.Click(0, 0);
        // (0, 0) holds the main event, and (-2, 0), next, holds the hero spot; both are refused.
        Assert.Equal("(0, 0) side events go on free hexes (not on a spot or the main event)", MapEditor.Message);
        Player.Click(-2, 0);
        Assert.Equal("(-2, 0) side events go on free hexes (not on a spot or the main event)", MapEditor.Message);
        Player.Click(1, 0);
        Assert.Equal("(1, 0) side event removed", MapEditor.Message);
        Player.Click(-1, 0, 1);
        // A click on a side event removes it, and so does the secondary click on (-1, 0), leaving
        // two.
        Assert.Equal(new[] { (0, 1), (1, -1) }, MapEditor.File.lesserEvents.Select(s => (s.q, s.r)));

        Player.Do("click:Choose the side events again");
        Assert.Equal("4 side events, spread out", MapEditor.Message);
        // Choosing again replaces the two with four spread-out picks as one step, which ctrl+z
        // reverts.
        Assert.Equal(4, MapEditor.File.lesserEvents.Length);
        Player.Do("ctrl+z");
        Assert.Equal(2, MapEditor.File.lesserEvents.Length);
    }

    /// <summary>A press on the object grid's cell of that name (its name label), dragged onto hex q,r and let go.</summary>
    private static void DragFromGrid(string name, int q, int r) => Player.Do("point:" + name, "press:0", $"hover:{q},{r}", "release:0");

    [Fact]
    public void ObjectsArePickedCarriedPlacedTurnedLiftedDroppedAndRemoved()
    {
        Player.Edit("arena", ("arena", Player.Map()));
        Player.Do("click:Objects");
        // The option is a toggle, guarded like MatchHeight so it ends up on.
        if (!MapEditor.PropBlocksHex) Player.Do("click:Sight blockers make their hex impassable");
        Assert.Contains("[x] Sight blockers make their hex impassable", StandIn.Shown);
        // Grid labels drop the SM_ prefix and show underscores as spaces.
        foreach (var name in new[] { "Bush", "Crate 01", "FreewindForest Tree 01", "Rock 01", "■" })
            Assert.Contains(name, Player.Shown);
        Player.Do("type:Find=tree");
        Assert.DoesNotContain("Rock 01", StandIn.Shown);
        // Clearing the find box brings every object back for the grid picks below.
        Player.Do("type:Find=");

        // The terrain's commonest sight blocker is chosen at first: a click places it (and takes the keys
        // from the search box), and its hex is a wall.
        var rot = MapEditor.PropRot;
        // The map click takes the keys, so the following "r" turns the object rather than typing
        // into the search box.
        Player.Click(0, 0);
        Assert.Equal("(0, 0) placed SM_Rock_01", MapEditor.Message);
        Assert.Equal(rot, MapEditor.File.props[0].rot);
        Assert.True(Hex(0, 0).Impassable);
        Player.Do("r");
        // Each R turns by 60°, so the label shows (rot + 60) mod 360.
        Assert.Contains($"R / Shift+R: turn ({(rot + 60) % 360:0}°)", Player.Shown);
        Player.Do("shift+r", "shift+r");
        // Two Shift+R from rot + 60 go back 120, leaving rot − 60, which is (rot + 300) mod 360.
        Assert.Equal((rot + 300) % 360, MapEditor.PropRot);

        // A cell of the grid picks its object; one dragged from the grid is carried onto the map.
        Player.Do("point:Crate 01", "mouse:0");
        Assert.Equal("SM_Crate_01", MapEditor.PropName);
        Player.Click(1, 0);
        Assert.Equal((rot + 300) % 360, MapEditor.File.props[1].rot);
        // The crate leaves its hex walkable even with the sight-blocker option on.
        Assert.False(Hex(1, 0).Impassable);
        DragFromGrid("FreewindForest Tree 01", -1, 0);
        Assert.Equal("(-1, 0) placed SM_FreewindForest_Tree_01", MapEditor.Message);
        Assert.True(Hex(-1, 0).Impassable);
        Assert.Equal(["SM_Rock_01", "SM_Crate_01", "SM_FreewindForest_Tree_01"], MapEditor.File.props.Select(p => p.name));

        // Lifted and let go on another hex: the wall goes with the blocker, in one step.
        Player.Drag((0, 0), (0, 1));
        // The lifted rock moves to the end of the list, index 2; one undo restores both its place
        // and the list order.
        Assert.Equal((0, 1), (MapEditor.File.props[2].q, MapEditor.File.props[2].r));
        Assert.False(Hex(0, 0).Impassable);
        Assert.True(Hex(0, 1).Impassable);
        Player.Do("ctrl+z");
        Assert.Equal((0, 0, "SM_Rock_01"), (MapEditor.File.props[0].q, MapEditor.File.props[0].r, MapEditor.File.props[0].name));
        Assert.True(Hex(0, 0).Impassable);

        // Turned while carried and put back on its own hex, it keeps its place in the list.
        Player.Do("hover:-1,0", "press:0", "r", "release:0");
        // The tree is turned mid-carry and put back on its own hex: it keeps index 2 and takes the
        // new rotation.
        Assert.Equal(("SM_FreewindForest_Tree_01", (MapEditor.PropRot) % 360), (MapEditor.File.props[2].name, MapEditor.File.props[2].rot));

        // Lifted and dropped with Delete, or removed with the secondary click.
        Player.Do("hover:0,0", "press:0", "Delete", "release:0");
        Assert.Equal("Removed SM_Rock_01.", MapEditor.Message);
        Assert.False(Hex(0, 0).Impassable);
        Player.Click(1, 0, 1);
        Assert.Equal("(1, 0) removed SM_Crate_01", MapEditor.Message);
        Assert.Equal(["SM_FreewindForest_Tree_01"], MapEditor.File.props.Select(p => p.name));
    }

    [Fact]
    public void UndoAndRedoWithKeysAndButtonsKeepAtMostAHundredStepsAndNoneForNoChange()
    {
        Player.Edit("arena", ("arena", Player.Map()));
        Player.Do("click:Tiles", "click:1 hex", "click:(the map's default tile)");
        Player.Click(0, 0);
        // The default tile on a hex that already has it changes nothing and records no step, so
        // the undo after it finds nothing.
        Assert.Equal("(0, 0) same tile", MapEditor.Message);
        Player.Do("ctrl+z");
        Assert.Equal("Nothing to undo.", MapEditor.Message);
        // The title has no "*", so there is no unsaved change.
        Assert.Contains("=== Map Editor: Arena ===", StandIn.Shown);
        Assert.Contains("[Undo]  [Redo]  [Save]", StandIn.Shown);

        Player.Do("click:Wall", "hover:0,0");
        // Each press toggles the wall and is one step. 101 presses end impassable, and the
        // 100-step list drops the first.
        for (var i = 0; i < 101; i++) Player.Do("mouse:0");
        Assert.True(Hex(0, 0).Impassable);
        var origin = MapBuilder.Origin;
        Player.Do("ctrl+z");
        // Undo also leaves MapBuilder.Origin where it was.
        Assert.Equal(("Undone.", false, origin), (MapEditor.Message, Hex(0, 0).Impassable, MapBuilder.Origin));
        Player.Do("ctrl+y");
        Assert.Equal(("Redone.", true), (MapEditor.Message, Hex(0, 0).Impassable));
        // 100 undos walk back to the state after the first press, which is still impassable; the
        // 101st undo finds nothing.
        for (var i = 0; i < 100; i++) Player.Do("click:Undo");
        Assert.Equal("Undone.", MapEditor.Message);
        Player.Do("click:Undo");
        Assert.Equal("Nothing to undo.", MapEditor.Message);
        // The first stroke's start was dropped: a hundred steps back is after it.
        Assert.True(Hex(0, 0).Impassable);
        Player.Do("click:Redo");
        Assert.Equal("Redone.", MapEditor.Message);
        Player.Click(1, 0);
        // A new edit clears the redo list.
        Player.Do("ctrl+y");
        Assert.Equal("Nothing to redo.", MapEditor.Message);

        // The middle hex erased stays erased when a later step is undone.
        Player.Do("click:Tiles");
        Player.Click(0, 0, 1);
        Player.Click(1, 0, 1);
        Player.Do("ctrl+z");
        // (0, 0) and then (1, 0) are erased; one undo brings back only (1, 0).
        Assert.Equal((null, 1), (Hex(0, 0), Hex(1, 0)?.q));
    }

    [Fact]
    public void SaveWithCtrlSOrTheButtonWritesTheFileUnderItsKeyWithItsNotesAndRenameKeepsTheKey()
    {
        // The rock at (5, 5) lies outside the radius-2 map, so the save leaves it out and says so.
        Player.Edit("arena", ("arena", Player.Map(props: "{ \"name\": \"SM_Rock_01\", \"q\": 5, \"r\": 5 }")));
        Player.Do("click:Wall", "click:1 hex");
        Player.Click(0, 0);
        Assert.Contains("=== Map Editor: Arena * ===", StandIn.Shown);
        Player.Do("ctrl+s");
        var path = Path.Combine(Player.Maps, "arena.json");
        Assert.Equal($"Saved {path}\nBut left out, with no hex to stand on: 1 object.", MapEditor.Message);
        var saved = Player.Saved("arena");
        Assert.Equal(19, saved.hexes.Length);
        Assert.True(saved.hexes.Single(h => h.q == 0 && h.r == 0).Impassable);
        // The main event and the empty side-event list come from Player.Map's default.
        Assert.Equal((2, 0), (saved.mainEvent.q, saved.mainEvent.r));
        Assert.Empty(saved.lesserEvents);
        Assert.Contains("=== Map Editor: Arena ===", StandIn.Shown);
        Assert.Contains("[Save + Fight]  [Hard fight]  [Close]", StandIn.Shown);

        // Typing in the name box counts as the game's chat typing, until a click on the map takes the keys.
        Player.Do("type:Name=Forest arena", "click:Events", "click:Main event");
        // The new name leaves the file key as it is, as the "Saved as" line shows.
        Assert.Contains("Saved as maps\\arena.json", StandIn.Shown);
        // Focus stays in the name box through the panel clicks; only the map click releases it.
        Assert.True(MessageWindowManager.instance.TextInputIsFocused);
        Player.Click(-1, 0);
        Assert.False(MessageWindowManager.instance.TextInputIsFocused);
        Player.Do("click:Save");
        Assert.EndsWith("\nEvents: the main event is on no enemy spot: the encounter's enemy stands on the enemy spot nearest it.", MapEditor.Message);
        Assert.Equal("Forest arena", Player.Saved("arena").name);
        // Saving after the rename writes the same arena.json, and no second file appears.
        Assert.Equal(["arena.json"], Directory.GetFiles(Player.Maps).Select(Path.GetFileName));

        // A blank name saves as the file's key.
        Player.Do("type:Name= ", "click:Save");
        // A name of one space saves as the key.
        Assert.Equal("arena", Player.Saved("arena").name);
    }

    [Fact]
    public void ThePoolToggleSetsAdventureAndTheMapsPoolSwitch()
    {
        Player.Edit("arena", ("arena", Player.Map()));
        Player.Do("click:Used in adventures (the adventure pool)");
        // The toggle sets the file's adventure flag and the pool switch at once; the file on disk
        // changes only when saved.
        Assert.True(MapEditor.File.adventure);
        Assert.True(MapPool.IsOn("arena"));
        Assert.Equal("Used in adventures once saved.", MapEditor.Message);
        Assert.Contains("Save the map to put it in the pool.", StandIn.Shown);
        Player.Do("ctrl+s");
        Assert.True(Player.Saved("arena").adventure);
        // A single enemy spot brings the advice to give the map 8 or more.
        Assert.Contains("On: FreewindForest islands may make it a fight, event or shop room. Options > Mods has the same switch. Only 1 enemy spots: give it 8 or more, the island's extra enemies stand around them.", StandIn.Shown);

        Player.Do("click:Used in adventures (the adventure pool)");
        Assert.Equal("Not used in adventures.", MapEditor.Message);
        Assert.False(MapPool.IsOn("arena"));
        // Turning the pool off clears only the pool switch; the file's flag stays true.
        Assert.True(MapEditor.File.adventure);
        Assert.Contains("Off: adventures never pick it. Options > Mods has the same switch.", StandIn.Shown);
        // The switch is kept in the plugin's config file under the map's key.
        Assert.Contains("arena = false", File.ReadAllText(Path.Combine(LoadedPlugin.Folder, "config", "com.belretec.mapmaker.adventure-maps.cfg")));
    }

    [Fact]
    public void TerrainSwitchAsksWhenItRemovesObjectsAndMapsTheTiles()
    {
        Player.Edit("arena", ("arena", Player.Map(hexes: "{ \"q\": -1, \"r\": 0, \"tile\": \"FreewindForest_Stone\" }",
            props: "{ \"name\": \"SM_Rock_01\", \"q\": 0, \"r\": 0 }, { \"name\": \"SM_FreewindForest_Tree_01\", \"q\": 1, \"r\": 0 }")));
        Player.Do("click:>");
        // ">" from FreewindForest lands on Grasslands and asks first, since the tree isn't in
        // Grasslands.
        Assert.Equal("Switch to Grasslands? 1 of 2 objects aren't in Grasslands and are removed.", MapEditor.Message);
        Assert.Contains("[<]  Grasslands?  [>]", StandIn.Shown);
        Assert.Contains("[Switch to Grasslands]  [Keep FreewindForest]", StandIn.Shown);
        Player.Do("click:Keep FreewindForest");
        Assert.Equal(("Terrain stays FreewindForest.", "FreewindForest", 2), (MapEditor.Message, MapEditor.File.terrain, MapEditor.File.props.Length));

        // "<" from FreewindForest goes to Snow. The switch keeps the rock, drops the tree and maps
        // FreewindForest_Stone to Snow_Stone.
        Player.Do("click:<", "click:Switch to Snow");
        Assert.Equal(("Terrain: Snow", "Snow"), (MapEditor.Message, MapEditor.File.terrain));
        Assert.Equal(["SM_Rock_01"], MapEditor.File.props.Select(p => p.name));
        Assert.Equal("Snow_Stone", Hex(-1, 0).tile);
        Player.Do("ctrl+z");
        // One undo brings back the terrain, both objects and the old tile together.
        Assert.Equal(("FreewindForest", 2, "FreewindForest_Stone"), (MapEditor.File.terrain, MapEditor.File.props.Length, Hex(-1, 0).tile));
    }

    [Fact]
    public void AnyTerrainOpensEveryTerrainsTilesAndObjectsAndAsksBeforeRemovingThem()
    {
        Player.Edit("arena", ("arena", Player.Map()));
        Player.Do("click:Objects and tiles from any terrain");
        Assert.Equal("Objects and tiles from any terrain. The map is still a FreewindForest map: only FreewindForest islands use it.", MapEditor.Message);
        Assert.Contains("Still a FreewindForest map: only FreewindForest islands use it.", StandIn.Shown);
        Player.Do("click:Tiles", "click:1 hex");
        Assert.Contains("From  [<]  every terrain  [>]", StandIn.Shown);
        // The From row's > (right of its label) filters the list by terrain.
        var from = StandIn.WhereShown("every terrain").Value;
        StandIn.MoveMouseGui(from.xMax + 16, from.y + from.height / 2);
        Player.Do("mouse:0");
        Assert.Contains("From  [<]  FreewindForest (the map's)  [>]", StandIn.Shown);
        // Filtered to the map's own terrain, the list drops Snow's tiles.
        Assert.DoesNotContain("[ ] Snow_Stone  (Snow)", StandIn.Shown);
        from = StandIn.WhereShown("FreewindForest (the map's)").Value;
        StandIn.MoveMouseGui(from.x - 16, from.y + from.height / 2);
        Player.Do("mouse:0");
        Assert.Contains("From  [<]  every terrain  [>]", StandIn.Shown);
        Player.Do("click:Snow_Stone  (Snow)");
        Player.Click(0, 0);
        Assert.Equal("Snow_Stone", Hex(0, 0).tile);
        Player.Do("click:Objects");
        DragFromGrid("Snow Tree 01", 1, 0);
        Assert.Equal("(1, 0) placed SM_Snow_Tree_01", MapEditor.Message);

        Player.Do("click:Objects and tiles from any terrain");
        Assert.True(MapEditor.File.anyTerrain);
        // Turning the option off with other terrains' content asks first; the prompt counts the
        // Snow tree and the Snow tile.
        Assert.Contains("Use FreewindForest's objects and tiles only? 1 of 1 objects aren't FreewindForest's and are removed. 1 hexes painted with other terrains' tiles go back to the map's default tile. Undo brings them back.", StandIn.Shown);
        Player.Do("click:Keep any terrain");
        Assert.Equal("Still using objects and tiles from any terrain.", MapEditor.Message);
        Player.Do("click:Objects and tiles from any terrain", "click:Remove them");
        Assert.Equal("FreewindForest's objects and tiles only. Removed 1 objects, 1 tiles back to the map's default.", MapEditor.Message);
        Assert.False(MapEditor.File.anyTerrain);
        Assert.Empty(MapEditor.File.props);
        // The Snow-tiled hex goes back to the default tile, stored as a null tile.
        Assert.Null(Hex(0, 0).tile);
    }

    [Fact]
    public void CloseTakesTheMapDownAndCloseDiscardLeavesTheFileAsItWas()
    {
        Player.Edit("arena", ("arena", Player.Map()));
        // The panel's grip: drawn out, in to its least size, and back.
        var panel = MapEditor.PanelRect;
        // Each row gives where the grip is let go and the size expected. The second row pulls
        // inside the panel and stops at the least size of 300 × 420. The third returns to the
        // starting size.
        foreach (var (x, y, size) in new[] { (panel.xMax + 50, panel.yMax + 30, (panel.width + 50, panel.height + 30)),
                     (panel.x + 10, panel.y + 10, (300f, 420f)), (panel.xMax, panel.yMax, (panel.width, panel.height)) })
        {
            // The grip's rect is read again each time, since every drag changes the panel.
            var grip = MapEditor.PanelRect;
            StandIn.MoveMouseGui(grip.xMax - 4, grip.yMax - 4);
            StandIn.PressMouse(0);
            // A frame runs after each press, move and release, so each event is handled apart.
            StandIn.Frame();
            StandIn.MoveMouseGui(x, y);
            StandIn.Frame();
            StandIn.ReleaseMouse(0);
            StandIn.Frame();
            Assert.Equal(size, (MapEditor.PanelRect.width, MapEditor.PanelRect.height));
        }
        Player.Do("click:Close");
        Assert.False(MapEditor.Open);
        Assert.False(MapBuilder.Ready);
        // Closing hands the camera back to following the player, and the Map Maker window returns.
        Assert.True(CameraController.instance.FollowsPlayer);
        Assert.Contains("=== Map Maker ===", StandIn.Shown);

        Player.Do("click:Edit", "click:Wall", "click:1 hex");
        Player.Click(0, 0);
        Player.Do("click:Close (discard)");
        Assert.False(MapEditor.Open);
        // Discard leaves the file text exactly as Player.Map wrote it.
        Assert.Equal(Player.Map(), File.ReadAllText(Path.Combine(Player.Maps, "arena.json")));
    }

    [Fact]
    public void ANewMapIsAHexagonOfRadiusFiveOfTheIslandsTerrainWithSpotsAndEvents()
    {
        Player.Start("island:Snow");
        Player.Do("type:New map=a/b", "click:Create");
        // The slash in the typed name becomes a dash in both the key and the name.
        Assert.Equal(("a-b", "a-b", "Snow"), (MapEditor.Key, MapEditor.File.name, MapEditor.File.terrain));
        Assert.Contains("=== Map Editor: a-b * ===", StandIn.Shown);
        // Radius 5 holds 3·5·6+1 = 91 hexes.
        Assert.Contains("91 of 1200 hexes, 0 objects, 4 hero spots, 1 enemy spots, main event + 4 side events", StandIn.Shown);
        Player.Do("click:Save");
        var map = Player.Saved("a-b");
        Assert.Equal(91, map.hexes.Length);
        // The hero spots lie near (-4, 0), and the enemy spot and main event share the opposite
        // edge at (4, 0).
        Assert.Equal(new[] { (-4, 0), (-4, 1), (-3, -1), (-4, -1) }, map.party.Select(s => (s.q, s.r)));
        Assert.Equal(new[] { (4, 0) }, map.enemies.Select(s => (s.q, s.r)));
        Assert.Equal((4, 0), (map.mainEvent.q, map.mainEvent.r));
        Assert.Equal(4, map.lesserEvents.Length);

        Player.Start("town");
        Player.Do("click:Create");
        // Created from a town, a new map takes Grasslands.
        Assert.Equal("Grasslands", MapEditor.File.terrain);
    }

    [Fact]
    public void EditingIsRefusedInBattleOrWhileARoomMapIsPlacedAndTheEditorClosesWhenItsMapGoes()
    {
        Player.Edit("arena", ("arena", Player.Map(more: "\"adventure\": true")));
        Player.Click(0, 0);
        var island = PortalManager.Instance.CurrentIsland;
        // Starting an encounter closes the editor within two frames, logs why, and disables Look
        // and Edit.
        GameStandIn.Encounter(island.Rooms[0].MainEventNode);
        StandIn.Frames(2);
        Assert.False(MapEditor.Open);
        Assert.Contains("MapMaker: editor closed (the map went away or a battle started).", Play.Log);
        Assert.Contains("\nNot during a battle.", Player.Shown);
        Assert.Contains("[Look at it](disabled)  [Edit](disabled)", StandIn.Shown);
        GameLogic.instance.EndBattle();

        Player.Do("click:Edit");
        Assert.True(MapEditor.Open);
        // After the battle Edit opens again; destroying the island then closes the editor.
        UnityEngine.Object.Destroy(island.gameObject);
        StandIn.Frames(2);
        Assert.False(MapEditor.Open);

        Player.Start("island:FreewindForest", ("arena", Player.Map(more: "\"adventure\": true")));
        // A fixed chance of 100 makes the pool map take room 1 at this navigation; while it does,
        // Look and Edit stay disabled.
        MapAdventure.FixedChance.Value = 100;
        GameStandIn.Navigation.ActivateNavigationHex(MapNodeSystem.NodeType.Combat, null);
        StandIn.Frames(5);
        Assert.Contains("'Arena' stands in for room 1 of this island until the party has left that room.", Player.Shown);
        Assert.Contains("[Look at it](disabled)  [Edit](disabled)", StandIn.Shown);
    }
}
