// The example host of the Map Maker mod: it does the host's part on the stand-in engine and game
// (stubs/) and no more. It loads the plugin as BepInEx would, from its folder (the mod's dll next to
// a maps folder), runs frames, feeds the input given on the command line, and prints what the mod
// logs and what its windows show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MapMaker.Host;

public static class ModHost
{
    private const string Usage =
        "ModHost [--mod-dir DIR] [input ...]\n" +
        "  --mod-dir DIR   the plugin's folder: the mod's dll is put there, its maps are DIR/maps\n" +
        "                  (default: the host's own folder); the settings go to DIR/config\n" +
        "  input, in order, each followed by a few frames:\n" +
        "    F8, Delete, ctrl+z, shift+r   a key (a KeyCode name), with ctrl / shift held\n" +
        "    click:LABEL                   the button or toggle with that text (a shown menu button too)\n" +
        "    type:LABEL=TEXT               TEXT typed into the text field after the label LABEL\n" +
        "    hover:Q,R                     the mouse over the built map's hex Q,R\n" +
        "    mouse:0 / mouse:1             a left / right click where the mouse is\n" +
        "    press:N / release:N           mouse button N held down / let go (a drag: press:0 hover:1,0 release:0)\n" +
        "    point:TEXT                    the mouse over where a window shows TEXT (e.g. an object's name)\n" +
        "    wait:N                        N more frames\n" +
        "    town / island:TERRAIN         the party goes to town / onto a quest island\n" +
        "    circle:TYPE                   the party picks an option of the navigation circle shown (printed as\n" +
        "                                  'circle: Combat, Rest, ...' when it shows)\n" +
        "    encounter                     the party meets the encounter of the last room shown\n" +
        "    endturn / won                 the heroes end their placement turn / the battle is won\n" +
        "    leave                         the rooms left behind fall\n" +
        "    modsmenu / modsmenu:LABEL     the Mods menu's Map Maker card / its button or toggle with that text, then\n" +
        "                                  the card again (needs --with com.belretec.modsmenu)\n" +
        "    set:SECTION.KEY=VALUE         a setting changed while the game runs (set:General.Enabled=false)\n" +
        "    call:TYPE.METHOD[:A,B]        a public static call of the mod, as from the game's console; a prop\n" +
        "                                  argument is the index of a prop of the map being edited\n" +
        "                                  (call:MapMaker.MapProbe.Heights, call:MapMaker.MapEditor.Move:0,1,-1)\n" +
        "    guest                         another player's game joins on the same island over ModNet (a second\n" +
        "                                  copy of the game and the mod, from DIR/guest; its log lines start 'guest')\n" +
        "  --with GUID     another mod loaded beside it (com.belretec.modnet, com.belretec.modsmenu)";

