// Plain stand-ins for the game's mod API (StolenRealmModAPI) and for the ModNet and ModsMenu mods,
// written for this project with only the members the Map Maker mod calls. Not their code.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StolenRealmModAPI
{
    /// <summary>
    /// The base of a mod: when the plugin wakes, its assembly's Harmony patches are applied under its
    /// GUID, then OnModLoaded runs. A plugin made again in the same process (a test after another) keeps
    /// the patches its assembly already has.
    /// </summary>
    public abstract class StolenRealmMod : BaseUnityPlugin
    {
        protected void Awake()
        {
            var mine = GetType().Assembly;
            // This copy's game methods already patched under this mod's GUID: Harmony keeps the patches
            // themselves by module id, which every copy of one dll shares, so only the originals tell.
            bool patched = Harmony.GetAllPatchedMethods().Any(m => m.DeclaringType?.Assembly == typeof(StolenRealmMod).Assembly
                && Harmony.GetPatchInfo(m)?.Owners.Contains(Info.Metadata.GUID) == true);
            try { if (!patched) new Harmony(Info.Metadata.GUID).PatchAll(mine); }
            catch (Exception e)
            {
                Logger.LogError($"{Info.Metadata.Name}: its Harmony patches could not be applied: {e}");
                throw;
            }
            OnModLoaded();
        }

        protected virtual void OnModLoaded() { }
    }
}

namespace ModNet
{
    /// <summary>A player on the bus.</summary>
    public class NetPlayer
    {
        private readonly Func<string, string, bool> _has;

        internal NetPlayer(int ownerId, string name, bool isMe, Func<string, string, bool> has)
        {
            OwnerId = ownerId;
            Name = name;
            IsMe = isMe;
            _has = has;
        }

        public int OwnerId { get; }
        public string Name { get; }
        public bool IsMe { get; }
        /// <summary>Whether that player's game has the plugin loaded in that version.</summary>
        public bool Has(string guid, string version) => _has(guid, version);
    }

    public class NetMessage
    {
        internal NetMessage(NetPlayer sender, string payload) { Sender = sender; Payload = payload; }
        public NetPlayer Sender { get; }
        public int SenderOwnerId => Sender.OwnerId;
        public string Payload { get; }
    }

    /// <summary>
    /// ModNet as an in-memory bus between the game copies loaded in this process (each copy of this
    /// assembly, in its own load context, is one player). The bus lives in the process's AppDomain
    /// data and holds BCL types only: per player its id, its name, its plugin check and its delivery.
    /// Join puts this copy on the bus; Send hands the text to every other player's handler of the
    /// channel at once.
    /// </summary>
    public static class ModNetApi
    {
        public const string Guid = "com.belretec.modnet";
        private const string BusKey = "ModNet.bus";
        private static readonly Dictionary<string, Action<NetMessage>> Handlers = new Dictionary<string, Action<NetMessage>>();
        private static object[] _me;

        /// <summary>Set by Join and Leave; a test may set it to mimic the time after joining.</summary>
        public static bool Ready { get; set; }

        private static List<object[]> Bus
        {
            get
            {
                lock (typeof(AppDomain))
                {
                    if (!(AppDomain.CurrentDomain.GetData(BusKey) is List<object[]> bus))
                        AppDomain.CurrentDomain.SetData(BusKey, bus = new List<object[]>());
                    return bus;
                }
            }
        }

        /// <summary>This copy joins the bus as that player (leaving first if it was on it).</summary>
        public static void Join(int ownerId, string name)
        {
            Leave();
            _me = new object[] { ownerId, name, (Func<string, string, bool>)HasHere, (Action<int, string, string>)Receive };
            var bus = Bus;
            lock (bus) bus.Add(_me);
            Ready = true;
        }

        public static void Leave()
        {
            if (_me != null) { var bus = Bus; lock (bus) bus.Remove(_me); }
            _me = null;
            Ready = false;
        }

        /// <summary>A new game: off the bus, no handlers.</summary>
        internal static void Reset()
        {
            Leave();
            Handlers.Clear();
        }

        /// <summary>Every player on the bus, this one included, or none while this copy is off it.</summary>
        public static IEnumerable<NetPlayer> Players
        {
            get
            {
                if (_me == null) return new NetPlayer[0];
                var bus = Bus;
                lock (bus) return bus.Select(p => new NetPlayer((int)p[0], (string)p[1], p == _me, (Func<string, string, bool>)p[2])).ToList();
            }
        }

