/*
 * Runs a host and one or two guest games side by side to check that the host's map reaches the
 * guests. It covers a battle map built for everyone and removed after the fight, an adventure room
 * that waits for every guest, the rule that all players need the mod, and how a long map is split
 * into timed chunks. Guest sets up the host in this process and a World named "guest", which the
 * tests drive through Call with PeerSide method names and step with Frames.
 */
using System;
using System.Linq;
using System.Text;
using MapMaker;
using MapMaker.Host;
using UnityEngine;
using Xunit;

namespace Mod.Tests;

/// <summary>The host's map on the guests' floor over ModNet, between two loaded copies of the game and the mod.</summary>
public class NetTests
{
    /// <summary>This game as the host (player 1) with ModNet, on a quest island, and a guest's game (player 2).</summary>
    private static World Guest(bool mapMaker = true, int radius = 6)
    {
        Play.Start([("arena", Play.Arena())], [ModNet.ModNetApi.Guid]);
        GameStandIn.Island(TerrainType.FreewindForest);
        GameStandIn.Multiplayer(true, 1, "Host");
        var guest = new World("guest");
        // mapMaker false starts the guest without the mod, and the radius goes to its
        // PeerSide.Start.
        guest.Call(nameof(PeerSide.Start), 2, "Guest", mapMaker, radius);
        return guest;
    }

    [Fact]
    public void TheHostsFightMapIsBuiltOnTheGuestsFloorAndGoesWithTheFight()
    {
        if (OwnProcess.Run(this)) return;
        using var guest = Guest();
        Assert.Null(MapBattle.CannotStart());
        ModHost.Step("F8");
        ModHost.Step("click:Fight on this map");
        // Ten guest frames are enough for the map to arrive and be built, and the guest's Built
        // answer then matches the host's own.
        guest.Frames(10);
        Assert.True(MapBuilder.Ready);
        Assert.Equal(PeerSide.Built(), guest.Call(nameof(PeerSide.Built)));
        Assert.Contains("MapMaker: map 'Arena' sent in 1 chunks to 1 player; all built it", Play.Log);
        // Up to 600 frames are allowed for the battle to reach character placement, where the hero
        // stands on the map's party spot.
        for (var i = 0; i < 600 && !GameLogic.instance.CurrentlyPlacingCharacters; i++) guest.Frames(1);
        Assert.Equal("-2,0", Play.Where(Play.Hero));

        Play.Hero.PlayerMovement.EndTurn();
        guest.Frames(5);
        GameLogic.instance.EndBattle();
        guest.Frames(90);
        Assert.False(MapBattle.Active);
        Assert.Equal("none", guest.Call(nameof(PeerSide.Built)));
        // A guest busy in its own editor keeps its map when the host's goes.
        guest.Call(nameof(PeerSide.OpenEditor), "mine");
        MapNet.RemoveEverywhere(true);
        guest.Frames(90);
        Assert.StartsWith("mine: ", (string)guest.Call(nameof(PeerSide.Built)));
    }

    [Fact]
    public void AnAdventureRoomWaitsUntilTheGuestHasTheMapInItAndIsUndoneEverywhereWhenAGuestCant()
    {
        if (OwnProcess.Run(this)) return;
        using var guest = Guest();
        MapAdventure.FixedChance.Value = 100;
        var room = TerrainManager.instance.GeneratedRooms[1];
        GameStandIn.Navigation.ActivateNavigationHex(MapNodeSystem.NodeType.Combat, null);
        // The room stays hidden while its map waits for the guest, and five guest frames later it
        // rises with the map in it.
        Assert.True(MapRoom.Pending);
        Assert.True(room.IsHidden);                                 // the game's own call waits
        guest.Frames(5);
        Assert.False(MapRoom.Pending);
        Assert.False(room.IsHidden);
        Assert.Equal(PeerSide.Built(), guest.Call(nameof(PeerSide.Built)));
        Assert.EndsWith("room True", PeerSide.Built());
        Assert.Equal("MapMaker: the host's map 'Arena' stands in for the next room.", guest.Call(nameof(PeerSide.Logged), "MapMaker: the host's map"));

        // A guest that can't build it: the host's room is the game's again, and so is every guest's.
        guest.Frames(200);                                           // the party walks into the room
        guest.Call(nameof(PeerSide.Leave));
        using var second = new World("second");
        second.Call(nameof(PeerSide.Start), 3, "Second", true, 3);
        guest.Call(nameof(PeerSide.Join), 2, "Guest");
        GameStandIn.Navigation.ActivateNavigationHex(MapNodeSystem.NodeType.Combat, null);
        for (var i = 0; i < 10; i++) { guest.Frames(1); second.Call(nameof(PeerSide.Frames), 1); }
        // The second peer, started with radius 3, can't build the map. The host therefore gives
        // room 2 back to the game, and the guest drops its copy.
        Assert.Contains(Play.Log, l => l.StartsWith("MapMaker: 'Arena' couldn't go into room 2 (not every player could build the map (Second: no island hex at"));
        Assert.False(MapRoom.Placed);
        Assert.False(TerrainManager.instance.GeneratedRooms[2].IsHidden);   // the game's own room rose
        Assert.DoesNotContain("room True", (string)guest.Call(nameof(PeerSide.Built)));
    }

