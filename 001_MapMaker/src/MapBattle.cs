using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModNet;
using Newtonsoft.Json;
using UnityEngine;

namespace MapMaker
{
    public static class MapBattle
    {
        // True while Fight is doing its own setup.
        internal static bool Armed;

        // True while a map is being set up through Quietly.
        internal static bool QuietSetup;

        private static Character _battleObject;
        private static bool _seenInBattle;
        private static object _island;
        private static bool _eventSwapped;
        private static HexCell _previousEvent;
        private static Character _movedEncounter;
        private static HexCell _movedFrom;
        private static int _enemiesSpawned;

        public static bool Active { get; private set; }

        // True when the fight was started from an adventure.
        internal static bool Adventure { get; private set; }

        public static string Status { get; private set; } = "";

        private static readonly Dictionary<Character, HexCell> ReturnTo = new Dictionary<Character, HexCell>();
        private static readonly List<Character> SetAside = new List<Character>();
        private static float _overSince = -1f;
        private static int _reservedSpot = -1;
        private static readonly Dictionary<Character, HexCell> HeroSpots = new Dictionary<Character, HexCell>();
        private static readonly HashSet<HexCell> SpotsTaken = new HashSet<HexCell>();

        // Why a map battle can't start now, or null when it can.
        public static string CannotStart()
        {
            var manager = NetworkingManager.Instance;
            if (GameLogic.instance == null || manager?.NetworkManager?.Root == null) return "Load a game first.";
            if (PortalManager.Instance?.CurrentIsland == null || PortalManager.Instance.OpeningIsland)
                return "Go on an adventure first: maps are fought next to a quest island.";
            if (Active || GUIManager.instance.CurrentGuiState == GUIState.Battle) return "A battle is already on.";
            if (GUIManager.instance.CurrentGuiState != GUIState.Island) return "Only while exploring an island.";
            if (!manager.IsServer) return "Only the host can start a map battle.";
            if (MapRoom.Placed) return $"{MapRoom.Busy}.";
            return MapNet.CannotShare();
        }

        // A map fight on the current island, over the stock battle. `map` is the
        // name of a saved map to build first, or null when one is already built.
        public static IEnumerator Fight(string map = null, bool skipPlacement = false, bool hard = false)
        {
            var why = CannotStart();
            if (why != null) throw new InvalidOperationException(why);

            IEnumerator share;
            if (map != null)
            {
                Status = $"Building '{map}'...";
                share = MapNet.BuildEverywhere(MapFile.Load(MapBuilder.PathOf(map)));
                while (share.MoveNext()) yield return share.Current;
            }
            if (!MapBuilder.Ready) throw new InvalidOperationException("no map built");
            var file = MapBuilder.Current;
            if (file.enemies.Length == 0) throw new InvalidOperationException($"map '{file.name}' has no enemy spots");

            var logic = GameLogic.instance;
            var root = NetworkingManager.Instance.NetworkManager.Root;

            // The fight the game would draw on the party's current island, for this
            // map's enemy spots; see RollEnemies.
            var battle = GlobalSettingsManager.instance.globalSettings.testBattle
                ?? throw new InvalidOperationException("GlobalSettings.testBattle is null");
            battle.enemies = RollEnemies(file, hard);
            // No guaranteed enemies and no filled-out battle points: only the rolled enemies
            // fight.
            battle.guaranteedEnemies = new List<Burst2Flame.CharacterInfo>();
            battle.dontFillOutBattlePoints = true;
            battle.enemyMods = new Dictionary<int, List<EnemyMod>>();

            logic.CurrentBattle = battle;
            logic.CurrentBattleObjectEnemyIndex = -1;

            // Everyone's way back to where they stood off the map.
            ReturnTo.Clear();
            // Only characters standing off the map get a way back. Anyone already on it keeps no
            // return cell and is not warped at Finish.
            foreach (var character in NetworkingManager.Instance.PartyCharacters)
                if (character != null && character.Cell != null && MapBuilder.Where(character) == null)
                    ReturnTo[character] = character.Cell;

            // Kept so the battle ends when the party moves on to another island.
            _island = PortalManager.Instance.CurrentIsland;

            // The battle opens around the event hex: the map's party centre for now.
            var portals = PortalManager.Instance;
            var previousEvent = portals.currentEventHex;
            portals.currentEventHex = PartyCentre(file)
                ?? MapBuilder.Cell(0, 0)
                ?? MapBuilder.Cells.First(c => c.IsWalkable);

            // The battle's own object is kept aside and given back at Finish.
            _battleObject = root.BattleObjectCharacter;
            // Cleared so the stock battle opens without its own object. Finish puts it back.
            root.BattleObjectCharacter = null;
            SetAside.Clear();
            SetAsideStrays(root);
            Armed = true;
            Active = true;
            _seenInBattle = false;
            _overSince = -1;
            Status = $"Fighting on '{file.name}'.";

            try
            {
                root.SendOpenBattle();
                share = Follow(file, skipPlacement);
                while (share.MoveNext()) yield return share.Current;
            }
            finally
            {
                Armed = false;
                // Runs even when the coroutine is stopped early, so the event hex never stays on
                // the map.
                portals.currentEventHex = previousEvent;
            }
        }

