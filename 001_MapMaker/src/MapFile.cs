using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace MapMaker;

/// <summary>
/// A map file: the JSON in the maps folder. Hexes are in axial coordinates around 0,0; a
/// radius gives a whole hexagon of flat hexes that the listed hexes change, add to, or take
/// out of (remove).
/// </summary>
[Serializable]
public class MapFile
{
    /// <summary>
    /// The largest radius of a new map: a hexagon of 19 has 1,141 hexes, under the editor's
    /// limit of 1,200.
    /// </summary>
    public const int MaxRadius = 19;

    /// <summary>The six neighbours in axial steps, in turning order.</summary>
    public static readonly (int q, int r)[] Around = [(1, 0), (1, -1), (0, -1), (-1, 0), (-1, 1), (0, 1)];

    private const int LesserEvents = 4;
    private const float MaxStep = 0.25f;

    public string name;
    public string author;
    public string description;
    public string terrain;
    public bool anyTerrain;
    public bool adventure;
    public int radius;
    public float depth;
    public string tile;
    public HexEntry[] hexes = [];
    public PropEntry[] props = [];
    public Spot[] party = [];
    public Spot[] enemies = [];
    /// <summary>Null until chosen: EnsureEvents puts it on an enemy spot.</summary>
    public Spot mainEvent;
    /// <summary>Null until chosen (EnsureEvents spreads them out); empty means none.</summary>
    public Spot[] lesserEvents;

    public static MapFile Load(string path) => FromJson(File.ReadAllText(path), path);

    public static MapFile FromJson(string json, string source = null)
    {
        MapFile file;
        try { file = JsonConvert.DeserializeObject<MapFile>(json); }
        catch (JsonException e) { throw new InvalidDataException($"{source ?? "map"}: {e.Message}", e); }
        if (file == null) throw new InvalidDataException($"{source ?? "map"}: no map in it");
        // Only the events tell null apart from empty; every other list reads as empty.
        file.hexes ??= [];
        file.props ??= [];
        file.party ??= [];
        file.enemies ??= [];
        return file;
    }

    /// <summary>
    /// The same text for the same map, so two snapshots compare as strings; compact leaves out
    /// the line breaks (for sending).
    /// </summary>
    public string ToJson(bool compact = false) =>
        JsonConvert.SerializeObject(this, compact ? Formatting.None : Formatting.Indented);

