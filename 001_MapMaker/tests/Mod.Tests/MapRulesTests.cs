/*
 * Exercises the map file's own rules with no game running: how a radius and listed hexes make a
 * layout, what Normalize writes, how Turned rotates a copy, the cliff threshold, and where
 * EnsureEvents puts events. All tests parse the shared Arena JSON, whose spots are picked to hit
 * the edge cases.
 */
using System.Linq;
using MapMaker;
using Xunit;

namespace Mod.Tests;

/// <summary>The rules of the map file that the editor's jobs rest on.</summary>
public class MapRulesTests
{
    /// <summary>
    /// Radius 2 gives 19 base hexes. (2,0) is erased from them and (3,0) lies outside and is added,
    /// so the layout again counts 19. The wall at (-2,2) is also the first enemy spot.
    /// </summary>
    private const string Arena = """
        { "radius": 2, "hexes": [ { "q": 0, "r": 0, "height": 1 }, { "q": 2, "r": 0, "remove": true }, { "q": 3, "r": 0 },
            { "q": -2, "r": 2, "type": "impassable" } ],
          "props": [ { "name": "SM_Rock_01", "q": 1, "r": 0, "rot": 30, "dx": 0.5 } ],
          "party": [ { "q": -2, "r": 0 } ], "enemies": [ { "q": -2, "r": 2 }, { "q": 2, "r": -1 } ] }
        """;

    [Fact]
    public void LayoutIsTheRadiusHexagonUnderTheListedHexesAndNormalizeListsItsOwnEntries()
    {
        Assert.Equal(37, MapFile.FromJson("""{ "radius": 3 }""").Layout().Count);
        var map = MapFile.FromJson(Arena);
        var layout = map.Layout();
        Assert.Equal(19, layout.Count);
        Assert.Same(map.hexes[0], layout[(0, 0)]);
        Assert.False(layout.ContainsKey((2, 0)));
        Assert.True(layout[(3, 0)] is { height: 0, Impassable: false });

        // Normalize sets the radius to 0 and lists every layout hex, dropping the erased one, so
        // the layout then rests on the list alone.
        map.Normalize();
        Assert.Equal((0, 19), (map.radius, map.hexes.Length));
        var again = map.Layout();
        Assert.Equal(19, again.Count);
        Assert.All(map.hexes, h => Assert.Same(h, again[(h.q, h.r)]));
        // A normalized map's erased hex stays erased.
        map.hexes = map.hexes.Where(h => h.q != 0 || h.r != 0).ToArray();
        Assert.False(MapFile.FromJson(map.ToJson()).Layout().ContainsKey((0, 0)));
    }

    [Fact]
    public void TurnedTurnsEverythingBySixtyDegreesAStepAndLeavesTheMapAlone()
    {
        var map = MapFile.FromJson(Arena);
        map.EnsureEvents();
        var json = map.ToJson();
        // Turned works on a copy. One step sends (q, r) to (-r, q + r): the prop at (1,0) goes to
        // (0,1), rot 30 becomes 90 and its offset (0.5, 0) turns to (0.25, -0.433), while the
        // party's (-2,0) goes to (0,-2).
        var once = map.Turned(1);
        Assert.Equal(json, map.ToJson());
        Assert.Equal((0, 1, 90f), (once.props[0].q, once.props[0].r, once.props[0].rot));
        Assert.Equal((0.25f, -0.433f), (once.props[0].dx, (float)System.Math.Round(once.props[0].dz, 3)));
        Assert.Equal((0, -2), (once.party[0].q, once.party[0].r));
        Assert.True(once.hexes.Single(h => h.q == 0 && h.r == 2).remove);
        var spots = map.party.Concat(map.enemies).Concat(map.lesserEvents).Append(map.mainEvent).ToList();
        var turned = once.party.Concat(once.enemies).Concat(once.lesserEvents).Append(once.mainEvent).ToList();
        Assert.Equal(spots.Select(s => MapFile.Distance(s.q, s.r, 0, 0)), turned.Select(s => MapFile.Distance(s.q, s.r, 0, 0)));
        // Steps count modulo six: five equals minus one, and six single steps return every hex
        // while rot gains a full 360.
        Assert.Equal(map.Turned(5).ToJson(), map.Turned(-1).ToJson());

        var round = map;
        for (var i = 0; i < 6; i++) round = round.Turned(1);
        Assert.Equal(map.Layout().Keys.OrderBy(k => k), round.Layout().Keys.OrderBy(k => k));
        Assert.Equal(30f, round.props[0].rot % 360);
    }

    [Fact]
    public void ACliffIsAStepOfMoreThanAQuarterEitherWay()
    {
        // The height difference either way is compared with 0.25, so a step of exactly a quarter
        // is no cliff.
        Assert.False(MapFile.Cliff(0f, 0.25f));
        Assert.False(MapFile.Cliff(1.25f, 1f));
        Assert.True(MapFile.Cliff(0f, 0.26f));
        Assert.True(MapFile.Cliff(0.5f, 0f));
    }

    [Fact]
    public void EnsureEventsPutsTheMainEventOnAWalkableEnemySpotAndUpToFourSideEventsOnFreeHexes()
    {
        var map = MapFile.FromJson(Arena);
        map.EnsureEvents();
        // The first enemy spot stands on a wall: the main event takes the next one.
        Assert.Equal((2, -1), (map.mainEvent.q, map.mainEvent.r));
        Assert.Equal(4, map.lesserEvents.Length);
        var layout = map.Layout();
        var taken = map.party.Concat(map.enemies).Append(map.mainEvent).Select(s => (s.q, s.r)).ToList();
        Assert.All(map.lesserEvents, s => Assert.True(layout.TryGetValue((s.q, s.r), out var h) && !h.Impassable && !taken.Contains((s.q, s.r))));
        Assert.Equal(4, map.lesserEvents.Select(s => (s.q, s.r)).Distinct().Count());
        Assert.Equal("", map.EventNote());

        // Events already chosen, even none, stay as they are; with no enemy spot there is no main event.
        var none = MapFile.FromJson("""{ "radius": 1, "lesserEvents": [] }""");
        none.EnsureEvents();
        Assert.Equal((null, 0), (none.mainEvent, none.lesserEvents.Length));
        Assert.Equal("no main event: it needs an enemy spot to stand on.", none.EventNote());
    }
}
