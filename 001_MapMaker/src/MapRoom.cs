using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Burst2Flame;
using HarmonyLib;
using UnityEngine;

namespace MapMaker
{
    /// <summary>
    /// Puts a map in the next room of an adventure, in place of the hexes the game made for it.
    /// </summary>
    internal static class MapRoom
    {
        private static RoomInfo _room;
        private static int _roomIndex = -1;
        private static readonly List<HexCell> Covered = new List<HexCell>();
        private static readonly List<(List<HexCell> list, HexCell cell)> Stripped = new List<(List<HexCell> list, HexCell cell)>();
        private static HexCell _oldMain;
        private static IslandHexType _oldMainType;
        private static readonly List<HexCell> Sides = new List<HexCell>();
        private static HexCell _ref;
        private static Vector3 _refAt;
        private static Vector3 _decorAt;
        private static readonly List<Behind> Left = new List<Behind>();
        private static bool _passThrough;

        /// <summary>True until Forget() after Apply() has put the night's map in the room.</summary>
        internal static bool Placed => _room != null && MapBuilder.Ready;

        /// <summary>
        /// True while a map is being sent: the room's main event waits until the whole party has the
        /// map, so the room is guarded against another map and against placing the next one.
        /// </summary>
        internal static bool Pending { get; private set; }

        /// <summary>What a guest says when its own map or a map battle needs the next room.</summary>
        internal static string Busy => $"'{MapBuilder.Current?.name}' stands in for room {_roomIndex} of this island until the party has left that room";

        /// <summary>True when the hex is one of the room's map hexes.</summary>
        internal static bool Holds(HexCell hex) => Placed && hex != null && MapBuilder.QR(hex) != null;

        internal static void Forget()
        {
            _room = null;
            _roomIndex = -1;
            Covered.Clear();
            Stripped.Clear();
            _oldMain = null;
            Sides.Clear();
            _ref = null;
        }

        /// <summary>
        /// Called from the ActivateNavigationHex hook before the game chooses the next room. Sets
        /// MapAdventure up instead of the game's choice when it applies, and lets the game's own
        /// generation run through when it doesn't.
        /// </summary>
        internal static bool OnActivate(NavigationHexManager nav, MapNodeSystem.NodeType nodeType, string forced)
        {
            // OnActivate runs again when Share invokes ActivateNavigationHex itself; the flag
            // makes that second pass hand straight to the game, or the room would be planned a
            // second time.
            if (_passThrough) return true;                            // the late call of Pending
            if (Pending)
            {
                Plugin.ModLog.LogWarning("MapMaker: a room was chosen while a map was still being sent; it stays as the game made it.");
                return true;
            }
            var vanilla = Vanilla(nodeType, forced, out var index);
            if (vanilla != null)
            {
                if (vanilla.Length > 0) Plugin.ModLog.LogInfo($"MapMaker: the next room stays as the game made it: {vanilla}.");
                return true;
            }
            var file = MapAdventure.Pick(Game.Instance.CurrentRoomTerrainType.ToString(), nodeType);
            if (file == null) return true;                            // no map for this biome
            if (!TryPlan(file, index, out var plan, out var why))
            {
                Plugin.ModLog.LogInfo($"MapMaker: '{file.name}' doesn't fit room {index} ({why}); the room stays as the game made it.");
                return true;
            }
            var turned = file.Turned(plan.Turns);                     // the same orientation the planner measured
            if (!MapNet.HasOthers)                                    // nobody else to tell
            {
                try { Apply(turned, plan); }
                catch (Exception e) { Plugin.ModLog.LogWarning($"MapMaker: '{file.name}' couldn't go into room {index} ({e.Message}); the room stays as the game made it."); Undo(); }
                return true;
            }
            Pending = true;                                           // the main event waits, the others are told
            Plugin.Run(Share(nav, nodeType, forced, turned, plan), "room map");
            // Returning false stops the game's own method for now; Share calls it again once every
            // guest has the map, so the main event never starts before the party has it.
            return false;                                             // the game's own call comes once the others have the map
        }

        private static IEnumerator Share(NavigationHexManager nav, MapNodeSystem.NodeType nodeType, string forced,
                                         MapFile turned, Plan plan)
        {
            string failed = null;
            // Apply runs on the host before anything is sent, so a failure here means no guest is
            // ever told about the map.
            try { Apply(turned, plan); } catch (Exception e) { failed = e.Message; }
            if (failed == null)
            {
                var share = MapNet.ShareRoom(turned, plan);           // every guest has the map in the next room by the time the main event gets it
                while (true)
                {
                    // MoveNext sits inside the try and the yield sits outside it, because C#
                    // allows no yield return inside a try that has a catch; an exception from the
                    // send still ends the loop with its message.
                    try { if (!share.MoveNext()) break; }
                    catch (Exception e) { failed = e.Message; break; }
                    yield return share.Current;
                }
            }
            if (failed != null)
            {
                Plugin.ModLog.LogWarning($"MapMaker: '{turned.name}' couldn't go into room {plan.Room} ({failed}); the room stays as the game made it.");
                Undo();
                // Undo only puts the host's room back; guests that took the map before the send
                // failed need this call to put theirs back too.
                MapNet.UndoRoomEverywhere();                          // the guests who had already put it in let it back too
            }
            // Pending is cleared before the game's call so that this call, and any room chosen
            // after it, is not refused as a room chosen mid-send.
            Pending = false;
            // The flag is reset in finally, so an exception from the reflected call can't leave
            // every later activation passing straight to the game.
            _passThrough = true;                                      // the hook lets the game's own chain through
            try
            {
                AccessTools.Method(typeof(NavigationHexManager), "ActivateNavigationHex")
                    .Invoke(nav, new object[] { nodeType, forced });
            }
            finally { _passThrough = false; }
        }