        // Waits for the placement phase, puts the map's fighters on their spots,
        // and once the battle is on places whoever came late.
        private static IEnumerator Follow(MapFile file, bool skipPlacement)
        {
            var logic = GameLogic.instance;
            var root = NetworkingManager.Instance.NetworkManager.Root;

            var until = Time.realtimeSinceStartup + 60f;
            // Waits up to 60 s of real time, so the limit still runs while the game is paused or
            // slowed. The loop yields once per frame until the placement phase or the battle
            // itself has begun.
            while (Armed || (!logic.CurrentlyPlacingCharacters && !logic.GameStarted))
            {
                if (!Active) yield break;
                if (Time.realtimeSinceStartup > until)
                {
                    // Outside an adventure the caller gets the timeout as an exception. In an
                    // adventure the fight is wound up and everyone is warped back instead, since
                    // no caller is left to handle it.
                    if (!Adventure) throw new TimeoutException("the placement phase didn't begin");
                    Plugin.ModLog.LogWarning($"MapMaker: the battle on '{file.name}' didn't begin in 60 s; back to the island.");
                    Finish(true);
                    yield break;
                }
                yield return null;
            }
            SetAsideStrays(root);
            var late = PlaceSpawns(root, file, true);

            Plugin.ModLog.LogInfo($"MapMaker: battle on '{file.name}': {string.Join("; ", Who())}");
            if (late.Count > 0) Plugin.ModLog.LogWarning(
                $"MapMaker: moved after they appeared: {string.Join("; ", late)}");
            if (skipPlacement)
            {
                // No placement phase: the player's own characters end their turn at once.
                foreach (var mine in NetworkingManager.Instance.MyPartyCharacters.ToList())
                    if (mine?.PlayerMovement != null && !mine.EndedTurn) mine.PlayerMovement.EndTurn();
            }

            // ...and a second time once the fight is on.
            until = Time.realtimeSinceStartup + 900f;
            while (GUIManager.instance.CurrentGuiState != GUIState.Battle || !logic.GameStarted)
            {
                if (!Active) yield break;
                if (Time.realtimeSinceStartup > until)
                {
                    if (!Adventure) throw new TimeoutException("the battle didn't start");
                    yield break;
                }
                yield return null;
            }
            var placedMore = PlaceSpawns(root, file, false);
            if (placedMore.Count > 0) Plugin.ModLog.LogInfo(
                $"MapMaker: placed late: {string.Join("; ", placedMore)}");
        }

