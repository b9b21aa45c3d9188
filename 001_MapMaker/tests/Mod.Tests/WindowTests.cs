/*
 * Drives the map window through scripted actions and checks its text, the files it touches, the
 * camera and the map editor. Each test calls Player.Start with where the party is (town, an
 * island, or null for neither) and with the maps to seed as key and map-text pairs. It then feeds
 * clicks, typed text, mouse presses and hotkeys through Player.Do and reads the window's lines
 * back from Player.Shown. Dispose stops the session after every test, so no test sees another's
 * window, camera or maps.
 */
using System;
using System.IO;
using System.Linq;
using MapMaker;
using UnityEngine;
using Xunit;

namespace Mod.Tests;

public class WindowTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test and disposes it afterwards, so Player.Stop runs
    /// once per test even when an assertion has failed.
    /// </summary>
    public void Dispose() => Player.Stop();

    [Fact]
    public void RefreshListsNewFilesAndOpenFolderMakesAndOpensTheMapsFolder()
    {
        Player.Start("town", ("arena", Player.Map()));
        // The file is written behind the window's back, so it must stay unlisted until Refresh
        // reads the folder again.
        File.WriteAllText(Path.Combine(Player.Maps, "tunnel.json"), Player.Map("Tunnel"));
        Assert.DoesNotContain("tunnel", Player.Shown);
        // Clicking the new entry selects it: it gets the [x] mark and the name from its map text,
        // Tunnel, is shown in bold.
        Player.Do("click:Refresh", "click:tunnel");
        Assert.Contains("[x] tunnel", Player.Shown);
        Assert.Contains("<b>Tunnel</b>", Player.Shown);

        Directory.Delete(Player.Maps, true);
        Player.Do("click:Open folder");
        Assert.True(Directory.Exists(Player.Maps));
        Assert.Equal("file:///" + Player.Maps, StandIn.OpenedUrls.Single());
        Player.Do("click:Refresh");
        // With the folder empty, the count reads zero and the hint line takes the place of the
        // list.
        Assert.Contains("Maps (0)", Player.Shown);
        Assert.Contains("No maps yet. Make one with New map, or put .json files in the maps folder.", Player.Shown);
    }

    [Fact]
    public void LookAtItBuildsTheMapBesideTheIslandAndStopLookingTakesItDown()
    {
        Player.Start("island:Snow", ("arena", Player.Map()));
        // A click on the island through the window doesn't walk the hero; once the window is closed it does.
        var hero = NetworkingManager.Instance.MyPartyCharacters[0];
        // A free neighbouring cell is the click target; its world position goes through
        // Camera.main.WorldToScreenPoint so the mouse can be put over it.
        var next = hero.Cell.ValidEmptyNeighbor;
        var screen = Camera.main.WorldToScreenPoint(next.transform.position);
        StandIn.MoveMouse(screen.x, screen.y);
        Player.Do("mouse:0");
        Assert.NotEqual(next, hero.Cell);
        // After Close the same press walks the hero onto the cell, and F8 opens the window again
        // for the steps below.
        Player.Do("click:Close", "mouse:0", "F8");
        Assert.Equal(next, hero.Cell);

        var camera = CameraController.instance;
        Player.Do("click:Look at it");
        Assert.Equal("Arena", MapBuilder.Current?.name);
        // The default map from Player.Map() builds 19 cells, the same count the editor test sees.
        Assert.Equal(19, MapBuilder.Cells.Count);
        // Looking takes the camera off the player, sets zoom 8 and centres it on cell (0, 0).
        Assert.False(camera.FollowsPlayer);
        Assert.Equal(8f, camera.Zoom);
        Assert.Equal(MapBuilder.Cell(0, 0).transform.position, camera.Focus);
        Assert.Contains("[Stop looking]", Player.Shown);
        Assert.Contains("Looking at the map: move the camera as usual. Stop looking (or fight) to go back.", Player.Shown);

        Player.Do("click:Stop looking");
        // Stop looking takes the built map down and gives the camera back to the player.
        Assert.False(MapBuilder.Ready);
        Assert.True(camera.FollowsPlayer);
        Assert.Contains("[Look at it]", Player.Shown);
        Assert.DoesNotContain("Looking at the map", Player.Shown);

        // Closing the window while looking takes the map down too.
        Player.Do("click:Look at it", "click:Close");
        Assert.False(MapWindow.Visible);
        Assert.False(MapBuilder.Ready);
    }

    [Fact]
    public void EditOpensTheEditorOnTheChosenMapInPlaceOfTheWindow()
    {
        // The cave map has the adventure flag set in its text, which the editor shows as a ticked
        // box.
        Player.Start("town", ("arena", Player.Map()), ("cave", Player.Map("Cave", more: "\"adventure\": true")));
        Player.Do("click:cave", "click:Edit");
        Assert.True(MapEditor.Open);
        // The editor keeps the key (the file name, cave) apart from the display name from the
        // map's text (Cave).
        Assert.Equal(("cave", "Cave", 19), (MapEditor.Key, MapEditor.File.name, MapBuilder.Cells.Count));
        Assert.Contains("=== Map Editor: Cave ===", StandIn.Shown);
        Assert.Contains("Editing 'Cave' (FreewindForest).", Player.Shown);
        Assert.Contains("[x]  Used in adventures (the adventure pool)", Player.Shown);
        // The editor takes the window's place, so the window's heading is no longer shown.
        Assert.DoesNotContain("=== Map Maker ===", Player.Shown);
    }

    [Fact]
    public void NewMapIsRefusedUnderAnExistingNameInAnyCaseAndCreateOpensItElse()
    {
        Player.Start("town", ("arena", Player.Map()));
        // The name check ignores case: ARENA clashes with the existing arena, so Create opens
        // nothing.
        Player.Do("type:New map=ARENA", "click:Create");
        Assert.False(MapEditor.Open);
        Assert.Contains("'ARENA' exists already: pick another name.", Player.Shown);

        // The box keeps only the first 40 of the 50 typed characters.
        Player.Do("type:New map=" + new string('x', 50));
        Assert.Contains("New map  <" + new string('x', 40) + ">  [Create]", Player.Shown);
        Player.Do("type:New map=tower", "click:Create");
        Assert.True(MapEditor.Open);
        Assert.Equal(("tower", "tower"), (MapEditor.Key, MapEditor.File.name));
        // Create only opens the editor; nothing is written to the folder until the map is saved.
        Assert.False(File.Exists(Path.Combine(Player.Maps, "tower.json")));
    }

    [Fact]
    public void ANewMapUnderASavedMapsNameAndASpaceOpensTheSavedMapSoSavingKeepsIt()
    {
        // The saved arena carries an Impassable hex at (1, 0) and an author, so a round trip can
        // show that the saved file was loaded.
        Player.Start("island:FreewindForest", ("arena", Player.Map(hexes: "{ \"q\": 1, \"r\": 0, \"type\": \"Impassable\" }", more: "\"author\": \"Ann\"")));
        // The trailing space is dropped, so the name resolves to the saved arena and Create opens
        // it instead of a blank map; Save then writes it back.
        Player.Do("type:New map=arena ", "click:Create", "click:Save");
        var map = Player.Saved("arena");
        // Name, author and the hex all survive, so saving kept the existing map instead of
        // replacing it with an empty one.
        Assert.Equal(("Arena", "Ann", "Impassable"), (map.name, map.author, map.hexes.Single(h => (h.q, h.r) == (1, 0)).type));
    }

    [Fact]
    public void StatusLinesSayWhyEditingOrFightingIsBlocked()
    {
        // With no place given the party is neither in town nor on an island, so every action that
        // needs a map built is disabled.
        Player.Start(null, ("arena", Player.Map()));
        Assert.Contains("Go to town or on an adventure first: maps are built next to its hexes.", Player.Shown);
        Assert.Contains("[Look at it](disabled)  [Edit](disabled)", Player.Shown);
        Assert.Contains("[Create](disabled)", Player.Shown);
        Assert.Contains("[Fight on this map](disabled)", Player.Shown);
        // StandIn.Shown[^2] is the second-to-last line shown, the footer with the hotkey hint.
        Assert.StartsWith("Map Maker 0.13.0 · F8 opens this window (or Map Editor on the main menu)", StandIn.Shown[^2]);

        Player.Do("town");
        Assert.Contains("[Look at it]  [Edit]", Player.Shown);
        // Town allows looking and editing, but fighting still needs a quest island.
        Assert.Contains("Fighting on a map needs a quest island: ", Player.Shown);

        Player.Do("island:FreewindForest");
        // An encounter on the first room's main event node starts a battle; the three frames give
        // the window time to notice it before its status is read.
        GameStandIn.Encounter(PortalManager.Instance.CurrentIsland.Rooms[0].MainEventNode);
        StandIn.Frames(3);
        Assert.Contains("Not during a battle.", Player.Shown);
        Assert.Contains("[Look at it](disabled)  [Edit](disabled)", Player.Shown);
    }

    [Fact]
    public void CloseTheGripAndTheHotkeyWhichWaitsWhileTextIsTyped()
    {
        Player.Start("town", ("arena", Player.Map()));
        var rect = MapWindow.Rect;
        // Default placement: 620 × 470 at (650, 305).
        Assert.Equal(new Rect(650, 305, 620, 470), rect);

        // The grip: pressed in the bottom-right corner, drawn out and in, never under 460 × 320.
        StandIn.MoveMouseGui(rect.xMax - 5, rect.yMax - 5);
        StandIn.PressMouse(0);
        StandIn.Frame();
        // Dragging 95 right and 45 down from the grip grows the window from 620 × 470 to 715 ×
        // 515.
        StandIn.MoveMouseGui(rect.xMax + 95, rect.yMax + 45);
        StandIn.Frame();
        Assert.Equal((715f, 515f), (MapWindow.Rect.width, MapWindow.Rect.height));
        // Dragging to 100 pixels inside the top-left corner would make the window far too small,
        // so both sides stop at the 460 × 320 floor.
        StandIn.MoveMouseGui(rect.x + 100, rect.y + 100);
        StandIn.Frame();
        StandIn.ReleaseMouse(0);
        StandIn.Frame();
        Assert.Equal((460f, 320f), (MapWindow.Rect.width, MapWindow.Rect.height));

        // F8 while the New map box has the keys types into it, and the window stays.
        Player.Do("type:New map=cave", "F8");
        Assert.True(MapWindow.Visible);
        // So does F8 while the game's chat takes typing.
        MessageWindowManager.instance.ChatInputFocused = true;
        // F8 is ignored while chat has the typing, so after Close the window stays closed.
        Player.Do("click:Close", "F8");
        Assert.False(MapWindow.Visible);
        MessageWindowManager.instance.ChatInputFocused = false;
        Player.Do("F8");
        Assert.True(MapWindow.Visible);
        // Reopening keeps the size the grip left, so the rect lasts from one opening to the next.
        Assert.Equal(new Rect(650, 305, 460, 320), MapWindow.Rect);
        Player.Do("F8");
        Assert.False(MapWindow.Visible);
    }
}