    public void Save(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, ToJson());
    }

    /// <summary>
    /// Every hex of the map by its place: the radius hexagon (none for radius 0), then the listed
    /// hexes over it, a later entry over an earlier one, removed ones taken out.
    /// </summary>
    public Dictionary<(int q, int r), HexEntry> Layout()
    {
        var layout = new Dictionary<(int q, int r), HexEntry>();
        for (var q = -radius; radius > 0 && q <= radius; q++)
            for (var r = Math.Max(-radius, -q - radius); r <= Math.Min(radius, -q + radius); r++)
                layout[(q, r)] = new HexEntry { q = q, r = r };
        foreach (var h in hexes)
        {
            if (h.remove) layout.Remove((h.q, h.r));
            else layout[(h.q, h.r)] = h;
        }
        return layout;
    }

    /// <summary>
    /// Lists every hex of the layout in hexes, and drops the radius, so the entries the editor
    /// changes are the map's own and an erased hex stays erased.
    /// </summary>
    public void Normalize()
    {
        hexes = Layout().Values.ToArray();
        radius = 0;
    }

    /// <summary>
    /// A copy turned by turns × 60° about 0,0 (the way Quaternion.AngleAxis turns about up):
    /// hexes, objects with their turn and nudge, spots and events.
    /// </summary>
    public MapFile Turned(int turns)
    {
        var copy = FromJson(ToJson(true));
        var n = (turns % 6 + 6) % 6;
        if (n == 0) return copy;
        var a = n * 60 * Math.PI / 180;
        float cos = (float)Math.Cos(a), sin = (float)Math.Sin(a);
        foreach (var h in copy.hexes) (h.q, h.r) = Turn(h.q, h.r, n);
        foreach (var p in copy.props)
        {
            (p.q, p.r) = Turn(p.q, p.r, n);
            p.rot = (p.rot + n * 60) % 360;
            (p.dx, p.dz) = (p.dx * cos + p.dz * sin, -p.dx * sin + p.dz * cos);
        }
        foreach (var s in copy.party.Concat(copy.enemies).Concat(copy.lesserEvents ?? []).Append(copy.mainEvent))
            if (s != null) (s.q, s.r) = Turn(s.q, s.r, n);
        return copy;
    }

    /// <summary>One 60° step takes 1,0 to 0,1.</summary>
    private static (int, int) Turn(int q, int r, int n)
    {
        for (var i = 0; i < n; i++) (q, r) = (-r, q + r);
        return (q, r);
    }

    /// <summary>Whether a step from one height to the other is more than anyone can walk.</summary>
    public static bool Cliff(float from, float to) => Math.Abs(to - from) > MaxStep + 0.001f;

    public static int Distance(int q1, int r1, int q2, int r2) => MapBuilder.Distance(q1, r1, q2, r2);

    /// <summary>
    /// Fills in what is still unchosen: the main event on the first enemy spot that stands on
    /// ground, and the side events on free hexes, each as far as can be from the spots and the
    /// others.
    /// </summary>
    public void EnsureEvents()
    {
        var layout = Layout();
        bool Ground((int q, int r) at) => layout.TryGetValue(at, out var h) && !h.Impassable;
        mainEvent ??= enemies.FirstOrDefault(s => Ground((s.q, s.r))) is { } e ? new Spot { q = e.q, r = e.r } : null;
        if (lesserEvents != null) return;
        var taken = party.Concat(enemies).Append(mainEvent).Where(s => s != null).Select(s => (s.q, s.r)).ToList();
        var free = layout.Keys.Where(k => Ground(k) && !taken.Contains(k)).ToList();
        var chosen = new List<Spot>();
        while (chosen.Count < LesserEvents && free.Count > 0)
        {
            // Far from everything already standing, and the first such hex on a tie.
            var best = free.OrderByDescending(k => taken.Count == 0 ? 0 : taken.Min(t => Distance(k.q, k.r, t.q, t.r))).First();
            free.Remove(best);
            taken.Add(best);
            chosen.Add(new Spot { q = best.q, r = best.r });
        }
        lesserEvents = chosen.ToArray();
    }

    /// <summary>"", or what of the file is left out: objects off the hexes, spots and events off the walkable ones.</summary>
    public string CutOffNote()
    {
        var layout = Layout();
        bool Ground(Spot s) => layout.TryGetValue((s.q, s.r), out var h) && !h.Impassable;
        var parts = new List<string>();
        void Add(int n, string one, string many)
        {
            if (n > 0) parts.Add($"{n} {(n == 1 ? one : many)}");
        }
        Add(props.Count(p => !layout.ContainsKey((p.q, p.r))), "object", "objects");
        Add(party.Count(s => !Ground(s)), "hero spot", "hero spots");
        Add(enemies.Count(s => !Ground(s)), "enemy spot", "enemy spots");
        Add(mainEvent != null && !Ground(mainEvent) ? 1 : 0, "main event", "");
        Add((lesserEvents ?? []).Count(s => !Ground(s)), "side event", "side events");
        return parts.Count == 0 ? "" : "left out, with no hex to stand on: " + string.Join(", ", parts) + ".";
    }

    /// <summary>"", or what an adventure will make differently of the events.</summary>
    public string EventNote()
    {
        if (mainEvent == null) return "no main event: it needs an enemy spot to stand on.";
        var notes = new List<string>();
        if (!enemies.Any(s => s.q == mainEvent.q && s.r == mainEvent.r))
            notes.Add("the main event is on no enemy spot: the encounter's enemy stands on the enemy spot nearest it.");
        var onSpots = (lesserEvents ?? []).Count(s => party.Concat(enemies).Append(mainEvent).Any(o => o.q == s.q && o.r == s.r));
        if (onSpots > 0) notes.Add($"{onSpots} side event{(onSpots == 1 ? "" : "s")} on a spot or the main event left out.");
        return string.Join(" ", notes);
    }
}
