using System.IO;
using System.Linq;
using MapMaker;
using UnityEngine;
using Xunit;

namespace Mod.Tests;

/// <summary>The layout pool: the game's room layouts and the custom maps a quest may draw, switched in their settings file.</summary>
public class PoolTests
{
    private const string File = "com.belretec.mapmaker.adventure-maps.cfg";
    private static RoomData[] Rooms => Burst2Flame.Game.Instance.Rooms;

    [Fact]
    public void AQuestDrawsOnlyTheLayoutsSwitchedOnInTheFile()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start([], config: [(File, "[Game maps]\nFreewindForest - Room 1 = false\nFreewindForest - Room 3 = false\n")]);
        var island = GameStandIn.Island(TerrainType.FreewindForest);
        Assert.All(island.Rooms, r => Assert.Equal("FreewindForest - Room 2(Clone)", r.name));
        Assert.Contains("MapMaker: room 0 gets the FreewindForest layout 'FreewindForest - Room 2' (1 of 2 on).", Play.Log);
        Assert.Contains("MapMaker: room 1 gets the FreewindForest layout 'FreewindForest - Room 2' (1 of 3 on).", Play.Log);
        // Every other layout is bound, switched on, in the file.
        var saved = System.IO.File.ReadAllText(Path.Combine(Play.Folder, "config", File));
        Assert.Contains("FreewindForest - Room 1 = false", saved);
        Assert.Contains("FreewindForest - Room 2 = true", saved);
    }

    [Fact]
    public void TheGamePicksWhenAllOrNoneAreOnTheFirstRoomKeepsToFirstLayoutsAndUsedOnesRepeatLast()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start();
        GameStandIn.EnterTown();
        var quest = new ObservableQuestData();
        var forest = Rooms.Where(r => r.TerrainType == TerrainType.FreewindForest).ToArray();
        int Index(RoomData r) => System.Array.IndexOf(Rooms, r);
        Assert.False(MapPool.PickRoom(quest, TerrainType.FreewindForest, 1, out _));     // all on: the game's own pick
        foreach (var r in forest) MapPool.Set(r, false);
        Assert.False(MapPool.PickRoom(quest, TerrainType.FreewindForest, 1, out _));
        Assert.Contains("MapMaker: every FreewindForest layout is turned off; the game picks among all of them for room 1.", Play.Log);

        MapPool.Set(forest[0], true);
        MapPool.Set(forest[2], true);                               // not allowed as a first room
        Assert.True(MapPool.PickRoom(quest, TerrainType.FreewindForest, 0, out var first));
        Assert.Same(forest[0], first);
        quest.UsedRoomIndexes.Add(Index(Rooms.First(r => r.TerrainType == TerrainType.Snow)));
        Assert.True(MapPool.PickRoom(quest, TerrainType.FreewindForest, 1, out var second));
        Assert.Same(forest[2], second);                             // the one not used yet
        Assert.True(MapPool.PickRoom(quest, TerrainType.FreewindForest, 2, out var third));
        Assert.Contains(third, new[] { forest[0], forest[2] });
        // Using them up forgets only their own uses.
        Assert.Equal(2, quest.UsedRoomIndexes.Count);
        Assert.Contains(Index(Rooms.First(r => r.TerrainType == TerrainType.Snow)), quest.UsedRoomIndexes);
    }

    [Fact]
    public void KeysLoseTheCharactersAConfigFileCantHoldAndAllAtOnceSavesOnce()
    {
        if (OwnProcess.Run(this)) return;
        Play.Start(("a", Play.Arena("Zeta")), ("b", Play.Arena("Alpha")), ("c", Play.Arena("Beach", "Desert")), ("broken", "{ \"name\": "));
        MapPool.Set(" my=map [1] ", false);
        Assert.False(MapPool.IsOn("my_map _1_"));
        var path = Path.Combine(Play.Folder, "config", File);
        Assert.Contains("my_map _1_ = false", System.IO.File.ReadAllText(path));
        Assert.True(MapPool.IsOn("never seen"));                    // a new map is in the pool

        System.IO.File.Delete(path);
        MapPool.SetAll(["a", "b"], null, false);
        Assert.Contains("a = false", System.IO.File.ReadAllText(path));
        Assert.Contains("b = false", System.IO.File.ReadAllText(path));
        // The pool's maps by terrain, then title; a map that can't be read is left out.
        Assert.Equal(["c", "b", "a"], MapPool.PoolMaps().Select(m => m.Key));
        Assert.Contains(Play.Log, l => l.StartsWith("MapMaker: map 'broken' can't be read: "));
    }
}
