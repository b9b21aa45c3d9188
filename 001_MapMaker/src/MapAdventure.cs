using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using MapNodeType = MapNodeSystem.NodeType;

namespace MapMaker
{
    /// <summary>Adventure maps: a room on an island may be played on a map made for that island's terrain instead of the generated one.</summary>
    internal static class MapAdventure
    {
        internal static BepInEx.Configuration.ConfigEntry<bool> Enabled;
        internal static BepInEx.Configuration.ConfigEntry<int> FixedChance;

        private static readonly System.Random Rand = new System.Random();

        //"try <map>": the next rooms the game asks for come from that map and nowhere else: an Event, a Shop and a fight.
        public static string Trial = null;
        /// <summary>
        /// The rooms are handed out in order, one per circle, through TrialCircle.
        /// </summary>
        public static readonly Queue<MapNodeType> TrialRooms = new Queue<MapNodeType>();

        public static string StartTrial(string map)
        {
            // If the map cannot be read, Load throws before Trial is set, and any trial already
            // running stays as it was.
            MapFile.Load(MapBuilder.PathOf(map));
            Trial = map;
            TrialRooms.Clear();
            TrialRooms.Enqueue(MapNodeType.NonCombat_SpecialEvent);
            TrialRooms.Enqueue(MapNodeType.NonCombat_General);
            TrialRooms.Enqueue(MapNodeType.Combat_Normal);
            Plugin.ModLog.LogInfo("MapMaker: trial of '" + map + "': the next rooms are an Event, a Shop and a fight, each on this map.");
            return "trial of '" + map + "': Event, Shop, fight";
        }

        /// <summary>The next trial room as the only option of the next circle, or null when no trial room is left.</summary>
        internal static List<MapNodeType> TrialCircle()
        {
            // When the queue runs out, circles go back to the game's options; Pick clears Trial
            // once it has handed out the last trial room.
            if (string.IsNullOrEmpty(Trial) || TrialRooms.Count == 0) return null;
            var first = TrialRooms.Dequeue();
            Plugin.ModLog.LogInfo("MapMaker: trial: the next circle offers only " + first + " (" + TrialRooms.Count + " trial rooms after it).");
            return new List<MapNodeType> { first };
        }

        /// <summary>A map that can be used as an adventure map: marked as one, with party and enemy spots.</summary>
        internal static bool InPool(MapFile file) { return file.adventure && file.party.Length > 0 && file.enemies.Length > 0; }

        internal static List<MapFile> Candidates(string terrain)
        {
            var found = new List<MapFile>();
            foreach (var name in MapBuilder.Maps())
            {
                try
                {
                    var file = MapFile.Load(MapBuilder.PathOf(name));
                    // Terrain names are compared ignoring case. A map that cannot be read is
                    // logged and left out, so the other maps are still offered.
                    if (InPool(file) && string.Equals(file.terrain, terrain, StringComparison.OrdinalIgnoreCase) && MapPool.IsOn(name)) found.Add(file);
                }
                catch (Exception e) { Plugin.ModLog.LogWarning("MapMaker: map '" + name + "' can't be read: " + e.Message); }
            }
            return found;
        }

        /// <summary>A map for the room, or null when the room stays as the game made it. A trial map always takes the room;
        /// otherwise the roll is the configured percentage, or each map against the game's own layouts for that terrain.</summary>
        internal static MapFile Pick(string terrain, MapNodeType room)
        {
            if (!string.IsNullOrEmpty(Trial))
            {
                try
                {
                    var trial = MapFile.Load(MapBuilder.PathOf(Trial));
                    Plugin.ModLog.LogInfo("MapMaker: trial map '" + trial.name + "' takes the next " + room + " room.");
                    return trial;
                }
                catch (Exception e) { Plugin.ModLog.LogWarning("MapMaker: trial map '" + Trial + "' can't be read (" + e.Message + "); the room stays as the game made it."); return null; }
                finally { if (TrialRooms.Count == 0) Trial = null; }
            }
            var candidates = Candidates(terrain);
            if (candidates.Count == 0)
            {
                Plugin.ModLog.LogInfo("MapMaker: no adventure map for " + terrain + " (\"adventure\": true, with party and enemy spots); the room stays as the game made it.");
                return null;
            }
            var layouts = Layouts(terrain);
            // A positive FixedChance is a straight percentage. Otherwise each map counts as one
            // room among the game's layouts: 2 maps and 6 layouts give a 2 in 8 chance, 25%.
            var drawn = FixedChance.Value > 0 ? Rand.Next(100) < FixedChance.Value : Rand.Next(candidates.Count + layouts) < candidates.Count;
            var odds = Odds(candidates.Count, layouts);
            if (!drawn) { Plugin.ModLog.LogInfo("MapMaker: the roll (" + odds + ") keeps the next " + room + " room as the game made it."); return null; }
            // Once the roll succeeds, every candidate is equally likely.
            var map = candidates[Rand.Next(candidates.Count)];
            Plugin.ModLog.LogInfo("MapMaker: the roll (" + odds + ") gives the next " + room + " room to '" + map.name + "'.");
            return map;
        }

        internal static int Layouts(string terrain) { return MapPool.LayoutsOn(terrain); }

        private static string Odds(int maps, int layouts)
        {
            if (FixedChance.Value > 0) return FixedChance.Value + "%";
            return maps + " in " + (maps + layouts) + ": " + maps + " map" + (maps == 1 ? "" : "s") + ", " + layouts + " of the game's rooms";
        }