        // An adventure battle on the built map: remembers everyone's way back, puts
        // the battle's own enemy on an enemy spot (or points the event hex at the
        // party's centre when there is none), and follows the battle.
        internal static void BeginAdventure(MapFile file)
        {
            if (!MapBuilder.Ready || MapBuilder.Current != file) throw new InvalidOperationException("the map isn't built");
            if (file.party.Length == 0 || file.enemies.Length == 0) throw new InvalidOperationException("the map needs party and enemy spots");

            var manager = NetworkingManager.Instance;
            var root = manager.NetworkManager.Root;
            var logic = GameLogic.instance;
            var portals = PortalManager.Instance;

            HeroSpots.Clear();
            SpotsTaken.Clear();
            ReturnTo.Clear();

            // While the edit room holds the map, no return cells are recorded, so Finish warps
            // nobody.
            if (!MapRoom.Placed)
                foreach (var character in manager.PartyCharacters)
                    if (character != null && character.Cell != null && MapBuilder.Where(character) == null)
                        ReturnTo[character] = character.Cell;
            _island = portals.CurrentIsland;
            _reservedSpot = -1;
            _movedEncounter = null;

            // The battle's own enemy: if it already stands on an enemy spot of the
            // map it keeps it; otherwise it is moved onto one, and put back by Abandon.
            var source = root.BattleObjectCharacter;
            // got is the index of the enemy spot whose (q, r) matches the cell the battle's own
            // enemy stands on. It is -1 when there is no such enemy, when it is off the map, or
            // when its cell is no enemy spot.
            int got = source == null ? -1 : MapBuilder.QR(source) is var qr && qr.HasValue
                ? Array.FindIndex(file.enemies, e => e.q == qr.Value.Item1 && e.r == qr.Value.Item2) : -1;
            if (source != null && !source.IsDead && got >= 0)
            {
                SpotsTaken.Add(source.Cell);
                _reservedSpot = got;
            }
            else if (source != null && !source.IsDead)
            {
                // CurrentBattleObjectEnemyIndex may be -1 or larger than the spot count. With 3
                // enemy spots, -1 becomes spot 0 and 7 becomes spot 2.
                int chosen = Mathf.Clamp(logic.CurrentBattleObjectEnemyIndex, 0, file.enemies.Length - 1);
                // Claim falls back to the nearest free cell when the chosen spot is held. It
                // returns null only when no valid, walkable, untaken cell is left.
                var spot = Claim(file.enemies[chosen].q, file.enemies[chosen].r, source) ?? throw new InvalidOperationException("no free enemy spot");
                _movedEncounter = source;
                _movedFrom = source.Cell;
                source.WarpToDestination(spot.transform.position, false, false, false);
                // The warp is checked afterwards because the rest of the fight assumes this enemy
                // is on the map.
                if (MapBuilder.Where(source) == null) throw new InvalidOperationException("the encounter's enemy didn't reach the map");
                _reservedSpot = chosen;
            }
            else
            {
                // No battle's own enemy: the event hex is swapped to the map's party
                // centre for the fight and put back by AfterBattleNode.
                _previousEvent = portals.currentEventHex;
                portals.currentEventHex = PartyCentre(file)
                    ?? MapBuilder.Cells.First(c => c != null && c.IsValid && c.IsWalkable);
                _eventSwapped = true;
            }

            SetAside.Clear();
            SetAsideStrays(root);
            Adventure = true;
            Armed = true;
            Active = true;
            _seenInBattle = false;
            _overSince = -1;
            Status = $"Fighting on '{file.name}'.";
            Plugin.ModLog.LogInfo($"MapMaker: adventure battle on '{file.name}' ({file.terrain}; " +
                (source == null ? "no enemy stood on the island" : got >= 0 ? $"{source.CharacterName} waits on enemy spot {got}" : $"{source.CharacterName} moved to enemy spot {_reservedSpot}") + ").");
            Plugin.Run(Follow(file, false), "adventure battle", true);
        }

        // An adventure battle that won't run: the moved enemy goes back, the event
        // hex is restored, set-aside fighters are put back, and the map is removed
        // unless the edit room holds it.
        internal static void Abandon()
        {
            if (_movedEncounter != null && _movedFrom != null && MapBuilder.Where(_movedEncounter) != null)
                _movedEncounter.WarpToDestination(_movedFrom.transform.position, false, false, false);
            _movedEncounter = null;
            _movedFrom = null;
            AfterBattleNode();
            // Set-aside enemies that are still alive are put back into the battle.
            foreach (var strayed in SetAside) if (strayed != null && !strayed.IsDead) strayed.SelectedForBattle = true;
            SetAside.Clear();
            ReturnTo.Clear();
            Adventure = Armed = Active = false;
            _reservedSpot = -1;
            if (!MapRoom.Placed) MapNet.RemoveEverywhere(false);
        }