        /// <summary>Null when a map applies, else what keeps it out.</summary>
        private static string Vanilla(MapNodeSystem.NodeType nodeType, string forced, out int index)
        {
            index = -1;
            // An empty string means the game keeps the room and nothing is logged; only a
            // non-empty reason reaches the log in OnActivate.
            if (!Plugin.Enabled.Value) return "";                     // the switch off: no worry, say nothing
            if (!MapAdventure.Enabled.Value && string.IsNullOrEmpty(MapAdventure.Trial))
                return "";                                            // nothing to put in: not worth saying, and not a change
            var networking = NetworkingManager.Instance;
            if (networking == null || !networking.IsServer || GameLogic.instance == null) return "";   // the guests get the map from the host's message
            if (!Takes(nodeType)) return "";
            if (!string.IsNullOrEmpty(forced)) return "the quest sets its event";
            if (MapBattle.Active) return "a map battle is on";
            if (Placed && _room.IsHidden) return $"'{MapBuilder.Current?.name}' waits in room {_roomIndex} already";
            if (MapBuilder.Ready && !Placed) return "a map is built already (the window's or the editor's)";
            var gen = WorldMapGenerator.instance;                     // the counter points at the room the game will fill in now
            var rooms = TerrainManager.instance?.GeneratedRooms;
            if (gen?.NextObsRoom == null || rooms == null) return "no next room";
            index = gen.NextObsRoom.RoomIndex;
            // Room 0 is refused because the way in is read from the room before it, at index - 1.
            if (index < 1 || index >= rooms.Count) return $"room {index} has no room before it";
            var room = rooms[index];
            if (room == null || !room.IsHidden || room.Removed) return $"room {index} is already showing";
            if (rooms[index - 1]?.connectionHex == null) return "no way into it";
            if (PortalManager.Instance?.CurrentIsland == null) return "no island";
            // The last test's result is returned as it stands, so MapNet.CannotShare decides by
            // itself between null, letting the map in, and a reason to refuse it.
            return MapNet.CannotShare();                              // every guest has to be on this mod, or nobody gets a map
        }

        internal static bool Takes(MapNodeSystem.NodeType t) => t == MapNodeSystem.NodeType.Exploration
            || t == MapNodeSystem.NodeType.Combat || t == MapNodeSystem.NodeType.Rest
            || t == MapNodeSystem.NodeType.Event;

        private static (int, int) K(HexCell h) => (h.Coordinates.X, h.Coordinates.Y);
        /// <summary>
        /// Axial hex coordinates to flat positions with pointy-top spacing, so distances and
        /// directions between hexes can be compared; for example (1, 0) maps to (1.732, 0) and (0,
        /// 2) maps to (1.732, -3).
        /// </summary>
        private static Vector2 Flat(float q, float r) => new Vector2(Sqrt3 * (q + r / 2f), -1.5f * r);

        // ---------------- planning ----------------

