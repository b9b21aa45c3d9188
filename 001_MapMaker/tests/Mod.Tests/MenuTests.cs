/*
 * Drives the mod inside a running game to check its menus: the Map Editor button on the main menu,
 * the card on the Mods menu, the Enabled and Window size settings, and how clicks and typing are
 * kept from the world. Each test first calls OwnProcess.Run(this) and returns at once when it
 * answers true. It then loads the game through Play.Start and moves it on with hotkey, click and
 * frame steps before checking what is visible and what was logged.
 */
using System.IO;
using System.Linq;
using MapMaker;
using MapMaker.Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Mod.Tests;

/// <summary>The main menu's button, the Mods menu's card, the settings, and the guards on clicks and typing.</summary>
public class MenuTests
{
    /// <summary>
    /// A map name with its JSON, the form Play.Start takes.
    /// </summary>
    private static (string, string) Arena => ("arena", Play.Arena());
    /// <summary>
    /// The container that holds the main menu's buttons, looked up by name each time it is read.
    /// </summary>
    private static Transform MenuButtons => MainMenu.Instance.mainControls.transform.Find("Buttons");

    [Fact]
    public void MapEditorOnTheMainMenuTakesANewPartyToTownAndOpensTheWindow()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        var button = MenuButtons.Find(MapMenu.ButtonName);
        Assert.Equal(2, button.GetSiblingIndex());                  // third, under Continue and New Game
        Assert.Equal("Map Editor", button.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal(6, MenuButtons.childCount);

        // One click passes the character screen and the difficulty choice by itself, as the log
        // shows, and ends in town with the window open.
        button.GetComponent<Button>().onClick.Invoke();
        Assert.True(Play.Until(() => MapWindow.Visible));
        Assert.Equal(GUIState.Locations, GUIManager.instance.CurrentGuiState);
        Assert.Equal("Hero 1", Play.Hero.CharacterName);
        Assert.Contains("MapMaker: Map Editor: character screen accepted (1 in the party)", Play.Log);
        Assert.Contains("MapMaker: Map Editor: difficulty accepted", Play.Log);
        Assert.Contains("Pick a map and Edit it, or type a name and Create a new one.", StandIn.ShownText);
    }

    [Fact]
    public void MapEditorIsForgottenBackOnTheMainMenuAndGoesStraightToTownWithASavedQuest()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        var button = MenuButtons.Find(MapMenu.ButtonName).GetComponent<Button>();
        button.onClick.Invoke();
        StandIn.Frame();
        // These three steps put the game back on the main menu, and after a second of frames the
        // pending request is dropped.
        CharacterChoiceManager.Instance.gameObject.SetActive(false);   // the player goes back
        MainMenu.Instance.mainControls.SetActive(true);
        GUIManager.instance.CurrentGuiState = GUIState.MainMenu;
        StandIn.RunFor(1f);
        Assert.False(MapMenu.Pending);
        Assert.Contains("MapMaker: back on the main menu: Map Editor forgotten", Play.Log);

