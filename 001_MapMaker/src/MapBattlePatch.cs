using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace MapMaker;

/// <summary>
/// "Battle on this map" (map editor): when a map battle is armed or active and
/// the map is built, the native SetupGame runs on the map's walkable hexes
/// inside a quiet phase instead of the island's start-all-characters path.
/// </summary>
[HarmonyPatch(typeof(GameLogic), "StartCurrentBattle")]
internal static class MapStartBattlePatch
{
    /// <summary>
    /// This gives read and write access to the private coroutine field of any GameLogic instance.
    /// </summary>
    static readonly AccessTools.FieldRef<GameLogic, Coroutine> SetupCoroutine =
        AccessTools.FieldRefAccess<GameLogic, Coroutine>("setupGameCoroutine");

    static bool Prefix(GameLogic __instance)
    {
        // Neither armed nor active: an ordinary battle keeps the native start.
        if (!MapBattle.Armed && !MapBattle.Active) return true;
        if (!MapBuilder.Ready) return true;                 // map no longer built
        // The editor's Battle click did its job; non-map battles afterwards
        // must not commandeer the map.
        MapBattle.Armed = false;

        // hexes the monsters can stand on
        List<HexCell> walkable = MapBuilder.Cells
            .Where(c => c != null && c.IsValid && c.IsWalkable).ToList();
        // With no walkable hex, SetupGame would have no cell to place anyone on, so the island
        // path is kept.
        if (walkable.Count == 0)
        {
            Plugin.ModLog.LogError("MapMaker: no walkable map hex; the battle runs on the island instead.");
            return true;
        }

        // the stock SetupGame, run as a tracked coroutine inside the quiet phase
        SetupCoroutine(__instance) = __instance.StartCoroutine(MapBattle.Quietly(__instance.SetupGame(__instance.CurrentBattle, walkable)));
        return false;   // StartCurrentBattle's own start-all-characters coroutine replaced
    }
}

/// <summary>
/// While the quiet setup runs, spawn points are handed out from the map's
/// hexes (MapBattle.NextEnemyHex); the native point is kept when none is left.
/// </summary>
[HarmonyPatch(typeof(GameLogic), "GetSpawnPoint")]
internal static class MapEnemySpotPatch
{
    static void Postfix(ref HexCell __result)
    {
        if (!MapBattle.QuietSetup || !MapBuilder.Ready) return;
        // Once NextEnemyHex returns null, the native spawn point stands, so surplus enemies still
        // get a cell.
        __result = MapBattle.NextEnemyHex() ?? __result;
    }
}

/// <summary>
/// While the quiet setup runs, a warp of a character lands on the map hex
/// chosen for it (MapBattle.HeroHex) instead of the island.
/// </summary>
[HarmonyPatch(typeof(Character), "WarpToDestination")]
internal static class MapHeroSpotPatch
{
    static void Prefix(Character __instance, ref Vector3 pos)
    {
        if (!MapBattle.QuietSetup || !MapBuilder.Ready) return;
        HexCell cell = MapBattle.HeroHex(__instance, pos);
        // A null hex leaves the native warp position unchanged.
        if (cell != null) pos = cell.transform.position;
    }
}

/// <summary>
/// StartSpawnPlacementForAll centres the placement markers on the island
/// camp; point the origin at the party's hex so the ring sits on the map.
/// </summary>
[HarmonyPatch(typeof(Root), "StartSpawnPlacementForAll")]
internal static class MapPlacementOriginPatch
{
    static void Prefix(Root __instance)
    {
        // This checks Active rather than QuietSetup, so placement started after the setup still
        // centres on the map.
        if (!MapBattle.Active || !MapBuilder.Ready) return;
        HexCell hero = MapBattle.PartyCentre(MapBuilder.Current);
        if (hero != null) __instance.SpawnPlacementOrigin = hero.transform.position;
    }
}

/// <summary>
/// During the quiet setup, adventure mode lets the SpawnShrines and
/// SpawnDestructables coroutines run with their spawn lists replaced by
/// MapBattle.ObjectCells; otherwise both are skipped. Outside the quiet setup
/// they run unchanged.
/// </summary>
[HarmonyPatch]
internal static class MapNoRandomObjectsPatch
{
    static IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(GameLogic), "SpawnShrines");
        yield return AccessTools.Method(typeof(GameLogic), "SpawnDestructables");
    }

    static bool Prefix(ref IEnumerator __result, ref List<HexCell> possibleSpawns)
    {
        if (!MapBattle.QuietSetup) return true;             // ordinary battle: runs unchanged
        if (MapBattle.Adventure && MapBuilder.Ready)
        {
            // The list is swapped before the original method runs. Returning true keeps the
            // original, which then reads only these cells.
            possibleSpawns = MapBattle.ObjectCells();
            return true;
        }
        // An empty enumerator finishes at its first MoveNext, so a caller that starts or yields on
        // the result goes on at once with nothing spawned.
        __result = Enumerable.Empty<object>().GetEnumerator();   // skipped
        return false;
    }
}
