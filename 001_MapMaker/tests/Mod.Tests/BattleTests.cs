/*
 * Starts map battles through the mod's window, editor and console paths, then checks where the
 * characters stand, what the log and status report, and that ending a fight puts the island back
 * as it was. GameStandIn sets up the quest island, the town, enemies and encounters. Steps are fed
 * with ModHost.Step, either as a key such as F8 or as "click:" plus a button's label, and later
 * states are checked through Play.Until. Every test opens with the same OwnProcess.Run guard and a
 * Play.Start with the arena pair.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MapMaker;
using MapMaker.Host;
using UnityEngine;
using Xunit;

namespace Mod.Tests;

/// <summary>Test fights on a map beside the quest island, from the window, the editor and the console.</summary>
public class BattleTests
{
    /// <summary>
    /// Pairs the map name "arena" with Play.Arena(). Because the property is expression-bodied,
    /// Play.Arena() runs again on every read.
    /// </summary>
    private static (string, string) Arena => ("arena", Play.Arena());

    [Fact]
    public void FightOnThisMapPutsBothSidesOnTheirSpotsAndTheEndPutsEverythingBack()
    {
        // When OwnProcess.Run(this) returns true, the rest of the test body is skipped.
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        GameStandIn.Island(TerrainType.FreewindForest);
        var hero = Play.Hero;
        // The hero's cell before the fight is kept to check later that the hero returns to that
        // very same cell object.
        var stoodOn = hero.Cell;
        ModHost.Step("F8");
        ModHost.Step("click:Fight on this map");
        Assert.False(MapWindow.Visible);

        Assert.True(Play.Until(() => GameLogic.instance.CurrentlyPlacingCharacters));
        var battle = Play.Settings.testBattle;
        Assert.Same(battle, GameLogic.instance.CurrentBattle);
        Assert.True(battle.dontFillOutBattlePoints);
        Assert.Empty(battle.guaranteedEnemies);
        var foes = Play.Root.CharactersInBattle.Where(c => c.TeamIndex != 0).ToList();
        // The test battle does not fill out its points and has no guaranteed enemies. There are
        // exactly as many characters off team 0 as the battle has enemies.
        Assert.Equal(battle.enemies.Count, foes.Count);
        // Heroes on the hero spots, the enemies on the enemy spots in order, the rest beside them.
        Assert.Equal("-2,0", Play.Where(hero));
        Assert.Equal(["2,0", "2,-1", "1,1"], foes.Take(3).Select(Play.Where));
        // Foes beyond the first three still get a place on the map, so Where is not null for any
        // of them.
        Assert.All(foes, f => Assert.NotNull(Play.Where(f)));
        Assert.Empty(GameLogic.instance.BattleObjects);              // a test fight has no shrines or destructibles
        Assert.Contains(Play.Log, l => l.StartsWith("MapMaker: battle on 'Arena': Hero 1 team 0 at -2,0; "));

        hero.PlayerMovement.EndTurn();
        Assert.True(Play.Until(() => GameLogic.instance.GameStarted));
        GameLogic.instance.EndBattle();
        StandIn.RunFor(0.5f);
        Assert.True(MapBattle.Active);                               // a second back on the island ends it
        // EndBattle does not end the map battle at once: it is still active 0.5 seconds later, and
        // must be over within one more second.
        Assert.True(Play.Until(() => !MapBattle.Active, 1f));
        Assert.Equal("Back on the island: Hero 1.", MapBattle.Status);
        Assert.Same(stoodOn, hero.Cell);
        Assert.Null(PortalManager.Instance.currentEventHex);
        // The built map is also taken down, with no cells left and not ready.
        Assert.True(Play.Until(() => !MapBuilder.Ready && !MapBuilder.Cells.Any()));
    }

    [Fact]
    public void SaveAndFightSavesTheEditedMapAndFightsOnIt()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        GameStandIn.Island(TerrainType.FreewindForest);
        ModHost.Step("F8");
        ModHost.Step("click:Edit");
        Assert.True(MapEditor.Open);
        MapEditor.Use(MapEditor.Tool.Enemy, 0, 2);                   // a fourth enemy spot
        ModHost.Step("click:Save + Fight");

        Assert.False(MapEditor.Open);
        // The saved file holds four spots: the arena's three plus the one just placed.
        var saved = MapFile.Load(Path.Combine(Play.Maps, "arena.json"));
        Assert.Equal(4, saved.enemies.Length);
        Assert.True(Play.Until(() => GameLogic.instance.CurrentlyPlacingCharacters));
        Assert.Equal(4, MapBuilder.Current.enemies.Length);
        Assert.Contains(Play.Log, l => l.StartsWith("MapMaker: test fight: an island fight of FreewindForest, ") && l.Contains(" on 4 spots"));

        // Hard fight: the same with the settings' hard adder on the points (60 ± 10, + 30).
        Play.Hero.PlayerMovement.EndTurn();
        Assert.True(Play.Until(() => GameLogic.instance.GameStarted));
        GameLogic.instance.EndBattle();
        Assert.True(Play.Until(() => !MapBattle.Active && !MapBuilder.Ready));
        // Once the fight and the map are gone, the window returns, so Edit can be clicked again.
        Assert.True(MapWindow.Visible);                             // back as it was before the editor
        ModHost.Step("click:Edit");
        ModHost.Step("click:Hard fight");
        Assert.True(Play.Until(() => GameLogic.instance.CurrentlyPlacingCharacters));
        // The points are read from the last hard-fight log line, taking the number just before "
        // points". The range of 80 to 100 runs from 60 − 10 + 30 up to 60 + 10 + 30.
        var points = int.Parse(Regex.Match(Play.Log.Last(l => l.StartsWith("MapMaker: test fight: a hard island fight of FreewindForest, ")), @"(\d+) points").Groups[1].Value);
        Assert.InRange(points, 80, 100);
    }

    [Fact]
    public void FightFromTheConsoleWithoutPlacementEndsTheHeroesTurns()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        GameStandIn.Island(TerrainType.FreewindForest);
        // With skipPlacement, the game goes straight into battle state with the hero already on
        // the hero spot.
        Plugin.Run(MapBattle.Fight("arena", skipPlacement: true), "console fight");
        Assert.True(Play.Until(() => GameLogic.instance.GameStarted));
        Assert.Equal(GUIState.Battle, GUIManager.instance.CurrentGuiState);
        Assert.Equal("-2,0", Play.Where(Play.Hero));
    }

    [Fact]
    public void ABattleOnTheIslandKeepsTheGamesOwnSetupWhileAMapIsBuilt()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        var island = GameStandIn.Island(TerrainType.FreewindForest);
        ModHost.Step("F8");
        ModHost.Step("click:Look at it");
        Assert.True(MapBuilder.Ready);
        var hex = island.Rooms[0].MainEventNode;
        GameStandIn.Enemy("Beasts Fighter", hex);
        GameStandIn.Encounter(hex);
        Assert.True(Play.Until(() => GameLogic.instance.CurrentlyPlacingCharacters));
        // With the map built but no map battle started, an ordinary encounter on the first room's
        // main event hex keeps the game's own setup. Nobody stands on a map spot, the battle
        // objects are present, and spawns are placed from that hex.
        Assert.All(Play.Root.CharactersInBattle, c => Assert.Null(Play.Where(c)));
        Assert.NotEmpty(GameLogic.instance.BattleObjects);
        Assert.Equal(hex.transform.position, Play.Root.SpawnPlacementOrigin);
        Assert.False(MapBattle.Active);
    }

    [Fact]
    public void AFightStartsOnlyForTheHostExploringAQuestIsland()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        // CannotStart reports one reason at a time, so each change here uncovers the next: no
        // adventure, then in town, then a battle already on, then multiplayer without ModNet, then
        // not the host. The host message shows only once IsServer is false as well as single
        // player being off.
        Assert.Equal("Go on an adventure first: maps are fought next to a quest island.", MapBattle.CannotStart());
        GameStandIn.EnterTown();
        Assert.Equal("Only while exploring an island.", MapBattle.CannotStart());
        GameStandIn.Island(TerrainType.FreewindForest);
        Assert.Null(MapBattle.CannotStart());
        GUIManager.instance.CurrentGuiState = GUIState.Battle;
        Assert.Equal("A battle is already on.", MapBattle.CannotStart());
        GUIManager.instance.CurrentGuiState = GUIState.Island;
        var net = NetworkingManager.Instance;
        net.IsPlayingAsSinglePlayer = false;
        Assert.Equal("Map battles in multiplayer need the ModNet mod.", MapBattle.CannotStart());
        net.IsServer = false;
        Assert.Equal("Only the host can start a map battle.", MapBattle.CannotStart());

        // The window says why and the button does nothing; a fight started anyway fails with the reason.
        ModHost.Step("F8");
        Assert.True(MapWindow.Visible);
        Assert.Contains("Fighting on a map needs a quest island: Only the host can start a map battle.", StandIn.Shown);
        ModHost.Step("click:Fight on this map");
        Assert.True(MapWindow.Visible);
        Assert.False(MapBattle.Active || MapBuilder.Ready);
        var fight = MapBattle.Fight("arena");
        // Fight returns an enumerator whose checks run on the first MoveNext rather than on the
        // call itself. The reason therefore surfaces from MoveNext as an
        // InvalidOperationException.
        Assert.Equal("Only the host can start a map battle.", Assert.Throws<InvalidOperationException>(() => fight.MoveNext()).Message);
    }

    [Fact]
    public void EnemiesAreRolledFromTheIslandsGroupsForThePointsOfTheFight()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        GameStandIn.Island(TerrainType.FreewindForest);
        var s = Play.Settings;
        (s.GeneratedBattlePointTotal, s.HardBattlePointAdder, s.GeneratedBattlePointVariance, s.AdditionalBattlePointsPerPlayer) = (100, 20, 0, 5);
        GameLogic.instance.CurrentDifficulty.AdditionalBattlePointsPerc = 10;
        for (var i = 0; i < 2; i++) NetworkingManager.Instance.PartyCharacters.Add(new GameObject("Friend").AddComponent<Character>());
        var map = MapFile.Load(MapBuilder.PathOf("arena"));

        // 100 + 20 hard + 10% of 100 + 2 more players × 5.
        s.MixedEnemyGroupBattleChance = 0;
        var enemies = MapBattle.RollEnemies(map, hard: true);
        Assert.Matches(@"^MapMaker: test fight: a hard island fight of FreewindForest, (Bandits|Beasts), 140 points: ", Play.Log.Last());
        // The rolled enemies total at most the 140 points and no more than 9 below them, and all
        // come from a single group.
        Assert.InRange(enemies.Sum(e => e.BattlePoints), 131, 140);
        Assert.Single(enemies.Select(e => e.EnemyGroup).Distinct());
        // A mixed fight draws half the points from each of two groups.
        s.MixedEnemyGroupBattleChance = 100;
        enemies = MapBattle.RollEnemies(map);
        Assert.Matches(@"fight of FreewindForest, (Bandits \+ Beasts|Beasts \+ Bandits), 120 points", Play.Log.Last());
        Assert.Equal(2, enemies.Select(e => e.EnemyGroup).Distinct().Count());
        // Without the hard adder the total is 120. A mixed fight gives each of the two groups 60
        // of those points, and each group is filled to between 51 and 60.
        Assert.All(enemies.GroupBy(e => e.EnemyGroup), g => Assert.InRange(g.Sum(e => e.BattlePoints), 51, 60));
        // A terrain the game doesn't know is the room's; one without enemy groups has no fight.
        map.terrain = "Moon";
        Burst2Flame.Game.Instance.CurrentRoomTerrainType = TerrainType.Swamp;
        MapBattle.RollEnemies(map);
        Assert.Contains("island fight of Swamp, ", Play.Log.Last());
        s.EnemyGroupsByTerrain.Remove(TerrainType.Swamp);
        // Once Swamp has no enemy groups in the settings, rolling throws an
        // InvalidOperationException that names the terrain.
        Assert.Equal("no enemy factions for Swamp", Assert.Throws<InvalidOperationException>(() => MapBattle.RollEnemies(map)).Message);
    }

    [Fact]
    public void AFightEndsWithoutWarpsWhenTheIslandChangesAndWaitsForTheResultWindow()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        GameStandIn.Island(TerrainType.FreewindForest);
        Plugin.Run(MapBattle.Fight("arena", skipPlacement: true), "fight");
        Assert.True(Play.Until(() => GameLogic.instance.GameStarted));
        GameLogic.instance.EndBattle();
        GameStandIn.PostBattle.SetActive(true);
        StandIn.RunFor(2f);
        Assert.True(MapBattle.Active);                               // the result window is up
        GameStandIn.PostBattle.SetActive(false);
        // While the result window is up, the map battle stays active even after two seconds. Once
        // the window is hidden, the battle ends within 1.1.
        Assert.True(Play.Until(() => !MapBattle.Active, 1.1f));

        Plugin.Run(MapBattle.Fight("arena", skipPlacement: true), "fight");
        Assert.True(Play.Until(() => GameLogic.instance.GameStarted));
        var onMap = Play.Hero.Cell;
        GameStandIn.Island(TerrainType.Desert);
        StandIn.Frame();
        Assert.False(MapBattle.Active);
        Assert.Equal("Map battle over.", MapBattle.Status);
        // Switching to a Desert island during the fight ends the map battle within a single frame,
        // and the status and the log both report it.
        Assert.Contains("MapMaker: the island changed during a map battle; the map is gone with it.", Play.Log);
    }
}
