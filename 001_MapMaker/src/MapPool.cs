using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using Burst2Flame;
using HarmonyLib;
using UnityEngine;

namespace MapMaker
{
    // The layout pool: which of the game's room layouts — and which custom maps — a
    // quest can draw from, switched in the mod's adventure-maps config file. Untouched,
    // the game picks exactly as it did before.
    internal static class MapPool
    {
        private const string CustomSection = "Custom maps";
        private const string GameSection = "Game maps";
        private static ConfigFile _file;

        // characters a config key can't hold
        const string BadKeyChars = "=\n\t\\\"'[]";

        // one row on the page: a map to load, under the name that's shown
        internal sealed class PoolMap { public string Key; public string Title; public string Terrain; }

        // The game's own layouts, by terrain, then name.
        internal static List<RoomData> GameRooms()
        {
            // Null when the game has no rooms yet.
            var all = Game.Instance != null ? Game.Instance.Rooms : null;
            if (all == null || all.Length == 0) return null;
            return all.Where(r => r != null && !r.Disabled).OrderBy(r => r.TerrainType.ToString()).ThenBy(r => r.name).ToList();
        }

        // Where the quest asks for room `roomIndex` of `terrain`: only a layout that is on
        // may be drawn. With every layout on, or none, the game makes its own pick.
        internal static bool PickRoom(ObservableQuestData quest, TerrainType terrain, int roomIndex, out RoomData room)
        {
            room = null;
            if (_file == null) return false;
            var game = Game.Instance;
            var candidates = game.GetRooms(terrain);
            // The first room may draw only layouts allowed as a first room.
            if (roomIndex == 0) candidates = candidates.Where(r => !r.DisallowAsFirstRoom);
            var all = candidates.ToList();
            var allowed = all.Where(IsOn).ToList();
            // Returning false lets the game's own method run unchanged.
            if (allowed.Count == all.Count) return false;     // every layout of it is on: exactly what the game does
            if (allowed.Count == 0)
            {
                Plugin.ModLog.LogInfo($"MapMaker: every {terrain} layout{(roomIndex == 0 ? " a first room may have" : "")} is turned off; the game picks among all of them for room {roomIndex}.");
                return false;
            }
            var used = quest.UsedRoomIndexes;
            // indices into game.Rooms, the shape the game's own check looks up
            var pick = allowed.Select(r => Array.IndexOf(game.Rooms, r)).ToList();
            var unused = pick.Where(i => !used.Contains(i)).ToList();
            if (unused.Count == 0)
            {
                unused = pick;                                // every allowed layout used up: they repeat
                // Only the allowed indices are cleared, so other used rooms stay marked.
                foreach (var i in pick) used.Remove(i);
            }
            int index = unused[UnityEngine.Random.Range(0, unused.Count)];
            used.Add(index);
            room = game.Rooms[index];
            Plugin.ModLog.LogInfo($"MapMaker: room {roomIndex} gets the {terrain} layout '{room.name}' ({allowed.Count} of {all.Count} on).");
            return true;
        }

        internal static void Init(BepInPlugin owner)
        {
            _file = new ConfigFile(System.IO.Path.Combine(Paths.ConfigPath, "com.belretec.mapmaker.adventure-maps.cfg"), true, owner);
        }

        // whether a map or layout is in the pool; without the config file, all are
        internal static bool IsOn(string map) { return _file == null || Entry(CustomSection, map).Value; }
        internal static bool IsOn(RoomData room) { return _file == null || Entry(GameSection, room.name).Value; }

        internal static void Set(string map, bool on) { Entry(CustomSection, map).Value = on; }
        internal static void Set(RoomData room, bool on) { Entry(GameSection, room.name).Value = on; }

        // one write to the file for a whole list, not one per row
        internal static void SetAll(IEnumerable<string> maps, IEnumerable<RoomData> rooms, bool on)
        {
            // Bind and Value writes would each save the file; saving waits until the end, and
            // finally restores saving even if a Set throws.
            _file.SaveOnConfigSet = false;
            try
            {
                foreach (var m in maps ?? Enumerable.Empty<string>()) Set(m, on);
                foreach (var r in rooms ?? Enumerable.Empty<RoomData>()) Set(r, on);
            }
            finally { _file.SaveOnConfigSet = true; _file.Save(); }
        }

        private static ConfigEntry<bool> Entry(string section, string name)
        {
            // A name " a=b " becomes the key "a_b"; different names can end up sharing one key.
            char[] key = name.Trim().Select(c => BadKeyChars.IndexOf(c) >= 0 ? '_' : c).ToArray();
            // Binding an unknown key adds it, switched on.
            return _file.Bind(section, new string(key), true);   // new maps and layouts default to in pool
        }

        // the folder's maps that are marked for the pool, by terrain, then title
        internal static List<PoolMap> PoolMaps()
        {
            var maps = new List<PoolMap>();
            // A map that fails to load is logged and left out, not fatal for the list.
            foreach (string key in MapBuilder.Maps())
            {
                try
                {
                    var file = MapFile.Load(MapBuilder.PathOf(key));
                    if (MapAdventure.InPool(file))
                        maps.Add(new PoolMap { Key = key, Title = string.IsNullOrEmpty(file.name) ? key : file.name, Terrain = file.terrain });
                }
                catch (Exception e)
                {
                    Plugin.ModLog.LogWarning("MapMaker: map '" + key + "' can't be read: " + e.Message);
                }
            }
            return maps.OrderBy(m => m.Terrain).ThenBy(m => m.Title).ToList();
        }

        // the terrain's layouts that are still on
        internal static int LayoutsOn(string terrain)
        {
            // Counts by the terrain's enum name, matching PoolMap.Terrain strings.
            return Game.Instance.Rooms.Count(r => r != null && !r.Disabled && r.TerrainType.ToString() == terrain && IsOn(r));
        }
    }

    // Steers ObservableQuestData.GetUnusedRoomByTerrain to the layout pool.
    [HarmonyPatch(typeof(ObservableQuestData), "GetUnusedRoomByTerrain")]
    static class MapPoolRoomPatch
    {
        static bool Prefix(ObservableQuestData __instance, TerrainType terrainType, int roomIndex, ref RoomData __result)
        {
            try
            {
                // False means untouched pool or nothing allowed; the original method picks.
                if (!MapPool.PickRoom(__instance, terrainType, roomIndex, out var room)) return true;
                __result = room;
                return false;
            }
            catch (Exception e)
            {
                // Any failure here falls back to the game's own pick rather than breaking the
                // quest.
                Plugin.ModLog.LogError("MapMaker: layout pick failed; the game picks: " + e);
                return true;
            }
        }
    }
}