        // Puts the event hex back where it was, if an adventure battle swapped it.
        internal static void AfterBattleNode()
        {
            if (!_eventSwapped) return;
            _eventSwapped = false;
            if (PortalManager.Instance != null) PortalManager.Instance.currentEventHex = _previousEvent;
            _previousEvent = null;
        }

        // The map's walkable, empty cells that are nobody's spot.
        internal static List<HexCell> ObjectCells()
        {
            var file = MapBuilder.Current;
            var spots = new HashSet<HexCell>(file.party.Select(s => MapBuilder.Cell(s.q, s.r))
                .Concat(file.enemies.Select(s => MapBuilder.Cell(s.q, s.r)))
                .Concat((file.lesserEvents ?? new Spot[0]).Select(s => MapBuilder.Cell(s.q, s.r)))
                .Where(c => c != null));
            return MapBuilder.Cells.Where(c => c != null && c.IsValid && c.IsWalkable && c.IsEmpty && !spots.Contains(c)).ToList();
        }
        internal static HexCell PartyCentre(MapFile file)
        {
            if (file.party.Length == 0) return null;
            float q = (float)file.party.Average(s => s.q);
            float r = (float)file.party.Average(s => s.r);
            // This sum is twice the hex distance in axial coordinates. For a centre at (1, 0.5),
            // the cell (1, 1) scores 0 + 0.5 + 0.5 = 1.
            return MapBuilder.Cells.Where(c => c != null && c.IsValid && c.IsWalkable)
                .OrderBy(c => { var (cq, cr) = MapBuilder.QR(c).Value; return Mathf.Abs(cq - q) + Mathf.Abs(cr - r) + Mathf.Abs(cq + cr - q - r); })
                .FirstOrDefault();
        }

        // The next enemy spot, by the count of enemies placed so far, skipping the
        // spot reserved for the battle's own enemy.
        internal static HexCell NextEnemyHex()
        {
            var file = MapBuilder.Current;
            if (file == null) return null;
            int index = _enemiesSpawned++;
            // The reserved spot is skipped once, so the battle's own enemy keeps it. With spot 1
            // reserved, successive calls use spots 0, 2, 3 and so on.
            if (index == _reservedSpot) index = _enemiesSpawned++;
            if (file.enemies.Length == 0) return null;
            // More enemies than spots wrap round. With 3 spots the fourth enemy (index 3) aims at
            // spot 0, and Claim then moves it to the nearest free cell.
            var spot = file.enemies[index % file.enemies.Length];
            return Claim(spot.q, spot.r, null);
        }
        // The party spot for a hero about to be placed on one of the map's cells,
        // before the placement phase begins; null when the map has nothing to say.
        internal static HexCell HeroHex(Character hero, Vector3 pos)
        {
            var file = MapBuilder.Current;
            var logic = GameLogic.instance;
            // A hero who already has a spot gets null, so each hero is assigned only once per
            // setup.
            if (file == null || file.party.Length == 0 || hero == null || hero.TeamIndex != 0 || HeroSpots.ContainsKey(hero)) return null;
            if (logic == null || logic.CurrentlyPlacingCharacters || logic.GameStarted) return null;
            // Only heroes being put down within 0.1 units of a map cell are given a spot.
            // Positions off the map are left to the game.
            if (!MapBuilder.Cells.Any(c => c != null && (c.transform.position - pos).sqrMagnitude < 0.01f)) return null;
            // The first heroes take the party spots in order. Every hero past the last spot aims
            // at that last spot, and Claim spreads them to the nearest free cells.
            var spot = file.party[Mathf.Min(HeroSpots.Count, file.party.Length - 1)];
            return HeroSpots[hero] = Claim(spot.q, spot.r, hero);
        }
        // The cell nearest (q, r) that nothing is reserved on yet and `who` may
        // stand on: valid, walkable, not taken, and empty or already theirs.
        private static HexCell Claim(int q, int r, Character who)
        {
            var first = MapBuilder.Cell(q, r);
            if (!Free(first)) first = MapBuilder.Cells
                .Where(Free)
                .OrderBy(c => { var (cq, cr) = MapBuilder.QR(c).Value; return MapBuilder.Distance(cq, cr, q, r); })
                .FirstOrDefault();
            if (first != null) SpotsTaken.Add(first);
            return first;

            // A cell someone already stands on counts as free only for that same character.
            bool Free(HexCell c) => c != null && c.IsValid && c.IsWalkable && !SpotsTaken.Contains(c)
                && (c.Player == null || c.Player == who);
        }
        private static void SetAsideStrays(Root root)
        {
            foreach (var stray in root.CharactersInBattle.ToList())
            {
                if (stray != null && stray.TeamIndex != 0 && !stray.IsDead && IsFighter(stray) && MapBuilder.Where(stray) == null)
                {
                    // Enemies in the battle but off the map are left out of the fight and
                    // re-selected at Finish or Abandon.
                    stray.SelectedForBattle = false;
                    if (!SetAside.Contains(stray)) SetAside.Add(stray);
                }
            }
        }
        private static bool IsFighter(Character c) => c.CharacterType == CharacterType.Enemy;