    public static int Main(string[] args)
    {
        var modDir = AppContext.BaseDirectory;
        var inputs = new List<string>();
        var mods = new List<string>();
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--mod-dir" && i + 1 < args.Length) modDir = Path.GetFullPath(args[++i]);
            else if (args[i] == "--with" && i + 1 < args.Length) mods.Add(args[++i]);
            else if (args[i] is "-h" or "--help") { Console.WriteLine(Usage); return 0; }
            else inputs.Add(args[i]);
        }
        Install(modDir);
        Start(modDir, mods.ToArray());
        Console.WriteLine("main menu: " + string.Join("  ", Buttons().Select(b => $"[{b.text}]")));
        var shown = Print("");
        var offered = GameStandIn.Navigation.Offered;
        foreach (var input in inputs)
        {
            Console.WriteLine($"> {input}");
            try { Step(input); }
            catch (Exception e) when (e is FormatException or ArgumentException)
            {
                Console.WriteLine($"ModHost: {e.Message}\n{Usage}");
                return 2;
            }
            shown = Print(shown);
            if (GameStandIn.Navigation.Offered != offered && (offered = GameStandIn.Navigation.Offered).Count > 0)
                Console.WriteLine("circle: " + string.Join(", ", offered));
        }
        return 0;
    }

    /// <summary>Puts the mod's dll (built next to the host) in the plugin's folder, as a player would.</summary>
    private static void Install(string modDir)
    {
        var dll = Path.Combine(AppContext.BaseDirectory, "MapMakerMod.dll");
        var into = Path.Combine(modDir, "MapMakerMod.dll");
        if (Path.GetFullPath(dll) == Path.GetFullPath(into)) return;
        Directory.CreateDirectory(modDir);
        File.Copy(dll, into, true);
    }

    /// <summary>
    /// The game at its main menu, with the other mods the loader lists, then every plugin in the folder
    /// made as BepInEx makes it: a component on its own object, which wakes it.
    /// </summary>
    public static List<BaseUnityPlugin> Start(string modDir, params string[] mods)
    {
        GameStandIn.Boot();
        _modDir = modDir;
        foreach (var guid in mods) GameStandIn.AddMod(guid, guid, "1.0.0");
        Paths.ConfigPath = Path.Combine(modDir, "config");
        var plugins = _plugins = new List<BaseUnityPlugin>();
        foreach (var dll in Directory.GetFiles(modDir, "*.dll").OrderBy(f => f))
        {
            Type[] types;
            try { types = Load(dll).GetTypes(); }
            catch (Exception) { continue; }                      // not a plugin's assembly
            foreach (var t in types.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)
                                               && t.IsDefined(typeof(BepInPlugin), false)))
                plugins.Add((BaseUnityPlugin)new GameObject(t.FullName).AddComponent(t));
        }
        StandIn.Frames(2);
        return plugins;
    }

    /// <summary>The uGUI buttons shown, in the order they stand, with their text.</summary>
    private static List<(Button button, string text)> Buttons() =>
        UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null)
            .SelectMany(g => g.GetComponentsInChildren<Button>())
            .Select(b => (b, b.GetComponentInChildren<TextMeshProUGUI>()?.text)).ToList();

    /// <summary>A setting changed while the game runs, as a configuration manager changes it.</summary>
    private static void Set(string setting)
    {
        var (dot, eq) = (setting.IndexOf('.'), setting.IndexOf('='));
        if (dot < 0 || eq < dot) throw new FormatException($"'set:{setting}': set:SECTION.KEY=VALUE");
        var entry = _plugins.Select(p => p.Config[setting[..dot], setting[(dot + 1)..eq]]).FirstOrDefault(e => e != null)
            ?? throw new ArgumentException($"'set:{setting}': no setting {setting[..eq]}");
        entry.SetSerializedValue(setting[(eq + 1)..]);
    }

    /// <summary>A prop argument of a call: the prop of that index in the map being edited.</summary>
    private static object Prop(Assembly mod, string index)
    {
        var file = mod.GetType("MapMaker.MapEditor").GetProperty("File").GetValue(null);
        var props = (Array)file?.GetType().GetField("props").GetValue(file);
        var i = int.Parse(index, CultureInfo.InvariantCulture);
        if (props == null || i < 0 || i >= props.Length)
            throw new ArgumentException($"no prop {index} in a map being edited ({props?.Length ?? 0} props)");
        return props.GetValue(i);
    }

    /// <summary>
    /// An assembly of the plugin's folder, in the load context the host runs in: one already loaded
    /// there (the guest's copies are), else loaded from the folder.
    /// </summary>
    private static Assembly Load(string dll)
    {
        var context = AssemblyLoadContext.GetLoadContext(typeof(ModHost).Assembly);
        return context.Assemblies.FirstOrDefault(a => a.GetName().Name == Path.GetFileNameWithoutExtension(dll))
            ?? (context == AssemblyLoadContext.Default ? Assembly.LoadFrom(dll) : context.LoadFromAssemblyPath(dll));
    }

    /// <summary>The guest's game, stepped after each frame of this one.</summary>
    private static MethodInfo _guestFrame;
    private static string _modDir;
    private static List<BaseUnityPlugin> _plugins = [];
    private static readonly string[] GuestCopies = ["UnityEngine", "Assembly-CSharp", "BepInEx", "MapMakerMod", "ModHost"];

    private sealed class GuestContext(string dir) : AssemblyLoadContext("guest")
    {
        protected override Assembly Load(AssemblyName name) =>
            GuestCopies.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(dir, name.Name + ".dll")) : null;
    }

    /// <summary>Another player's game: the engine, the game and the mod copied to DIR/guest and loaded there on their own; this game hosts.</summary>
    private static void AddGuest(string modDir)
    {
        var dir = Directory.CreateDirectory(Path.Combine(modDir, "guest")).FullName;
        foreach (var name in GuestCopies) File.Copy(Path.Combine(AppContext.BaseDirectory, name + ".dll"), Path.Combine(dir, name + ".dll"), true);
        var guest = new GuestContext(dir).LoadFromAssemblyPath(Path.Combine(dir, "ModHost.dll")).GetType(typeof(ModHost).FullName, true);
        var terrain = PortalManager.Instance.CurrentIsland ? PortalManager.Instance.CurrentIsland.TerrainType : TerrainType.FreewindForest;
        guest.GetMethod(nameof(Join)).Invoke(null, [dir, terrain.ToString()]);
        _guestFrame = guest.GetMethod(nameof(GuestFrame));
        GameStandIn.Multiplayer(true, 1, "Host");
    }

    /// <summary>In the guest's copy: its game with ModNet, on the host's island's terrain, as player 2.</summary>
    public static void Join(string dir, string terrain)
    {
        BepInEx.Logging.Logger.ToConsole = false;
        BepInEx.Logging.Logger.LogEvent += (_, e) => Console.WriteLine("guest " + e);
        Start(dir, ModNet.ModNetApi.Guid);
        GameStandIn.Island(Enum.Parse<TerrainType>(terrain));
        GameStandIn.Multiplayer(false, 2, "Guest");
    }

    public static void GuestFrame() => StandIn.Frame();

    /// <summary>Frames of this game, each followed by one of the guest's.</summary>
    private static void Frames(int n)
    {
        for (var i = 0; i < n; i++) { StandIn.Frame(); _guestFrame?.Invoke(null, null); }
    }

    /// <summary>Feeds one input, then runs the frames it takes.</summary>
    public static void Step(string input)
    {
        var (kind, arg) = input.IndexOf(':') is var at and > 0 ? (input[..at], input[(at + 1)..]) : (input, "");
        switch (kind.ToLowerInvariant())
        {
            case "click":
                var button = Buttons().FirstOrDefault(b => b.text == arg).button;
                if (button) button.onClick.Invoke();
                else StandIn.ClickControl(arg);
                break;
            case "type":
                var eq = arg.IndexOf('=');
                if (eq < 0) throw new FormatException($"'{input}': type:LABEL=TEXT");
                StandIn.TypeInto(arg[..eq], arg[(eq + 1)..]);
                break;
            case "hover": Hover(arg); break;
            case "mouse": StandIn.ClickMouse(int.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "press": StandIn.PressMouse(int.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "release": StandIn.ReleaseMouse(int.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "point":
                var shown = StandIn.WhereShown(arg) ?? throw new ArgumentException($"'{input}': no '{arg}' is shown");
                StandIn.MoveMouseGui(shown.x + shown.width / 2, shown.y + shown.height / 2);
                break;
            case "wait": Frames(int.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "guest": AddGuest(_modDir); break;
            case "town": GameStandIn.EnterTown(); break;
            case "island": GameStandIn.Island(Enum.Parse<TerrainType>(arg == "" ? "FreewindForest" : arg, true)); break;
            case "circle": GameStandIn.Navigation.Pick(Enum.Parse<MapNodeSystem.NodeType>(arg, true)); break;
            case "encounter": GameStandIn.Encounter(TerrainManager.instance.GeneratedRooms.Last(r => !r.IsHidden && !r.Removed).MainEventNode); break;
            case "endturn": foreach (var hero in NetworkingManager.Instance.MyPartyCharacters) hero.PlayerMovement.EndTurn(); break;
            case "won": GameLogic.instance.EndBattle(); break;
            case "leave": TerrainManager.instance.RemoveRooms(); break;
            case "modsmenu": Card(arg); break;
            case "set": Set(arg); break;
            case "call": Call(arg); break;
            default: Keys(input); break;
        }
        Frames(3);
    }

    /// <summary>A key tap, with Ctrl or Shift held around it for "ctrl+z" or "shift+r".</summary>
    private static void Keys(string input)
    {
        var parts = input.Split('+');
        var held = parts[..^1].Select(m => m.ToLowerInvariant() switch
        {
            "ctrl" => KeyCode.LeftControl,
            "shift" => KeyCode.LeftShift,
            _ => throw new FormatException($"'{input}': no modifier '{m}' (ctrl, shift)"),
        }).ToList();
        if (!Enum.TryParse<KeyCode>(parts[^1], true, out var key))
            throw new FormatException($"'{input}': no such key or input");
        foreach (var m in held) StandIn.PressKey(m);
        StandIn.TapKey(key);
        Frames(1);
        foreach (var m in held) StandIn.ReleaseKey(m);
    }

    /// <summary>The mouse over hex q,r of the map the mod has built, through the main camera.</summary>
    private static void Hover(string qr)
    {
        var p = qr.Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        var builder = Load("MapMakerMod.dll")
            .GetType("MapMaker.MapBuilder", true);
        if (!(bool)builder.GetProperty("Ready").GetValue(null)) throw new ArgumentException($"'hover:{qr}': no map is built");
        var hex = builder.GetMethod("HexAt").Invoke(null, [p[0], p[1]]);
        var height = hex?.GetType().GetField("height").GetValue(hex) as float? ?? 0f;
        var world = (Vector3)builder.GetMethod("WorldOf").Invoke(null, [p[0], p[1], height]);
        var screen = Camera.main.WorldToScreenPoint(world);
        StandIn.MoveMouse(screen.x, screen.y);
    }

    /// <summary>The Mods menu's card of the mod, after a press on its button or toggle with that label.</summary>
    private static void Card(string label)
    {
        var card = ModsMenu.ModsMenuApi.Show("com.belretec.mapmaker");
        if (label != "")
        {
            var toggle = card.Toggle(label);
            if (toggle) toggle.isOn = !toggle.isOn;
            else (card.Button(label) ?? throw new ArgumentException($"'modsmenu:{label}': no such button or toggle on the card")).onClick.Invoke();
            card = ModsMenu.ModsMenuApi.Show("com.belretec.mapmaker");
        }
        Console.WriteLine(string.Join("\n", card.Rows));
    }

    /// <summary>
    /// A public static method of the mod called as from the game's console, its arguments given as text
    /// (the rest keep their defaults); what it returns is printed, and a coroutine runs on the mod's runner.
    /// </summary>
    private static void Call(string call)
    {
        var parts = call.Split(':', 2);
        var dot = parts[0].LastIndexOf('.');
        var mod = Load("MapMakerMod.dll");
        var method = mod.GetType(parts[0][..dot], true).GetMethods().FirstOrDefault(m => m.IsStatic && m.Name == parts[0][(dot + 1)..])
            ?? throw new ArgumentException($"'{call}': no public static method {parts[0]}");
        var given = parts.Length > 1 ? parts[1].Split(',') : [];
        var args = method.GetParameters().Select((p, i) => i >= given.Length ? Type.Missing
            : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, given[i], true)
            : p.ParameterType.Name == "PropEntry" ? Prop(mod, given[i])
            : Convert.ChangeType(given[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        object result;
        try { result = method.Invoke(null, BindingFlags.OptionalParamBinding, null, args, CultureInfo.InvariantCulture); }
        catch (TargetInvocationException e) { Console.WriteLine($"{parts[0]}: {e.InnerException.GetType().Name}: {e.InnerException.Message}"); return; }
        if (result is System.Collections.IEnumerator routine) mod.GetType("MapMaker.Plugin").GetMethod("Run").Invoke(null, [routine, parts[0], false]);
        else Console.WriteLine(result is IEnumerable<string> lines ? string.Join("\n", lines) : result?.ToString() ?? "(done)");
    }

    /// <summary>Prints what the windows show when it differs from what was printed before.</summary>
    private static string Print(string before)
    {
        var now = StandIn.ShownText;
        if (now != before) Console.WriteLine(now.Length > 0 ? now : "(no window open)");
        return now;
    }
}