        /// <summary>
        /// Finds where the map goes in the room: its turn, its offset and its lift, clear of the
        /// other rooms and the room's exit, with the way in, the exit and every spot walkable.
        /// </summary>
        internal static bool TryPlan(MapFile file, int index, out Plan plan, out string why)
        {
            plan = default;
            var rooms = TerrainManager.instance.GeneratedRooms;
            var room = rooms[index];
            // The entry is the previous room's connection hex, so TryPlan relies on the caller
            // having checked index >= 1 and that this hex exists, as Vanilla does.
            var entryCell = rooms[index - 1].connectionHex;          // the hex the player comes out on, and that holds the way back
            var exitCell = room.connectionHex;                       // this room's own exit

            var grid = MapBuilder.GridHere();                        // the copied hex's height is the edge's own ground, lift and all
            var anchorCell = grid != null ? MapBuilder.PickAnchor(grid) : null;   // a flat hex that stays walkable
            if (anchorCell == null) { why = "no flat walkable hex to copy"; return false; }
            var edgeY = anchorCell.transform.position.y;             // the copied hex's ground: the heights are measured in units above it

            var mine = new HashSet<(int, int)>();
            foreach (var h in room.Hexes) if (h != null) mine.Add(K(h));
            var other = new HashSet<(int, int)>();                   // the islands' other rooms as they stand, and this island's edge: none of it is covered
            foreach (var o in rooms) if (o != null && o != room) foreach (var h in o.Hexes) if (h != null) other.Add(K(h));
            // Island cells outside this room count as other rooms, so no offset may put a map hex
            // on the island's edge ground.
            foreach (var h in grid.FastCells) if (h != null && !mine.Contains(K(h))) other.Add(K(h));

            var exit = exitCell != null ? Ring(exitCell) : new HashSet<(int, int)>();

            // the ground of this room and the one before it, above the copied hex
            var rest = Ground(rooms, index, edgeY);
            // Ground drops water hexes, so an entry standing on water can't be walked from and the
            // room is refused here.
            if (!rest.ContainsKey(K(entryCell))) { why = "the way in isn't walkable"; return false; }
            var ax = (float)mine.Average(k => k.Item1);
            var ay = (float)mine.Average(k => k.Item2);
            var fromC = Flat(entryCell.Coordinates.X, entryCell.Coordinates.Y);               // the map drawn from here ...
            var toExit = exitCell != null ? Flat(exitCell.Coordinates.X, exitCell.Coordinates.Y) : Flat(ax, ay);   // ... along the pass to the room's exit
            var heading = toExit - fromC;

            // every turn and offset of the file that stays clear of the other rooms and the exit, scored
            var placements = new List<(float score, int turns, int x, int y)>();
            var layouts = new Dictionary<(int, int), HexEntry>[6];
            for (var turns = 0; turns < 6; turns++)
            {
                var turned = file.Turned(turns);
                layouts[turns] = turned.Layout();
                var layout = layouts[turns].Keys.ToList();
                var centre = Flat((float)turned.party.Average(s => s.q), (float)turned.party.Average(s => s.r));
                // The cosine between the party-to-enemies direction and the entry-to-exit heading;
                // 0.45 lets a turn through when the enemies stand within about 63° of straight
                // ahead.
                var course = Vector2.Dot((Flat((float)turned.enemies.Average(s => s.q), (float)turned.enemies.Average(s => s.r)) - centre).normalized, heading.normalized);
                if (course < 0.45f) continue;                        // the enemies and the heroes would stand the wrong way round
                var cx = Mathf.RoundToInt((float)layout.Average(k => k.Item1));   // the file's own centre: it's made to sit there
                var cy = Mathf.RoundToInt((float)layout.Average(k => k.Item2));
                var seen = new HashSet<(int, int)>();                // two hexes of the room can give the same offset: the repeat is no new candidate
                foreach (var m in mine)
                {
                    var dx = m.Item1 - cx; var dy = m.Item2 - cy;
                    // An offset is the room hex minus the file's centre, so each room hex tries to
                    // put the file's centre on itself.
                    if (!seen.Add((dx, dy))) continue;
                    var inside = 0;
                    var clear = true;
                    foreach (var l in layout)
                    {
                        var t = (l.Item1 + dx, l.Item2 + dy);
                        if (other.Contains(t) || exit.Contains(t)) { clear = false; break; }   // on another room, the island's edge or the exit
                        if (mine.Contains(t)) inside++;
                    }
                    if (!clear) continue;
                    var toward = Vector2.Distance(Flat(cx + dx, cy + dy), Flat(ax, ay));   // spots that split around the room's middle trim worse than a compact fit
                    // inside the room first, and straight ahead of where the player came from rather
                    // than onto an empty edge corner where spots stagger the way they come out
                    placements.Add((inside - 0.5f * (layout.Count - inside) + 40f * course - 0.2f * toward, turns, dx, dy));
                }
            }
            if (placements.Count == 0) { why = "no place in the room clear of the other rooms and the exit"; return false; }

            var diag = "";                                           // the last reason a fit was refused
            var exitKey = exitCell != null ? K(exitCell) : ((int, int)?)null;
            var found = new List<(float score, Plan plan)>();
            // Only the best Tries placements are walk-tested, because each one runs several
            // breadth-first searches for every lift.
            foreach (var o in placements.OrderByDescending(o => o.score).Take(Tries))
            {
                var layout = layouts[o.turns];
                var turned = file.Turned(o.turns);
                foreach (var lift in Lifts.OrderBy(l => Seam(layout, o.x, o.y, l, rest))   // fewest drops at the seam first, then the smallest lift
                                            .ThenBy(Mathf.Abs))
                {
                    var height = Heights(layout, o.x, o.y, lift, rest);
                    diag = Walk(turned, o.x, o.y, height, K(entryCell), exitKey);
                    // The first Walk runs with all of the room's ground still there; if that
                    // fails, trimming the room can only cut off more, so this lift is dropped
                    // without working out a trail.
                    if (diag != null) continue;                      // not even the whole room lets it through
                    var kept = Trail(layout, o.x, o.y, height, mine, K(entryCell), exitKey, exit);   // the room's own hexes that stay: the ways in and out
                    // The second Walk runs on the ground as Apply will leave it, with the room's
                    // hexes gone apart from the trail and the ones under the map.
                    diag = Walk(turned, o.x, o.y, Without(height, mine, kept, MapKeys(layout, o.x, o.y)), K(entryCell), exitKey);
                    if (diag != null) { diag = "with the room trimmed, " + diag; continue; }
                    var main = turned.mainEvent;
                    var pc = (q: (float)turned.party.Average(s => s.q), r: (float)turned.party.Average(s => s.r));
                    var near = Enumerable.Range(0, turned.enemies.Length)
                        .Where(i => layout.TryGetValue((turned.enemies[i].q, turned.enemies[i].r), out var h) && !h.Impassable)
                        .OrderBy(i => main != null
                            ? MapFile.Distance(turned.enemies[i].q, turned.enemies[i].r, main.q, main.r)
                            : Vector2.Distance(Flat(turned.enemies[i].q, turned.enemies[i].r), Flat(pc.q, pc.r)))
                        .DefaultIfEmpty(-1).First();
                    // No enemy spot stands on walkable ground in this turn, and a different lift
                    // can't change that, so the lift loop ends for this placement.
                    if (near < 0) { diag = "no enemy spot on walkable ground"; break; }
                    found.Add((o.score - 3f * kept.Count,            // the fewer of the room's own hexes it has to keep, the better
                               new Plan
                               {
                                   Room = index, Turns = o.turns, X = o.x, Y = o.y, Lift = lift,
                                   MainSpot = near,
                                   AnchorX = anchorCell.Coordinates.X, AnchorY = anchorCell.Coordinates.Y,
                               }));
                    // Only the first lift that passes is kept for a placement, so each placement
                    // gives at most one fit.
                    break;
                }
                // The search ends once Keeps fits are gathered, so a better fit further down the
                // score order can be missed.
                if (found.Count >= Keeps) break;
            }
            if (found.Count == 0) { why = "no place to walk it (" + diag + ")"; return false; }
            plan = found.OrderByDescending(f => f.score).First().plan;
            why = null;
            return true;
        }