        // Moves the fighters on the map onto its spots and returns what was moved.
        // With `party` false only the enemies are assigned new spots.
        private static List<string> PlaceSpawns(Root root, MapFile map, bool party)
        {
            var fighters = root.CharactersInBattle
                .Where(c => c != null && !c.IsDead && IsFighter(c) && MapBuilder.Where(c) != null).ToList();
            var heroes = fighters.Where(c => c.TeamIndex == 0).ToList();
            var foes = fighters.Where(c => c.TeamIndex != 0).ToList();

            // Anyone who already stands on a spot of their side stays there.
            var moves = new List<(Character who, HexCell to)>();
            var taken = new HashSet<HexCell>();
            // These are copies, because KeepOnSpots removes the spots it keeps.
            var heroSpots = map.party.Select(s => (s.q, s.r)).ToList();
            var foeSpots = map.enemies.Select(s => (s.q, s.r)).ToList();
            // Those already on their side's spots are kept first, so Assign neither moves them nor
            // hands their spots to others.
            KeepOnSpots(heroes, heroSpots, taken);
            KeepOnSpots(foes, foeSpots, taken);
            // With party false, heroes keep where they stand and only enemies get spots.
            if (party) Assign(heroes, heroSpots, moves, taken);
            Assign(foes, foeSpots, moves, taken);

            var log = new List<string>();
            foreach (var (who, to) in moves)
            {
                // Someone not being moved stands on the spot: move them off it first.
                if (to.Player != null && to.Player != who && !moves.Any(m => m.who == to.Player))
                {
                    var free = MapBuilder.Cells.FirstOrDefault(c => c != null && c.IsValid && c.IsWalkable && c.IsEmpty && !taken.Contains(c));
                    if (free != null) { taken.Add(free); to.Player.WarpToDestination(free.transform.position, false, false, false); }
                }
                who.WarpToDestination(to.transform.position, false, false, false);
                log.Add($"{who.CharacterName} (team {who.TeamIndex}) at {MapBuilder.Where(to)}");
            }
            return log;
        }

        // Keeps whoever already stands on one of the spots there, and takes that
        // spot and character out of what is still to be assigned.
        private static void KeepOnSpots(List<Character> who, List<(int q, int r)> spots, HashSet<HexCell> taken)
        {
            // Iterates over a copy because matching characters are removed from `who`.
            foreach (var c in who.ToList())
            {
                var qr = MapBuilder.QR(c);
                if (qr == null) continue;

                int q = qr.Value.Item1, r = qr.Value.Item2;
                if (spots.Any(s => s.q == q && s.r == r))
                {
                    who.Remove(c);
                    // Every spot entry with these coordinates is removed, so duplicate spots are
                    // used once.
                    spots.RemoveAll(s => s.q == q && s.r == r);
                    taken.Add(c.Cell);
                }
            }
        }