    [Fact]
    public void MapsAreSharedOnlyWhenEveryPlayerHasMapMaker()
    {
        if (OwnProcess.Run(this)) return;
        using var guest = Guest(mapMaker: false);
        Assert.Equal("Every player needs Map Maker 0.13.0 (not: Guest).", MapBattle.CannotStart());
        ModNet.ModNetApi.Ready = false;
        Assert.Equal("Multiplayer isn't ready yet (a few seconds after joining).", MapNet.CannotShare());
        // Alone, or in single player, nothing needs sharing.
        NetworkingManager.Instance.IsPlayingAsSinglePlayer = true;
        Assert.Null(MapNet.CannotShare());
    }

    [Fact]
    public void AMapGoesOutInChunksOf900SixteenAtOnceThenOneEveryTenthOfASecond()
    {
        if (OwnProcess.Run(this)) return;
        using var guest = Guest(mapMaker: false);
        guest.Call(nameof(PeerSide.Listen));
        var big = MapFile.Load(MapBuilder.PathOf("arena"));
        // 2500 pieces, each an é (two bytes in UTF-8) followed by a number, make the JSON long
        // enough for many chunks.
        big.description = string.Concat(Enumerable.Range(0, 2500).Select(i => "é" + i));
        Plugin.Run(MapNet.BuildEverywhere(big), "big map");
        guest.Frames(200);

        var heard = (string[])guest.Call(nameof(PeerSide.Messages));
        var chunks = heard.Where(m => m.Split(' ')[1].StartsWith("map|")).Select(m => m.Split(' ')[1].Split('|')).ToList();
        // Each message is a time and a payload. A chunk's fields, split on '|', hold an id in [1],
        // the chunk count in [3] and base64 data in [4], and joined in order they decode to
        // ToJson(true).
        var json = Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(chunks.Select(c => c[4]))));
        Assert.Equal(big.ToJson(true), json);
        // Base64 of n bytes is (n + 2) / 3 × 4 characters. For 30,000 bytes that is 40,000
        // characters, which makes 44 full chunks of 900 plus one more, 45 in all.
        Assert.Equal((Encoding.UTF8.GetByteCount(json) + 2) / 3 * 4 / 900 + 1, chunks.Count);   // base64 of the UTF-8 text, 900 a message
        Assert.All(chunks, c => Assert.Equal(chunks.Count.ToString(), c[3]));
        Assert.All(chunks.SkipLast(1), c => Assert.Equal(900, c[4].Length));
        var times = heard.Select(m => float.Parse(m.Split(' ')[0])).ToList();
        // The first 16 chunks share one timestamp. Each later one comes 0.1 to 0.13 s after the
        // one before, since Zip pairs time i with time i − 1.
        Assert.All(times.Take(16), t => Assert.Equal(times[0], t));
        Assert.All(times.Skip(16).Take(chunks.Count - 16).Zip(times.Skip(15)), p => Assert.InRange(p.First - p.Second, 0.1f, 0.13f));
        // The build message, carrying the same id, comes right after the last chunk.
        Assert.StartsWith($"build|{chunks[0][1]}|", heard[chunks.Count].Split(' ')[1]);
        Assert.Contains($"MapMaker: map 'Arena' sent in {chunks.Count} chunks to 1 player; all built it", Play.Log);
    }
}