        // With a saved quest named, the click skips the new-party screens and the window is
        // visible one frame later.
        MainMenu.Instance.CurrentQuestSaveFile = "quest.sav";
        button.onClick.Invoke();
        StandIn.Frame();
        Assert.True(MapWindow.Visible);
        Assert.Contains("MapMaker: Map Editor from the main menu (the saved quest): the window opens once the party is in the world", Play.Log);
    }

    [Fact]
    public void TheModsMenuCardSwitchesEachPoolMapAndEachGameLayoutAndAllAtOnce()
    {
        if (OwnProcess.Run(this)) return;
        // Three maps: the arena, a Desert beach, and a plain with "adventure": false, which the
        // card leaves out of the custom maps.
        Play.Start([Arena, ("beach", Play.Arena("Beach", "Desert")), ("plain", Play.Arena("Plain", adventure: false))], [ModsMenu.ModsMenuApi.Guid]);
        var card = ModsMenu.ModsMenuApi.Show(Plugin.PluginGuid);
        var rows = card.Rows;
        // Custom maps are grouped under bold terrain headings, each row a switch followed by the
        // map's file name. rows[1] and rows[9] are compared with themselves, so their text is left
        // open.
        Assert.Equal(["## Custom adventure maps", rows[1], "[All custom maps on]", "[All custom maps off]",
            "<b>Desert</b>", "[x] Beach  <color=#9A8F85>beach</color>", "<b>Freewind Forest</b>", "[x] Arena  <color=#9A8F85>arena</color>",
            "## Game maps", rows[9], "[All game maps on]", "[All game maps off]", "<b>Desert</b>", "[x] Room 1", "[x] Room 2", "[x] Room 3"], rows.Take(16));
        // Room 1 appears under five headings, and the 15 Room toggles counted below are five
        // groups of Room 1 to 3.
        Assert.Equal(5, rows.Count(r => r == "[x] Room 1"));

        card.Toggle("Beach  <color=#9A8F85>beach</color>").onValueChanged.Invoke(false);
        Assert.False(MapPool.IsOn("beach"));
        // Switching a map off is written to the adventure-maps config file at once.
        Assert.Contains("beach = false", File.ReadAllText(Path.Combine(Play.Folder, "config", "com.belretec.mapmaker.adventure-maps.cfg")));
        card.Button("All game maps off").onClick.Invoke();
        Assert.All(Burst2Flame.Game.Instance.Rooms, r => Assert.False(MapPool.IsOn(r)));
        // The switches on the card follow at once.
        var toggles = card.Card.GetComponentsInChildren<Toggle>().Where(t => t.name.Contains("Room")).ToList();
        Assert.Equal(15, toggles.Count);
        Assert.All(toggles, t => Assert.False(t.isOn));
        card.Button("All custom maps on").onClick.Invoke();
        Assert.True(card.Toggle("Beach  <color=#9A8F85>beach</color>").isOn);
        Assert.Contains("[ ] Room 3", ModsMenu.ModsMenuApi.Show(Plugin.PluginGuid).Rows);
    }

    [Fact]
    public void EnabledOffClosesTheWindowAndTheEditorHidesTheButtonAndKeepsRoomsAsTheGameMadeThem()
    {
        if (OwnProcess.Run(this)) return;
        // The config sets Fixed map chance to 100, so once the mod is back on, the next combat
        // room takes the map without a roll.
        Play.Start([Arena], config: [("com.belretec.mapmaker.cfg", "[Adventures]\nFixed map chance = 100\n")]);
        var button = MenuButtons.Find(MapMenu.ButtonName).gameObject;
        GameStandIn.Island(TerrainType.FreewindForest);
        ModHost.Step("F8");
        ModHost.Step("click:Edit");
        Assert.True(MapEditor.Open);

        // Turning Enabled off closes the editor and the window, takes down what MapBuilder built
        // and hides the button. F8 is then ignored and a combat room stays the game's.
        Plugin.Enabled.Value = false;
        StandIn.Frame();
        Assert.False(MapEditor.Open || MapWindow.Visible || MapBuilder.Ready);
        Assert.False(button.activeSelf);
        ModHost.Step("F8");
        Assert.False(MapWindow.Visible);
        GameStandIn.Navigation.ActivateNavigationHex(MapNodeSystem.NodeType.Combat, null);
        StandIn.RunFor(3f);                                         // the party walks into the room
        Assert.False(MapRoom.Placed);

        Plugin.Enabled.Value = true;
        StandIn.Frame();
        Assert.True(button.activeSelf);
        GameStandIn.Navigation.ActivateNavigationHex(MapNodeSystem.NodeType.Combat, null);
        Assert.True(MapRoom.Placed);                                 // Fixed map chance 100, from the file
    }

    [Fact]
    public void WindowSizeScalesTheWindowWithTheScreenWithinItsRange()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start([Arena], config: [("com.belretec.mapmaker.cfg", "[General]\nWindow size = 1.5\n")]);
        StandIn.SetScreen(2560, 1440);
        GameStandIn.EnterTown();
        ModHost.Step("F8");
        // 1.5 × 1440/1080 = 2: the 620 × 470 window, centred, twice as big.
        Assert.Equal(2f, Plugin.UiScale);
        // Centred on 2560 × 1440, the 1240 × 940 window starts at (2560 − 1240) / 2 = 660 and
        // (1440 − 940) / 2 = 250.
        Assert.Equal(new Rect(660, 250, 1240, 940), StandIn.WhereShown("Map Maker"));
        // The setting is held to the range 0.6 to 2: 5 is stored as 2 and 0.1 as 0.6.
        Plugin.UiSize.Value = 5f;
        Assert.Equal(2f, Plugin.UiSize.Value);
        Plugin.UiSize.Value = 0.1f;
        Assert.Equal(0.6f, Plugin.UiSize.Value);
    }

    [Fact]
    public void ClicksDontReachTheWorldUnderTheWindowOrWhileEditingAndTypingIsTheModsWhileItsBoxHasTheKeys()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        var island = GameStandIn.Island(TerrainType.FreewindForest);
        var hero = Play.Hero;
        // The first empty walkable cell exactly the given number of steps from the hero.
        HexCell Near(int steps) => island.HexCellManager.FastCells.First(c => c.IsEmpty && c.IsWalkable
            && MapBuilder.Distance(c.Coordinates.X, c.Coordinates.Y, hero.Cell.Coordinates.X, hero.Cell.Coordinates.Y) == steps);
        // Projects the cell's world position to screen space, moves the mouse there and sends a
        // left click.
        void Click(HexCell at)
        {
            var screen = Camera.main.WorldToScreenPoint(at.transform.position);
            StandIn.MoveMouse(screen.x, screen.y);
            ModHost.Step("mouse:0");
        }
        var next = Near(1);
        Click(next);
        Assert.Same(next, hero.Cell);                               // the game's own walk

        // With the window open, a click under it doesn't move the hero. After Edit and Unlook, a
        // click four steps out doesn't either.
        ModHost.Step("F8");
        next = Near(1);
        Click(next);                                                // under the window
        Assert.NotSame(next, hero.Cell);
        ModHost.Step("click:Edit");
        MapBuilder.Unlook();
        next = Near(4);
        Click(next);
        Assert.NotSame(next, hero.Cell);
        MapEditor.Close();

        // The window's text box has the keyboard: the game hears typing, and the hotkey is the box's.
        var chat = MessageWindowManager.instance;
        Assert.False(chat.TextInputIsFocused);
        ModHost.Step("type:New map=cave");
        Assert.True(chat.TextInputIsFocused);
        ModHost.Step("F8");
        Assert.True(MapWindow.Visible);
        ModHost.Step("click:Close");
        Assert.False(chat.TextInputIsFocused);
        // The game's chat has it: the hotkey waits too.
        chat.ChatInputFocused = true;
        ModHost.Step("F8");
        Assert.False(MapWindow.Visible);
    }
}