        // One side's characters onto its spots in order; anyone left over goes to
        // the free cell nearest any of the spots.
        private static void Assign(List<Character> who, List<(int q, int r)> spots, List<(Character, HexCell)> moves, HashSet<HexCell> taken)
        {
            var left = who.ToList();
            foreach (var (q, r) in spots)
            {
                var cell = MapBuilder.Cell(q, r);
                if (cell == null || !cell.IsValid || !cell.IsWalkable || taken.Contains(cell) || left.Count == 0) continue;
                var first = left[0];
                left.Remove(first);
                taken.Add(cell);
                moves.Add((first, cell));
            }
            // With no spots left for this side, the leftover characters stay where they are.
            if (left.Count == 0 || spots.Count == 0) return;
            foreach (var c in left)
            {
                // The cell the character itself holds counts as free for it.
                var cell = MapBuilder.Cells
                    .Where(x => x != null && x.IsValid && x.IsWalkable && !taken.Contains(x) && (x.IsEmpty || x.Player == c))
                    .OrderBy(x => spots.Min(s => { var (cq, cr) = MapBuilder.QR(x).Value; return MapBuilder.Distance(cq, cr, s.q, s.r); }))
                    .FirstOrDefault();
                // Once no free cell is left, the remaining characters are not moved.
                if (cell == null) break;
                taken.Add(cell);
                moves.Add((c, cell));
            }
        }

        // Watches a running map battle: it ends when the island changes, or once the
        // game has been back on the island for a second after the battle was seen.
        internal static void Tick()
        {
            if (!Active) return;
            var island = PortalManager.Instance?.CurrentIsland;
            // The island is compared by reference, as kept at the start. Any other island, or
            // none, ends the fight without warping, because the map goes with the island.
            if (island == null || (object)island != _island)
            {
                Plugin.ModLog.LogInfo("MapMaker: the island changed during a map battle; the map is gone with it.");
                Finish(false);
                return;
            }
            var state = GUIManager.instance.CurrentGuiState;
            if (state == GUIState.Battle)
            {
                _seenInBattle = true;
                _overSince = -1f;
                return;
            }
            // The end is looked for only after the battle screen has been seen and setup is over,
            // so the island state shown before the battle opens does not end it.
            if (!_seenInBattle || Armed) return;
            bool resultShown = PostBattleManager.IsNotNullAndIsActive
                || (BattleFailureWindow.instance != null && BattleFailureWindow.instance.Content != null && BattleFailureWindow.instance.Content.activeInHierarchy);
            if (state != GUIState.Island || resultShown)
            {
                _overSince = -1f;
                return;
            }
            // The first island frame after the battle only starts the clock. Finish runs once a
            // full second of island state has passed with no result window showing, and any other
            // state restarts that wait.
            if (_overSince < 0f)
            {
                _overSince = Time.realtimeSinceStartup;
                return;
            }
            if (Time.realtimeSinceStartup - _overSince < 1f) return;
            Finish(true);
        }

        // Ends the fight and, unless told not to, puts the party back where it
        // stood before the battle.
        public static string Finish(bool warp = true)
        {
            var back = new List<string>();
            if (warp)
            {
                // Never two of the party on one hex.
                var taken = new HashSet<HexCell>();
                foreach (var (character, was) in ReturnTo)
                {
                    if (character == null || MapBuilder.Where(character) == null) continue;
                    var cell = was;
                    if (cell == null) continue;
                    // When the old cell is held by someone else or by a party member already
                    // warped back, the character goes to an empty neighbour. It stays on the old
                    // cell if there is none.
                    if ((cell.Player != null && cell.Player != character) || taken.Contains(cell)) cell = cell.ValidEmptyNeighbor ?? cell;
                    taken.Add(cell);
                    character.WarpToDestination(cell.transform.position, false, false, false);
                    back.Add(character.CharacterName);
                }
            }
            foreach (var strayed in SetAside) if (strayed != null && !strayed.IsDead) strayed.SelectedForBattle = true;
            var root = NetworkingManager.Instance?.NetworkManager?.Root;
            // The kept battle object is given back only when nothing else has been set there
            // since.
            if (root != null && _battleObject != null && root.BattleObjectCharacter == null) root.BattleObjectCharacter = _battleObject;
            SetAside.Clear();
            ReturnTo.Clear();
            _battleObject = null;
            _movedEncounter = null;
            _movedFrom = null;
            _reservedSpot = -1;
            AfterBattleNode();
            Adventure = Active = Armed = false;
            if (!MapRoom.Placed)
            {
                // Outside the edit room the built map is removed on every peer.
                MapNet.RemoveEverywhere(warp);   // the edit room's map is its own: it stays
                if (warp) CameraController.instance?.SnapToCurrentlySelectedCharacter();
            }
            Status = back.Count > 0
                ? $"Back on the island: {string.Join(", ", back)}."
                : "Map battle over.";
            Plugin.ModLog.LogInfo($"MapMaker: {Status}");
            return Status;
        }

