using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StolenRealmModAPI;
using UnityEngine;

namespace MapMaker;

/// <summary>
/// Edits a custom hex map with the mouse while the game is on screen: a window with
/// tools for tiles, heights, walls, objects, hero and enemy spots and events, with
/// undo/redo (Ctrl+Z / Ctrl+Y) and saving (Ctrl+S) to the map's file in the maps folder.
/// </summary>
public static class MapEditor
{
	/// <summary>The editing tools.</summary>
	public enum Tool
	{
		Tiles,
		Height,
		Wall,
		Prop,
		Party,
		Enemy,
		Event
	}

	public enum HeightMode
	{
		Raise,
		Lower,
		Flatten
	}

	private static readonly string[] ToolNames = ["Tiles", "Height", "Wall", "Objects", "Heroes", "Enemies", "Events"];
	private static readonly string[] HeightModeNames = ["Raise", "Lower", "Flatten"];

	/// <summary>Whether the Events tool places the main event (else side events).</summary>
	public static bool PlaceMainEvent;
	/// <summary>Brush size: 0 is one hex, 1 seven, 2 nineteen.</summary>
	public static int Brush;
	/// <summary>The height Flatten sets and new hexes take when not matching.</summary>
	public static float LevelHeight;
	/// <summary>The tile the Tiles tool paints (null: the map's default).</summary>
	public static string Tile;
	/// <summary>The object the Objects tool places.</summary>
	public static string PropName;
	/// <summary>The rotation new objects get.</summary>
	public static float PropRot;
	public const string DefaultTerrain = "FreewindForest";
	private const string DefaultTileItem = "(the map's default tile)";
	private const float ClickSlop = 8f;
	private const int MaxHexes = 1200;
	private const int MaxLesserEvents = 4;
	private const int EnemySpots = 8;
	private static string _search = "";

	/// <summary>
	/// What the height tool does: raise, lower, or flatten to a chosen height.
	/// </summary>
	public static HeightMode HeightTool = HeightMode.Raise;
	/// <summary>
	/// The tool in use.
	/// </summary>
	public static Tool Current = Tool.Tiles;
	/// <summary>
	/// How much the Height tool moves a hex per click. Set from the panel.
	/// </summary>
	public static float Step = 0.25f;

	/// <summary>
	/// What the last action reported (the map window shows it).
	/// </summary>
	public static string Message = "";
	/// <summary>
	/// Earlier and later map states (as JSON) for undo and redo.
	/// </summary>
	private static readonly List<string> Undo = [], Redo = [];
	/// <summary>
	/// Newly added hexes take the height of a hex next to them.
	/// </summary>
	public static bool MatchHeight = true;
	private static readonly HashSet<(int, int)> _strokeDone = [];
	private static (int q, int r, bool found)? _hover;
	private static readonly List<LineRenderer> HoverMarkers = [], SpotMarkers = [];
	private static readonly Color MainEventColor = new(1, .8f, .1f), SideEventColor = new(.35f, 1, .45f);
	private static readonly (int, int)[] Around = [(1, 0), (1, -1), (0, -1), (-1, 0), (-1, 1), (0, 1)];
	private static Material _markerMaterial;
	/// <summary>
	/// For new objects: whether their hex becomes impassable (so they block sight).
	/// </summary>
	public static bool PropBlocksHex = true;
	/// <summary>
	/// What is on the cursor on the map: it follows the cursor until it is settled.
	/// </summary>
	private static PropEntry _carry;
	/// <summary>
	/// Where the grabbed object came from (it keeps its place in the list if it lands
	/// there again); null for a new one.
	/// </summary>
	private static (int q, int r)? _carryFrom;
	/// <summary>
	/// The last hex the cursor was over while holding.
	/// </summary>
	private static (int q, int r)? _carryAt;
	private static int _carryIndex;
	/// <summary>
	/// A list row pressed (an object can be dragged from the list onto the map),
	/// taken up in Update.
	/// </summary>
	private static string _listPress;
	private static string _pressed;
	private static bool _savedInPool;
	/// <summary>
	/// Where the right button went down (for telling apart a click from a drag of the
	/// camera).
	/// </summary>
	private static Vector3? _rightPress;
	private static Vector2 _listScroll = Vector2.zero;
	internal static Rect PanelRect = new(16, 90, 330, 700);

	/// <summary>
	/// The panel's height when first drawn (fitted to the screen); the lists grow with
	/// whatever the window is resized to beyond it.
	/// </summary>
	private const float DefaultPanelHeight = 760f;
	private static float _startHeight;
	private static string[] _terrains;
	/// <summary>
	/// What is being edited right now, and the file its changes are written to.
	/// </summary>
	public static bool Open { get; private set; }
	public static MapFile File { get; private set; }
	/// <summary>
	/// The file's name on disk.
	/// </summary>
	public static string Key { get; private set; }
	public static bool Dirty { get; private set; }

	/// <summary>
	/// Opens the editor on the saved map of that name, or an empty new map (saved under
	/// the name given, with the terrain of the island you're standing on).
	/// </summary>
	public static string Begin(string name, int radius = 5)
	{
		var why = CannotEdit();
		if (why != null) throw new InvalidOperationException(why);
		var path = MapBuilder.PathOf(name);
		// A new map is stored under its cleaned name, so it is looked up under that name too.
		if (!System.IO.File.Exists(path)) path = MapBuilder.PathOf(SafeName(name));
		MapFile file;
		if (System.IO.File.Exists(path))
			file = MapFile.Load(path);
		else
		{
			// A new map takes the terrain of the island under your feet.
			var island = PortalManager.Instance ? PortalManager.Instance.CurrentIsland : null;
			radius = Mathf.Clamp(radius, 1, MapFile.MaxRadius);
			file = new MapFile
			{
				name = SafeName(name),
				radius = radius,
				terrain = island ? island.TerrainType.ToString() : DefaultTerrain,
				party = [new Spot { q = -radius + 1, r = 0 }, new Spot { q = -radius + 1, r = 1 },
				         new Spot { q = -radius + 2, r = -1 }, new Spot { q = -radius + 1, r = -1 }],
				enemies = [new Spot { q = radius - 1, r = 0 }],
			};
			file.EnsureEvents();
			Dirty = true;
		}
		file.Normalize();

		// A new build passes null anchors. Later rebuilds reuse MapBuilder.Anchor and Origin.
		MapBuilder.Build(file, null, null, 0);
		File = file;
		// An existing file keeps its name on disk. A new map is stored under its cleaned name, so
		// renaming later never moves the file.
		Key = System.IO.File.Exists(path) ? Path.GetFileNameWithoutExtension(path) : file.name;
		// The map counts as in the pool only once it has been saved with adventure set. PoolNote
		// reads this.
		_savedInPool = System.IO.File.Exists(path) && file.adventure;
		Open = true;
		Undo.Clear();
		Redo.Clear();
		_carry = null;
		PendingMixOff = null;
		PendingLoss = null;
		PendingTerrain = null;
		FitPicks();
		MapBuilder.Look(0, 0);
		RefreshMarkers();
		Message = $"Editing '{file.name}' ({file.terrain}{(file.anyTerrain ? ", objects and tiles from any terrain" : "")}).";
		return Message;
	}

	public static string CannotEdit()
	{
		var state = GUIManager.instance ? GUIManager.instance.CurrentGuiState : GUIState.Nothing;
		if (MapBattle.Active || state == GUIState.Battle)
			return "Not during a battle.";
		if (MapRoom.Placed) return MapRoom.Busy + ".";

		var onTown = PortalManager.Instance?.CurrentIsland != null && state == GUIState.Locations;
		var onCell = state == GUIState.Island && HexCellManager.instance;
		if (!onTown && !onCell)
			return "Go to town or on an adventure first: maps are built next to its hexes.";
		return null;
	}

	/// <summary>
	/// Closes the editor and takes the map down (look: give the camera back too).
	/// </summary>
	public static void Close(bool look = true)
	{
		if (!Open) return;
		Open = false;
		File = null;
		Key = null;
		PendingMixOff = PendingLoss = PendingTerrain = null;
		_stroking = false;
		_carry = null;
		_listPress = _pressed = null;
		foreach (var lr in SpotMarkers)
			if (lr) UnityEngine.Object.Destroy(lr.gameObject);
		SpotMarkers.Clear();
		foreach (var lr in HoverMarkers)
			if (lr) UnityEngine.Object.Destroy(lr.gameObject);
		HoverMarkers.Clear();
		MapBuilder.Remove();
		if (look) MapBuilder.Unlook();
		Dirty = false;
	}

	/// <summary>
	/// Writes the map to its file in the maps folder.
	/// </summary>
	public static string Save()
	{
		if (!Open) throw new InvalidOperationException("the editor isn't open");
		// A blank name falls back to the file's key, and any other name is trimmed.
		File.name = string.IsNullOrWhiteSpace(File.name) ? Key : File.name.Trim();
		File.EnsureEvents();
		RefreshMarkers();
		var path = Path.Combine(MapBuilder.MapsFolder, Key + ".json");
		File.Save(path);
		Dirty = false;
		_savedInPool = File.adventure;
		var cut = File.CutOffNote();
		var events = File.EventNote();
		return Message = $"Saved {path}"
			+ (cut != "" ? $"\nBut {cut}" : "")
			+ (events != "" ? $"\nEvents: {events}" : "");
	}

