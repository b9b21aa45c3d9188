/*
 * Uses Harmony to hook three game methods so MapRoom can choose a map when a navigation circle
 * activates, and can react after a hidden room is shown or rooms are removed. The prefix passes
 * MapRoom.OnActivate's bool back to Harmony, and a false return skips the game's own method. Each
 * hook catches and logs its own exceptions so the game keeps going.
 */
using System;
using HarmonyLib;

namespace MapMaker
{
    /// <summary>
    /// Before the game rises a navigation circle's room, pick its map: the circle's nodeType
    /// and event stand in.
    /// </summary>
    [HarmonyPatch(typeof(NavigationHexManager), nameof(NavigationHexManager.ActivateNavigationHex))]
    internal static class MapRoomChosenPatch
    {
        /// <summary>
        /// Harmony binds __instance, nodeType and forcedEventGuidString to the patched method by
        /// name, so these parameter names must match it.
        /// </summary>
        private static bool Prefix(NavigationHexManager __instance,
                                   MapNodeSystem.NodeType nodeType, string forcedEventGuidString)
        {
            try
            {
                return MapRoom.OnActivate(__instance, nodeType, forcedEventGuidString);
            }
            catch (Exception e)
            {
                Plugin.ModLog.LogError(
                    $"MapMaker: the next room stays as the game made it: {e}");
                // Undo runs before returning true, so the game's own activation then runs as
                // usual.
                MapRoom.Undo();
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(TerrainManager), nameof(TerrainManager.ShowHiddenRoom))]
    internal static class MapRoomShownPatch
    {
        private static void Postfix(RoomInfo roomInfo)
        {
            try { MapRoom.OnShown(roomInfo); }
            catch (Exception e) { Plugin.ModLog.LogError($"MapMaker: room rise: {e}"); }
        }
    }

    [HarmonyPatch(typeof(TerrainManager), nameof(TerrainManager.RemoveRooms))]
    internal static class MapRoomRemovedPatch
    {
        private static void Postfix()
        {
            try { MapRoom.OnRemoved(); }
            catch (Exception e) { Plugin.ModLog.LogError($"MapMaker: room fall: {e}"); }
        }
    }
}