        // One island battle's roll for this map on the party's current island: the
        // map's terrain (or the room's), the game level and time of day, and the
        // settings' point total with the hard adder, difficulty, variance and player count.
        public static List<Burst2Flame.CharacterInfo> RollEnemies(MapFile file, bool hard = false)
        {
            var settings = GlobalSettingsManager.instance.globalSettings;
            var game = Burst2Flame.Game.Instance;
            // An unknown or empty terrain name falls back to the room's current terrain.
            var terrain = Enum.TryParse<TerrainType>(file.terrain, out var parsed) ? parsed : game.CurrentRoomTerrainType;
            int level = game.CurrentActiveGameLevel;
            var groups = settings.GetPossibleEnemyGroups(terrain, game.CurrentRoomTimeOfDay, level);
            if (groups == null || groups.Count == 0) throw new InvalidOperationException($"no enemy factions for {terrain}");

            int total = settings.GeneratedBattlePointTotal;
            // Worked example: a total of 100, a hard adder of 20 and a difficulty of 10% give 130.
            // A variance of 5 then adds between -5 and +5 inclusive, and a party of 3 adds 2 × the
            // per-player points.
            int points = (int)(total + (hard ? settings.HardBattlePointAdder : 0)
                + total * GameLogic.instance.CurrentDifficulty.AdditionalBattlePointsPerc / 100f)
                + UnityEngine.Random.Range(-settings.GeneratedBattlePointVariance, settings.GeneratedBattlePointVariance + 1)
                + Math.Max(0, NetworkingManager.Instance.PartyCharacters.Count - 1) * settings.AdditionalBattlePointsPerPlayer;

            // Shuffles the possible groups, so the first one or two are a random pick.
            var chosen = groups.OrderBy(_ => UnityEngine.Random.value).ToList();
            // MixedEnemyGroupBattleChance is a percentage. A mix needs at least two groups.
            bool two = chosen.Count > 1 && UnityEngine.Random.value < settings.MixedEnemyGroupBattleChance / 100f;
            var enemies = new List<Burst2Flame.CharacterInfo>();
            foreach (var group in chosen.Take(two ? 2 : 1))
                enemies.AddRange(GameLogic.GetEnemiesByGroupAndPoints(new List<EnemyGroup> { group }, two ? points / 2 : points, level));
            if (enemies.Count == 0) throw new InvalidOperationException($"no enemies drawn for {terrain} at level {level}");
            Plugin.ModLog.LogInfo($"MapMaker: test fight: {(hard ? "a hard" : "an")} island fight of {terrain}, {string.Join(" + ", chosen.Take(two ? 2 : 1))}, " +
                $"{points} points: {enemies.Count} enemies on {file.enemies.Length} spots ({string.Join(", ", enemies.Select(e => e.name))})");
            return enemies;
        }

        // The characters on the map and the tile each one is standing on.
        public static List<string> Who()
        {
            var root = NetworkingManager.Instance?.NetworkManager?.Root;
            if (root == null) return new List<string>();
            return root.AllCharacters.Where(c => c != null && MapBuilder.Where(c) != null)
                .Select(c => $"{c.CharacterName} team {c.TeamIndex} at {MapBuilder.Where(c)}{(c.IsDead ? " (dead)" : "")}").ToList();
        }

        // Runs a map's setup with QuietSetup on, starting with no spots handed out.
        internal static IEnumerator Quietly(IEnumerator setup)
        {
            // Each setup starts with no spots held and the enemy count at 0, so NextEnemyHex
            // begins at spot 0.
            HeroSpots.Clear();
            SpotsTaken.Clear();
            _enemiesSpawned = 0;
            QuietSetup = true;
            try { while (setup.MoveNext()) yield return setup.Current; }
            finally { QuietSetup = false; }
        }
    }
}