	/// <summary>
	/// A note on how many walkable neighbours the hex forms a cliff with, or "".
	/// </summary>
	private static string Cliffs(HexEntry hex)
	{
		if (hex.Impassable) return "";
		var over = MapFile.Around.Select(d => MapBuilder.HexAt(hex.q + d.Item1, hex.r + d.Item2))
		                  .Count(o => o != null && !o.Impassable && MapFile.Cliff(hex.height, o.height));
		if (over <= 0) return "";
		return $": a cliff to {over} of the hexes around it (nobody can walk a step over 0.25)";
	}

	/// <summary>
	/// Saves the map, closes the editor and starts a test fight on it.
	/// </summary>
	public static void TestFight(bool hard = false)
	{
		var why = MapBattle.CannotStart();
		if (why != null)
		{
			Message = why;
			return;
		}
		if (File.enemies.Length == 0)
		{
			Message = "Place at least one enemy spot first.";
			return;
		}
		// The fight loads the map from its file, so it has to be saved first. Close(false) leaves
		// the camera to the battle.
		Save();
		// Close clears Key, so it is copied beforehand.
		var key = Key;
		Close(false);
		Plugin.Run(MapBattle.Fight(key, false, hard), "test fight", false);
	}

	public static void Rename(string name)
	{
		if (Open && name != File.name)
		{
			File.name = name;
			Dirty = true;
		}
	}

	/// <summary>
	/// Whether this map is in the adventure pool.
	/// </summary>
	public static bool InPool => Open && File.adventure && MapPool.IsOn(Key);

	/// <summary>
	/// Puts the map in the adventure pool or takes it out.
	/// </summary>
	public static string SetPool(bool on)
	{
		if (!Open) throw new InvalidOperationException("the editor isn't open");
		// Switching adventure on is an undoable change. Switching it off only clears the pool
		// switch and leaves the file's flag alone.
		if (on && !File.adventure)
		{
			Undo.Add(File.ToJson());
			Redo.Clear();
			File.adventure = true;
			Dirty = true;
		}
		if (File.adventure) MapPool.Set(Key, on);
		Plugin.ModLog.LogInfo(
			$"MapMaker: editor: '{Key}' {(on ? "used" : "not used")} in adventures");
		return Message = on ? $"Used in adventures{(_savedInPool ? "." : " once saved.")}" : "Not used in adventures.";
	}

	private static string PoolNote()
	{
		if (!InPool) return "Off: adventures never pick it. Options > Mods has the same switch.";
		if (!MapAdventure.InPool(File)) return "Adventures skip it until it has hero and enemy spots.";
		if (!_savedInPool) return "Save the map to put it in the pool.";
		if (!MapAdventure.Enabled.Value) return "Adventure maps is off in Options > Mods: no custom map is picked.";
		var field = File.enemies.Length < EnemySpots
			? $" Only {File.enemies.Length} enemy spots: give it {EnemySpots} or more, the island's extra enemies stand around them." : "";
		return $"On: {File.terrain} islands may make it a fight, event or shop room. Options > Mods has the same switch.{field}";
	}

	/// <summary>
	/// The last hex the stroke touched, whether a stroke is going on, and whether it is
	/// a secondary one.
	/// </summary>
	private static (int q, int r)? _lastHex;
	private static bool _stroking, _strokeSecondary;

