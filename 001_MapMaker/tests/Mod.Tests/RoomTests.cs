/*
 * Plays adventure rooms in the running game to check that a map can take the place of a room
 * raised at a navigation circle. It covers which rooms and encounters the map takes, how the roll
 * is made, how a plan fits the map into the room, and that Undo restores the room. MapAdventure
 * decides whether the next room gets a map, MapRoom plans it and applies it to a generated room,
 * MapBuilder holds the built cells and props, and MapBattle.Active tells whether an encounter is
 * fought on them. Most tests set FixedChance to 100 so the roll always picks the map.
 */
using System.Collections.Generic;
using System.Linq;
using MapMaker;
using UnityEngine;
using Xunit;
using NodeType = MapNodeSystem.NodeType;

namespace Mod.Tests;

/// <summary>Adventure maps: a room raised at a navigation circle may be a map, its encounter fought on it.</summary>
public class RoomTests
{
    /// <summary>The arena with a rock on its centre hex.</summary>
    private static (string, string) Arena => ("arena", Play.Arena().Replace("\"party\"", "\"props\": [ { \"name\": \"SM_Rock_01\", \"q\": 0, \"r\": 0 } ], \"party\""));

    /// <summary>
    /// Rooms by index in the generated list; room 1 is the one the first circle raises here.
    /// </summary>
    private static RoomInfo Room(int i) => TerrainManager.instance.GeneratedRooms[i];

    [Fact]
    public void AtANavigationCircleTheMapTakesTheRoomItsEncounterIsFoughtOnItAndItFallsWithTheRoom()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        MapAdventure.FixedChance.Value = 100;
        GameStandIn.Island(TerrainType.FreewindForest);
        var room = Room(1);
        // The room's own hexes, copied before the map replaces most of them.
        var own = room.Hexes.ToList();
        GameStandIn.Navigation.ActivateNavigationHex(NodeType.Combat, null);

        Assert.True(MapRoom.Placed);
        Assert.Contains("MapMaker: the roll (100%) gives the next Combat room to 'Arena'.", Play.Log);
        // Every map cell counts as a room hex, and the room's own hexes that it no longer lists
        // are switched off.
        Assert.All(MapBuilder.Cells, c => Assert.Contains(c, room.Hexes));
        Assert.All(own.Where(h => !room.Hexes.Contains(h)), h => Assert.False(h.gameObject.activeSelf));
        Assert.Contains(own, h => room.Hexes.Contains(h));          // the ways in and out stay
        var main = room.MainEventNode;
        Assert.Equal("1,1", Play.Where(main));                     // the enemy spot nearest the heroes' side
        Assert.Equal(IslandHexType.EnemyPathSpot, main.islandHexType);
        // The rock rises with the room and ends on its hex.
        var rock = MapBuilder.Decor.transform.Cast<Transform>().Single(t => t.name == "SM_Rock_01");
        StandIn.Frame();
        // One frame in, the rock is still far below with the rising room. It ends on the centre
        // cell once the log reports the props carried.
        Assert.True(rock.position.y < -10f);
        Assert.True(Play.Until(() => Play.Log.Any(l => l.StartsWith("MapMaker: carried the props"))));
        Assert.Equal(MapBuilder.Cell(0, 0).transform.position, rock.position);

        // The room's enemy waits on its spot; the heroes come onto theirs, the placement ring on them.
        var enemy = main.Player;
        // The main node's enemy is kept so the test can check it hasn't moved when placement
        // begins.
        GameStandIn.Encounter(main);
        Assert.True(Play.Until(() => GameLogic.instance.CurrentlyPlacingCharacters));
        Assert.Contains("MapMaker: adventure battle on 'Arena' (FreewindForest; Bandits Fighter waits on enemy spot 2).", Play.Log);
        Assert.Same(main, enemy.Cell);
        Assert.Equal("-2,0", Play.Where(Play.Hero));
        // The placement origin is the centre of the party spots as MapBattle reckons it.
        Assert.Equal(MapBattle.PartyCentre(MapBuilder.Current).transform.position, Play.Root.SpawnPlacementOrigin);
        Assert.All(Play.Root.CharactersInBattle, c => Assert.NotNull(Play.Where(c)));
        // A shrine and destructibles, on free map hexes only.
        var file = MapBuilder.Current;
        var spots = file.party.Concat(file.enemies).Select(s => MapBuilder.Cell(s.q, s.r).transform.position).ToList();
        // Three battle objects, each on a map cell and none on a party or enemy spot.
        Assert.Equal(3, GameLogic.instance.BattleObjects.Count);
        Assert.All(GameLogic.instance.BattleObjects, o =>
        {
            Assert.Contains(MapBuilder.Cells, c => c.transform.position == o.transform.position);
            Assert.DoesNotContain(o.transform.position, spots);
        });
        Play.Hero.PlayerMovement.EndTurn();
        Assert.True(Play.Until(() => GameLogic.instance.GameStarted));
        GameLogic.instance.EndBattle();
        Assert.True(Play.Until(() => !MapBattle.Active));
        Assert.True(MapRoom.Placed);                                // the room keeps its map