        /// <summary>The room's exit hex and the six around it.</summary>
        private static HashSet<(int, int)> Ring(HexCell exit)
        {
            var keep = new HashSet<(int, int)>();
            if (exit == null) return keep;
            keep.Add(K(exit));
            foreach (var (q, r) in MapFile.Around) keep.Add((exit.Coordinates.X + q, exit.Coordinates.Y + r));
            return keep;
        }

        /// <summary>Height above baseY of every hex of the room and the one before it, water left out.</summary>
        private static Dictionary<(int, int), float> Ground(List<RoomInfo> rooms, int index, float baseY)
        {
            var g = new Dictionary<(int, int), float>();
            foreach (var cell in rooms[index - 1].Hexes.Concat(rooms[index].Hexes))
                if (cell != null && cell.islandHexType != IslandHexType.WaterHex) g[K(cell)] = cell.transform.position.y - baseY;
            return g;
        }

        /// <summary>The ground of a placed map: the room's cells as they are, with the file's hexes on top.</summary>
        private static Dictionary<(int, int), float> Heights(Dictionary<(int, int), HexEntry> layout, int ox, int oy, float lift,
                                                             Dictionary<(int, int), float> ground)
        {
            // The room's ground is copied first, so every candidate lift starts from the same
            // ground and the caller's dictionary is never changed.
            var height = new Dictionary<(int, int), float>(ground);
            foreach (var h in layout.Values)
            {
                var at = (h.q + ox, h.r + oy);
                // Impassable map hexes are taken out of the ground altogether, so neither the walk
                // nor the path search can step onto them.
                if (h.Impassable) height.Remove(at);
                else height[at] = h.height + lift;
            }
            return height;
        }

        /// <summary>The ground without the room's own hexes, save those kept and those under the map.</summary>
        private static Dictionary<(int, int), float> Without(Dictionary<(int, int), float> height, HashSet<(int, int)> mine,
                                                             HashSet<(int, int)> kept, HashSet<(int, int)> map)
            => height.Where(kv => !mine.Contains(kv.Key) || kept.Contains(kv.Key) || map.Contains(kv.Key))
                     .ToDictionary(kv => kv.Key, kv => kv.Value);

        /// <summary>The seam's drops of a fit: how many hexes meet neighbours it can't walk down to.</summary>
        private static int Seam(Dictionary<(int, int), HexEntry> layout, int ox, int oy, float lift,
                                Dictionary<(int, int), float> ground)
        {
            var n = 0;
            foreach (var h in layout.Values)
            {
                if (h.Impassable) continue;
                foreach (var (q, r) in MapFile.Around)
                {
                    var at = (h.q + ox + q, h.r + oy + r);
                    // Only neighbours outside the layout count, so the count is the drops along
                    // the seam with the room; drops inside the map itself never add to it.
                    if (!layout.ContainsKey((h.q + q, h.r + r)) && ground.TryGetValue(at, out var y) && MapFile.Cliff(h.height + lift, y)) n++;
                }
            }
            return n;
        }

        /// <summary>The room cells the placed map sits on.</summary>
        private static HashSet<(int, int)> MapKeys(Dictionary<(int, int), HexEntry> layout, int ox, int oy)
            => new HashSet<(int, int)>(layout.Keys.Select(k => (k.Item1 + ox, k.Item2 + oy)));