	/// <summary>
	/// Characters that cannot go in a file name become dashes. A name left empty becomes "my-map".
	/// </summary>
	private static string SafeName(string name)
	{
		foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '-');
		name = name.Trim();
		return name.Length > 0 ? name : "my-map";
	}

	/// <summary>
	/// The map before the stroke (for undo), and what the Wall tool set in this stroke.
	/// </summary>
	private static string _strokeStart;
	private static bool? _strokeWall;

	/// <summary>
	/// Applies a tool to the hex (secondary: the right-click action).
	/// </summary>
	public static string Use(Tool tool, int q, int r, bool secondary = false)
	{
		if (!Open) throw new InvalidOperationException("the editor isn't open");
		Current = tool;
		BeginStroke(secondary);
		// A call through Use makes its own one-step stroke, so every call is a single undo step.
		var done = Sweeps ? Sweep(q, r) : Apply(q, r, MapBuilder.HexAt(q, r) != null, secondary);
		EndStroke();
		return done;
	}

	/// <summary>
	/// Moves an object of the map to another hex.
	/// </summary>
	public static string Move(PropEntry prop, int q, int r)
	{
		if (!Open) throw new InvalidOperationException("the editor isn't open");
		if (!File.props.Contains(prop))
			throw new ArgumentException("not a prop of this map");
		if (MapBuilder.HexAt(q, r) == null) return "no hex there";
		BeginStroke(false);
		Take(prop);
		var done = Put(prop, q, r);
		EndStroke();
		return done;
	}

	/// <summary>
	/// Takes an object off the map; a blocker's hex turns passable again when no other
	/// blocker stands on it.
	/// </summary>
	private static void Take(PropEntry prop)
	{
		File.props = File.props.Where(p => p != prop).ToArray();
		MapBuilder.RemoveProp(prop);
		var hex = MapBuilder.HexAt(prop.q, prop.r);
		// The hex only turns walkable again if the removed object blocked sight and no other
		// blocker is left on it. A wall painted under an ordinary object is kept.
		if (PropBlocksHex && hex is { Impassable: true } && Blocks(prop.name)
			&& !File.props.Any(p => p.q == prop.q && p.r == prop.r && Blocks(p.name)))
		{
			hex.type = null;
			MapBuilder.SetHex(hex);
		}
	}

	private static bool Blocks(string propName) =>
		PropCatalog.Find(PropCatalog.Of(File), propName)?.BlocksSight ?? false;

	private static void BeginStroke(bool secondary)
	{
		_strokeStart = File.ToJson();
		_stroking = true;
		PendingMixOff = null;
		PendingLoss = null;
		PendingTerrain = null;
		_strokeSecondary = secondary;
		_lastHex = null;
		_strokeWall = null;
		_strokeDone.Clear();
	}

	private static void EndStroke()
	{
		_stroking = false;
		var after = File.ToJson();
		// A click that changed nothing, leaves nothing: no undo step, no unsaved mark.
		if (_strokeStart == null || after == _strokeStart) return;
		Undo.Add(_strokeStart);
		// The undo history is capped at 100 map snapshots, and the oldest is dropped first.
		if (Undo.Count > 100) Undo.RemoveAt(0);
		Redo.Clear();
		Dirty = true;
		_strokeStart = null;
	}

	/// <summary>
	/// Puts the map back one change (ctrl+z) and brings it back (ctrl+y).
	/// </summary>
	public static string UndoStep() => Restore(Undo, Redo, "Undone");

	public static string RedoStep() => Restore(Redo, Undo, "Redone");

	private static string Restore(List<string> from, List<string> to, string what)
	{
		// "Undone" becomes "undo" and "Redone" becomes "redo" by trimming the trailing e and n
		// letters.
		if (!Open || from.Count == 0) return Message = $"Nothing to {what.ToLower().TrimEnd('e', 'n')}.";
		PendingMixOff = null;
		PendingLoss = null;
		PendingTerrain = null;
		// The current state goes on the opposite stack before it is replaced, so redo after undo
		// returns to it.
		to.Add(File.ToJson());
		var back = MapFile.FromJson(from[^1]);
		from.RemoveAt(from.Count - 1);
		back.Normalize();
		// The restored map is built at the current anchor and origin, so the map does not jump to
		// a new place.
		MapBuilder.Build(back, MapBuilder.Anchor, MapBuilder.Origin, 0);
		File = back;
		FitPicks();
		Dirty = true;
		RefreshMarkers();
		return Message = $"{what}.";
	}

	/// <summary>
	/// Drops the tile and object picks the map's catalog doesn't have (the object pick
	/// falls back to the terrain's most common sight blocker).
	/// </summary>
	private static void FitPicks()
	{
		var catalog = PropCatalog.Of(File);
		if (Tile != null && !catalog.Tiles.ContainsKey(Tile)) Tile = null;
		if (PropName == null || PropCatalog.Find(catalog, PropName) == null)
			PropName = FirstBlocker(PropCatalog.For(File.terrain));
		if (!File.anyTerrain) _from = null;
	}

	/// <summary>
	/// The terrain's most common sight blocker is chosen, or null if it has none.
	/// </summary>
	private static string FirstBlocker(PropCatalog.Terrain t) => t.Props.Values
	    .Where(p => p.BlocksSight)
	    .OrderByDescending(p => p.Count).Select(p => p.Key).FirstOrDefault();

	/// <summary>
	/// A mixed map's pending ask (the panel's confirm row): switching off other
	/// terrains' objects and tiles, with what would be lost.
	/// </summary>
	public static string PendingMixOff { get; private set; }

	/// <summary>
	/// The terrain filter of the tile and objects pickers: a terrain, or every one
	/// (null) on a mixed map.
	/// </summary>
	private static string _from;

	/// <summary>
	/// Lets the map use any terrain's tiles and objects: the map is still its own
	/// terrain's (only its own islands use it). Turning it off asks first when it
	/// removes anything.
	/// </summary>
	public static string SetAnyTerrain(bool on)
	{
		if (!Open) throw new InvalidOperationException("the editor isn't open");
		// Asking for the state the map already has cancels any pending confirm row.
		if (on == File.anyTerrain) return CancelMixOff();
		// Off again: turning it off deletes other terrains' objects and tiles, so it
		// asks first and an undo brings it all back.
		if (!on && MixLoss() is { } loss)
		{
			PendingLoss = null;
			PendingTerrain = null;
			return Message = $"Use {File.terrain}'s objects and tiles only? {(PendingMixOff = loss)}";
		}
		else return Mix(on);
	}

	/// <summary>
	/// Confirm does nothing unless an ask is still pending, for example after an undo has cleared
	/// it.
	/// </summary>
	public static string ConfirmMixOff() => PendingMixOff == null ? "" : Mix(false);

	public static string CancelMixOff()
	{
		if (PendingMixOff == null) return "";
		PendingMixOff = null;
		return Message = "Still using objects and tiles from any terrain.";
	}

	private static string Mix(bool on)
	{
		BeginStroke(false);
		var own = PropCatalog.For(File.terrain);
		int removed = 0, reverted = 0;
		if (!on)
		{
			// ToList takes a copy because Take replaces File.props while the loop runs.
			foreach (var prop in File.props.Where(p => PropCatalog.Find(own, p.name) == null).ToList())
			{
				Take(prop);
				removed++;
			}
			foreach (var hex in File.hexes.Where(h => h.tile != null && !own.Tiles.ContainsKey(h.tile)))
			{
				hex.tile = null;
				reverted++;
			}
			if (File.tile != null && !own.Tiles.ContainsKey(File.tile))
			{
				File.tile = null;
				reverted++;
			}
		}
		File.anyTerrain = on;
		MapBuilder.Build(File, MapBuilder.Anchor, MapBuilder.Origin, 0);
		FitPicks();
		EndStroke();
		RefreshMarkers();
		Plugin.ModLog.LogInfo($"MapMaker: editor: '{Key}' any terrain {(on ? "on" : $"off ({removed} objects removed, {reverted} tiles back to the default)")}");
		return Message = on
			? $"Objects and tiles from any terrain. The map is still a {File.terrain} map: only {File.terrain} islands use it."
			: $"{File.terrain}'s objects and tiles only."
			  + (removed + reverted > 0 ? $" Removed {removed} objects, {reverted} tiles back to the map's default." : "");
	}

	private static string MixLoss()
	{
		var own = PropCatalog.For(File.terrain);
		var toRemove = File.props.Count(p => PropCatalog.Find(own, p.name) == null);
		var customTiles = File.hexes.Count(h => h.tile != null && !own.Tiles.ContainsKey(h.tile));
		var mapTile = File.tile != null && !own.Tiles.ContainsKey(File.tile);
		var notes = new List<string>();
		if (toRemove > 0)
			notes.Add($"{toRemove} of {File.props.Length} objects aren't {File.terrain}'s and are removed.");
		if (customTiles > 0)
			notes.Add($"{customTiles} hexes painted with other terrains' tiles go back to the map's default tile.");
		if (mapTile)
			notes.Add($"The map's default tile ({File.tile}) isn't {File.terrain}'s: the island's own is used instead.");
		return notes.Count > 0 ? string.Join(" ", notes) : null;
	}

	/// <summary>
	/// The terrain filter of the tile and objects pickers: a filter row above them on
	/// mixed maps.
	/// </summary>
	private static void FromRow()
	{
		_terrains ??= Enum.GetNames(typeof(TerrainType));
		// null above the first one: every terrain.
		var cur = _from == null ? -1 : Array.IndexOf(_terrains, _from);
		var count = _terrains.Length + 1;
		GUILayout.BeginHorizontal();
		GUILayout.Label("From", GUILayout.Width(45));
		var pick = cur;
		// The cycle runs over count = terrains + 1 slots, with -1 meaning every terrain. The +1
		// and -1 shift that into 0..count-1 for the modulo. With 5 terrains, going back from -1
		// gives (-1-1+1+6)%6-1 = 4, the last terrain.
		if (GUILayout.Button("<", GUILayout.Width(24))) pick = (cur - 1 + 1 + count) % count - 1;
		GUILayout.Label(_from == null ? "every terrain" : _from + (_from == File.terrain ? " (the map's)" : ""), Ui.Centered);
		// Going forward from the last terrain (4 of 5) gives (4+2)%6-1 = -1, which is every
		// terrain again.
		if (GUILayout.Button(">", GUILayout.Width(24))) pick = (cur + 1 + 1) % count - 1;
		GUILayout.EndHorizontal();
		if (pick != cur)
		{
			_from = pick < 0 ? null : _terrains[pick];
			_listScroll = Vector2.zero;
		}
	}

	/// <summary>
	/// Where a picker groups the map's own terrain first, then the others in order.
	/// </summary>
	private static int Rank(TerrainType t) => t.ToString() == File.terrain ? -1 : (int)t;

	/// <summary>
	/// True when the filter row shows that terrain (every terrain when it isn't set).
	/// </summary>
	private static bool Shown(TerrainType t) => _from == null || t.ToString() == _from;

	/// <summary>
	/// Sets the map's terrain right away. A map that isn't mixed loses the objects the
	/// new terrain doesn't have, and its tiles are mapped onto the new terrain's.
	/// </summary>
	public static string SetTerrain(string terrain)
	{
		if (!Open) return "";
		PendingMixOff = null;
		PendingLoss = null;
		PendingTerrain = null;
		BeginStroke(false);
		var to = PropCatalog.For(terrain);
		// A mixed map keeps everything; otherwise objects not of the new terrain go
		// and tiles map over to the new terrain's.
		if (File.anyTerrain) File.terrain = to.Type.ToString();
		else
		{
			var map = TileMap(PropCatalog.For(File.terrain), to);
			// Objects are taken off before the terrain changes, so Take still checks blockers
			// against the old catalog.
			foreach (var prop in File.props.Where(p => PropCatalog.Find(to, p.name) == null).ToList())
				Take(prop);
			File.terrain = to.Type.ToString();
			foreach (var hex in File.hexes) hex.tile = MapTile(map, hex.tile);
			File.tile = MapTile(map, File.tile);
			Tile = MapTile(map, Tile);
			PropName = FirstBlocker(to);
		}
		MapBuilder.Build(File, MapBuilder.Anchor, MapBuilder.Origin, 0);
		EndStroke();
		RefreshMarkers();
		return Message = $"Terrain: {File.terrain}";
	}

	/// <summary>
	/// The terrain asked about for the panel's confirm row, and what switching to it
	/// would lose (null: nothing pending).
	/// </summary>
	public static string PendingTerrain { get; private set; }

	public static string PendingLoss { get; private set; }

	/// <summary>
	/// Asks before switching terrain when the switch would remove objects or merge
	/// tiles; otherwise switches right away.
	/// </summary>
	public static string AskTerrain(string terrain)
	{
		if (!Open) return "";
		// Choosing the current terrain just cancels any pending switch.
		if (string.Equals(terrain, File.terrain, StringComparison.OrdinalIgnoreCase)) return CancelTerrain();
		if (TerrainLoss(terrain) is not { } loss) return SetTerrain(terrain);
		PendingTerrain = PropCatalog.For(terrain).Type.ToString();
		PendingLoss = loss;
		return Message = $"Switch to {PendingTerrain}? {loss}";
	}

	public static string ConfirmTerrain() => PendingTerrain == null ? "" : SetTerrain(PendingTerrain);

	public static string CancelTerrain()
	{
		if (PendingTerrain == null) return "";
		PendingMixOff = PendingLoss = PendingTerrain = null;
		return Message = $"Terrain stays {File.terrain}.";
	}

	private static string TerrainLoss(string terrain)
	{
		if (File.anyTerrain) return null; // mixed: nothing is removed
		var to = PropCatalog.For(terrain);
		var map = TileMap(PropCatalog.For(File.terrain), to);
		var removed = File.props.Count(p => PropCatalog.Find(to, p.name) == null);
		// How many kinds of painted tile there are now, and how many they map onto.
		var used = File.hexes.Select(h => h.tile).Append(File.tile).Where(t => t != null)
			.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
		// Tiles that map to null, meaning the default, are not counted as kept. The note then
		// reports those as merged away.
		var kept = used.Select(t => MapTile(map, t)).Where(t => t != null)
			.Distinct(StringComparer.OrdinalIgnoreCase).Count();
		var notes = new List<string>();
		if (removed > 0) notes.Add($"{removed} of {File.props.Length} objects aren't in {to.Type} and are removed.");
		if (kept < used.Count) notes.Add($"The {used.Count} kinds of painted tile become {kept}.");
		return notes.Count > 0 ? string.Join(" ", notes) : null;
	}

	/// <summary>
	/// Which tile each tile of the old terrain becomes in the new one: itself when the
	/// new terrain has it, else the new terrain's tiles in order of use, repeating;
	/// the new terrain's own tiles map to themselves.
	/// </summary>
	private static Dictionary<string, string> TileMap(PropCatalog.Terrain from, PropCatalog.Terrain to)
	{
		var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		var own = to.TileUse.OrderByDescending(kv => kv.Value).Select(kv => kv.Key).ToList();
		var n = 0;
		foreach (var key in from.TileUse.OrderByDescending(kv => kv.Value).Select(kv => kv.Key))
			map[key] = to.Tiles.ContainsKey(key) ? key : own.Count > 0 ? own[n++ % own.Count] : null;
		// This runs after the loop, so any tile the new terrain owns always maps to itself, even
		// if the loop gave it another value.
		foreach (var key in to.Tiles.Keys) map[key] = key;
		return map;
	}

	private static string MapTile(Dictionary<string, string> map, string tile)
		=> tile != null && map.TryGetValue(tile, out var got) ? got : null;

	/// <summary>
	/// The hexes a paint lands on: the one clicked and the rings around it, up to the
	/// brush size, nearest first.
	/// </summary>
	private static IEnumerable<(int, int)> Footprint(int q, int r)
	{
		var cells = new List<(int q, int r, int d)>();
		for (var dq = -Brush; dq <= Brush; dq++)
			for (var dr = -Brush; dr <= Brush; dr++)
			{
				// The square from -Brush to Brush, cut down by hex distance, gives 1, 7 or 19
				// cells for brush 0, 1 or 2.
				var d = MapBuilder.Distance(q + dq, r + dr, q, r);
				if (d <= Brush) cells.Add((q + dq, r + dr, d));
			}
		// The nearest hexes come first, so the cell under the cursor is hover marker 0 and gets
		// drawn larger.
		return cells.OrderBy(h => h.d).Select(h => (h.q, h.r));
	}

	/// <summary>
	/// The height a new hex takes: the height of a hex next to it, when matching is on
	/// (else the level height).
	/// </summary>
	private static float NewHeight(int q, int r)
	{
		// The neighbours are tried in MapFile.Around order, and the first existing one gives the
		// height.
		if (MatchHeight)
			foreach (var (dq, dr) in MapFile.Around)
			{
				var hex = MapBuilder.HexAt(q + dq, r + dr);
				if (hex != null) return hex.height;
			}
		return LevelHeight;
	}

	private static string Apply(int q, int r, bool exists, bool secondary)
	{
		var hex = MapBuilder.HexAt(q, r);
		switch (Current)
		{
			// Erasing a hex also drops every object, spot and side event on it, so nothing is left
			// on a missing hex.
			case Tool.Tiles when secondary: // right click erases: hex, objects, spots, event
				if (hex == null) return "nothing to erase";
				File.hexes = File.hexes.Where(h => h != hex).ToArray();
				File.props = File.props.Where(p => p.q != q || p.r != r).ToArray();
				File.party = File.party.Where(s => s.q != q || s.r != r).ToArray();
				File.enemies = File.enemies.Where(s => s.q != q || s.r != r).ToArray();
				if (File.mainEvent?.q == q && File.mainEvent?.r == r) File.mainEvent = null;
				DropSide(q, r);
				MapBuilder.RemoveHex(q, r);
				RefreshMarkers();
				return "hex erased";

			case Tool.Tiles:
				if (hex != null)
				{
					// The result starts with "same ", so a sweep treats it as a no-op.
					if (hex.tile == Tile) return "same tile";
					hex.tile = Tile;
					MapBuilder.SetHex(hex);
					return $"tile {Tile ?? "(default)"}";
				}
				if (File.hexes.Length >= MaxHexes)
					return $"no hex added: the map is at the size limit of {MaxHexes} hexes";
				hex = new HexEntry { q = q, r = r, height = NewHeight(q, r), tile = Tile };
				File.hexes = File.hexes.Append(hex).ToArray();
				MapBuilder.SetHex(hex);
				return $"hex added at {hex.height:0.##}";

			case Tool.Height when HeightTool != HeightMode.Flatten:
				if (hex == null) return "no hex";
				hex.height = Mathf.Clamp(
					Mathf.Round((hex.height + ((HeightTool == HeightMode.Raise) != secondary ? Step : -Step)) * 100) / 100f,
					-0.9f, 4f);
				MapBuilder.SetHex(hex);
				RefreshMarkers();
				return $"height {hex.height:0.##}{Cliffs(hex)}";

			case Tool.Height: // flatten to the level height (secondary: take this hex's height as the level one)
				if (hex == null) return "no hex";
				// The right click only reads the hex's height into the level height and changes
				// nothing on the map.
				if (secondary) return $"level height {(LevelHeight = hex.height):0.##}";
				hex.height = LevelHeight;
				MapBuilder.SetHex(hex);
				RefreshMarkers();
				return $"height {hex.height:0.##}{Cliffs(hex)}";

			case Tool.Wall:
				if (hex == null) return "no hex";
				// The first hex of a stroke decides on or off for the whole drag. A drag that
				// starts on a wall clears walls all the way, rather than flipping each hex it
				// crosses.
				var mark = _strokeWall ??= !secondary && !hex.Impassable;
				hex.type = mark ? "Impassable" : null;
				MapBuilder.SetHex(hex);
				RefreshMarkers();
				return hex.Impassable ? "impassable" : "walkable";

			case Tool.Prop when hex == null:
				return "no hex";

			case Tool.Prop when secondary:
			{
				var prop = File.props.LastOrDefault(p => p.q == q && p.r == r);
				if (prop == null) return "no object here";
				Take(prop);
				return $"removed {prop.name}";
			}

			case Tool.Prop:
				if (string.IsNullOrEmpty(PropName)) return "pick an object first";
				return Put(new PropEntry { name = PropName, rot = PropRot }, q, r);

			// Clicking an existing spot removes it, so the spot tools work as toggles.
			case Tool.Party when secondary || File.party.Any(s => s.q == q && s.r == r):
				File.party = File.party.Where(s => s.q != q || s.r != r).ToArray();
				RefreshMarkers();
				return "hero spot removed";

			case Tool.Party:
				if (hex == null || hex.Impassable) return "spots go on walkable hexes";
				// A hex holds one kind of spot. A hero spot replaces an enemy spot or side event
				// on that hex.
				File.enemies = File.enemies.Where(s => s.q != q || s.r != r).ToArray();
				DropSide(q, r);
				File.party = File.party.Append(new Spot { q = q, r = r }).ToArray();
				RefreshMarkers();
				return $"hero spot {File.party.Length}";

			case Tool.Enemy when secondary || File.enemies.Any(s => s.q == q && s.r == r):
				File.enemies = File.enemies.Where(s => s.q != q || s.r != r).ToArray();
				RefreshMarkers();
				return "enemy spot removed";

			case Tool.Enemy:
				if (hex == null || hex.Impassable) return "spots go on walkable hexes";
				File.party = File.party.Where(s => s.q != q || s.r != r).ToArray();
				DropSide(q, r);
				File.enemies = File.enemies.Append(new Spot { q = q, r = r }).ToArray();
				RefreshMarkers();
				return $"enemy spot {File.enemies.Length}";

			case Tool.Event:
			{
				// A right click, or a click on a side event while placing side events,
				// removes the side event there.
				var sideHere = (File.lesserEvents ?? []).Any(s => s.q == q && s.r == r);
				// In side-event mode a left click on a side event removes it. A right click
				// removes one in either mode.
				if (secondary || (!PlaceMainEvent && sideHere))
				{
					if (!sideHere) return "no side event here";
					DropSide(q, r);
					RefreshMarkers();
					return "side event removed";
				}
				if (hex == null || hex.Impassable) return "events go on walkable hexes";
				// The main event's hex usually has an enemy spot on it, because the encounter's
				// enemy stands there.
				var ground = File.enemies.Any(s => s.q == q && s.r == r); // the main event's own ground
				if (PlaceMainEvent)
				{
					DropSide(q, r);
					File.mainEvent = new Spot { q = q, r = r };
					RefreshMarkers();
					// The encounter's enemy stands on an enemy spot: off one, it takes
					// the nearest.
					return $"main event{(ground ? "" : ": put an enemy spot here too, the encounter's enemy stands on the enemy spot nearest it")}";
				}
				// A side event goes on a free hex: not on a spot or the main event.
				if (ground || File.party.Any(s => s.q == q && s.r == r)
					|| (File.mainEvent?.q == q && File.mainEvent?.r == r))
					return "side events go on free hexes (not on a spot or the main event)";
				if ((File.lesserEvents?.Length ?? 0) >= MaxLesserEvents)
					return $"{MaxLesserEvents} side events at most, like the game's rooms";
				File.lesserEvents = (File.lesserEvents ?? []).Append(new Spot { q = q, r = r }).ToArray();
				RefreshMarkers();
				return $"side event {File.lesserEvents.Length}"
					+ (File.props.Any(p => p.q == q && p.r == r) ? " (an object stands here too: the herb or event shows inside it)" : "");
			}

			default:
				return "";
		}
	}

	/// <summary>
	/// Takes a hex's side event off it.
	/// </summary>
	private static void DropSide(int q, int r)
	{
		if (File.lesserEvents != null)
			File.lesserEvents = File.lesserEvents.Where(s => s.q != q || s.r != r).ToArray();
	}

	/// <summary>
	/// Puts an object on the hex (at the index in the list, else at its end); a sight
	/// blocker makes its hex impassable when <see cref="PropBlocksHex"/> is on.
	/// </summary>
	private static string Put(PropEntry entry, int q, int r, int index = -1)
	{
		var hex = MapBuilder.HexAt(q, r);
		if (hex == null) return "no hex";
		entry.q = q;
		entry.r = r;
		// The builder is asked first. If it refuses, the file's list is left untouched.
		if (MapBuilder.AddProp(entry, out var why) == null) return why;
		var placed = File.props.ToList();
		// An index past the list's end falls back to appending, because the list may have shrunk
		// since the object was lifted.
		placed.Insert(index >= 0 && index <= placed.Count ? index : placed.Count, entry); // a moved object keeps its place
		File.props = placed.ToArray();
		var kind = PropCatalog.Find(PropCatalog.Of(File), entry.name);
		if (PropBlocksHex && kind is { BlocksSight: true } && !hex.Impassable)
		{
			hex.type = "Impassable";
			MapBuilder.SetHex(hex);
		}
		return $"placed {entry.name}";
	}

	internal static void Update()
	{
		if (!Open) return;
		// If the map was taken down or a battle began, the editor closes itself without taking the
		// camera back.
		if (!MapBuilder.Ready || CannotEdit() != null)
		{
			Plugin.ModLog.LogInfo("MapMaker: editor closed (the map went away or a battle started).");
			Close(false);
			return;
		}

		var ctrl = UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl);
		// While a text field has focus, the shortcuts are ignored, so typing a Z or S in the name
		// box does not undo or save.
		if (!Typing)
		{
			if (ctrl && UnityEngine.Input.GetKeyDown(KeyCode.Z)) UndoStep();
			if (ctrl && UnityEngine.Input.GetKeyDown(KeyCode.Y)) RedoStep();
			if (ctrl && UnityEngine.Input.GetKeyDown(KeyCode.S)) Save();
			if (!ctrl && UnityEngine.Input.GetKeyDown(KeyCode.R) && Current == Tool.Prop)
			{
				// Rotation steps by 60 degrees, one hex side. Adding 360 keeps Shift+R from 0 at
				// 300 rather than -60.
				PropRot = ((_carry?.rot ?? PropRot) + (UnityEngine.Input.GetKey(KeyCode.LeftShift) ? -60f : 60f) + 360f) % 360f;
				if (_carry != null) _carry.rot = PropRot;
			}
		}

		var cam = Camera.main;
		_hover = null;
		// Over the editing panel, the window takes the mouse, not the map underneath it.
		if (cam != null && !MouseOverPanel && MapBuilder.Pick(cam.ScreenPointToRay(UnityEngine.Input.mousePosition), out var pq, out var pr, out var pf))
			_hover = (pq, pr, pf);
		UpdateHoverMarkers();
		// A click on the map takes the keys off the panel's text fields.
		if ((UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetMouseButtonDown(1)) && !MouseOverPanel)
			GUIUtility.keyboardControl = 0;

		var clicked = UnityEngine.Input.GetMouseButtonDown(0);
		var erased = RightClick();
		if (Current == Tool.Prop)
		{
			Objects(clicked, erased);
			return;
		}

		_listPress = _pressed = null;
		// A right click is one whole stroke and does not take part in a left drag.
		if (erased && _hover is { } ec && !_stroking)
		{
			BeginStroke(true);
			Stroke();
			EndStroke();
		}
		else if (clicked && _hover != null)
		{
			// Shift with a left press starts a secondary stroke, so a drag can erase or lower many
			// hexes.
			BeginStroke(UnityEngine.Input.GetKey(KeyCode.LeftShift));
			Stroke();
		}
		else if (_stroking && UnityEngine.Input.GetMouseButton(0))
		{
			// A new step is taken only when the cursor reaches a different hex. Spots and events
			// toggle, so they never drag.
			if (Drags && _hover is { } h && (_lastHex == null || _lastHex.Value != (h.q, h.r)))
				Stroke();
		}
		else if (_stroking)
			EndStroke();
	}

	/// <summary>Right button up after no drag (a drag turns the camera).</summary>
	private static bool RightClick()
	{
		if (UnityEngine.Input.GetMouseButtonDown(1))
			_rightPress = MouseOverPanel ? null : UnityEngine.Input.mousePosition;
		else if (_rightPress != null
			&& (UnityEngine.Input.mousePosition - _rightPress.Value).sqrMagnitude > ClickSlop * ClickSlop)
			_rightPress = null;
		if (!UnityEngine.Input.GetMouseButtonUp(1)) return false;
		var press = _rightPress != null;
		_rightPress = null;
		return press;
	}

	/// <summary>
	/// True when a drag keeps the tool painting (spots and events are toggles).
	/// </summary>
	private static bool Drags => Current != Tool.Party && Current != Tool.Enemy && Current != Tool.Event;

	/// <summary>
	/// True when the tool covers every hex of its footprint, not just the one
	/// under the cursor.
	/// </summary>
	private static bool Brushes => Current == Tool.Tiles || Current == Tool.Height || Current == Tool.Wall;

	/// <summary>
	/// True when this click covers the whole brush (not when flatten takes a hex's
	/// height).
	/// </summary>
	private static bool Sweeps => Brushes && Brush > 0 && !(_strokeSecondary && Current == Tool.Height && HeightTool == HeightMode.Flatten);

	private static void Stroke()
	{
		var (q, r, _) = _hover.Value;
		_lastHex = (q, r);
		try
		{
			if (Sweeps) Message = $"({q}, {r}) {Sweep(q, r)}";
			else if (_strokeDone.Add((q, r))) // one drag folds back over a hex: no second step there
				Message = $"({q}, {r}) {Apply(q, r, _hover.Value.found, _strokeSecondary)}";
		}
		catch (Exception e) { Message = e.Message; }
	}

	/// <summary>
	/// The whole brush from the clicked hex: innermost first, each hex once per stroke,
	/// summed up in one line.
	/// </summary>
	private static string Sweep(int q, int r)
	{
		int done = 0, changed = 0;
		string last = "";
		foreach (var (hq, hr) in Footprint(q, r))
		{
			// Overlapping brush footprints during one drag apply to each hex only once per stroke.
			if (!_strokeDone.Add((hq, hr))) continue;
			var line = Apply(hq, hr, MapBuilder.HexAt(hq, hr) != null, _strokeSecondary);
			done++;
			// A no-op only sets the summary line while nothing has changed yet, so a real change
			// always wins the last word.
			if (NoOp(line)) { if (changed == 0) last = line; continue; }
			changed++;
			last = line;
		}
		return changed == 0 ? $"{done} hexes: {last}" : $"{changed} of {done} hexes: {last}";
	}

	/// <summary>
	/// NoOp recognises a no-change report only by its opening words, so an Apply message that
	/// should count as no change has to start with "no hex", "nothing", "same " or "already".
	/// Otherwise Sweep counts it among the changed hexes.
	/// </summary>
	private static bool NoOp(string done) => done.StartsWith("no hex")
		|| done.StartsWith("nothing") || done.StartsWith("same ") || done.StartsWith("already");

	/// <summary>
	/// The Objects tool. A row pressed in the list and dragged onto the map carries
	/// that object. A left click on a hex lifts its last object, or carries a new one
	/// of the chosen kind; letting go places it on the hex under the cursor (or puts a
	/// lifted one back). Right click (or Shift + click): remove the hex's object.
	/// Delete or Backspace while carrying: drop it.
	/// </summary>
	private static void Objects(bool left, bool right)
	{
		// The press from the list is taken only here, since OnGUI sets it between frames.
		if (_listPress != null) { _pressed = _listPress; _listPress = null; }
		var mouseDown = UnityEngine.Input.GetMouseButton(0);

		// A row pressed in the list starts carrying once the cursor is over the map.
		if (_pressed != null)
		{
			if (!mouseDown) _pressed = null;
			else if (!MouseOverPanel && _hover != null)
			{
				PropName = _pressed;
				_pressed = null;
				Lift(new() { name = PropName, rot = PropRot }, null);
			}
		}
		if (_carry == null && (left || right) && _hover is { } under)
		{
			if (right || UnityEngine.Input.GetKey(KeyCode.LeftShift))
			{
				BeginStroke(true);
				Stroke();
				EndStroke();
			}
			else if (under.found)
				if (File.props.LastOrDefault(p => p.q == under.q && p.r == under.r) is { } first)
				{
					// A left click lifts the last object placed on the hex.
					_carryIndex = Array.IndexOf(File.props, first);
					BeginStroke(false);
					Take(first);
					Lift(first, (under.q, under.r));
				}
				else
				{
					if (string.IsNullOrEmpty(PropName)) { Message = "Pick an object in the list first."; }
					else Lift(new() { name = PropName, rot = PropRot }, null);
				}
		}
		if (_carry == null) return;

		if (_hover is { } at) _carryAt = (at.q, at.r);
		// If the builder cannot carry the object to that hex, the carry ends. Settle closes the
		// stroke, so an object lifted this way stays removed until undo.
		if (_carryAt is { } hex && !MapBuilder.Carry(_carry, hex.q, hex.r, out var away))
		{
			Message = away;
			Settle();
			return;
		}
		if (!Typing && (UnityEngine.Input.GetKeyDown(KeyCode.Delete) || UnityEngine.Input.GetKeyDown(KeyCode.Backspace)))
		{
			Message = _carryFrom != null ? $"Removed {_carry.name}." : "Dropped.";
			Settle();
			return;
		}
		// While the button is held, the object only follows the cursor.
		if (mouseDown) return; // not letting go yet
		(int q, int r)? target = _hover is { found: true } over ? (over.q, over.r) : _carryFrom;
		Message = target is { } to
			? $"({to.q}, {to.r}) {Put(_carry, to.q, to.r, to == _carryFrom ? _carryIndex : -1)}"
			: "Let go off the map: nothing placed.";
		Settle();
	}

	/// <summary>
	/// Starts carrying an object (from: the hex it was lifted off, null for a new one).
	/// </summary>
	private static void Lift(PropEntry prop, (int q, int r)? from)
	{
		// A carry started by a list drag opens its own stroke. A lifted object already began one
		// before Take.
		if (!_stroking) BeginStroke(false);
		_carry = prop;
		_carryFrom = from;
		_carryAt = from ?? (_hover is { } h ? (h.q, h.r) : null);
		Message = from != null
			? $"Carrying {prop.name}: let go on a hex, or press Delete to remove it."
			: $"Carrying {prop.name}: let go on a hex.";
	}

	/// <summary>
	/// Sets the carried object down and forgets it (and ends the stroke: one undo
	/// step, however many hexes it crossed).
	/// </summary>
	private static void Settle()
	{
		MapBuilder.Drop();
		_carry = null;
		_carryFrom = _carryAt = null;
		EndStroke();
	}

	/// <summary>
	/// True when the mouse is over the editing panel (and so the map isn't), in UI
	/// units (the window's own space) as OnGUI's mouse position.
	/// </summary>
	internal static bool MouseOverPanel
	{
		get
		{
			var p = UnityEngine.Input.mousePosition;
			// Unity's mouse y starts at the bottom of the screen and IMGUI's at the top. The
			// position is also divided by the UI scale to match the window's units.
			return Open && PanelRect.Contains(new Vector2(p.x, Screen.height - p.y) / Plugin.UiScale);
		}
	}

	/// <summary>
	/// True while a text field of the panel has the keys: the map reads no keys then.
	/// </summary>
	internal static bool Typing => GUIUtility.keyboardControl != 0;

	/// <summary>
	/// Outlines the hex under the cursor (or the footprint a brush paints, or the hex a
	/// carried object lands on), so it's clear what a click would do.
	/// </summary>
	private static void UpdateHoverMarkers()
	{
		var cells = new List<(int, int)>();
		if (_hover is { } h)
		{
			if (_carry != null && _carryAt != null) cells.Add(_carryAt.Value); // the hex it lands on
			else if (Brushes && Brush > 0) cells.AddRange(Footprint(h.q, h.r));
			else cells.Add((h.q, h.r));
		}
		while (HoverMarkers.Count < cells.Count) HoverMarkers.Add(Outline(new(1f, .9f, .2f), .07f));
		for (var i = 0; i < HoverMarkers.Count; i++)
		{
			var lr = HoverMarkers[i];
			if (!lr) continue;
			lr.enabled = i < cells.Count;
			if (!lr.enabled) continue;
			var (q, r) = cells[i];
			var hex = MapBuilder.HexAt(q, r);
			// Over an empty hex with the Tiles tool, the outline shows at the height the new hex
			// would take.
			Place(lr, q, r, hex?.height ?? (Current == Tool.Tiles ? NewHeight(q, r) : 0), i == 0 ? .95f : .85f);
		}
	}

	/// <summary>Rebuilds the wall and spot outlines after the file lists change.</summary>
	private static void RefreshMarkers()
	{
		foreach (var lr in SpotMarkers)
			if (lr) UnityEngine.Object.Destroy(lr.gameObject);
		SpotMarkers.Clear();
		if (File == null) return;
		foreach (var hex in File.hexes)
			if (hex.Impassable)
				Marker(hex.q, hex.r, new Color(.6f, .6f, .6f), .7f); // the wall
		foreach (var spot in File.party) Marker(spot.q, spot.r, new(.25f, .6f, 1), .7f);
		foreach (var spot in File.enemies) Marker(spot.q, spot.r, new(1, .25f, .2f), .7f);
		if (File.mainEvent is { } main) Marker(main.q, main.r, MainEventColor, .45f);
		foreach (var spot in File.lesserEvents ?? [])
			Marker(spot.q, spot.r, SideEventColor, .45f);
	}

	private static void Marker(int q, int r, Color color, float size = .7f)
	{
		var hex = MapBuilder.HexAt(q, r);
		var lr = Outline(color, .09f);
		Place(lr, q, r, hex?.height ?? 0, size);
		SpotMarkers.Add(lr);
	}

	/// <summary>
	/// Places a hex outline over the hex, scaled by size (1: the hex's own outline).
	/// </summary>
	private static void Place(LineRenderer lr, int q, int r, float height, float size)
	{
		var c = MapBuilder.WorldOf(q, r, height);
		for (var i = 0; i < 6; i++)
		{
			var a = MapBuilder.WorldOf(q + Around[i].Item1, r + Around[i].Item2, height) - c;
			var b = MapBuilder.WorldOf(q + Around[(i + 1) % 6].Item1, r + Around[(i + 1) % 6].Item2, height) - c;
			// Each corner is the average of the centre and two neighbouring centres, (a+b)/3 from
			// the centre. The last term lifts the line just above the ground so it is not hidden
			// in it.
			lr.SetPosition(i, c + (a + b) / 3 * size + UnityEngine.Vector3.up * 0.05f);
		}
	}

	/// <summary>
	/// A six-point line loop above the ground.
	/// </summary>
	private static LineRenderer Outline(Color color, float width)
	{
		var lr = new GameObject("MapEditor marker").AddComponent<LineRenderer>();
		lr.useWorldSpace = true;
		lr.loop = true;
		lr.positionCount = 6;
		lr.widthMultiplier = width;
		lr.material = MarkerMaterial;
		lr.startColor = lr.endColor = color;
		lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		lr.receiveShadows = false;
		return lr;
	}

	private static Material MarkerMaterial
	{
		get
		{
			if (_markerMaterial) return _markerMaterial;
			// The first of these shaders that exists is used, which allows for render pipelines
			// that lack some of them.
			foreach (var name in new[] { "Sprites/Default", "Universal Render Pipeline/Unlit", "UI/Default", "Hidden/Internal-Colored" })
			{
				var shader = Shader.Find(name);
				if (shader == null) continue;
				// A render queue of 3100 draws after the default transparent queue of 3000, so
				// outlines show over the ground.
				_markerMaterial = new Material(shader) { renderQueue = 3100 };
				Plugin.ModLog.LogInfo($"MapMaker: editor markers use the '{name}' shader");
				break;
			}
			return _markerMaterial;
		}
	}

	/// <summary>
	/// How much taller the window is than when it was first drawn (the lists take this).
	/// </summary>
	private static float Taller => PanelRect.height - _startHeight;

	internal static void Draw()
	{
		if (!Open) return;
		var cam = Camera.main;
		if (cam)
		{
			for (var i = 0; i < File.party.Length; i++)
				Label(cam, File.party[i].q, File.party[i].r, $"P{i + 1}", Color.cyan);
			var main = File.mainEvent;
			for (var i = 0; i < File.enemies.Length; i++)
			{
				var s = File.enemies[i];
				// The spot the main event takes: the encounter's enemy stands on it.
				Label(cam, s.q, s.r,
					main != null && main.q == s.q && main.r == s.r ? $"E{i + 1} (event)" : $"E{i + 1}",
					new Color(1, .55f, .5f));
			}
			if (main != null && !File.enemies.Any(e => e.q == main.q && e.r == main.r))
				Label(cam, main.q, main.r, "event", MainEventColor);
			foreach (var s in File.lesserEvents ?? [])
				Label(cam, s.q, s.r, "side", SideEventColor);
		}

		if (_startHeight == 0) // first draw: fit the panel to the screen
			_startHeight = PanelRect.height = Mathf.Min(DefaultPanelHeight, Screen.height / Plugin.UiScale - PanelRect.y - 16);
		// Resize and Window share the same window id, and it has to be the same in both calls.
		Ui.Resize(0x4D4D4531, ref PanelRect, new(300, 420));
		PanelRect = GUI.Window(0x4D4D4531, PanelRect, Panel,
			"Map Editor: " + File.name + (Dirty ? " *" : ""), Ui.Window);
	}

	/// <summary>
	/// Names a spot's hex on screen (outlined, so it reads against any ground).
	/// </summary>
	private static void Label(Camera cam, int q, int r, string text, Color color)
	{
		var hex = MapBuilder.HexAt(q, r);
		var p = cam.WorldToScreenPoint(MapBuilder.WorldOf(q, r, hex?.height ?? 0) + Vector3.up * .3f);
		// A point behind the camera has z ≤ 0 and would project mirrored, so it is not drawn.
		if (p.z <= 0) return;
		var pos = new Vector2(p.x, Screen.height - p.y) / Plugin.UiScale;
		var style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
		style.normal.textColor = Color.black;
		// The same text is drawn in black one pixel down and right as a shadow.
		GUI.Label(new Rect(pos.x - 79, pos.y - 11, 160, 22), text, style); // the shadow: one pixel off
		style.normal.textColor = color;
		GUI.Label(new Rect(pos.x - 80, pos.y - 12, 160, 22), text, style);
	}

	private static void Panel(int id)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("Name", GUILayout.Width(45));
		Rename(GUILayout.TextField(File.name ?? "", 40));
		GUILayout.EndHorizontal();
		// The map's displayed name can differ from the file it saves to, so the file's name is
		// shown.
		if (!string.Equals(File.name, Key, StringComparison.OrdinalIgnoreCase))
			GUILayout.Label($"Saved as maps\\{Key}.json", Ui.Small);

		var pool = InPool;
		var toggled = GUILayout.Toggle(pool, " Used in adventures (the adventure pool)");
		if (toggled != pool) Plugin.Try(() => SetPool(toggled));
		GUILayout.Label(PoolNote(), Ui.SmallWrap);

		// The terrain row: arrows, with the current terrain (or the one asked about)
		// between them.
		_terrains ??= Enum.GetNames(typeof(TerrainType));
		var shown = PendingTerrain ?? File.terrain;
		string pick = null;
		var cur = Array.IndexOf(_terrains, shown);
		GUILayout.BeginHorizontal();
		// The index wraps both ways. If the terrain name is unknown, cur is -1, and pressing >
		// moves to the first terrain.
		if (GUILayout.Button("<", GUILayout.Width(24))) pick = _terrains[(cur - 1 + _terrains.Length) % _terrains.Length];
		GUILayout.Label(PendingTerrain != null ? $"{shown}?" : shown, Ui.Centered);
		if (GUILayout.Button(">", GUILayout.Width(24))) pick = _terrains[(cur + 1) % _terrains.Length];
		GUILayout.EndHorizontal();
		if (pick != null) Plugin.Try(() => AskTerrain(pick));
		if (PendingTerrain != null)
		{
			// Switching removes things: it asks first, with how much, and an undo
			// brings it all back.
			GUI.color = new Color(1, .85f, .4f);
			GUILayout.Label($"Switch to {PendingTerrain}? {PendingLoss} Undo brings it all back.", Ui.Wrap);
			GUI.color = Color.white;
			GUILayout.BeginHorizontal();
			if (GUILayout.Button($"Switch to {PendingTerrain}")) Plugin.Try(() => ConfirmTerrain());
			if (GUILayout.Button($"Keep {File.terrain}")) CancelTerrain();
			GUILayout.EndHorizontal();
		}
		// While the confirm is open the box stays ticked. Clicking it again calls
		// SetAnyTerrain(true), which cancels the ask.
		var mixed = GUILayout.Toggle(File.anyTerrain || PendingMixOff != null, " Objects and tiles from any terrain");
		if (mixed != (File.anyTerrain || PendingMixOff != null)) Plugin.Try(() => SetAnyTerrain(mixed));
		if (PendingMixOff != null)
		{
			// Off again: the objects and tiles going away asks first (with how many), and
			// an undo brings them all back.
			GUI.color = new Color(1, .85f, .4f);
			GUILayout.Label($"Use {File.terrain}'s objects and tiles only? {PendingMixOff} Undo brings them back.", Ui.Wrap);
			GUI.color = Color.white;
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Remove them")) Plugin.Try(() => ConfirmMixOff());
			if (GUILayout.Button("Keep any terrain")) CancelMixOff();
			GUILayout.EndHorizontal();
		}
		else if (File.anyTerrain)
			GUILayout.Label($"Still a {File.terrain} map: only {File.terrain} islands use it.", Ui.SmallWrap);

		var tool = GUILayout.SelectionGrid((int)Current, ToolNames, 4);
		// Changing tool clears the search and the scroll, because the lists differ between tools.
		if (tool != (int)Current) { Current = (Tool)tool; _search = ""; _listScroll = Vector2.zero; }
		GUILayout.Space(4);

		// The brush size, for the tools that paint an area.
		if (Brushes)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Brush", GUILayout.Width(45));
			for (var i = 0; i < 3; i++)
				if (GUILayout.Toggle(Brush == i, new[] { "1 hex", "7 hexes", "19 hexes" }[i], GUI.skin.button))
					Brush = i;
			GUILayout.EndHorizontal();
		}
		switch (Current)
		{
			case Tool.Tiles:
				GUILayout.Label("Paint over the ground to add hexes, over hexes to give them this tile. Right click: erase a hex (Shift + drag: erase many). A right drag turns the camera.", Ui.Wrap);
				MatchHeight = GUILayout.Toggle(MatchHeight, "New hexes take the height of the hex next to them");
				HeightRow(MatchHeight ? "Else at" : "Height");
				var m = PropCatalog.Of(File);
				if (m.Mixed) FromRow();
				// The map's own terrain's tiles first, each by how many of the map's
				// hexes use it; the default tile first of all.
				var sorted = m.TileUse.Where(kv => Shown(m.TileFrom[kv.Key]))
					.OrderBy(kv => Rank(m.TileFrom[kv.Key])).ThenByDescending(kv => kv.Value).Select(kv => kv.Key);
				var picked = Pick(new[] { DefaultTileItem }.Concat(sorted), Tile ?? DefaultTileItem,
					k => !m.Mixed || k == DefaultTileItem || m.OwnsTile(k) ? k : $"{k}  ({m.TileFrom[k]})",
					icon: k => Icons.Tile(k == DefaultTileItem ? MapBuilder.DefaultTile : m.Tiles.TryGetValue(k, out var t) ? t : null));
				Tile = picked == DefaultTileItem ? null : picked;
				break;
			case Tool.Height:
				HeightTool = (HeightMode)GUILayout.Toolbar((int)HeightTool, HeightModeNames);
				if (HeightTool == HeightMode.Flatten)
				{
					GUILayout.Label("Click or drag: set hexes to this height. Right click: take a hex's height.", Ui.Wrap);
					HeightRow("Height");
				}
				else
				{
					GUILayout.Label("Click or drag over hexes. Right click (or Shift + drag): the other way.", Ui.Wrap);
					GUILayout.BeginHorizontal();
					GUILayout.Label("Step", GUILayout.Width(45));
					foreach (var s in new[] { .1f, .25f, .5f, 1f })
						if (GUILayout.Toggle(Mathf.Approximately(Step, s), s.ToString("0.##"), GUI.skin.button)) Step = s;
					GUILayout.EndHorizontal();
				}
				break;
			case Tool.Wall:
				GUILayout.Label("Click or drag: impassable on/off (nobody can stand or be placed there; drawn darker, grey outline here). Right click (or Shift + drag): walkable.", Ui.Wrap);
				break;
			case Tool.Prop:
			{
				GUILayout.Label($"Drag an object from the list onto the map, or click a hex to put the chosen one there. Drag an object on the map to move it. Right click: remove. R / Shift+R: turn ({PropRot:0}°). ■ blocks sight.", Ui.Wrap);
				PropBlocksHex = GUILayout.Toggle(PropBlocksHex, "Sight blockers make their hex impassable");
				var catalog = PropCatalog.Of(File);
				if (catalog.Mixed) FromRow();
				// The map's own terrain's objects first, then by name.
				PropName = Grid(
					catalog.Props.Values.Where(p => Shown(p.Terrain))
					   .OrderBy(p => Rank(p.Terrain)).ThenBy(p => p.Key).Select(p => p.Key),
					PropName,
					ShortName,
					k => Icons.Prop(catalog.Props[k]),
					k => catalog.Props[k].BlocksSight,
					draggable: true);
				break;
			}
			case Tool.Party:
				GUILayout.Label("Click: a hero spot (heroes start here in order). Click again or right click: remove.", Ui.Wrap);
				break;
			case Tool.Enemy:
				GUILayout.Label("Click: an enemy spot. Click again or right click: remove. The battle brings the game's own enemies (an island fight 4 to 12, a hard one up to 20): they take the spots in order, E1 first, and the rest " +
					$"stand around the spots. {EnemySpots} spots or more suit most fights.", Ui.Wrap);
				break;
			case Tool.Event:
				GUILayout.Label($"In an adventure the main event (gold: the fight, a shop, a boss) stands on an enemy spot, and the side events (green: chests, herbs, ore veins, small events) go on free hexes, up to {MaxLesserEvents}. Click: place. Right click: remove a side event. Saving fills in a missing main event.", Ui.Wrap);
				GUILayout.BeginHorizontal();
				if (GUILayout.Toggle(PlaceMainEvent, "Main event", GUI.skin.button)) PlaceMainEvent = true;
				if (GUILayout.Toggle(!PlaceMainEvent, "Side events", GUI.skin.button)) PlaceMainEvent = false;
				GUILayout.EndHorizontal();
				// This clears the side events, then lets EnsureEvents place them again. The old
				// list is kept in undo.
				if (GUILayout.Button("Choose the side events again"))
				{
					Undo.Add(File.ToJson());
					Redo.Clear();
					File.lesserEvents = null;
					File.EnsureEvents();
					Dirty = true;
					RefreshMarkers();
					Message = $"{File.lesserEvents.Length} side events, spread out";
				}
				break;
		}

		GUILayout.FlexibleSpace();
		if (_hover is { } hv)
		{
			var hex = MapBuilder.HexAt(hv.q, hv.r);
			GUILayout.Label(hex == null
					? $"({hv.q}, {hv.r}): empty"
					: $"({hv.q}, {hv.r}) height {hex.height:0.##}"
					  + $"{(hex.Impassable ? ", impassable" : "")}{(hex.tile != null ? $", {hex.tile}" : "")}"
					  + string.Concat(File.props.Where(p => p.q == hv.q && p.r == hv.r).Select(p => $"\n  {p.name}")),
				Ui.Wrap);
		}
		GUILayout.Label($"{File.hexes.Length} of {MaxHexes} hexes, {File.props.Length} objects, {File.party.Length} hero spots, {File.enemies.Length} enemy spots, "
			+ $"{(File.mainEvent != null ? "main event" : "no main event")} + {File.lesserEvents?.Length ?? 0} side events", Ui.Wrap);

		GUILayout.Label(Message, Ui.Wrap);
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Undo")) UndoStep();
		if (GUILayout.Button("Redo")) RedoStep();
		if (GUILayout.Button("Save")) Plugin.Try(() => Save());
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		var why = MapBattle.CannotStart();
		GUI.enabled = why == null;
		if (GUILayout.Button("Save + Fight")) Plugin.Try(() => TestFight());
		if (GUILayout.Button("Hard fight")) Plugin.Try(() => TestFight(hard: true));
		GUI.enabled = true;
		if (GUILayout.Button(Dirty ? "Close (discard)" : "Close")) Close();
		GUILayout.Space(12);
		GUILayout.EndHorizontal();
		if (why != null) GUILayout.Label(why, Ui.Small);
		Ui.Grip(PanelRect);
		GUI.DragWindow(new Rect(0, 0, 10000, 20));
	}

	private static void HeightRow(string label)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label($"{label} {LevelHeight:0.##}", GUILayout.Width(90));
		if (GUILayout.Button("-")) LevelHeight = Mathf.Max(-0.9f, LevelHeight - .25f);
		if (GUILayout.Button("+")) LevelHeight = Mathf.Min(4, LevelHeight + .25f);
		if (GUILayout.Button("0")) LevelHeight = 0;
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// A filterable list: returns the clicked row, else the current pick. With
	/// <paramref name="draggable"/>, a press on a row lands in <see cref="_listPress"/>
	/// so it can be dragged onto the map.
	/// </summary>
	private static string Pick(IEnumerable<string> items, string selected, Func<string, string> label, bool draggable = false, Func<string, Texture> icon = null)
	{
		FindRow();
		// The list grows by as much as the window has grown. It never drops below 100 units, and
		// its minimum is at most 180.
		var h = Mathf.Max(100, 330 + Taller);
		_listScroll = GUILayout.BeginScrollView(_listScroll, GUILayout.MinHeight(Mathf.Min(180, h)), GUILayout.MaxHeight(h));
		var ev = Event.current;
		foreach (var key in items)
		{
			if (_search.Length > 0 && key.IndexOf(_search, StringComparison.OrdinalIgnoreCase) < 0) continue;
			var text = label?.Invoke(key) ?? key;
			bool use;
			if (icon == null)
				use = GUILayout.Toggle(key == selected, text, Ui.ListItem);
			else
			{
				use = GUILayout.Toggle(key == selected, text, Ui.IconItem);
				var tex = icon(key);
				var box = GUILayoutUtility.GetLastRect();
				if (tex != null && ev.type == EventType.Repaint)
					GUI.DrawTexture(new Rect(box.x + 4, box.y + 3, 26, 26), tex, ScaleMode.ScaleAndCrop);
			}
			if (use && key != selected) selected = key;
			// rawType catches the press even when the toggle has used the event. Update picks up
			// _listPress through Objects.
			if (draggable && ev.rawType == EventType.MouseDown && ev.button == 0 && GUILayoutUtility.GetLastRect().Contains(ev.mousePosition)) _listPress = key;
		}
		GUILayout.EndScrollView();
		return selected;
	}

	/// <summary>
	/// The search box above a list or grid.
	/// </summary>
	private static void FindRow()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("Find", GUILayout.Width(35));
		_search = GUILayout.TextField(_search ?? "", 40);
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// The objects grid's height, growing with the window.
	/// </summary>
	private static float GridView => Mathf.Max(120, 360 + Taller);

	/// <summary>
	/// A filterable grid of models: returns the clicked cell, else the current pick.
	/// </summary>
	private static string Grid(IEnumerable<string> items, string selected, Func<string, string> name, Func<string, Texture> icon, Func<string, bool> mark, bool draggable = false)
	{
		FindRow();
		// Each column is 72 units wide, from a 68-wide cell plus spacing, after 36 units of
		// margin. A 330-wide panel gives 4 columns.
		var cols = Mathf.Max(1, (int)((PanelRect.width - 36) / 72));
		var h = GridView;
		_listScroll = GUILayout.BeginScrollView(_listScroll, GUILayout.MinHeight(Mathf.Min(220, h)), GUILayout.MaxHeight(h));
		var ev = Event.current;
		int n = 0;
		foreach (var key in items)
		{
			var text = name(key);
			if (_search.Length > 0 && key.IndexOf(_search, StringComparison.OrdinalIgnoreCase) < 0
				&& text.IndexOf(_search, StringComparison.OrdinalIgnoreCase) < 0)
				continue;
			if (n % cols == 0) GUILayout.BeginHorizontal();
			var use = GUILayout.Toggle(key == selected, GUIContent.none, Ui.GridItem, GUILayout.Width(68), GUILayout.Height(110));
			var r = GUILayoutUtility.GetLastRect();
			// Only cells in the visible band get their picture drawn, so a long catalog does not
			// fetch every icon each frame.
			if (ev.type == EventType.Repaint && r.yMax > _listScroll.y && r.y < _listScroll.y + h)
			{
				// A 60x60 picture in the cell's middle, the name under it.
				var box = new Rect(r.x + (r.width - 60) / 2, r.y + 4, 60, 60);
				var tex = icon(key);
				if (tex == Icons.NoPicture) GUI.Label(box, "no model", Ui.GridNone);
				else if (tex != null) GUI.DrawTexture(box, tex, ScaleMode.ScaleToFit);
				if (mark(key)) GUI.Label(new Rect(box.x + 2, box.y, 16, 16), "■", Ui.Small);
				var on = key == selected;
				GUI.Label(new Rect(r.x + 2, box.yMax + 1, r.width - 4, r.yMax - box.yMax - 3), text, on ? Ui.GridNameOn : Ui.GridName);
				if (on) Ui.Outline(r, 2, Ui.Gold);
			}
			if (use && key != selected) selected = key;
			if (draggable && ev.rawType == EventType.MouseDown && ev.button == 0 && r.Contains(ev.mousePosition)) _listPress = key;
			if (++n % cols == 0) GUILayout.EndHorizontal();
		}
		// The last row was left open when the count did not fill it evenly.
		if (n % cols != 0) GUILayout.EndHorizontal();
		GUILayout.EndScrollView();
		return selected;
	}

	/// <summary>
	/// "SM_Item_Cauldron_01" reads as its name: "Item Cauldron 01".
	/// </summary>
	private static string ShortName(string key) =>
		(key.StartsWith("SM_", StringComparison.Ordinal) ? key[3..] : key).Replace('_', ' ');
}