        // The party goes on; the room left behind falls with its map.
        MapAdventure.Enabled.Value = false;
        GameStandIn.Navigation.ActivateNavigationHex(NodeType.Rest, null);
        TerrainManager.instance.RemoveRooms();
        // Destroyed Unity objects compare as false, so this waits up to 12 s for every old room
        // hex to be gone and the built map taken down.
        Assert.True(Play.Until(() => !MapBuilder.Ready && own.All(h => !h), 12f));
        Assert.Contains("MapMaker: room fell: the map goes.", Play.Log);
        Assert.False(rock);
        Assert.All(own, h => Assert.False(h));
    }

    [Fact]
    public void AnEncountersEnemyOffTheSpotsIsMovedOntoOneAndWithoutOneTheBattleOpensAtTheHeroesSpots()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        MapAdventure.FixedChance.Value = 100;
        GameStandIn.Island(TerrainType.FreewindForest);
        // A Rest circle takes the map as well, and three seconds of frames let the room rise.
        GameStandIn.Navigation.ActivateNavigationHex(NodeType.Rest, null);
        StandIn.RunFor(3f);
        var hex = MapBuilder.Cell(0, 0);
        // An enemy put on the centre hex, which is no enemy spot, is moved to enemy spot 0 at
        // (2,0) when the encounter starts and is kept there.
        var enemy = GameStandIn.Enemy("Beasts Archer", hex);
        GameStandIn.Encounter(hex);
        Assert.Contains("MapMaker: adventure battle on 'Arena' (FreewindForest; Beasts Archer moved to enemy spot 0).", Play.Log);
        Assert.Equal("2,0", Play.Where(enemy));
        Assert.True(Play.Until(() => GameLogic.instance.CurrentlyPlacingCharacters));
        Assert.Equal("2,0", Play.Where(enemy));                     // the spot was kept for it
        GameLogic.instance.EndBattle();
        Assert.True(Play.Until(() => !MapBattle.Active));

        var empty = MapBuilder.Cell(0, 1);
        // On a hex with no enemy the battle still opens on the map, the encounter hex is put back,
        // and the hero starts on its spot.
        GameStandIn.Encounter(empty);
        Assert.Contains("MapMaker: adventure battle on 'Arena' (FreewindForest; no enemy stood on the island).", Play.Log);
        Assert.Same(empty, PortalManager.Instance.currentEventHex); // put back once the game has the encounter
        Assert.True(Play.Until(() => GameLogic.instance.CurrentlyPlacingCharacters));
        Assert.Equal("-2,0", Play.Where(Play.Hero));
    }

    [Fact]
    public void FinalBossTownChainedAndOwnMapBattlesOnTheMapAreFoughtTheGamesWay()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        MapAdventure.FixedChance.Value = 100;
        GameStandIn.Island(TerrainType.FreewindForest);
        GameStandIn.Navigation.ActivateNavigationHex(NodeType.Combat, null);
        StandIn.RunFor(3f);
        var main = Room(1).MainEventNode;
        // Builds a fresh BattleInfo and lets the caller set what makes it special.
        Burst2Flame.BattleInfo Battle(System.Action<Burst2Flame.BattleInfo> set)
        {
            var b = ScriptableObject.CreateInstance<Burst2Flame.BattleInfo>();
            set(b);
            return b;
        }
        // Each kind of encounter is left to the game, with its reason as the last log line, and is
        // ended before the next. The boss battle needs both a boss name and the main node's enemy
        // in its list.
        foreach (var (battle, why) in new[]
        {
            (Battle(b => b.IsFinalBattle = true), "the final battle"),
            (Battle(b => { b.bossName = "Bandits Fighter"; b.enemies.Add(main.Player.Info); }), "a boss battle"),
            (Battle(b => b.isTownBattle = true), "a town battle"),
            (Battle(b => b.nextBattle = Battle(_ => { })), "a chained battle"),
            (Battle(b => b.battleOverrideInfo = new BattleOverrideInfo { ForceMap = true }), "the battle brings its own map"),
        })
        {
            GameStandIn.Encounter(main, battle);
            Assert.Equal($"MapMaker: this encounter on 'Arena' is fought the game's way: {why}.", Play.Log.Last());
            Assert.False(MapBattle.Active);
            GameLogic.instance.EndBattle();
        }
        // An encounter off the map is the game's alone.
        GameStandIn.Encounter(Room(0).MainEventNode);
        Assert.False(MapBattle.Active);
        Assert.DoesNotContain(Play.Log, l => l.Contains("adventure battle"));
    }

    [Fact]
    public void TheRollIsTheFixedChanceOrAFairShareOfTheTerrainsLayoutsOnInThePool()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena, ("beach", Play.Arena("Beach", "Desert")), ("plain", Play.Arena("Plain", adventure: false)));
        GameStandIn.Island(TerrainType.FreewindForest);
        // The fair share is the terrain's adventure maps on in the pool against those plus the
        // game's layouts on. Here that is 1 arena against 3 rooms, so 1 in 4; the Desert beach and
        // the non-adventure plain don't count.
        Assert.Equal("1 in 4: 1 map, 3 of the game's rooms", MapAdventure.Odds("FreewindForest"));
        MapAdventure.FixedChance.Value = 30;
        // A fixed chance above 0 replaces the share, and the terrain name is matched without
        // regard to case.
        Assert.Equal("30%", MapAdventure.Odds("freewindforest"));
        MapAdventure.FixedChance.Value = 0;
        // With FixedChance at 0 the share decides again, and with all the terrain's game layouts
        // off it is 1 in 1.
        foreach (var layout in Burst2Flame.Game.Instance.GetRooms(TerrainType.FreewindForest)) MapPool.Set(layout, false);
        Assert.Equal("1 in 1: 1 map, 0 of the game's rooms", MapAdventure.Odds("FreewindForest"));
        Assert.Equal("Arena", MapAdventure.Pick("FreewindForest", NodeType.Event).name);
        MapPool.Set("arena", false);
        // With the one map off as well there is nothing to pick, and that is logged.
        Assert.Null(MapAdventure.Pick("FreewindForest", NodeType.Event));
        Assert.Contains("MapMaker: no adventure map for FreewindForest (\"adventure\": true, with party and enemy spots); the room stays as the game made it.", Play.Log);
        MapPool.Set("arena", true);

        // Only rooms a circle raises take a map, and not one whose event the quest sets.
        GameStandIn.Navigation.ActivateNavigationHex(NodeType.Event, "quest-event");
        StandIn.RunFor(3f);                                         // the party walks into the room
        Assert.False(MapRoom.Placed);
        Assert.Contains("MapMaker: the next room stays as the game made it: the quest sets its event.", Play.Log);
        MapAdventure.Enabled.Value = false;
        GameStandIn.Navigation.ActivateNavigationHex(NodeType.Event, null);
        StandIn.RunFor(3f);
        Assert.False(MapRoom.Placed);
        MapAdventure.Enabled.Value = true;
        GameStandIn.Navigation.ActivateNavigationHex(NodeType.Exploration, null);
        // An Exploration circle takes the map at once even with FixedChance 0, because the share
        // is still 1 in 1.
        Assert.True(MapRoom.Placed);
    }

    [Fact]
    public void ATrialGivesTheNextCirclesAnEventAShopAndAFightAndTheMapEveryRoom()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        MapAdventure.Enabled.Value = false;
        // The trial works even with adventure maps off. Its answer lists the circles it forces,
        // and an unknown map name throws.
        Assert.Equal("trial of 'arena': Event, Shop, fight", MapAdventure.StartTrial("arena"));
        Assert.Throws<System.IO.FileNotFoundException>(() => MapAdventure.StartTrial("nothing"));
        Assert.Equal("arena", MapAdventure.Trial);
        GameStandIn.Island(TerrainType.FreewindForest, 5);
        var offered = new List<NodeType>();
        // Each of the next three circles offers exactly one node type, the trial's next.
        for (var i = 0; i < 3; i++)
        {
            offered.Add(Assert.Single(GameStandIn.Navigation.Offered));
            GameStandIn.Navigation.Pick(offered[i]);
        }
        Assert.Equal([NodeType.NonCombat_SpecialEvent, NodeType.NonCombat_General, NodeType.Combat_Normal], offered);
        Assert.Equal(4, GameStandIn.Navigation.Offered.Count);    // the trial's circles are over
        Assert.Contains("MapMaker: trial map 'Arena' takes the next Event room.", Play.Log);
        Assert.True(MapRoom.Placed);
        // The trial is over: the next room stays as the game made it (adventure maps are off).
        GameStandIn.Navigation.Pick(NodeType.Rest);
        // Picking Rest adds no fourth trial line, so the trial ended after three rooms.
        Assert.Equal(3, Play.Log.Count(l => l.StartsWith("MapMaker: trial map 'Arena' takes")));
    }

    [Fact]
    public void APlanKeepsTheMapClearOfOtherRoomsTurnsItTowardTheExitLiftsItLevelAndWalksEverySpot()
    {
        if (OwnProcess.Run(this)) return;
        // "west" swaps the spots at q -2 and q 2 through a placeholder 9. "raised" lifts every hex
        // within radius 3 to 0.5, "walled" rings the hex (2,0) with six impassable hexes, and
        // "huge" grows the radius to 12.
        Play.Start(
            ("west", Play.Arena("West").Replace("\"q\": -2", "\"q\": 9").Replace("\"q\": 2", "\"q\": -2").Replace("\"q\": 9", "\"q\": 2")),
            ("raised", Play.Arena("Raised").Replace("\"party\"", "\"hexes\": " + Disc(3, "\"height\": 0.5") + ", \"party\"")),
            ("walled", Play.Arena("Walled").Replace("\"party\"", "\"hexes\": [" + string.Join(", ", MapFile.Around.Select(d =>
                $"{{ \"q\": {2 + d.q}, \"r\": {d.r}, \"type\": \"Impassable\" }}")) + "], \"party\"")),
            ("huge", Play.Arena("Huge").Replace("\"radius\": 3", "\"radius\": 12")));
        GameStandIn.Island(TerrainType.FreewindForest);
        MapRoom.Plan Plan(string map)
        {
            Assert.True(MapRoom.TryPlan(MapFile.Load(MapBuilder.PathOf(map)), 1, out var plan, out var why), why);
            return plan;
        }
        string Why(string map)
        {
            Assert.False(MapRoom.TryPlan(MapFile.Load(MapBuilder.PathOf(map)), 1, out _, out var why));
            return why;
        }
        // The room's way in is west, its exit east: the heroes' side goes first.
        Assert.Equal(3, Plan("west").Turns);
        Assert.Equal(-0.3f, Plan("raised").Lift);                   // level with the room's ground
        Assert.Equal("no place in the room clear of the other rooms and the exit", Why("huge"));
        // The reason may add that the room was trimmed, and the count of unreachable spots is a
        // single digit.
        Assert.Matches(@"^no place to walk it \((with the room trimmed, )?\d spots can't be reached\)$", Why("walled"));

        var p = Plan("raised");
        // Encode and Decode round-trip a plan, with Decode reading from index 2 after the two
        // leading fields.
        Assert.Equal(p, MapRoom.Plan.Decode(("room|x|" + p.Encode()).Split('|'), 2));
    }

    /// <summary>Every hex within the radius, with the extra fields.</summary>
    private static string Disc(int radius, string with) => "[" + string.Join(", ",
        from q in Enumerable.Range(-radius, 2 * radius + 1)
        from r in Enumerable.Range(-radius, 2 * radius + 1)
        where MapFile.Distance(q, r, 0, 0) <= radius
        select $"{{ \"q\": {q}, \"r\": {r}, {with} }}") + "]";

    [Fact]
    public void UndoPutsTheRoomBackAsTheGameMadeIt()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(Arena);
        GameStandIn.Island(TerrainType.FreewindForest);
        var room = Room(1);
        // The room's five hex lists are kept as sets, so Undo is checked for content, not order.
        var lists = new[] { room.Hexes, room.EventNodes, room.MinorEventNodes, room._SpawnHexes, room._Walkables };
        var before = lists.Select(l => l.ToHashSet()).ToList();
        var main = room.MainEventNode;
        var file = MapFile.Load(MapBuilder.PathOf("arena"));
        Assert.True(MapRoom.TryPlan(file, 1, out var plan, out _));
        // The map is turned by the plan's steps before Apply takes it.
        MapRoom.Apply(file.Turned(plan.Turns), plan);
        Assert.NotSame(main, room.MainEventNode);
        Assert.DoesNotContain(main, room.EventNodes);

        // Undo takes the map down and returns the old main node, with hex type None, along with
        // every list's contents.
        MapRoom.Undo();
        Assert.False(MapBuilder.Ready);
        Assert.Same(main, room.MainEventNode);
        Assert.Equal(IslandHexType.None, main.islandHexType);
        for (var i = 0; i < lists.Length; i++) Assert.Equal(before[i], lists[i].ToHashSet());
    }
}