        /// <summary>
        /// The hexes of the room's own ground the fit keeps: the ways from the entry and from the
        /// room's exit to the map, one ring wide, and the exit's own ring, where the map put no hex.
        /// </summary>
        private static HashSet<(int, int)> Trail(Dictionary<(int, int), HexEntry> layout, int ox, int oy, Dictionary<(int, int), float> height,
                                                 HashSet<(int, int)> mine, (int, int) entry, (int, int)? exit, HashSet<(int, int)> keep)
        {
            var map = MapKeys(layout, ox, oy);
            var feet = new HashSet<(int, int)>(layout.Values.Where(h => !h.Impassable).Select(h => (h.q + ox, h.r + oy)));
            // Path leaves out the hex where it reaches the map and includes the start hex; an
            // empty list means the map can't be reached, and only the exit's ring is then kept.
            var ways = Path(height, entry, feet);                    // the way in to the map's own walkable hexes
            if (exit != null) ways.AddRange(Path(height, exit.Value, feet));   // and the way on to the room's exit
            var trimmed = new HashSet<(int, int)>(keep.Where(k => mine.Contains(k) && !map.Contains(k)));   // the room's exit comes with the fit: it was put in clear
            foreach (var s in ways)
            {
                if (!mine.Contains(s) || map.Contains(s)) continue;
                trimmed.Add(s);
                foreach (var (dq, dr) in MapFile.Around)             // and one ring wide, so a path never ends against a wall of room
                {
                    var t = (s.Item1 + dq, s.Item2 + dr);
                    if (mine.Contains(t) && !map.Contains(t)) trimmed.Add(t);
                }
            }
            return trimmed;
        }

        /// <summary>The way from a hex to the nearest of a set of hexes over walkable ground, along the height grid.</summary>
        private static List<(int, int)> Path(Dictionary<(int, int), float> height, (int q, int r) from, HashSet<(int, int)> to)
        {
            // Breadth-first search over six neighbours: each step costs the same, so the first hex
            // of the target set that comes off the queue is at the fewest steps.
            var back = new Dictionary<(int, int), (int, int)> { [from] = from };
            var open = new Queue<(int, int)>();
            open.Enqueue(from);
            while (open.Count > 0)
            {
                var at = open.Dequeue();
                // The target test comes before the height lookup, so the way can end on a map hex
                // even where the height grid has none, such as an impassable one.
                if (to.Contains(at))
                {
                    var ways = new List<(int, int)>();
                    var step = back[at];
                    while (!step.Equals(from))
                    {
                        ways.Add(step);
                        step = back[step];
                    }
                    ways.Add(from);
                    return ways;
                }
                if (!height.TryGetValue(at, out var y)) continue;
                foreach (var (q, r) in MapFile.Around)
                {
                    var next = (at.Item1 + q, at.Item2 + r);
                    if (back.ContainsKey(next) || !height.TryGetValue(next, out var y2) || MapFile.Cliff(y, y2)) continue;
                    back[next] = at;
                    open.Enqueue(next);
                }
            }
            return new List<(int, int)>();                           // nowhere further: the spot was walled in
        }

        /// <summary>Null when the exit and every spot of the map can be walked to from the entry, else what can't.</summary>
        private static string Walk(MapFile turned, int ox, int oy, Dictionary<(int, int), float> height, (int, int) entry, (int, int)? exit)
        {
            var seen = new HashSet<(int, int)> { entry };
            var open = new Queue<(int, int)>();
            open.Enqueue(entry);
            while (open.Count > 0)
            {
                var at = open.Dequeue();
                foreach (var (q, r) in MapFile.Around)
                {
                    var next = (at.Item1 + q, at.Item2 + r);
                    if (seen.Contains(next) || !height.TryGetValue(next, out var y)) continue;
                    // Cliff is checked from the hex being left to its neighbour, so whether a hex
                    // counts as reached can depend on the direction it is entered from.
                    if (MapFile.Cliff(height[at], y)) continue;      // a drop the player can't climb
                    seen.Add(next);
                    open.Enqueue(next);
                }
            }
            if (exit != null && !seen.Contains(exit.Value)) return "the exit can't be reached";
            var stranded = turned.party.Select(s => (s.q, s.r)).Concat(turned.enemies.Select(e => (e.q, e.r)))
                                  .Count(s => !seen.Contains((s.q + ox, s.r + oy)));
            return stranded > 0 ? $"{stranded} spots can't be reached" : null;
        }

        // ---------------- applying ----------------

