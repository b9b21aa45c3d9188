/*
 * Shares the host's map with the other players through ModNet messages on one channel. The host
 * turns a MapFile into JSON, encodes it as Base64 and sends it as numbered chunks. It then sends
 * an order carrying the same short id: "build" with anchor and origin, or "room" with an encoded
 * plan. After that it waits up to 20 s for each other player's "built" reply. Clients collect
 * chunks by index, rebuild and apply the file in a coroutine when the order arrives, and answer
 * "ok" or "fail" with the error text. "remove" and "unroom" follow the host's removal and undo.
 * ModNet types appear only inside Bridge, and the send paths reach it only after Init has set
 * _available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace MapMaker
{
    // The host's map on everyone's floor, over ModNet. No ModNet: solo play, nothing shares.
    internal static class MapNet
    {
        private const string Channel = "mapmaker";
        /// <summary>
        /// Measured in Base64 characters; 2000 characters give (2000 + 899) / 900 = 3 chunks of
        /// 900, 900 and 200.
        /// </summary>
        private const int ChunkSize = 900;
        /// <summary>
        /// Set only by Init; the send paths check it, so Bridge isn't reached when Init hasn't run.
        /// </summary>
        private static bool _available;        // ModNet on this client

        // the host: who answered a map and how
        private static readonly Dictionary<int, string> Answers = new Dictionary<int, string>();
        /// <summary>
        /// The id whose answers the host is collecting; a "built" reply with any other id is
        /// ignored, and it is null between sends.
        /// </summary>
        private static string _pendingId;

        // on a client: the map that's coming
        private static string _incomingId;
        /// <summary>
        /// The chunk total announced by the first chunk seen with the current id.
        /// </summary>
        private static int _incomingCount;
        /// <summary>
        /// Chunk index to Base64 piece; nulled after every build attempt, so a new map has to
        /// arrive before the next build.
        /// </summary>
        private static Dictionary<int, string> _incoming;

        internal static void Init()
        {
            _available = true;
            Bridge.Hook();
        }

        /// <summary>
        /// True in any non-single-player game, whether or not ModNet is loaded.
        /// </summary>
        internal static bool Multiplayer
        {
            get { return NetworkingManager.Instance != null && !NetworkingManager.Instance.IsPlayingAsSinglePlayer; }
        }

        internal static bool HasOthers { get { return Multiplayer && _available && Bridge.OtherPlayers().Count > 0; } }

        // null when the room map can be shared, or when not in multiplayer
        internal static string CannotShare()
        {
            if (!Multiplayer) return null;
            if (!_available) return "Map battles in multiplayer need the ModNet mod.";
            return Bridge.CannotShare();
        }

        // builds the map here, then sends it to the other players in pieces; if any of
        // them can't build it, the host's map is removed too
        internal static System.Collections.IEnumerator BuildEverywhere(MapFile file)
        {
            // Builds here first; in solo play or without ModNet that is all.
            MapBuilder.Build(file);
            if (!Multiplayer || !_available) yield break;
            // Read after Build so the clients receive the placement the host's build produced.
            var anchor = MapBuilder.Anchor;
            var origin = MapBuilder.Origin;
            // If a player can't build, the map is removed on every side before Send throws.
            var send = Send(file,
                id => string.Format("build|{0}|{1}|{2}|{3}|{4}", id, anchor.Item1, anchor.Item2, origin.Item1, origin.Item2),
                delegate { RemoveEverywhere(); });
            while (send.MoveNext())
                yield return send.Current;
        }

        // the room's map goes to the players as soon as it's settled
        internal static System.Collections.IEnumerator ShareRoom(MapFile turned, MapRoom.Plan plan)
        {
            if (!Multiplayer || !_available) yield break;
            var send = Send(turned,
                id => "room|" + id + "|" + plan.Encode(), null);
            while (send.MoveNext())
                yield return send.Current;
        }

        // follows the host's undo
        internal static void UndoRoomEverywhere()
        {
            // Only the server broadcasts, so on a client this stays a local action.
            if (Multiplayer && _available && NetworkingManager.Instance.IsServer)
                Bridge.Send("unroom");
        }

        // order carries the map's id; the host waits for everyone's answer
        static System.Collections.IEnumerator Send(MapFile file, System.Func<string, string> order, System.Action onProblems)
        {
            // The recipients are fixed here; the wait below is for these players only.
            var others = Bridge.OtherPlayers();
            // With nobody else present, nothing is sent and nothing is thrown.
            if (others.Count == 0) yield break;
            // Six hex characters from a new Guid; a client drops the chunks it holds when a chunk
            // with a different id arrives.
            string id = System.Guid.NewGuid().ToString("N").Substring(0, 6);
            // The Base64 alphabet has no '|', so the data can't break the message's field split.
            string data = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(file.ToJson(true)));
            int count = (data.Length + ChunkSize - 1) / ChunkSize;
            // Set, and Answers emptied, before any chunk goes out, so replies from an earlier send
            // don't count.
            _pendingId = id;
            Answers.Clear();
            for (int i = 0; i < count; i++)
            {
                Bridge.Send(string.Format("map|{0}|{1}|{2}|{3}",
                    id, i, count, data.Substring(i * ChunkSize, Math.Min(ChunkSize, data.Length - i * ChunkSize))));
                // The first 16 chunks go out back to back; from index 15 on, each is followed by a
                // 0.11 s pause, so 20 chunks add five pauses, about 0.55 s.
                if (i >= 15) yield return new UnityEngine.WaitForSecondsRealtime(0.11f);
            }
            // Sent after every chunk, so a client can check that the whole file is there before it
            // builds.
            Bridge.Send(order(id));
            // Polls each frame until every recipient has answered or 20 s have passed.
            for (float gave = Time.realtimeSinceStartup + 20f;
                 others.Any(o => !Answers.ContainsKey(o.Item1)) && Time.realtimeSinceStartup < gave;)
                yield return null;
            _pendingId = null;
            // Each player whose answer isn't "ok", listed with their error text or "no answer".
            var problems = others.Where(o => !(Answers.TryGetValue(o.Item1, out string v) && v == "ok"))
                .Select(o => o.Item2 + ": " + (Answers.TryGetValue(o.Item1, out string w) ? w : "no answer")).ToList();
            Plugin.ModLog.LogInfo($"MapMaker: map '{file.name}' sent in {count} chunks to {others.Count} player{(others.Count == 1 ? "" : "s")}" +
                (problems.Count > 0 ? "; problems: " + string.Join("; ", problems) : "; all built it"));
            if (problems.Count > 0)
            {
                onProblems?.Invoke();
                throw new System.InvalidOperationException("not every player could build the map (" + string.Join("; ", problems) + ")");
            }
        }

        /// <summary>
        /// Removes the map here; sink is passed through both to the local removal and to the
        /// message.
        /// </summary>
        internal static void RemoveEverywhere(bool sink = false)
        {
            MapBuilder.Remove(sink);
            if (Multiplayer && _available && NetworkingManager.Instance.IsServer)
                Bridge.Send(sink ? "remove|sink" : "remove");
        }

        // ---- messages ----

        private static void Handle(int sender, string senderName, string payload)
        {
            // A chunk such as "map|a1b2c3|0|3|<data>" splits into five parts: kind, id, index,
            // count and data.
            string[] part = payload.Split('|');
            // The host ignores incoming map data and orders, and clients ignore "built" replies.
            bool host = NetworkingManager.Instance != null && NetworkingManager.Instance.IsServer;
            switch (part[0])
            {
                case "map":
                    if (host || part.Length < 5) break;
                    // a new id starts a new map; chunks of the old one are dropped
                    if (part[1] != _incomingId)
                    {
                        // A new id starts a fresh collection only if its count parses as positive;
                        // otherwise the chunk is skipped and the old collection kept.
                        if (!System.Int32.TryParse(part[3], out int count) || count <= 0) break;
                        _incomingId = part[1];
                        _incomingCount = count;
                        _incoming = new Dictionary<int, string>();
                    }
                    int c = System.Int32.Parse(part[2]);
                    // Indices outside the announced count are dropped; a repeated index overwrites
                    // the earlier piece.
                    if (_incoming != null && c >= 0 && c < _incomingCount) _incoming[c] = part[4];
                    break;

                case "build":
                    if (host || part.Length < 6) break;
                    // the map is built on the game's thread, through the same builder the host uses
                    Plugin.Run(BuildHostMap(part), "building the host's map", false);
                    break;

                case "room":
                    // Plan.Decode reads the plan from index 2 onward.
                    if (host || part.Length < 10) break;
                    Plugin.Run(BuildHostMap(part), "building the host's map", false);
                    break;

                case "built":
                    if (!host || part.Length < 3 || part[1] != _pendingId) break;
                    // Failure text comes from part[3], which BuildHostMap writes with '|' replaced
                    // by '/' so it stays a single field.
                    Answers[sender] = part[2] == "ok" ? "ok" : (part.Length > 3 ? part[3] : "failed");
                    break;

                case "remove":
                    // While the editor is open, a client keeps its map.
                    if (!host && !MapEditor.Open) MapBuilder.Remove(part.Length > 1 && part[1] == "sink");
                    break;

                case "unroom":
                    if (!host && MapRoom.Placed) MapRoom.Undo();
                    break;
            }
        }

        private static System.Collections.IEnumerator BuildHostMap(string[] part)
        {
            // The build starts one frame after the order arrives.
            yield return null;
            string result;
            try
            {
                // The map counts as whole only when the id matches and every index from 0 to
                // count-1 has arrived.
                if (part[1] != _incomingId || _incoming == null || _incoming.Count != _incomingCount)
                    throw new System.InvalidOperationException("the map file didn't arrive whole");
                var chunks = _incoming;
                var file = MapFile.FromJson(Encoding.UTF8.GetString(System.Convert.FromBase64String(
                    string.Concat(Enumerable.Range(0, _incomingCount).Select(i => chunks[i])))), "map");
                if (MapEditor.Open) MapEditor.Close(false);
                // A placed room is undone first unless this order replaces it with a new room.
                if (MapRoom.Placed && part[0] != "room") MapRoom.Undo();
                if (part[0] == "room")
                {
                    // If the room fails partway, it is undone before the error becomes the fail
                    // answer.
                    try { MapRoom.Apply(file, MapRoom.Plan.Decode(part, 2)); }
                    catch { MapRoom.Undo(); throw; }
                    Plugin.ModLog.LogInfo("MapMaker: the host's map '" + file.name + "' stands in for the next room.");
                }
                else
                {
                    string built = MapBuilder.Build(file, new System.ValueTuple<int, int>(System.Int32.Parse(part[2]), System.Int32.Parse(part[3])),
                        new System.ValueTuple<int, int>(System.Int32.Parse(part[4]), System.Int32.Parse(part[5])));
                    Plugin.ModLog.LogInfo("MapMaker: the host's map: " + built);
                }
                result = "ok";
            }
            catch (Exception e)
            {
                Plugin.ModLog.LogError("MapMaker: couldn't build the host's map: " + e.Message);
                result = "fail|" + e.Message.Replace('|', '/');
            }
            // Cleared on success and on failure alike.
            _incoming = null;
            // The reply carries the order's id, which the host matches against _pendingId.
            Bridge.Send("built|" + part[1] + "|" + result);
        }

        // ---- ModNet ----

        // the only code that references ModNet types; never called unless it's loaded
        private static class Bridge
        {
            internal static void Hook()
            {
                // Each message on the channel goes to Handle; without a sender name, "player" plus
                // the owner id is used.
                ModNet.ModNetApi.Register(Channel, (ModNet.NetMessage m) =>
                    Handle(m.SenderOwnerId, m.Sender?.Name ?? "player " + m.SenderOwnerId, m.Payload));
            }

            internal static void Send(string payload)
            {
                ModNet.ModNetApi.Send(Channel, payload, null);
            }

            internal static string CannotShare()
            {
                // Reports that ModNet isn't ready, then lists the players who lack this plugin at
                // this exact version.
                if (!ModNet.ModNetApi.Ready) return "Multiplayer isn't ready yet (a few seconds after joining).";
                if (!ModNet.ModNetApi.EveryoneHas(Plugin.PluginGuid, Plugin.PluginVersion))
                    return "Every player needs Map Maker " + Plugin.PluginVersion + " (not: " +
                        string.Join(", ", ModNet.ModNetApi.Players.Where(p => !p.Has(Plugin.PluginGuid, Plugin.PluginVersion)).Select(p => p.Name)) + ").";
                return null;
            }

            internal static System.Collections.Generic.List<System.ValueTuple<int, string>> OtherPlayers()
            {
                // OwnerId is the same number Handle receives as the sender, so Answers and this
                // list share keys.
                return ModNet.ModNetApi.Players.Where(p => !p.IsMe).Select(p => new System.ValueTuple<int, string>(p.OwnerId, p.Name)).ToList();
            }
        }
    }
}
