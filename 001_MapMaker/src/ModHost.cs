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
using BepInEx;
using UnityEngine;

namespace MapMaker.Host;

public static class ModHost
{
    private const string Usage =
        "ModHost [--mod-dir DIR] [input ...]\n" +
        "  --mod-dir DIR   the plugin's folder: the mod's dll is put there, its maps are DIR/maps\n" +
        "                  (default: the host's own folder); the settings go to DIR/config\n" +
        "  input, in order, each followed by a few frames:\n" +
        "    F8, Delete, ctrl+z, shift+r   a key (a KeyCode name), with ctrl / shift held\n" +
        "    click:LABEL                   the button or toggle with that text\n" +
        "    type:LABEL=TEXT               TEXT typed into the text field after the label LABEL\n" +
        "    hover:Q,R                     the mouse over the built map's hex Q,R\n" +
        "    mouse:0 / mouse:1             a left / right click where the mouse is\n" +
        "    press:N / release:N           mouse button N held down / let go (a drag: press:0 hover:1,0 release:0)\n" +
        "    point:TEXT                    the mouse over where a window shows TEXT (e.g. an object's name)\n" +
        "    wait:N                        N more frames\n" +
        "    town / island:TERRAIN         the party goes to town / onto a quest island";

    public static int Main(string[] args)
    {
        var modDir = AppContext.BaseDirectory;
        var inputs = new List<string>();
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--mod-dir" && i + 1 < args.Length) modDir = Path.GetFullPath(args[++i]);
            else if (args[i] is "-h" or "--help") { Console.WriteLine(Usage); return 0; }
            else inputs.Add(args[i]);
        }
        Install(modDir);
        Start(modDir);
        var shown = Print("");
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
    /// The game at its main menu, then every plugin in the folder made as BepInEx makes it: a
    /// component on its own object, which wakes it.
    /// </summary>
    public static List<BaseUnityPlugin> Start(string modDir)
    {
        GameStandIn.Boot();
        Paths.ConfigPath = Path.Combine(modDir, "config");
        var plugins = new List<BaseUnityPlugin>();
        foreach (var dll in Directory.GetFiles(modDir, "*.dll").OrderBy(f => f))
        {
            Type[] types;
            try { types = Assembly.LoadFrom(dll).GetTypes(); }
            catch (Exception) { continue; }                      // not a plugin's assembly
            foreach (var t in types.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)
                                               && t.IsDefined(typeof(BepInPlugin), false)))
                plugins.Add((BaseUnityPlugin)new GameObject(t.FullName).AddComponent(t));
        }
        StandIn.Frames(2);
        return plugins;
    }

    /// <summary>Feeds one input, then runs the frames it takes.</summary>
    public static void Step(string input)
    {
        var (kind, arg) = input.IndexOf(':') is var at and > 0 ? (input[..at], input[(at + 1)..]) : (input, "");
        switch (kind.ToLowerInvariant())
        {
            case "click": StandIn.ClickControl(arg); break;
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
            case "wait": StandIn.Frames(int.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "town": GameStandIn.EnterTown(); break;
            case "island": GameStandIn.Island(Enum.Parse<TerrainType>(arg == "" ? "FreewindForest" : arg, true)); break;
            default: Keys(input); break;
        }
        StandIn.Frames(3);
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
        StandIn.Frame();
        foreach (var m in held) StandIn.ReleaseKey(m);
    }

    /// <summary>The mouse over hex q,r of the map the mod has built, through the main camera.</summary>
    private static void Hover(string qr)
    {
        var p = qr.Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        var builder = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "MapMakerMod")
            .GetType("MapMaker.MapBuilder", true);
        var hex = builder.GetMethod("HexAt").Invoke(null, [p[0], p[1]]);
        var height = hex?.GetType().GetField("height").GetValue(hex) as float? ?? 0f;
        var world = (Vector3)builder.GetMethod("WorldOf").Invoke(null, [p[0], p[1], height]);
        var screen = Camera.main.WorldToScreenPoint(world);
        StandIn.MoveMouse(screen.x, screen.y);
    }

    /// <summary>Prints what the windows show when it differs from what was printed before.</summary>
    private static string Print(string before)
    {
        var now = StandIn.ShownText;
        if (now != before) Console.WriteLine(now.Length > 0 ? now : "(no window open)");
        return now;
    }
}
