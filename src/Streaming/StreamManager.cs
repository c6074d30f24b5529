/*
 * Shares LibVLC players that each pull one channel URL and pass it on to client relays
 * (SatIpStreamRelay). Players sit in the static Streams dictionary, keyed by URL plus a
 * stream-type byte. StartStreamAsync either builds a new ChannelPlayer with its relay, media
 * options and event handlers, or adds a relay for the client to a player that already exists.
 * StopStreamAsync detaches a client and may retire its player. A background watchdog thread checks
 * once a second: it drops idle relays, expires or removes players, and disposes players parked in
 * processingQueue. Start and stop calls set pauseWatchdog so the watchdog skips those seconds, and
 * players whose channel a recording session uses are kept.
 */
using App.Resources;
using LibVLCSharp.Shared;
using SAT_IP_Transcoder.main;
using SAT_IP_Transcoder.model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Streaming
{
    /// <summary>
    /// All state is static, so the instance from GetInstance and any instance made with the public
    /// constructor share the same dictionaries, queues and flags.
    /// </summary>
    class StreamManager
    {
        /// <summary>
        /// Created lazily under _lock by GetInstance, which takes the lock on every call.
        /// </summary>
        private static StreamManager instance;
        /// <summary>
        /// Set by StartWatchdog and joined by StopWatchdog.
        /// </summary>
        private static Thread thread;
        /// <summary>
        /// One LibVLC shared by every player created here; GetLibVlc builds it on first use, and
        /// after ReleaseLibVlc sets it to null the next GetLibVlc call builds a new one.
        /// </summary>
        private static LibVLC libVLCInstance;
        /// <summary>
        /// Guards both the lazy singleton and the lazy LibVLC creation.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// The key pairs the URL with the stream type looked up for the client, so the same URL
        /// requested with type 0 and with type 1 gets two separate players.
        /// </summary>
        public static ConcurrentDictionary<Tuple<String, byte>, ChannelPlayer> Streams = new ConcurrentDictionary<Tuple<String, byte>, ChannelPlayer>();
        /// <summary>
        /// Holds players already taken out of Streams; the watchdog disposes each one once its last
        /// update is more than 20 seconds old, and puts younger ones back.
        /// </summary>
        private static ConcurrentQueue<ChannelPlayer> processingQueue = new ConcurrentQueue<ChannelPlayer>();
        /// <summary>
        /// SetChannelFlag fills this, and StartStreamAsync reads it by serverId; a missing entry
        /// makes the stream type 0.
        /// </summary>
        private static ConcurrentDictionary<string, byte> dictionary_streamtyp = new ConcurrentDictionary<string, byte>(); // Befehl,Stream-Typ
        /// <summary>
        /// Set only by StopWatchdog; it ends the watchdog loop.
        /// </summary>
        private static volatile bool breakthread = false;
        /// <summary>
        /// Cleared only by ShutdownStreams; once false, StartStreamAsync returns at once and the
        /// watchdog loop ends.
        /// </summary>
        private static volatile bool streamingEnabled = true;
        /// <summary>
        /// Makes the watchdog skip a pass while a start or stop is running; it is a single boolean,
        /// so whichever call finishes first clears it.
        /// </summary>
        private static volatile bool pauseWatchdog = false;

        // Synchronisierung für Channel-Operations
        private static readonly ConcurrentDictionary<string, object> channelLocks = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Filled by the LibVLC log handler, drained by WriteVlcLogs, and cleared whenever a new
        /// player is about to be created, so a flush shows messages from the latest start.
        /// </summary>
        private static ConcurrentQueue<string> vlcLogQueue = new ConcurrentQueue<string>();

        public StreamManager()
        {
        }

        public static StreamManager GetInstance()
        {
            lock (_lock)
            {
                if (instance == null)
                {
                    instance = new StreamManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Looks through the relays of all players and returns the listen port of the first relay
        /// whose client id equals name, or null if none matches.
        /// </summary>
        public int? FindRecordingNumber(string name)
        {
            foreach (SatIpStreamRelay element in AllRelays())
            {
                if (element.GetClientId().Equals(name))
                {
                    return element.GetListenPort();
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the shared LibVLC once, under _lock. When TranscoderCompatibilityMode is true it
        /// uses the longer option set (two extra entries); a null setting counts as false. Both
        /// sets end with the plugin path.
        /// </summary>
        public static LibVLC GetLibVlc()
        {
            lock (_lock)
            {
                if (libVLCInstance == null)
                {
                    var libVLCStandard = new[] { StringTable.GetString528(), StringTable.GetString529(), StringTable.GetString530(), StringTable.GetString531(), StringTable.GetString532(), StringTable.GetString533(), StringTable.GetString534(), StringTable.GetString535() + Singleton.Instanz.GetVlcPluginPath() };
                    var libVLCFull = new[] { StringTable.GetString528(), StringTable.GetString536(), StringTable.GetString537(), StringTable.GetString529(), StringTable.GetString530(), StringTable.GetString531(), StringTable.GetString532(), StringTable.GetString533(), StringTable.GetString534(), StringTable.GetString535() + Singleton.Instanz.GetVlcPluginPath() };

                    libVLCInstance = new LibVLC(Singleton.Instanz.GetConfig().Settings.TranscoderCompatibilityMode.GetValueOrDefault() ? libVLCFull : libVLCStandard);

                    // Globaler Log-Handler für bessere Fehlerdiagnose
                    libVLCInstance.Log += (s, e) =>
                    {
                        string timeString;
                        DateTime now = DateTime.Now;
                        timeString = now.ToString(StringTable.GetString935());
                        vlcLogQueue.Enqueue($"{StringTable.GetString903()}{timeString}{StringTable.CachedString224()}{e.Level}{StringTable.CachedString133()}{e.Message}");
                    };
                }
                return libVLCInstance;
            }
        }

        /// <summary>
        /// Returns the live shared dictionary, so callers see and can change the watchdog's own
        /// data.
        /// </summary>
        public ConcurrentDictionary<Tuple<String, byte>, ChannelPlayer> GetStreams()
        {
            return Streams;
        }

        /// <summary>
        /// Unlike GetLibVlc this never creates the instance, so it returns null before the first
        /// GetLibVlc call or after ReleaseLibVlc.
        /// </summary>
        public LibVLC GetPlayer()
        {
            return libVLCInstance;
        }

        /// <summary>
        /// The null-conditional makes a repeat call harmless; clearing the field makes the next
        /// GetLibVlc build a fresh instance.
        /// </summary>
        public void ReleaseLibVlc()
        {
            libVLCInstance?.Dispose();
            libVLCInstance = null;
        }

        /// <summary>
        /// A background thread does not keep the process alive at exit; lowest priority keeps the
        /// one-second checks behind streaming work.
        /// </summary>
        public static void StartWatchdog()
        {
            thread = new Thread(new ThreadStart(StartIntern));
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Lowest;
            thread.Start();
        }

        /// <summary>
        /// Acts only when keyword contains the expected marker. Every relay whose client id equals
        /// channelKey is stopped and taken off its player. resource ends up as the player of the
        /// last matching relay, and it is retired at once only under the condition below; otherwise
        /// the watchdog expires it later.
        /// </summary>
        public async Task StopStreamAsync(string channelKey, string keyword)
        {
            pauseWatchdog = true;
            if (keyword.Contains(StringTable.GetString394()))
            {
                ChannelPlayer resource = null;
                foreach (var item in AllRelays())
                {
                    if (item.GetClientId().Equals(channelKey))
                    {
                        // Not awaited, so detaching the client and the retire check go ahead while
                        // the relay is still stopping.
                        item.StopAsync(channelKey);
                        resource = item.GetPlayer();
                        resource.RemoveViewer(channelKey);
                        resource.RemoveRelaysOf(channelKey);
                    }
                }

                // Immediate retire needs all of these: the player is hidden (set for URLs with
                // either of the two prefixes) or the configured post-playing runtime is 0, no
                // relays are left, and no recording uses the channel.
                if (resource != null
                    && (resource.IsHidden() || Singleton.Instanz.GetMaxRuntimeAfterPlaying() == 0)
                    && resource.GetRelays().Count == 0
                    && IsNotUsedForRecording(resource))
                {
                    string url = resource.GetUrl();
                    byte streamType = resource.GetStreamType();
                    // Queued before leaving Streams, so the watchdog disposes it once it has been
                    // idle more than 20 seconds, even if the player never started.
                    processingQueue.Enqueue(resource);
                    Streams.TryRemove(Tuple.Create(url, streamType), out ChannelPlayer _);
                    if (resource.IsStarted())
                    {
                        await CleanUpStreamAsync(resource);
                    }
                }
            }
            pauseWatchdog = false;
        }

        /// <summary>
        /// Lowercases typ and stores 0 for two known values and 1 for eleven others; any other
        /// value leaves the client's current entry as it is (or missing, which StartStreamAsync
        /// treats as 0).
        /// </summary>
        public void SetChannelFlag(string name, string typ)
        {
            string lower = typ.ToLower();
            if (lower == StringTable.GetString409() || lower == StringTable.GetString416())
            {
                dictionary_streamtyp[name] = 0;
            }
            else if (lower == StringTable.GetString410() || lower == StringTable.GetString411()
                     || lower == StringTable.GetString412() || lower == StringTable.GetString413()
                     || lower == StringTable.GetString414() || lower == StringTable.GetString415()
                     || lower == StringTable.GetString417() || lower == StringTable.GetString418()
                     || lower == StringTable.GetString419() || lower == StringTable.GetString420()
                     || lower == StringTable.GetString421())
            {
                dictionary_streamtyp[name] = 1;
            }
        }

        /// <summary>
        /// Under the per-client lock it looks up the player for (url, stream type). A failed or
        /// not-started player is replaced; with no usable player a new one is built and played;
        /// otherwise the client gets a relay on the running player. The finally block releases the
        /// lock and clears pauseWatchdog on every exit.
        /// </summary>
        public async Task StartStreamAsync(string serverId, string url, int streamPort, int serverPort, string channelName, string command, bool useTranscoder)
        {
            if (!streamingEnabled)
                return;

            // Sperre für Channel-spezifische Operations
            var channelLock = channelLocks.GetOrAdd(serverId, _ => new object());
            // Set by Monitor.Enter only once the lock is held, so the finally block exits only a
            // lock this call actually took.
            var lockTaken = false;

            try
            {
                Monitor.Enter(channelLock, ref lockTaken);
                pauseWatchdog = true;

                byte streamType = 0;
                // TryGetValue writes 0 when the client has no entry, so unknown clients use stream
                // type 0.
                dictionary_streamtyp.TryGetValue(serverId, out streamType);

                ChannelPlayer existing = null;

                // Prüfe ob bereits ein Stream für diesen Channel existiert
                Streams.TryGetValue(Tuple.Create(url, streamType), out existing);

                Singleton.Instanz.WriteLine(StringTable.GetString946() + channelName);

                // Wenn Stream existiert aber nicht funktioniert, entferne ihn
                if (existing != null && (existing.HasFailed() || !existing.IsStarted()))
                {
                    Singleton.Instanz.WriteLine(StringTable.GetString947());
                    existing.StopAllParallel();
                    // Cleanup is not awaited; it keeps running while this call removes the entry
                    // and builds the new player.
                    _ = CleanUpStreamAsync(existing);
                    Streams.Remove(Tuple.Create(url, streamType), out ChannelPlayer _);
                    existing = null;
                }

                if (existing == null)
                {
                    // Drops old LibVLC messages so the next flush from Playing or EncounteredError
                    // shows only this start.
                    vlcLogQueue.Clear();
                    // Before the new player is created, this client is detached from every
                    // existing player, so a client is attached to one channel at a time.
                    foreach (var item in Streams.Values)
                    {
                        if (item != null)
                        {
                            item.GetRelays().ForEach(p => p.StopAsync(serverId));
                            item.RemoveViewer(serverId);
                            item.RemoveRelaysOf(serverId);
                        }
                    }

                    // Starting is refused once more than 8 players exist; example: with 9 entries
                    // it returns here, and because the client was already detached above it is
                    // left with no stream.
                    if (Streams.Count > 8)
                    {
                        pauseWatchdog = false;
                        return;
                    }

                    ChannelPlayer player = new ChannelPlayer(GetLibVlc());

                    // The relay is created and started before the media is configured; its options
                    // are the preferred local address, the stream port and the server port.
                    SatIpStreamRelay relay = new SatIpStreamRelay(serverId, url, streamType, Singleton.Instanz.GetSpecificServer(serverId), player);
                    player.AddRelay(relay);
                    player.AddViewer(serverId);
                    string[] options = { NetworkHelper.GetPreferredLocalAddress(true, true), streamPort.ToString() ?? StringTable.CachedString003(), serverPort.ToString() ?? StringTable.CachedString003() };
                    relay.StartAsync(options);

                    Singleton.Instanz.WriteLine(StringTable.GetString948() + serverId + StringTable.GetString524() + player.CountRelays().ToString());
                    Singleton.Instanz.WriteLine(StringTable.GetString949() + url + StringTable.GetString950() + serverId);

                    player.SetStreamPort(streamPort);
                    player.SetChannelName(channelName);
                    player.SetStreamType(streamType);
                    player.SetUrl(url);

                    // URLs with either of the two prefixes mark the player hidden, which lets
                    // StopStreamAsync retire it as soon as its last client leaves.
                    if (url != null && (url.StartsWith(StringTable.GetString859()) || url.StartsWith(StringTable.GetString860())))
                        player.SetHidden(true);

                    // Three possible values: the default, the prefix case, and the prefix case
                    // where the URL also contains the marker checked again below.
                    string urlLog = StringTable.GetString858();
                    if (url != null && (url.StartsWith(StringTable.GetString859()) || url.StartsWith(StringTable.GetString860())))
                    {
                        urlLog = StringTable.GetString861();
                        if (url.Contains(StringTable.GetString362()))
                            urlLog = StringTable.GetString862();
                    }

                    // The two known quality values pick their own conversion string; any other
                    // value keeps the default.
                    string quality = Singleton.Instanz.GetConfig().Settings.StreamQuality;
                    string conversion = StringTable.GetString855();

                    if (quality.Equals(StringTable.CachedString100()))
                        conversion = StringTable.GetString856();
                    else if (quality.Equals(StringTable.CachedString215()))
                        conversion = StringTable.CachedString215();

                    bool useOriginalFps = Singleton.Instanz.GetConfig().Settings.keepOriginalFps.Value;
                    string bitrate = Singleton.Instanz.GetConfig().Settings.bitRate;
                    // TryParse writes 0 when parsing fails, and the range check then sets 4500;
                    // example: "abc" gives 4500, "25000" gives 4500, "8000" stays 8000.
                    int kbps = 4500;
                    Int32.TryParse(bitrate, out kbps);
                    if (kbps < 2000 || kbps > 20000)
                        kbps = 4500;

                    string fps = useOriginalFps ? StringTable.CachedString003() : StringTable.GetString857();
                    string frameSlice = StringTable.CachedString003();

                    // Added before the tuner check and before Play, so the tuner count below
                    // includes this player, and the watchdog can see it while it is still opening.
                    Streams.TryAdd(Tuple.Create(url, streamType), player);

                    // The first bitrate is capped at 4500 and the second is the full value; with
                    // kbps 8000 the string gets 4500 and then 8000.
                    frameSlice = StringTable.GetString863() + fps + StringTable.GetString951() + conversion +
                                 StringTable.GetString952() + Math.Min(4500, kbps).ToString() +
                                 StringTable.GetString953() + kbps.ToString() + StringTable.GetString954() + urlLog + StringTable.GetString955() + streamPort.ToString() + StringTable.GetString508();

                    // For commands holding the marker the chain is rebuilt: a shorter form when
                    // the URL contains the marker, and for non-zero stream types a third form that
                    // overrides the shorter one.
                    if (command.Contains(StringTable.GetString956()))
                    {
                        if (url.Contains(StringTable.GetString362()))
                        {
                            frameSlice = StringTable.GetString957() + urlLog + StringTable.GetString955() + streamPort.ToString() + StringTable.GetString508();
                        }
                        if (!streamType.Equals((byte)0))
                        {
                            frameSlice = StringTable.GetString863() + fps + StringTable.GetString958() + conversion +
                                         StringTable.GetString959() + urlLog + StringTable.GetString955() + streamPort.ToString() + StringTable.GetString508();
                        }
                    }

                    // The last option carries a free port that NetworkHelper picks for each start.
                    string[] mediaOptions = { StringTable.GetString875(), StringTable.GetString876(), StringTable.GetString878(), StringTable.GetString880(), StringTable.GetString879(), StringTable.GetString877(), StringTable.GetString847(), StringTable.GetString519(), StringTable.GetString886(), StringTable.GetString883() + NetworkHelper.GetFreePort().ToString() };

                    player.SetLabel(url);
                    // The using block disposes the Media after Play has been called with it.
                    using (Media media = new Media(GetLibVlc(), new Uri(url), mediaOptions))
                    {
                        media.AddOption(StringTable.GetString874() + frameSlice);

                        // Zusätzliche VLC-Optionen für HTTP-Streams
                        if (url != null && (url.StartsWith(StringTable.GetString859()) || url.StartsWith(StringTable.GetString860())))
                        {
                            media.AddOption(StringTable.GetString881());
                            media.AddOption(StringTable.GetString882());
                            if (useTranscoder)
                            {
                                media.AddOption(StringTable.GetString884());
                                media.AddOption(StringTable.GetString885());
                            }
                        }

                        // The locked flag keeps the handlers from being attached twice to the same
                        // player.
                        if (!player.GetLocked())
                        {
                            player.SetLocked(true);
                            // Playing marks the player started and flushes the collected LibVLC
                            // log.
                            player.Playing += (sender, e) =>
                            {
                                Singleton.Instanz.WriteLine(StringTable.GetString936() + player.GetChannelName());
                                player.SetStarted(true);
                                WriteVlcLogs();
                            };
                            // Only the client that created the player (serverId captured here) is
                            // detached; the failed flag lets the watchdog's failed-stream pass
                            // remove the player.
                            player.EncounteredError += (sender, e) =>
                            {
                                player.SetFailed(true);
                                player.SetStarted(false);
                                Singleton.Instanz.WriteLine(StringTable.GetString938() + player.GetChannelName());
                                if (player != null)
                                {
                                    player.GetRelays().ForEach(p => p.StopAsync(serverId));
                                    player.RemoveViewer(serverId);
                                    player.RemoveRelaysOf(serverId);
                                }
                                WriteVlcLogs();
                            };
                            // Marks the player failed and cleans it up on the thread pool rather
                            // than inside the LibVLC event callback; cleanup is skipped when the
                            // player is already Stopped.
                            player.EndReached += (sender, e) =>
                            {
                                Singleton.Instanz.WriteLine(StringTable.GetString939() + player.GetChannelName());
                                player.SetStarted(false);
                                player.SetFailed(true);
                                Task.Run(async () =>
                                {
                                    if (player.State != VLCState.Stopped)
                                    {
                                        Singleton.Instanz.WriteLine(StringTable.GetString1097() + player.GetChannelName());
                                        await CleanUpStreamAsync(player);
                                        Singleton.Instanz.WriteLine(StringTable.GetString1098() + player.GetChannelName());
                                    }
                                });
                            };
                            // Besides clearing started, this lets CleanUpStreamAsync's wait loop
                            // end early.
                            player.Stopped += (sender, e) =>
                            {
                                Singleton.Instanz.WriteLine(StringTable.GetString940() + player.GetChannelName());
                                player.SetStarted(false);
                                player.SetStopped(true);
                            };
                            // Opening already counts as started, so StartStreamAsync reuses a
                            // player while it is still connecting.
                            player.Opening += (sender, e) =>
                            {
                                Singleton.Instanz.WriteLine(StringTable.GetString941() + player.GetChannelName());
                                player.SetStarted(true);
                            };
                        }

                        // The tuner limit applies only without the transcoder and when the server
                        // has a positive maxTuners; players are counted by whether their URL
                        // contains the server IP.
                        var server = Singleton.Instanz.GetSpecificServer(serverId);
                        if (!useTranscoder && server != null && server.maxTuners > 0)
                        {
                            int cnt = 0;
                            // Zähle laufende Streams
                            foreach (var x in Streams.Values)
                            {
                                if (x != null && x.GetUrl() != null && !string.IsNullOrEmpty(server.ip) && x.GetUrl().Contains(server.ip))
                                {
                                    cnt++;
                                }
                            }
                            // Example: maxTuners 2, two existing players on that IP plus this one
                            // gives cnt 3, which exceeds 2, so this player is rejected before
                            // Play.
                            if (cnt > server.maxTuners)
                            {
                                Singleton.Instanz.WriteLine($"{StringTable.GetString988()}{server.ip}{StringTable.GetString456()}{server.maxTuners}{StringTable.GetString989()}");
                                // The rejected player is marked failed, removed, queued for
                                // disposal and has its relays stopped; its Media is disposed here,
                                // although the using block would also dispose it.
                                player.SetFailed(true);
                                Streams.TryRemove(Tuple.Create(url, streamType), out ChannelPlayer _);
                                processingQueue.Enqueue(player);
                                player.GetRelays().ForEach(p => p.StopAsync(serverId));
                                media.Dispose();
                                pauseWatchdog = false;
                                if (relay != null && relay.IsListening())
                                {
                                    relay.StopAsync(serverId);
                                }
                                return;
                            }
                        }

                        player.Play(media);
                    }
                    Singleton.Instanz.WriteLine(StringTable.GetString990() + serverId + StringTable.GetString522() + player.GetChannelName());
                    pauseWatchdog = false;
                }
                else
                {
                    // Touch refreshes the last-updated time that the watchdog's expiry checks use.
                    existing.Touch();
                    Singleton.Instanz.WriteLine(StringTable.GetString991() + url);

                    // If this client already has a listening relay for this URL, the request only
                    // refreshes its activity, so repeated requests keep the session alive without
                    // a new relay.
                    foreach (var running in AllRelays())
                    {
                        if (running.GetSessionKey().Equals(url) && running.IsListening() && running.GetClientId().Equals(serverId))
                        {
                            running.MarkActivity();
                            pauseWatchdog = false;
                            return;
                        }
                    }

                    // Neuer Client für existierenden Stream
                    List<ChannelPlayer> players = new List<ChannelPlayer>();

                    foreach (var stream in Streams.Values)
                    {
                        if (stream != null && stream.CountRelays() > 0L)
                        {
                            stream.GetRelays().ForEach(p => p.StopAsync(serverId));
                            players.Add(stream);
                            stream.RemoveViewer(serverId);
                        }
                    }

                    players.ForEach(h => h.RemoveRelaysOf(serverId));

                    SatIpStreamRelay relay = new SatIpStreamRelay(serverId, url, streamType, Singleton.Instanz.GetSpecificServer(serverId), existing);
                    existing.AddRelay(relay);
                    // The relay uses the existing player's stream port, not the streamPort
                    // argument.
                    string[] options = { NetworkHelper.GetPreferredLocalAddress(true, true), existing.GetStreamPort().ToString() ?? StringTable.CachedString003(), serverPort.ToString() ?? StringTable.CachedString003() };
                    relay.SetPlayer(existing);

                    existing.AddViewer(serverId);

                    relay.StartAsync(options);

                    Singleton.Instanz.WriteLine(StringTable.GetString948() + serverId + StringTable.GetString524() + existing.CountRelays().ToString());

                    pauseWatchdog = false;
                }
            }
            finally
            {
                // Runs on every exit, including the early returns and exceptions.
                pauseWatchdog = false;
                if (lockTaken)
                    Monitor.Exit(channelLock);
            }
        }

        /// <summary>
        /// Called from the Playing and EncounteredError handlers. The queue is emptied even when
        /// writeVlcLogs is off, so it cannot grow without bound.
        /// </summary>
        private static void WriteVlcLogs()
        {
            if (Singleton.Instanz.GetConfig().Settings.writeVlcLogs.Value)
            {
                StringBuilder fullLog = new StringBuilder();
                while (vlcLogQueue.TryDequeue(out string logEntry))
                {
                    fullLog.AppendLine(logEntry);
                }
                if (fullLog.Length > 0)
                {
                    Singleton.Instanz.WriteLine(StringTable.GetString937() + fullLog.ToString());
                }
            }
            vlcLogQueue.Clear();
        }

        /// <summary>
        /// Returns early for null, for players a recording uses, and for players already cleaned
        /// up. Setting the flag first stops the watchdog, EndReached and StartStreamAsync from
        /// cleaning the same player twice. The player is removed from Streams only if it failed.
        /// The method waits up to 20 × 100 ms (about 2 s) for the player to stop, waits 1 s more,
        /// then disposes the Media; the player itself is disposed later by the watchdog.
        /// </summary>
        public static async Task CleanUpStreamAsync(ChannelPlayer player)
        {
            if (player == null || !IsNotUsedForRecording(player))
                return;
            if (player.IsCleanedUp())
                return;

            player.SetCleanedUp(true);
            if (player.HasFailed())
            {
                Streams.TryRemove(Tuple.Create(player.GetUrl(), player.GetStreamType()), out ChannelPlayer _);
            }
            if (player.IsStarted())
            {
                player.Stop();
            }

            int counter = 0;
            while (player.IsStarted() && counter < 20)
            {
                // A player the watchdog has already released needs no further waiting.
                if (player.IsReleased())
                    break;
                await Task.Delay(100);
                counter++;
            }
            await Task.Delay(1000);
            if (!player.IsReleased())
            {
                player.Media?.Dispose();
            }
        }

        /// <summary>
        /// Each second, unless paused, the watchdog makes four passes: the disposal queue, relay
        /// timeouts, players without relays, and failed players. Any exception is logged and the
        /// loop goes on. The loop ends when StopWatchdog or ShutdownStreams clears its condition.
        /// </summary>
        private static void StartIntern()
        {
            while (!breakthread && streamingEnabled)
            {
                Thread.Sleep(1000);
                if (pauseWatchdog)
                    continue;

                try
                {
                    // Verarbeite inaktive Streams
                    int size = processingQueue.Count;
                    for (int i = 0; i < size; i++)
                    {
                        if (processingQueue.TryDequeue(out ChannelPlayer item))
                        {
                            var time = DateTime.UtcNow;
                            var result = time.Subtract(item.GetLastUpdated());

                            // Example: last updated 25 s ago means the player is disposed; 10 s
                            // ago means it is queued again. A player idle more than 20 s that a
                            // recording still uses leaves the queue without being disposed.
                            if (result.TotalSeconds > 20)
                            {
                                if (item != null && !item.IsReleased() && IsNotUsedForRecording(item))
                                {
                                    item?.Media?.Dispose();
                                    item?.Dispose();
                                    item?.SetReleased(true);
                                }
                            }
                            else
                            {
                                processingQueue.Enqueue(item);
                            }
                        }
                    }

                    // Überwache Clients auf Timeout
                    foreach (var item in Streams.Values)
                    {
                        // Stale relays are collected first and removed afterwards, so the relay
                        // list is not changed while it is being enumerated.
                        List<SatIpStreamRelay> dels = new List<SatIpStreamRelay>();
                        foreach (var relay in item.GetRelays())
                        {
                            var time = DateTime.UtcNow;
                            var result = time.Subtract(relay.GetLastActivity());
                            // A relay with no activity for 14 seconds or more, or one already
                            // stopped, loses its viewer entry and is stopped.
                            if (result.TotalSeconds >= 14 || relay.IsStopped())
                            {
                                dels.Add(relay);
                                item.RemoveViewer(relay.GetClientId());
                            }
                        }
                        foreach (var relay in dels)
                        {
                            relay.StopAsync(relay.GetClientId());
                            item.RemoveRelay(relay);
                        }
                    }

                    // Prüfe Streams ohne Verbindungen
                    var dictionary2 = new Dictionary<Tuple<String, byte>, ChannelPlayer>(Streams);
                    foreach (var entry in dictionary2)
                    {
                        bool expired = false;
                        if (entry.Value.CountRelays() < 1L)
                        {
                            var time = DateTime.UtcNow;
                            var result = time.Subtract(entry.Value.GetLastUpdated());
                            // Expired when idle longer than the configured post-playing runtime,
                            // or idle more than 4 s while more than 3 players exist; example:
                            // runtime 60, 4 players, idle 5 s means expired.
                            if (result.TotalSeconds > Singleton.Instanz.GetMaxRuntimeAfterPlaying()
                                || (result.TotalSeconds > 4 && Streams.Count > 3))
                            {
                                expired = true;
                            }
                        }

                        if (!expired)
                        {
                            // Players with relays are touched, so their idle time starts counting
                            // when the last relay goes.
                            if (entry.Value.CountRelays() > 0L)
                                entry.Value.Touch();
                            continue;
                        }

                        // Read again from the live dictionary, because a start may have replaced
                        // the entry or added a relay since the copy was taken.
                        Streams.TryGetValue(entry.Key, out ChannelPlayer values);
                        if (values == null || values.CountRelays() >= 1L || !IsNotUsedForRecording(values))
                            continue;

                        processingQueue.Enqueue(values);
                        Streams.Remove(entry.Key, out ChannelPlayer _);
                        Singleton.Instanz.WriteLine(StringTable.GetString943() + entry.Value.CountRelays().ToString() + StringTable.GetString527() + entry.Key.Item2.ToString() + StringTable.CachedString224() + entry.Key.Item1);
                        values.StopAllParallel();
                        // Failed players are not cleaned up here; the failed-stream pass below
                        // handles them. The cleanup runs as a blocking wait on the watchdog
                        // thread.
                        if (streamingEnabled && values.IsStarted() && !values.HasFailed())
                        {
                            CleanUpStreamAsync(values).GetAwaiter().GetResult();
                        }
                        // A shutdown during the pass ends the thread at once.
                        if (!streamingEnabled)
                            return;
                    }

                    // Entferne tote Streams
                    var dictionary3 = new Dictionary<Tuple<String, byte>, ChannelPlayer>(Streams);
                    foreach (var entry in dictionary3)
                    {
                        if (!entry.Value.HasFailed())
                            continue;

                        Streams.TryGetValue(entry.Key, out ChannelPlayer values);
                        if (values == null)
                            continue;

                        Singleton.Instanz.WriteLine(StringTable.GetString944() + entry.Value.CountRelays().ToString() + StringTable.GetString527() + entry.Key.Item2.ToString() + StringTable.CachedString224() + entry.Key.Item1);
                        processingQueue.Enqueue(values);
                        Streams.Remove(entry.Key, out ChannelPlayer _);
                        values.StopAllParallel();
                        if (streamingEnabled && values.IsStarted())
                        {
                            CleanUpStreamAsync(values).GetAwaiter().GetResult();
                        }
                        if (!streamingEnabled)
                            return;
                    }
                }
                catch (Exception e)
                {
                    // The message is logged and the loop carries on at the next second.
                    Singleton.Instanz.WriteLine(StringTable.GetString945() + e.Message);
                }
            }
        }

        /// <summary>
        /// Flattens the relays of all current players into a new list, so callers can loop over it
        /// while Streams changes.
        /// </summary>
        private static List<SatIpStreamRelay> AllRelays()
        {
            List<SatIpStreamRelay> relays = new List<SatIpStreamRelay>();
            foreach (var item in Streams)
            {
                relays.AddRange(item.Value.GetRelays());
            }
            return relays;
        }

        /// <summary>
        /// Compares the player's channel name with each session's ChannelName and logs the key of
        /// the first session that matches; a null player or missing Sessions counts as not used.
        /// </summary>
        private static bool IsNotUsedForRecording(ChannelPlayer resource)
        {
            if (resource != null && RecordingManager.GetInstance().Sessions != null)
            {
                string url = resource.GetChannelName();
                foreach (var kv in RecordingManager.GetInstance().Sessions)
                {
                    if (url.Equals(kv.Value.ChannelName))
                    {
                        Singleton.Instanz.WriteLine(StringTable.GetString538() + kv.Key);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Disabling streaming also ends the watchdog loop and blocks new starts. Every player is
        /// stopped and its cleanup runs in parallel; players a recording uses skip cleanup. The
        /// players stay in Streams.
        /// </summary>
        public Task ShutdownStreams()
        {
            streamingEnabled = false;
            List<Task> cleanups = new List<Task>();
            foreach (var item in Streams)
            {
                item.Value.StopAllParallel();
                cleanups.Add(CleanUpStreamAsync(item.Value));
            }
            return Task.WhenAll(cleanups);
        }

        /// <summary>
        /// The one-second sleep matches the watchdog's own sleep; Join then blocks until any pass
        /// in progress, including its blocking cleanups, has finished.
        /// </summary>
        public void StopWatchdog()
        {
            // Thread zum Beenden signalisieren
            breakthread = true;

            // Warte kurz, damit der Watchdog-Thread mitbekommt, dass er sich beenden soll
            Thread.Sleep(1000);

            thread.Join();
        }
    }
}
