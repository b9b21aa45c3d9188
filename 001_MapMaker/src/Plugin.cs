/*
 * Serves as the BepInEx entry point. It binds the config entries, sets up MapPool, and sets up
 * MapNet and the menu card only when their optional plugins are loaded. It then creates a hidden
 * GameObject that survives scene loads and holds the Runner. Runner.Update ticks the battle and
 * menu every frame, closes the window and editor while the mod is disabled, and toggles the window
 * on the hotkey. Runner.OnGUI draws both under a scale matrix. Run and Try wrap coroutines and
 * actions so that failures are logged and reach MapWindow.Status and MapEditor.Message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using StolenRealmModAPI;
using UnityEngine;

namespace MapMaker
{
    /// <summary>
    /// Map Maker: add your own battlemaps (map files next to the mod) to the encounters,
    /// play a fight on one, or build one in the map editor and save it.
    /// </summary>
    [BepInDependency("com.stolenrealm.modapi")]
    [BepInDependency("com.belretec.modsmenu", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.belretec.modnet", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : StolenRealmMod
    {
        public const string PluginGuid = "com.belretec.mapmaker";
        public const string PluginName = "Map Maker";
        public const string PluginVersion = "0.13.0";

        internal static ManualLogSource ModLog;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<KeyboardShortcut> Hotkey;
        internal static ConfigEntry<float> UiSize;

        /// <summary>
        /// The runner is created lazily by EnsureRunner, and reused after that.
        /// </summary>
        private static Runner _runner;

        /// <summary>The folder the mod's dll is in.</summary>
        public static string Folder => System.IO.Path.GetDirectoryName(typeof(Plugin).Assembly.Location);

        /// <summary>
        /// The window and editor drawing scale: the UiSize setting, raised on screens taller than
        /// 1080p so nothing is tiny on a 4K screen.
        /// </summary>
        internal static float UiScale => Mathf.Max(0.5f, UiSize.Value * Mathf.Max(1f, Screen.height / 1080f));

        protected override void OnModLoaded()
        {
            ModLog = Logger;
            Enabled = Config.Bind("General", "Enabled", true, "Turn Map Maker on or off.");
            Hotkey = Config.Bind("General", "Hotkey", new KeyboardShortcut(KeyCode.F8),
                "Opens the Map Maker window. (F7 is UnityExplorer's.)");
            UiSize = Config.Bind("General", "Window size", 1f,
                new ConfigDescription("Size of the Map Maker window and editor panel.",
                    new AcceptableValueRange<float>(0.6f, 2f)));
            MapAdventure.Enabled = Config.Bind("Adventures", "Adventure maps", true,
                "When the party chooses a fight at a nav circle, the room that rises may be a random " +
                "custom map of the island's terrain that has \"adventure\": true in its file; its " +
                "encounter is fought there (bosses and story battles stay as they are). Host or single " +
                "player; in multiplayer everyone needs this mod and ModNet.");
            MapAdventure.FixedChance = Config.Bind("Adventures", "Fixed map chance", 0,
                new ConfigDescription("0: a fair share, each adventure map of the island's terrain as " +
                    "likely as each of the game's own room layouts (1 map and 9 layouts: 1 room in 10). " +
                    "1 to 100: that many rooms out of 100 are a custom map instead.",
                    new AcceptableValueRange<int>(0, 100)));
            MapPool.Init(Info.Metadata);
            // These are soft dependencies, checked in Chainloader.PluginInfos, so the mod still
            // loads when ModNet or ModsMenu is absent.
            if (Chainloader.PluginInfos.ContainsKey("com.belretec.modnet")) MapNet.Init();
            if (Chainloader.PluginInfos.ContainsKey("com.belretec.modsmenu")) MenuCard.Register();
            // The runner is created at load so that its Update ticks start before any coroutine is
            // run.
            EnsureRunner();
            Logger.LogInfo($"{PluginName} v{PluginVersion} loaded. Maps: {string.Join(", ", MapBuilder.Maps())}");
        }

        /// <summary>Start a coroutine on the runner, turning any error into a status line.</summary>
        public static void Run(IEnumerator routine, string what, bool quiet = false)
        {
            EnsureRunner().StartCoroutine(Guard(routine, what, quiet));
        }

        private static Runner EnsureRunner()
        {
            if (_runner != null) return _runner;
            // HideAndDontSave together with DontDestroyOnLoad keeps the runner out of the
            // hierarchy and alive across scene changes.
            var go = new GameObject("MapMaker") { hideFlags = HideFlags.HideAndDontSave };
            UnityEngine.Object.DontDestroyOnLoad(go);
            return _runner = go.AddComponent<Runner>();
        }

        /// <summary>
        /// The routine is stepped by hand because C# forbids a yield return inside a try that has a
        /// catch. Only MoveNext and Current run inside the try, and the value is yielded outside
        /// it, so Unity still waits on whatever the routine yields.
        /// </summary>
        private static IEnumerator Guard(IEnumerator routine, string what, bool quiet)
        {
            while (true)
            {
                object current;
                try
                {
                    if (!routine.MoveNext()) yield break;
                    current = routine.Current;
                }
                catch (Exception e)
                {
                    ModLog.LogWarning($"MapMaker: {what} failed: {e}");
                    // A quiet routine only logs its failure.
                    if (quiet) yield break;
                    // The message goes to both status lines, and the window is opened so the
                    // failure is seen.
                    MapWindow.Status = MapEditor.Message = $"The {what} failed: {e.Message}";
                    MapWindow.Show();
                    yield break;
                }
                yield return current;
            }
        }

        internal static void Try(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                ModLog.LogWarning($"MapMaker: {e}");
                // Unlike Guard, Try does not open the window. The message shows wherever the
                // window or editor is already visible.
                MapWindow.Status = MapEditor.Message = e.Message;
            }
        }

        private sealed class Runner : MonoBehaviour
        {
            /// <summary>
            /// The text of the last logged exception, used to stop a per-frame error from flooding
            /// the log.
            /// </summary>
            private string _lastError;

            private void Update()
            {
                try
                {
                    // These two ticks run before the Enabled check, so they keep running while the
                    // mod is switched off.
                    MapBattle.Tick();
                    MapMenu.Tick();
                    if (!Enabled.Value)
                    {
                        if (MapWindow.Visible) MapWindow.Show(false);
                        if (MapEditor.Open) MapEditor.Close(true);
                        return;
                    }

                    // The hotkey is ignored while the editor or the game's text input is being
                    // typed in.
                    if (Hotkey.Value.IsDown() && !MapEditor.Typing && !Typing()) MapWindow.Toggle();

                    MapEditor.Update();
                    Icons.Tick();
                }
                catch (Exception e) { LogOnce(e); }
            }

            private void OnGUI()
            {
                if (!MapWindow.Visible && !MapEditor.Open) return;
                try
                {
                    var saved = GUI.matrix;
                    var s = Plugin.UiScale;
                    // The window and editor are laid out in unscaled units. The matrix scales them
                    // by UiScale, and the saved matrix is restored afterwards.
                    GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1));
                    MapWindow.Draw();
                    MapEditor.Draw();
                    GUI.matrix = saved;
                }
                catch (Exception e) { LogOnce(e); }
            }

            private void LogOnce(Exception e)
            {
                // The same exception repeating every frame is logged once, and a different error
                // is logged again.
                if (e.ToString() == _lastError) return;
                _lastError = e.ToString();
                ModLog.LogError(e);
            }

            private static bool Typing()
            {
                var mm = MessageWindowManager.instance;
                // A keyboardControl of 0 means no IMGUI field has focus, so the focus belongs to
                // the game's own text input.
                return mm != null && mm.TextInputIsFocused && GUIUtility.keyboardControl == 0;
            }
        }
    }
}