        public static bool EveryoneHas(string guid, string version) => Players.All(p => p.Has(guid, version));

        public static void Register(string channel, Action<NetMessage> handler) => Handlers[channel] = handler;

        /// <summary>To every other player on the bus, or to those whose ids are listed.</summary>
        public static void Send(string channel, string payload, int[] to)
        {
            if (_me == null) return;
            List<object[]> others;
            var bus = Bus;
            lock (bus) others = bus.Where(p => p != _me && (to == null || to.Contains((int)p[0]))).ToList();
            foreach (var p in others) ((Action<int, string, string>)p[3])((int)_me[0], channel, payload);
        }

        private static void Receive(int sender, string channel, string payload)
        {
            if (!Handlers.TryGetValue(channel, out var handler)) return;
            var from = Players.FirstOrDefault(p => p.OwnerId == sender);
            handler(new NetMessage(from ?? new NetPlayer(sender, "player " + sender, false, (g, v) => false), payload));
        }

        private static bool HasHere(string guid, string version) =>
            Chainloader.PluginInfos.TryGetValue(guid, out var info) && info?.Metadata != null && info.Metadata.Version.ToString() == version;
    }
}

namespace ModsMenu
{
    /// <summary>The Mods menu's Options page: each mod adds a card, built by its callback whenever the page is shown.</summary>
    public static class ModsMenuApi
    {
        public const string Guid = "com.belretec.modsmenu";
        private static readonly Dictionary<string, Action<SectionBuilder>> Sections = new Dictionary<string, Action<SectionBuilder>>();
        private static readonly Dictionary<string, SectionBuilder> Shown = new Dictionary<string, SectionBuilder>();

        public static void AddSection(string guid, Action<SectionBuilder> build) => Sections[guid] = build;

        /// <summary>A new game: no cards.</summary>
        internal static void Reset()
        {
            Sections.Clear();
            Shown.Clear();
        }

        /// <summary>Builds the mod's card afresh (the one shown before goes) and returns it.</summary>
        public static SectionBuilder Show(string guid)
        {
            if (Shown.TryGetValue(guid, out var old) && old.Card) UnityEngine.Object.DestroyImmediate(old.Card);
            var card = new SectionBuilder(guid);
            Shown[guid] = card;
            Sections[guid](card);
            return card;
        }
    }

    /// <summary>
    /// One card: each row is a child of Card, in order, with its text in Rows ("## subheader",
    /// "label", "[button]", "[x] toggle" / "[ ] toggle" as built). A toggle's object is named
    /// "Options Checkbox (&lt;label&gt;)".
    /// </summary>
    public class SectionBuilder
    {
        internal SectionBuilder(string guid) { Card = new GameObject("Options Card (" + guid + ")"); }

        public GameObject Card { get; }
        public List<string> Rows { get; } = new List<string>();

        public SectionBuilder AddSubheader(string text)
        {
            Row("Options Subheader", text, "## " + text);
            return this;
        }

        public SectionBuilder AddLabel(string text)
        {
            Row("Options Label", text, text);
            return this;
        }

        public SectionBuilder AddButton(string text, Action onClick)
        {
            Row("Options Button (" + text + ")", text, "[" + text + "]").AddComponent<Button>().onClick.AddListener(() => onClick());
            return this;
        }

        public SectionBuilder AddToggle(string label, Func<bool> get, Action<bool> set)
        {
            var on = get();
            var toggle = Row("Options Checkbox (" + label + ")", label, (on ? "[x] " : "[ ] ") + label).AddComponent<Toggle>();
            toggle.SetIsOnWithoutNotify(on);
            toggle.onValueChanged.AddListener(value => set(value));
            return this;
        }

        public Button Button(string text) => RowNamed("Options Button (" + text + ")")?.GetComponent<Button>();
        public Toggle Toggle(string label) => RowNamed("Options Checkbox (" + label + ")")?.GetComponent<Toggle>();

        private Transform RowNamed(string name) => Card.transform.Cast<Transform>().FirstOrDefault(t => t.name == name);

        // A row: a child of Card holding its text, listed in Rows as shown.
        private GameObject Row(string name, string text, string shown)
        {
            Rows.Add(shown);
            var row = new GameObject(name);
            row.transform.SetParent(Card.transform, false);
            var label = new GameObject("Text");
            label.transform.SetParent(row.transform, false);
            label.AddComponent<TextMeshProUGUI>().text = text;
            return row;
        }
    }
}