        /// <summary>For the chat: how likely a room on that terrain is to be a map.</summary>
        public static string Odds(string terrain) { return Odds(Candidates(terrain).Count, Layouts(terrain)); }

        /// <summary>Why the next encounter is not a map, "" when that needs no mention, or null when it is one.</summary>
        private static string Vanilla(PortalManager portals, Burst2Flame.BattleInfo battle, BattleOverrideInfo over)
        {
            //only the host decides
            var networking = NetworkingManager.Instance;
            // On a client, or before the game logic exists, the reason is empty, so nothing is
            // logged.
            if (networking == null || !networking.IsServer || GameLogic.instance == null)
                return "";
            if (MapBattle.Active) return "a map battle is on";
            if (battle == null) return "no battle info";
            if (battle.IsFinalBattle) return "the final battle";
            if (!string.IsNullOrEmpty(battle.bossName) &&
                ((battle.enemies != null && battle.enemies.Any(e => e != null && e.name == battle.bossName)) ||
                 (battle.guaranteedEnemies != null && battle.guaranteedEnemies.Any(e => e != null && e.name == battle.bossName)) ||
                 Mathf.Abs(battle.CalculatedBattlePointValue - battle.CalculatedBattlePointValueWithoutBoss) > 0.5f))
                return "a boss battle";
            if (battle.isTownBattle) return "a town battle";
            if (battle.nextBattle != null) return "a chained battle";
            if ((battle.battleOverrideInfo != null && battle.battleOverrideInfo.ForceMap) ||
                (over != null && over.ForceMap))
                return "the battle brings its own map";
            if (portals.CurrentIsland == null || portals.OpeningIsland)
                return "no island";
            if (GUIManager.instance == null || GUIManager.instance.CurrentGuiState == GUIState.PlayerInBattle)
                return "a battle is on";
            // A null result from CannotShare means the map can be shared, so the encounter becomes
            // a map battle.
            return MapNet.CannotShare();
        }

        /// <summary>Starts the map's battle for an encounter on a hex the map holds; the game goes on with the encounter either way.</summary>
        internal static bool OnBattleNode(PortalManager portals, UnityEngine.Vector3 cellPos, Burst2Flame.BattleInfo battle, BattleOverrideInfo over)
        {
            var hexes = portals.CurrentIsland != null ? portals.CurrentIsland.HexCellManager : null;
            var hex = hexes != null ? hexes.GetHexCellFromPos(cellPos) : null;
            // An encounter on a hex the current map does not hold is left to the game untouched.
            if (!MapRoom.Holds(hex)) return true;
            var why = Vanilla(portals, battle, over);
            if (why != null)
            {
                if (why.Length > 0) Plugin.ModLog.LogInfo("MapMaker: this encounter on '" + MapBuilder.Current.name + "' is fought the game's way: " + why + ".");
                return true;
            }
            try { MapBattle.BeginAdventure(MapBuilder.Current); }
            catch (Exception e)
            {
                Plugin.ModLog.LogWarning("MapMaker: '" + MapBuilder.Current.name + "' can't take this encounter (" + e.Message + "); the game places everyone.");
                // Abandon clears what a battle that failed partway through has set up, so the game
                // can place everyone itself.
                MapBattle.Abandon();
            }
            // This returns true on every path, so the game's own BattleNodeActivate always runs.
            return true;
        }
    }

    [HarmonyPatch(typeof(PortalManager), "BattleNodeActivate")]
    internal static class MapAdventurePatch
    {
        /// <summary>Refusing an encounter must never leave one standing that the game cannot clear.</summary>
        private static bool Prefix(PortalManager __instance, UnityEngine.Vector3 cellPos, Burst2Flame.BattleInfo battleInfo, BattleOverrideInfo battleOverrideInfo)
        {
            // An exception is turned into a logged error and a true result, so the game's method
            // still runs and the encounter can be cleared.
            try { return MapAdventure.OnBattleNode(__instance, cellPos, battleInfo, battleOverrideInfo); }
            catch (Exception e) { Plugin.ModLog.LogError("MapMaker: adventure map failed; the encounter stays on the island: " + e); MapBattle.Abandon(); return true; }
        }

        /// <summary>
        /// This runs after the game has handled the encounter, whether or not a map battle began.
        /// </summary>
        private static void Postfix() { MapBattle.AfterBattleNode(); }
    }

    /// <summary>While a trial runs, each circle the game offers is replaced by the next trial room alone.</summary>
    [HarmonyPatch(typeof(NavigationHexManager), "GetNavNodes",
        new[] { typeof(System.Random), typeof(MapNodeSystem.NodeType), typeof(int), typeof(PartyEvent) },
        new[] { ArgumentType.Normal, ArgumentType.Normal, ArgumentType.Normal, ArgumentType.Ref })]
    internal static class MapTrialCirclePatch
    {
        //The forced event is cleared, so the trial room is what the circle offers.
        private static void Postfix(ref List<MapNodeType> __result, ref PartyEvent forcedEvent)
        {
            try
            {
                // A circle that offers a boss is left alone and does not use up a trial room.
                if (__result == null || __result.Contains(MapNodeType.Combat_Boss)) return;
                var circle = MapAdventure.TrialCircle();
                if (circle == null) return;
                __result = circle;
                // forcedEvent is passed by reference, so setting it to null here clears the game's
                // own forced event.
                forcedEvent = null;
            }
            catch (Exception e) { Plugin.ModLog.LogError("MapMaker: trial circle failed; the game's options stay: " + e); }
        }
    }
}
