/*
 * Keeps a process-wide registry of LibVLC players, keyed by stream URL and quality level, and of
 * per-client socket relays that forward a player's output. StartTranscoding reads the quality a
 * client last chose through ApplyQualityCode. It then reuses a running, unfailed player for the
 * same URL and quality, or starts a new one. After that it replaces the client's previous relay
 * with a fresh relay bound to that player. Two worker threads started by StartWorkers prune state:
 * one drops relays that report inactive, and the other stops and disposes players left without
 * relays. All maps are static, so every instance shares them.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SAT_IP_Transcoder.main;
using App.Resources;
using LibVLCSharp.Shared;
using SAT_IP_Transcoder.model;
using Microsoft.AspNetCore.Http;

#endregion

namespace Streaming;

internal class TranscoderManager
{
    /// <summary>
    /// Guards the lazy creation in GetInstance so that concurrent first calls cannot build two
    /// instances.
    /// </summary>
    private static readonly object instanceLock = new();

    /// <summary>
    /// One LibVLC engine, created with no extra arguments, is shared by every player built here.
    /// </summary>
    private static LibVLC libVlc = new(Array.Empty<string>());

    /// <summary>
    /// A player is reused only when both the stream URL and the quality level match its key.
    /// </summary>
    private static ConcurrentDictionary<Tuple<string, byte>, ChannelPlayer> players = new();

    /// <summary>
    /// Holds at most one relay per client id; each new request for that client replaces the relay.
    /// </summary>
    private static ConcurrentDictionary<string, SocketStreamRelay> relays = new();

    /// <summary>
    /// Holds the quality level (0 to 6) per client as set by ApplyQualityCode; a client with no
    /// entry is treated as level 0.
    /// </summary>
    private static ConcurrentDictionary<string, byte> qualities = new();

    private static TranscoderManager? instance;

    private static Thread? monitorThread;

    private static Thread? cleanupThread;

    /// <summary>
    /// Written wherever a relay leaves the relays map, whether through release, cleanup or
    /// replacement.
    /// </summary>
    private static SocketStreamRelay? lastRelay;

    /// <summary>
    /// Returns the live shared map itself, so callers see and can change the same entries as the
    /// worker loops.
    /// </summary>
    public ConcurrentDictionary<Tuple<string, byte>, ChannelPlayer> GetPlayers() => players;

    /// <summary>
    /// Both loops run forever on ordinary foreground threads, and each call starts another pair.
    /// </summary>
    public static void StartWorkers()
    {
        monitorThread = new Thread(RunMonitorLoop);
        monitorThread.Start();
        cleanupThread = new Thread(RunCleanupLoop);
        cleanupThread.Start();
    }

    public void ReleaseSession(string clientId, string request)
    {
        // A request without the marker substring is ignored, and the client's relay keeps running.
        if (!request.Contains(StringTable.dP())) return;
        relays.TryGetValue(clientId, out var relay);

        if (relay != null)
        {
            var streamUrl = relay.GetStreamUrl();
            byte quality = 0;
            qualities.TryGetValue(clientId, out quality);
            players.TryGetValue(Tuple.Create(streamUrl, quality), out _);
            // The relay is stopped before it is removed, so the cleanup loop never encounters it
            // afterwards.
            relay.Stop(StringTable.dO());

            lastRelay = relay;
            relays.TryRemove(clientId, out _);
        }
    }

    /// <summary>
    /// Stores a quality level for the client, for use by the next StartTranscoding call. A code is
    /// first narrowed by its length and one character, then compared exactly with a fixed string. A
    /// null or unrecognised code leaves any earlier level unchanged. Four-character codes end in
    /// the digit of their level. Codes of length 5, 8, 9 and 10 map onto levels 0 to 5.
    /// </summary>
    public void ApplyQualityCode(string clientId, string code)
    {
        if (code == null) return;

        switch (code.Length)
        {
            case 4:
                // For example, a four-character code ending in '3' stores level 3 only if the
                // whole code equals the expected string; any other code ending in '3' stores
                // nothing.
                switch (code[3])
                {
                    case '0':
                        if (code == StringTable.dw())
                        {
                            qualities[clientId] = 0;
                        }
                        return;
                    case '1':
                        if (code == StringTable.dX())
                        {
                            qualities[clientId] = 1;
                        }
                        return;
                    case '2':
                        if (code == StringTable.dx())
                        {
                            qualities[clientId] = 2;
                        }
                        return;
                    case '3':
                        if (code == StringTable.dY())
                        {
                            qualities[clientId] = 3;
                        }
                        return;
                    case '4':
                        if (code == StringTable.dy())
                        {
                            qualities[clientId] = 4;
                        }
                        return;
                    case '5':
                        if (code == StringTable.dZ())
                        {
                            qualities[clientId] = 5;
                        }
                        return;
                    case '6':
                        if (code == StringTable.dz())
                        {
                            qualities[clientId] = 6;
                        }
                        return;
                }
                return;

            // Nine-character codes starting with '+' give level 0, and those starting with '-'
            // give level 3.
            case 9:
                switch (code[0])
                {
                    case '+':
                        if (code == StringTable.EA())
                        {
                            qualities[clientId] = 0;
                        }
                        return;
                    case '-':
                        if (code == StringTable.Ea())
                        {
                            qualities[clientId] = 3;
                        }
                        return;
                }
                return;

            // Eight-character codes starting with '+' give level 1, and those starting with '-'
            // give level 2.
            case 8:
                switch (code[0])
                {
                    case '+':
                        if (code == StringTable.EB())
                        {
                            qualities[clientId] = 1;
                        }
                        return;
                    case '-':
                        if (code == StringTable.Eb())
                        {
                            qualities[clientId] = 2;
                        }
                        return;
                }
                return;

            // Only one ten-character code (level 4) and one five-character code (level 5) are
            // recognised.
            case 10:
                if (code == StringTable.EC())
                {
                    qualities[clientId] = 4;
                }
                return;

            case 5:
                if (code == StringTable.Ec())
                {
                    qualities[clientId] = 5;
                }
                return;
        }
    }

    /// <summary>
    /// Every 100 ms, collects the ids of relays whose IsActive returns false, then removes them in
    /// a second pass. The relays are dropped from the map without Stop being called on them here.
    /// </summary>
    public static void RunCleanupLoop()
    {
        while (true)
        {
            Thread.Sleep(100);
            var clientId = StringTable.CachedString003();
            var streamUrl = StringTable.CachedString003();
            byte quality = 0;
            HashSet<string> inactiveClients = new();

            foreach (var keyValuePair in relays)
            {
                if (keyValuePair.Value.IsActive()) continue;
                clientId = keyValuePair.Key;
                streamUrl = keyValuePair.Value.GetStreamUrl();
                quality = keyValuePair.Value.GetQuality();
                players.TryGetValue(Tuple.Create(streamUrl, quality), out _);
                lastRelay = keyValuePair.Value;
                inactiveClients.Add(clientId);
            }

            foreach (var item in inactiveClients) relays.TryRemove(item, out _);
        }
    }

    /// <summary>
    /// About once a second, looks for players with no relays or with the failed flag. After a
    /// delay, each such player is looked up again and removed only if it still has no relays; it is
    /// then stopped and disposed, with half-second pauses. The delay is 10000 / max(1, players - 1)
    /// ms: 5 players give 2500 ms, and 1 or 2 players give 10 s.
    /// </summary>
    public static void RunMonitorLoop()
    {
        while (true)
        {
            Thread.Sleep(1000);
            // This map gains one entry per outer step, so the inner loop rechecks every player
            // seen so far on this pass.
            Dictionary<Tuple<string, byte>, ChannelPlayer> dictionary = new();
            foreach (var keyValuePair in players)
            {
                dictionary.Add(keyValuePair.Key, keyValuePair.Value);
                foreach (var keyValuePair2 in dictionary)
                {
                    if (keyValuePair2.Value.CountRelays() >= 1 && !keyValuePair2.Value.HasFailed()) continue;
                    Thread.Sleep(10000 / Math.Max(1, players.Values.Count - 1));
                    // Retrieve the transcoder using the tuple key
                    players.TryGetValue(keyValuePair2.Key, out var player);
                    // Skips the player if it was removed during the wait or a relay attached to it
                    // meanwhile.
                    if (player == null || player.CountRelays() >= 1) continue;
                    Singleton.Instanz.WriteLine((NetworkHelper.FormatTimestamp(DateTime.Now) ?? StringTable.CachedString003()) + StringTable.FD() +
                                                keyValuePair2.Value + StringTable.Fd() + keyValuePair2.Key.Item2 + StringTable.CachedString224() +
                                                keyValuePair2.Key.Item1);
                    // The player is taken out of the map before stopping, so later
                    // StartTranscoding lookups will not find it.
                    players.TryRemove(keyValuePair2.Key, out _);
                    player.Stop();
                    Thread.Sleep(500);
                    player.Dispose();
                    Thread.Sleep(500);
                }
            }
        }
    }

    public static TranscoderManager GetInstance()
    {
        lock (instanceLock)
        {
            return instance ?? (instance = new TranscoderManager());
        }
    }

    /// <summary>
    /// Serves a client's tune request. If no player exists for (streamUrl, client quality), or the
    /// existing one has failed, a new ChannelPlayer is started on the given port. Otherwise the
    /// existing player is reused. In both paths the client's previous relay is stopped and
    /// replaced.
    /// </summary>
    public void StartTranscoding(string clientId, string streamUrl, int port, string channelName)
    {
        // Get the quality requested by the client
        byte qualityValue = 0; // Default to 0 if no quality was requested
        qualities.TryGetValue(clientId, out qualityValue);
        
        // Create a tuple key using the stream link and the quality value
        var qualityTuple = Tuple.Create(streamUrl, qualityValue);

        // Try to get a transcoder with the same quality from the dictionary
        players.TryGetValue(qualityTuple, out ChannelPlayer? existing);
        Singleton.Instanz.WriteLine((NetworkHelper.FormatTimestamp(DateTime.Now) ?? StringTable.CachedString003()) + StringTable.es() + channelName);
        // First request that tunes the transcoder
        if (existing == null || existing.HasFailed())
        {
            var handler = new ErrorHandler();
            Singleton.Instanz.WriteLine((NetworkHelper.FormatTimestamp(DateTime.Now) ?? StringTable.CachedString003()) + StringTable.eT() + streamUrl);
            // make new transcoder for channel
            handler.player = new ChannelPlayer(libVlc);

            handler.player.SetStreamPort(port);
            handler.player.SetChannelName(channelName);
            var options = new[]
            {
                StringTable.et() + port + StringTable.eU(),
                StringTable.eu(),
                StringTable.eV(),
                StringTable.ev(),
                StringTable.eW(),
                StringTable.ew(),
                StringTable.eX(),
                StringTable.ex(),
                StringTable.eY(),
                StringTable.ey(),
                StringTable.eZ(),
                StringTable.ez()
            };
            // Any non-zero quality swaps the first option for a different prefix around the same
            // port; all other options are the same for every level.
            if (qualityValue != 0)
            {
                options[0] = StringTable.FA() + port + StringTable.eU();
            }

            // The Media object is disposed when the block ends, after Play and the error
            // subscription.
            using (var media = new Media(libVlc, new Uri(streamUrl), options))
            {
                handler.player.Play(media);
                // An error marks this player failed, so the next request for the same key builds a
                // new player.
                handler.player.EncounteredError += handler.OnEncounteredError;
            }
            
            Singleton.Instanz.WriteLine((NetworkHelper.FormatTimestamp(DateTime.Now) ?? StringTable.CachedString003()) + StringTable.Fa() +
                                        clientId +
                                        StringTable.FB() +
                                        handler.player.GetChannelName());
            // remember that this proxy controls that transcoder
            players[qualityTuple] = handler.player;
            relays.TryGetValue(clientId, out var previous);
            // A client can hold only one relay, so an earlier one is stopped and removed before
            // the new relay is stored.
            if (previous != null)
            {
                // remove the other proxy since only one is playing
                lastRelay = previous;
                previous.Stop(clientId);
                relays.TryRemove(clientId, out _);

                players.TryGetValue(Tuple.Create(previous.GetStreamUrl(), previous.GetQuality()), out _);
            }

            // The relay keeps the URL and quality, so the player key can be rebuilt from it later.
            var relay = new SocketStreamRelay(clientId, streamUrl, qualityValue);
            // Relay arguments are the local address, the player's stream port and the client's
            // server port, with a fallback string when that port is null.
            var relayArgs = new[]
            {
                NetworkHelper.GetPreferredLocalAddress(true, true),
                port.ToString() ?? StringTable.CachedString003(),
                Singleton.Instanz.GetSpecificServer(clientId).port ?? StringTable.CachedString003()
            };
            // Remember that client is receiving that transcoder 
            relays[clientId] = relay;
            relay.SetPlayer(handler.player);
            relay.Start(relayArgs);
            handler.player.SetStreamType(qualityValue);
            Singleton.Instanz.WriteLine(NetworkHelper.FormatTimestamp(DateTime.Now) + StringTable.Fb() + clientId + StringTable.FC() + handler.player.CountRelays());
        }
        else
        {
            Singleton.Instanz.WriteLine((NetworkHelper.FormatTimestamp(DateTime.Now) ?? StringTable.CachedString003()) + StringTable.Fc() + streamUrl);
            // The transcoder is already in play with req quality, so proxy uses it to serve request

            relays.TryGetValue(clientId, out var previous);
            if (previous != null)
            {
                lastRelay = previous;
                previous.Stop(clientId);
                relays.TryRemove(clientId, out _);
                players.TryGetValue(Tuple.Create(previous.GetStreamUrl(), previous.GetQuality()), out _);
            }

            var relay = new SocketStreamRelay(clientId, streamUrl, qualityValue);
            // Uses the port the existing player already streams on, not the port passed in by this
            // request.
            var relayArgs = new[]
            {
                NetworkHelper.GetPreferredLocalAddress(true, true),
                (existing.GetStreamPort()).ToString() ?? StringTable.CachedString003(),
                Singleton.Instanz.GetSpecificServer(clientId).port ?? StringTable.CachedString003()
            };
            relays[clientId] = relay;
            relay.SetPlayer(existing);
            relay.Start(relayArgs);
            Singleton.Instanz.WriteLine(NetworkHelper.FormatTimestamp(DateTime.Now) + StringTable.Fb() + clientId + StringTable.FC() + existing.CountRelays());
        }
    }

    /// <summary>
    /// Binds one player to its LibVLC error event; player is assigned right after construction,
    /// before the handler is subscribed.
    /// </summary>
    private sealed class ErrorHandler
    {
        public ChannelPlayer player = null!;

        internal void OnEncounteredError(object? sender, EventArgs e)
        {
            Singleton.Instanz.WriteLine(NetworkHelper.FormatTimestamp(DateTime.Now) + StringTable.GetString934());
            // Only sets the flag; the player stays in the map until a new request or the monitor
            // loop replaces it.
            player.SetFailed(true);
        }
    }
}