        /// <summary>Puts the planned map in: its cells, then swaps them in for the hexes they cover.</summary>
        internal static void Apply(MapFile turned, Plan p)
        {
            var rooms = TerrainManager.instance?.GeneratedRooms ?? throw new InvalidOperationException("no island rooms");
            if (p.Room < 1 || p.Room >= rooms.Count) throw new InvalidOperationException($"no room {p.Room}");
            var room = rooms[p.Room];
            if (!room.IsHidden) throw new InvalidOperationException($"room {p.Room} is already showing");
            if (p.MainSpot < 0 || p.MainSpot >= turned.enemies.Length) throw new InvalidOperationException("no enemy spot for the room's main event");

            // An earlier map is set aside or put back before building, because the static fields
            // only track one placed map at a time.
            MakeWay();
            try { MapBuilder.Build(turned, (p.AnchorX, p.AnchorY), (p.X, p.Y), p.Lift, room: true); }
            catch { MapBuilder.Discard(); throw; }                   // the cells it already put down go again
            _room = room;
            _roomIndex = p.Room;

            var roomCells = new HashSet<(int, int)>(room.Hexes.Where(h => h != null).Select(K));
            var layout = turned.Layout();
            var height = Heights(layout, p.X, p.Y, p.Lift, Ground(rooms, p.Room,
                MapBuilder.Grid.FastCells.First(c => c != null && c.Coordinates.X == p.AnchorX && c.Coordinates.Y == p.AnchorY).transform.position.y));
            var kept = rooms[p.Room - 1].connectionHex != null
                ? Trail(layout, p.X, p.Y, height, roomCells, K(rooms[p.Room - 1].connectionHex),
                        room.connectionHex != null ? K(room.connectionHex) : ((int, int)?)null, Ring(room.connectionHex))
                : roomCells;                                         // no way in: the room keeps all its hexes

            var mapped = new HashSet<(int, int)>();
            foreach (var cell in MapBuilder.Cells)
            {
                mapped.Add(K(cell));
                // The map's cells are unregistered here and then added to the room's own hex list,
                // so from now on they belong to the room rather than to the builder's grid.
                MapBuilder.Unregister(cell);
                cell.roomInfo = room;                                // the cell is added to the room's own list below
                NeighborsSet(cell) = false;                          // its neighbours are looked up again
                cell.gameObject.SetActive(false);                    // shown with the room
            }
            MapBuilder.Decor.SetActive(false);

            // take the room's own hexes away: every one the map sits on, and the ones it doesn't keep
            var taken = room.Hexes.Count(h => h != null && mapped.Contains(K(h)));
            // ToList makes a copy first, because the loop removes hexes from room.Hexes while it
            // goes through them.
            foreach (var h in room.Hexes.Where(h => h != null && (mapped.Contains(K(h)) || !kept.Contains(K(h)))).ToList())
            {
                Covered.Add(h);
                room.Hexes.Remove(h);
                MapBuilder.Unregister(h);
                h.gameObject.SetActive(false);
            }

            // the taken hexes come out of the room's node and spawn lists too, remembered so they go back with them
            foreach (var name in new[] { "EventNodes", "MinorEventNodes", "ShopNodes", "FishingNodes", "MiningNodes", "GatheringNodes", "_SpawnHexes", "_Walkables" })
            {
                // Each list is read by field name through reflection; a field that is missing or
                // not a List<HexCell> is skipped without any error.
                if (!(AccessTools.Field(typeof(RoomInfo), name)?.GetValue(room) is List<HexCell> list)) continue;
                foreach (var c in list.Where(Covered.Contains).ToList())
                {
                    list.Remove(c);
                    // Each hex is stored together with its list, so Undo can put it back into the
                    // same list it came out of.
                    Stripped.Add((list, c));                         // back where it was when the room goes back
                }
            }

            foreach (var h in room.Hexes)                            // kept hexes between the map's hexes: the edge test sees the real row
                if (h != null) NeighborsSet(h) = false;
            room.Hexes.AddRange(MapBuilder.Cells);                  // appended last, so the room's hidden nodes land on the map
            var spot = turned.enemies[p.MainSpot];
            var main = MapBuilder.Cell(spot.q, spot.r) ?? throw new InvalidOperationException("the enemy spot has no hex");
            _oldMain = room.MainEventNode;
            if (_oldMain != null)
            {
                _oldMainType = _oldMain.islandHexType;
                // A covered old main node keeps its type, because it is hidden and Undo puts it
                // back; a kept one becomes plain walkable so it no longer reads as the event.
                if (!Covered.Contains(_oldMain)) _oldMain.islandHexType = IslandHexType.WalkableHex;
            }
            main.islandHexType = IslandHexType.EnemyPathSpot;
            room.MainEventNode = main;
            // These are the six axial neighbour directions; only the ones that are map cells get
            // attached, so a spot on the map's rim has fewer than six.
            main.AttachedEventNodes = new[] { (1, 0), (-1, 0), (0, 1), (0, -1), (1, -1), (-1, 1) }
                .Select(d => MapBuilder.Cell(spot.q + d.Item1, spot.r + d.Item2)).Where(h => h != null).ToList();

            Sides.Clear();
            foreach (var s in turned.lesserEvents ?? new Spot[0])    // a side event: a plain empty spot of the map
            {
                var cell = MapBuilder.Cell(s.q, s.r);
                // A side event only takes a plain walkable map hex that isn't the main spot, isn't
                // already a side event, and isn't a party or enemy spot.
                if (cell == null || cell == main || cell.islandHexType != IslandHexType.WalkableHex) continue;
                if (Sides.Contains(cell) || turned.party.Any(o => o.q == s.q && o.r == s.r) || turned.enemies.Any(o => o.q == s.q && o.r == s.r)) continue;
                cell.islandHexType = IslandHexType.MinorEventNode;   // the type the room's own side events carry
                room.MinorEventNodes.Add(cell);                      // and the same list, so an event prop stands on the hex and the node becomes clickable
                Sides.Add(cell);
            }

            // The first cell and the positions of it and the props are stored, so Carry can move
            // the props by however far the game moves that cell.
            _ref = MapBuilder.Cells.First(c => c != null);           // the cell the props are measured from
            _refAt = _ref.transform.position;
            _decorAt = MapBuilder.Decor.transform.position;
            Plugin.ModLog.LogInfo($"MapMaker: '{turned.name}' stands in for room {p.Room}: turned {p.Turns * 60}°, lifted {p.Lift:0.##}, " +
                                  $"{taken} of the room's hexes under it, {Covered.Count - taken} more taken away, {room.Hexes.Count - MapBuilder.Cells.Count} " +
                                  $"kept as the way in and out, its main event on enemy spot {p.MainSpot} ({spot.q},{spot.r}), {Sides.Count} side event hexes.");
        }

        /// <summary>
        /// About to put the next room's map in: a map in a room already shown is set aside to fall
        /// with its room; one whose room isn't shown yet, or whose map is gone, is taken back out.
        /// </summary>
        internal static void MakeWay()
        {
            if (_room == null) return;                               // nothing of its own up
            // A map whose room is still hidden has never been seen and is put back at once; only a
            // map in a room already shown is left to fall with that room.
            if (_room.IsHidden || !MapBuilder.Ready)                 // not shown yet, or the map gone already: the room goes back as it was
            {
                Undo();
                return;
            }
            Left.RemoveAll(b => b.Decor == null);                    // the bookkeeping of maps long gone
            var name = MapBuilder.Current?.name;
            Left.Add(new Behind
            {
                Room = _room, Index = _roomIndex, Name = name,
                Covered = new List<HexCell>(Covered),
                Ref = _ref, RefAt = _refAt, DecorAt = _decorAt, Decor = MapBuilder.Detach()
            });
            Plugin.ModLog.LogInfo($"MapMaker: '{name}' stays in room {_roomIndex} while the next room takes a map.");
            // Forget clears the fields without putting anything back, so the set-aside room keeps
            // the map and its own hexes stay hidden.
            Forget();                                                // no longer the room's own: OnRemoved stays away from them
        }

        /// <summary>Puts what the map changed back: its hexes out, the room's own back, the main event's types back.</summary>
        internal static void Undo()
        {
            var room = _room;
            // All the restore work depends on _room; once Forget has run, Undo does nothing, so
            // the two must not run in the wrong order.
            if (room == null) return;                                // Forget() ran already: nothing to give back
            {
                var cells = new HashSet<HexCell>(MapBuilder.Cells);
                room.Hexes.RemoveAll(h => h != null && cells.Contains(h));
                foreach (var h in Covered)                           // the room's own hexes, back where they stood
                    if (h != null) { room.Hexes.Add(h); h.gameObject.SetActive(!room.IsHidden); }
                foreach (var (list, c) in Stripped) list.Add(c);     // node/spawn hexes, back in their categories
                room.MinorEventNodes.RemoveAll(h => Sides.Contains(h));
            }
            if (_oldMain != null) _oldMain.islandHexType = _oldMainType;
            room.MainEventNode = _oldMain;
            // Discard runs last, after the map's cells have been taken out of room.Hexes, so no
            // removed cell is still listed in the room.
            MapBuilder.Discard();                                    // they've just been given back
        }

        // ---------------- life cycle: the map follows the room ----------------

        /// <summary>The room is shown: the map's props come up with its cells.</summary>
        internal static void OnShown(RoomInfo room)
        {
            if (!Placed || room != _room) return;
            MapBuilder.Decor.SetActive(true);
            // The rise ends once the cell has moved and come back to rest, or after 30 seconds.
            Plugin.Run(Carry(MapBuilder.Decor, _ref, _refAt, _decorAt, 30f, shift => shift.sqrMagnitude < 0.0001f, null), "map rise");
        }

        /// <summary>
        /// A room is gone: a set-aside map or the placed one falls with it, and once it has fallen
        /// its props and the hexes it took away go.
        /// </summary>
        internal static void OnRemoved()
        {
            foreach (var b in Left.Where(b => b.Room == null || b.Room.Removed).ToList())
            {
                Left.Remove(b);
                if (b.Decor == null) continue;
                Plugin.ModLog.LogInfo($"MapMaker: room {b.Index} falls away with '{b.Name}'.");
                // A fall counts as done once the reference cell has dropped more than 25 units, or
                // after 10 seconds; only then does the finish destroy the hexes.
                Plugin.Run(Carry(b.Decor, b.Ref, b.RefAt, b.DecorAt, 10f, shift => shift.y < -25f,
                    () =>
                    {
                        DestroyHexes(b.Covered);
                        if (b.Decor != null) UnityEngine.Object.Destroy(b.Decor);
                        Plugin.ModLog.LogInfo($"MapMaker: room {b.Index} fell: '{b.Name}' goes.");
                    }), "map fall");
            }
            if (!Placed || !_room.Removed) return;
            var room = _room;                                        // the room can come back while the finish waits a frame
            Plugin.ModLog.LogInfo($"MapMaker: room {_roomIndex} falls away with '{MapBuilder.Current.name}'.");
            Plugin.Run(Carry(MapBuilder.Decor, _ref, _refAt, _decorAt, 10f, shift => shift.y < -25f,
                () =>
                {
                    Plugin.ModLog.LogInfo($"MapMaker: room fell: {(_room == room ? "the map goes" : "another map is in, it stays")}.");
                    // Comparing with the room captured before the fall tells whether MakeWay or
                    // Forget swapped the map during the fall; if so, the static state belongs to
                    // the new map and is left alone.
                    if (_room != room) return;                       // another map went in meanwhile: it stands, this one goes
                    DestroyHexes(Covered);
                    MapBuilder.Discard();                            // with the hexes that fall with it every bit of its own goes too
                }), "map fall");
        }

        /// <summary>Destroys the hexes, taking them out of every room's merge list first.</summary>
        private static void DestroyHexes(IEnumerable<HexCell> hexes)
        {
            var rooms = TerrainManager.instance?.GeneratedRooms;
            foreach (var h in hexes)
            {
                if (h == null) continue;
                // The hexes are taken out of every room's MergeObjs before they are destroyed, so
                // no room keeps a reference to a destroyed object.
                if (rooms != null) foreach (var room in rooms) room?.MergeObjs?.Remove(h.gameObject);
                UnityEngine.Object.Destroy(h.gameObject);
            }
        }

        /// <summary>Puts the props where the cells are, following every shift the game makes of its own.</summary>
        private static IEnumerator Carry(GameObject decor, HexCell refHex, Vector3 refAt, Vector3 decorAt,
                                         float seconds, Func<Vector3, bool> there, Action done)
        {
            var until = Time.realtimeSinceStartup + seconds;
            var moved = false;                                       // nothing has shifted yet
            var shift = Vector3.zero;
            // The loop also ends when the props or the reference hex are destroyed, and the finish
            // still runs after it.
            while (decor != null && refHex != null && Time.realtimeSinceStartup < until)
            {
                shift = refHex.transform.position - refAt;
                decor.transform.position = decorAt + shift;
                // The end test only counts once the cell has moved more than 0.1 units, so a cell
                // that hasn't started moving yet doesn't end the rise straight away.
                if (shift.sqrMagnitude > 0.01f) moved = true;
                if (moved && there(shift)) break;
                yield return null;
            }
            // If the end test also passes with no shift, the props are put back exactly where they
            // started rather than at the last small offset.
            if (decor != null && refHex != null && there(Vector3.zero)) decor.transform.position = decorAt;
            Plugin.ModLog.LogInfo($"MapMaker: carried the props {shift.y:0.##} m: moved {moved}, hex {(refHex == null ? "gone" : "there")}, " +
                                  (Time.realtimeSinceStartup >= until ? "time up" : "done") + ".");
            done?.Invoke();
        }

        /// <summary>
        /// A map set aside in its room until the room falls: the room, the map's props and the
        /// hexes it took away.
        /// </summary>
        private sealed class Behind
        {
            public RoomInfo Room;
            public int Index;
            public string Name;
            public List<HexCell> Covered;
            public GameObject Decor;
            public HexCell Ref;
            public Vector3 RefAt, DecorAt;
        }

        private const float Sqrt3 = 1.7320508f;
        private const int Tries = 80;
        private const int Keeps = 12;                                // fits gathered before the best is chosen

        /// <summary>The map's lift as tried: level, then off it in this order.</summary>
        private static readonly float[] Lifts = { 0f, 0.15f, -0.15f, 0.3f, -0.3f, 0.45f, -0.45f };

        private static readonly AccessTools.FieldRef<HexCell, bool> NeighborsSet =
            AccessTools.FieldRefAccess<HexCell, bool>("neighborsSet");

        internal struct Plan
        {
            public int Room;                       // the room it stands in
            public int Turns;                      // 60° steps
            public int X, Y;                       // offset of the file's hexes in the room
            public int AnchorX, AnchorY;           // the copied edge hex
            public int MainSpot;                   // the enemy spot whose fight is the room's own
            public float Lift;                     // added to the map hexes' heights

            /// <summary>
            /// Fields are joined by '|' and the lift is written in round-trip form with the
            /// invariant culture, so a guest decodes the same float whatever its locale.
            /// </summary>
            public string Encode() => string.Join("|", Room, Turns, X, Y, AnchorX, AnchorY, MainSpot,
                                                  Lift.ToString("R", CultureInfo.InvariantCulture));

            /// <summary>
            /// Eight fields are read in the same order Encode writes them, starting at index at;
            /// too few parts or a bad number throws.
            /// </summary>
            public static Plan Decode(string[] part, int at) => new Plan
            {
                Room = int.Parse(part[at]), Turns = int.Parse(part[at + 1]), X = int.Parse(part[at + 2]), Y = int.Parse(part[at + 3]),
                AnchorX = int.Parse(part[at + 4]), AnchorY = int.Parse(part[at + 5]), MainSpot = int.Parse(part[at + 6]),
                Lift = float.Parse(part[at + 7], CultureInfo.InvariantCulture),
            };
        }
    }
}
