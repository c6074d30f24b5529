/*
 * Holds the transcoder's process-wide state in one lazily created, lock-guarded instance: config,
 * discovered servers, per-server channel tables, tokens, port guards and the log writer. The
 * constructor opens the log and starts two timer loops: one sets keepRunningSnapshot from recent
 * thumbnail-page access, the other drives the static StopAllTuners flag from live streams and
 * tuner limits, and disposes parked snapshot players. GenerateAllThumbnails plays each configured
 * channel through LibVLC, saves a JPEG and feeds the captured VLC log to ParseEpgBlock.
 * LoadChannelsFromDiskPlusGenerateLinks builds stream URLs from per-server XML files, and
 * ShuttingDown stops the loops.
 */
using App.Resources;
using LibVLCSharp.Shared;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Open.Nat;
using SAT_IP_Transcoder.channels;
using SAT_IP_Transcoder.http;
using SAT_IP_Transcoder.main;
using SAT_IP_Transcoder.model;
using Streaming;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SAT_IP_Transcoder.main
{
    /// <summary>
    /// Lazily created shared instance; the constructor is private, so Instanz is the only way in,
    /// and the first read of Instanz also starts the background loops and opens the log file.
    /// </summary>
    public class Singleton
    {
        #region singleton block

        /// <summary>
        /// Guards creation of _instance; held for every Instanz read, not only the first.
        /// </summary>
        private static readonly object _lock = new object();
        private static Singleton _instance;

        /// <summary>
        /// Every read takes the lock even after creation. The constructor runs inside this lock, so
        /// the background tasks it starts would block here until construction completes; their
        /// initial 10-second delay keeps them from reaching Instanz that early.
        /// </summary>
        public static Singleton Instanz
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new Singleton();
                    }
                    return _instance;
                }
            }
        }

        #endregion

        /// <summary>
        /// Channel tables keyed by server id, each holding ChannelItems keyed by channel number, as
        /// built by LoadChannelsFromDiskPlusGenerateLinks; null until SetChannels is called.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<int, ChannelItem>> readChannels;
        private SettingsRoot config;
        private List<Servers> servers;
        /// <summary>
        /// Items are (id, streamPort, channel, command, quality), in the order AddToQueue packs
        /// them.
        /// </summary>
        private ConcurrentQueue<Tuple<string, int, ChannelItem, string, string>> concQueue = new ConcurrentQueue<Tuple<string, int, ChannelItem, string, string>>();
        /// <summary>
        /// ConnectionAcceptor per local port; RequestBlockPort starts it after the delay and
        /// ReleasePort stops it, but neither removes the entry.
        /// </summary>
        private ConcurrentDictionary<int, ConnectionAcceptor> portGuards = new ConcurrentDictionary<int, ConnectionAcceptor>();
        /// <summary>
        /// Snapshot players parked by StopAndCleanupAsync; the one-second loop disposes each one
        /// only once 20 seconds have passed since its last update, so LibVLC is not torn down while
        /// it may still be finishing.
        /// </summary>
        private static ConcurrentQueue<ChannelPlayer> snapshotMediaPlayerListFinished = new ConcurrentQueue<ChannelPlayer>();
        /// <summary>
        /// Tokens keyed by server id; SetToken overwrites and GetToken returns null for an unknown
        /// id.
        /// </summary>
        private ConcurrentDictionary<string, string> tempTokens = new ConcurrentDictionary<string, string>();
        private TextWriterTraceListener listener;
        /// <summary>
        /// Unbounded seven-element tuple channel; producers and the single consumer reach it only
        /// through GetQueueWriter and GetQueueReader.
        /// </summary>
        private readonly Channel<Tuple<string, int, ChannelItem, string, string, string, long>> _channel;
        /// <summary>
        /// Set by CheckThumbnailAccess; the snapshot loop waits 20 seconds between channels while
        /// it is true and 60 seconds while it is false.
        /// </summary>
        public volatile bool keepRunningSnapshot = false;
        /// <summary>
        /// Unix seconds of the last thumbnail-page access. Starting at 0 makes the first checks see
        /// an access decades old, so both the 240-second and 480-second windows count as expired
        /// until SetLastThumbnailAccess is called.
        /// </summary>
        private long lastThumbnailAccess = 0;
        private volatile ConcurrentDictionary<string,string> thumbnails = new();
        private volatile bool shuttingDown = false;
        /// <summary>
        /// Static source behind abortToken; StopAllTuners cancels it and swaps in a new one, so a
        /// token fetched before the swap stays cancelled.
        /// </summary>
        static private CancellationTokenSource _tunerCts = new CancellationTokenSource();
        /// <summary>
        /// Reads the current source on each access, so snapshot delays started after a reset get a
        /// fresh, uncancelled token.
        /// </summary>
        static public CancellationToken abortToken { get { return _tunerCts.Token; } }
        private Microsoft.AspNetCore.Builder.WebApplication app;
        private System.Threading.Tasks.Task hostTask;
        private CancellationTokenSource _portMapperCts;
        /// <summary>
        /// Seconds, as parsed by SetMaxRuntimeAfterPlaying; stays at 5 until a parsable value
        /// arrives.
        /// </summary>
        private volatile int maxRuntimeAfterPlaying = 5;
        private volatile bool channelScanRunning = false;
        private string? pluginsPath;

        private readonly CancellationTokenSource _ctsMinute = new();
        private readonly CancellationTokenSource _ctsSecond = new();

        /// <summary>
        /// Name of the channel the snapshot loop is currently capturing, overwritten before each
        /// playback.
        /// </summary>
        private string currentChannelNameThumbnails;

        /// <summary>
        /// Replaced wholesale whenever the channel config JSON is reloaded; EPG lists from the
        /// previous copy are carried over by server IP and channel name.
        /// </summary>
        public volatile List<SavedServer> savedChannels;

        private static bool _stopAllTuners = false;

        // Key: Local Port, Value: CancellationTokenSource to cancel a specific 10s wait
        private readonly ConcurrentDictionary<int, CancellationTokenSource> _activeRequests = new();

        /// <summary>
        /// Kept so the LibVLC log subscription made in GenerateAllThumbnails has a stored delegate
        /// reference.
        /// </summary>
        private EventHandler<LogEventArgs> _vlcLogHandler;

        /// <summary>
        /// Global pause switch for snapshot tuning. The setter acts only when the value changes:
        /// switching to true cancels the current token so pending snapshot waits on abortToken end
        /// at once; switching back to false disposes that source and creates a new one, since a
        /// cancelled source cannot be reused.
        /// </summary>
        static public bool StopAllTuners
        {
            get => _stopAllTuners;
            set
            {
                if (_stopAllTuners != value)
                {
                    _stopAllTuners = value;
                    if (_stopAllTuners) _tunerCts.Cancel();
                    else
                    {
                        _tunerCts.Dispose();
                        _tunerCts = new CancellationTokenSource();
                    }
                }
            }
        }

        /// <summary>
        /// Native window creation, used to give each snapshot player a 1x1 hidden output window
        /// instead of a visible one.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        /// <summary>
        /// Paired with CreateWindowEx; called in the snapshot cleanup so each hidden window lives
        /// only for one capture.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyWindow(IntPtr hwnd);


        /// <summary>
        /// Exposes the consumer side of the unbounded channel; the channel was created with
        /// SingleReader, so only one consumer should read at a time.
        /// </summary>
        public ChannelReader<Tuple<string, int, ChannelItem, string, string, string, long>> GetQueueReader()
        {
            return _channel.Reader;
        }
        /// <summary>
        /// Exposes the producer side; multiple writers are allowed by the channel options.
        /// </summary>
        public ChannelWriter<Tuple<string, int, ChannelItem, string, string, string, long>> GetQueueWriter()
        {
            return _channel.Writer;
        }

        /// <summary>
        /// Executable folder without a trailing separator, set by InitializePaths.
        /// </summary>
        public string InstallDirectory { get; private set; }
        /// <summary>
        /// Folder for logs, JSON, XML channel files and thumbnails; either the install folder or a
        /// per-user AppData folder.
        /// </summary>
        public string ConfigDirectory { get; private set; }

        /// <summary>
        /// Stays empty until DetectServerCountryAsync succeeds, and is reset to empty if detection
        /// fails.
        /// </summary>
        public string ServerCountryCode { get; private set; } = string.Empty;

        /// <summary>
        /// Starts at MinValue so the first existing channel config file always differs and is
        /// loaded on the first pass.
        /// </summary>
        private DateTime lastJsonWriteTime = DateTime.MinValue;
        /// <summary>
        /// Holds one EPG event while ParseEpgBlock collects its title and description lines, before
        /// it becomes an EpgItem.
        /// </summary>
        private class TempEpgEvent
        {
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
        }



        /// <summary>
        /// Sets up paths, opens the log file, creates the item channel and starts the two timer
        /// loops; it runs inside the Instanz lock.
        /// </summary>
        private Singleton()
        {
            // Must run first, because the log file path below is built from ConfigDirectory.
            InitializePaths();

            string logFilePath = Path.Combine(ConfigDirectory, "logfile.txt");
            try
            {
                if (File.Exists(logFilePath))
                {
                    FileInfo fileInfo = new FileInfo(logFilePath);
                    // Rotation at 25 MB: the current log is moved to logfile.txt.old, overwriting
                    // any earlier .old, so at most one previous log is kept.
                    if (fileInfo.Length > 25 * 1024 * 1024) // 25 MB
                    {
                        File.Move(logFilePath, logFilePath + ".old", true);
                    }
                }
                // Append keeps earlier entries; FileShare.ReadWrite lets other processes open the
                // log while it is being written.
                FileStream fileStream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

                // AutoFlush pushes every line to disk immediately, so the log is complete even if
                // the process ends abruptly.
                StreamWriter streamWriter = new StreamWriter(fileStream) { AutoFlush = true };
                this.listener = new TextWriterTraceListener(streamWriter);
            }
            catch (Exception ex)
            {
                // On failure listener stays null and every WriteLine becomes a no-op; the German
                // message tells the user that an older instance probably still holds the file.
                MessageBox.Show(
                        $"FEHLER: Die Logdatei konnte nicht geöffnet werden. Die Anwendung läuft wahrscheinlich noch im Hintergrund.\n\n" +
                        $"Bitte beenden Sie den alten Prozess im Task-Manager.\n\n" +
                        $"Details: {ex.Message}",
                        "Logdateifehler",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
            }


            // Unbounded, so writers never wait; AllowSynchronousContinuations lets a waiting
            // reader resume on the writer's thread.
            this._channel = Channel.CreateUnbounded<Tuple<string, int, ChannelItem, string, string, string, long>>(new UnboundedChannelOptions
            {
                SingleWriter = false,     // Client/DVR side can be multi-threaded
                SingleReader = true,      // We only need one thread pulling from the socket at a time
                AllowSynchronousContinuations = true
            });

            // Loop 1: after a 10-second start delay, calls CheckThumbnailAccess every 2 seconds. A
            // cancel during the start delay ends the task as cancelled; later cancels are caught
            // below.
            _ = Task.Run(async () =>
            {
                // Wait 10s before the first run
                await Task.Delay(TimeSpan.FromSeconds(10), _ctsMinute.Token);

                using var timer = new PeriodicTimer(TimeSpan.FromSeconds(2));

                try
                {
                    while (await timer.WaitForNextTickAsync(_ctsMinute.Token))
                    {
                        try
                        {
                            // Exceptions are swallowed so one failed check does not stop the
                            // periodic loop.
                            await CheckThumbnailAccess();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Expected when shutting down
                }
            });

            // Loop 2: after a 10-second start delay, runs every second to decide StopAllTuners and
            // to dispose parked snapshot players.
            _ = Task.Run(async () =>
            {
                // Wait 10s before the first run
                await Task.Delay(TimeSpan.FromSeconds(10), _ctsSecond.Token);

                using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));

                try
                {
                    while (await timer.WaitForNextTickAsync(_ctsSecond.Token))
                    {
                            try
                            {
                                var dict = StreamManager.GetInstance().GetStreams();
                                // A null stream dictionary counts as zero active streams.
                                int count = dict?.Count ?? 0;
                                bool currentStopState = false;

                                // Condition 1 & 3: GUI Active Timeout / Snapshot disabled
                                if ((DateTimeOffset.UtcNow.ToUnixTimeSeconds() - Singleton.Instanz.lastThumbnailAccess < 480) && Singleton.Instanz.isDoNotGenerateSnapshotsWhileWatching())
                                {
                                    currentStopState = true;
                                }

                                // Condition 2: Playback in progress, AND MaxTuners reached
                                else if (count > 0)
                                {
                                    // If user has disabled snapshots while watching, preserve behavior 1
                                    if (Instanz.isDoNotGenerateSnapshotsWhileWatching())
                                    {
                                        currentStopState = true;
                                    }
                                    else
                                    {
                                        var servers = Instanz.GetServers();
                                        if (servers != null)
                                        {
                                            foreach (var server in servers)
                                            {
                                                // Check tuners used by this specific server IP
                                                if (server.maxTuners > 0 && dict.Values.Count(p => p != null && !string.IsNullOrEmpty(p.GetUrl()) && p.GetUrl().Contains(server.ip)) >= server.maxTuners)
                                                {
                                                    currentStopState = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Setting the flag only when it is not already set avoids repeated
                                // work; setting false when already false is also a no-op because
                                // the setter checks for change.
                                if (currentStopState)
                                {
                                    if (!StopAllTuners)
                                    {
                                        StopAllTuners = true;
                                    }
                                }
                                else
                                {
                                    StopAllTuners = false;
                                }

                                // --- CLEANUP OF FINISHED SNAPSHOT PLAYERS ---
                                int finishedCount = snapshotMediaPlayerListFinished.Count;
                                for (int i = 0; i < finishedCount; i++)
                                {
                                    if (snapshotMediaPlayerListFinished.TryDequeue(out ChannelPlayer mp))
                                    {
                                        if (DateTime.UtcNow.Subtract(mp.GetLastUpdated()).TotalSeconds > 20)
                                        {
                                            // The released flag prevents a second Dispose if the
                                            // same player was queued twice; dispose errors are
                                            // ignored.
                                            if (mp != null && !mp.IsReleased())
                                            {
                                                mp.SetReleased(true);
                                                try { mp.Dispose(); } catch (Exception) { }
                                            }
                                        }
                                        else
                                        {
                                            snapshotMediaPlayerListFinished.Enqueue(mp);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                }
                catch (OperationCanceledException)
                {
                    // Expected when shutting down
                }
            });
        }

        /// <summary>
        /// Chooses where configuration lives: AppData when the executable sits under a Program
        /// Files folder or its folder is not writable, otherwise next to the executable.
        /// </summary>
        public void InitializePaths()
        {
            // Where is the EXE actually sitting right now?
            this.InstallDirectory = AppContext.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

            // If it is in C:\Program Files, OR if we don't have permission to write to the folder, we move config to AppData.
            bool isProtected = InstallDirectory.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.OrdinalIgnoreCase) ||
                               InstallDirectory.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.OrdinalIgnoreCase) ||
                               !IsDirectoryWritable(InstallDirectory);

            if (isProtected)
            {
                // Use AppData\Roaming for user-specific config write access
                string appDataBase = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                this.ConfigDirectory = System.IO.Path.Combine(appDataBase, "SAT-IP Transcoder", "Config");
            }
            else
            {
                // If running from a portable folder (like Downloads or Desktop), keep config there.
                this.ConfigDirectory = this.InstallDirectory;
            }

            // Ensure the config directory exists
            Directory.CreateDirectory(this.ConfigDirectory);

            WriteLine("Application Path: " + this.InstallDirectory);
        }

        // Helper method to check if we have write access
        private static bool IsDirectoryWritable(string path)
        {
            try
            {
                string testFile = System.IO.Path.Combine(path, $"test_write_{Guid.NewGuid()}.tmp");
                System.IO.File.WriteAllText(testFile, "test");
                System.IO.File.Delete(testFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves a file name against ConfigDirectory, so callers never build config paths
        /// themselves.
        /// </summary>
        public string GetConfigPath(string fileName)
        {
            return System.IO.Path.Combine(ConfigDirectory, fileName);
        }

        /// <summary>
        /// Synchronized locks on this instance, so lines from the timer loops, players and request
        /// handlers are written one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void WriteLine(string line)
        {
            // Timestamps use local time; nothing is written while listener is null.
            listener?.WriteLine(NetworkHelper.FormatTimestamp(DateTime.Now) + ": " + line);
        }

        /// <summary>
        /// Cancels and discards the refresh loop's source; calling it again when nothing runs is
        /// harmless because of the null checks.
        /// </summary>
        public  void StopPortMappingRefresh()
        {
            _portMapperCts?.Cancel();
            _portMapperCts?.Dispose();
            _portMapperCts = null;
        }

        /// <summary>
        /// Overwrites any guard already registered for the port.
        /// </summary>
        public void AddPortGuard(int port, ConnectionAcceptor guard)
        {
            portGuards[port] = guard;
        }

        /// <summary>
        /// Returns null when no guard was registered for the port.
        /// </summary>
        public ConnectionAcceptor GetPortGuard(int port)
        {
            if (portGuards.ContainsKey(port))
                return portGuards[port];
            else
                return null;
        }

        /// <summary>
        /// Returns the live shared dictionary, not a copy, so changes by callers are seen
        /// everywhere.
        /// </summary>
        public ConcurrentDictionary<string, Dictionary<int, ChannelItem>> GetChannels()
        {
            return readChannels;
        }

        public void SetChannels(ConcurrentDictionary<string, Dictionary<int, ChannelItem>> channels)
        {
            readChannels = channels;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive id; returns null when nothing matches and throws
        /// if SetServers has not been called yet.
        /// </summary>
        public Servers GetSpecificServer(String serverId)
        {
            foreach (Servers s in servers)
            {
                if (s.id.Equals(serverId))
                {
                    return s;
                }
            }
            return null;
        }

        public SettingsRoot GetConfig()
        {
            return config;
        }

        /// <summary>
        /// Replaces the whole settings object; readers fetch it again through GetConfig on each
        /// use.
        /// </summary>
        public void SetConfig(SettingsRoot config)
        {
            this.config = config;
        }

        public List<Servers> GetServers()
        {
            return servers;
        }

        public void SetServers(List<Servers> servers)
        {
            this.servers = servers;
        }

        public ConcurrentQueue<Tuple<string, int, ChannelItem, string, string>> GetQueue()
        {
            return concQueue;
        }

        /// <summary>
        /// Packs the arguments into the five-element tuple read from GetQueue, in the same order.
        /// </summary>
        public void AddToQueue(string id, int streamPort, ChannelItem channel, string command, String quality)
        {
            concQueue.Enqueue(new Tuple<string, int, ChannelItem, string, string>(id, streamPort, channel, command, quality));
        }

        /// <summary>
        /// Returns null when no token has been stored for the server id.
        /// </summary>
        public string GetToken(string serverId)
        {
            _ = tempTokens.TryGetValue(serverId, out string token);
            return token;
        }

        public void SetToken(string serverId, String token)
        {
            tempTokens[serverId] = token;
        }

        public bool isChannelScanRunning()
        {
            return channelScanRunning;
        }

        public void setChannelScanRunning(bool running)
        {
            channelScanRunning = running;
        }

        /// <summary>
        /// Debounces per port: each call cancels the pending wait for that port and starts a new
        /// 10-second one; only a wait that runs out starts the port guard. Example: calls at 0 s
        /// and 4 s start the guard at 14 s unless ReleasePort or CancelBlockPortRequest cancels it
        /// first.
        /// </summary>
        internal async Task RequestBlockPort(int localPort)
        {
            // Cancel any existing wait for this specific port
            if (_activeRequests.TryGetValue(localPort, out var existingCts))
            {
                existingCts.Cancel();
            }

            var newCts = new CancellationTokenSource();
            // The new source replaces the old one, so a later cancel only reaches the most recent
            // wait.
            _activeRequests[localPort] = newCts;

            try
            {
                // Non-blocking delay (10 seconds).
                // If .Cancel() is called on newCts, this task will end immediately.
                await Task.Delay(TimeSpan.FromSeconds(10), newCts.Token);

                // If we reached here, the 10s passed WITHOUT a cancellation.
                // Now we trigger the actual release.
                var port = GetPortGuard(localPort);
                // No guard registered for the port means nothing is started.
                port?.Start();
            }
            catch (OperationCanceledException)
            {
                // This was cancelled, which is what we want. 
                // The StartStream finished in < 10s and kept the connection.
            }
        }

        /// <summary>
        /// Replaces any running refresh loop with a new one, so at most one loop per instance
        /// refreshes the UPnP port range every five minutes.
        /// </summary>
        public void StartPortMappingRefresh()
        {
            StopPortMappingRefresh();

            _portMapperCts = new CancellationTokenSource();
            var token = _portMapperCts.Token;

            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        SettingsRoot settingsRoot = GetConfig();
                        // The UPnP setting is read again on each pass, so turning it off stops
                        // refreshes without restarting the loop; errors, including a null config,
                        // are retried five minutes later.
                        if (settingsRoot.Settings.OpenPortsViaUPnP)
                        {
                            NatPortMapper npm = new NatPortMapper();
                            // The port range argument is taken from StringTable.
                            await npm.OpenPortRange(global::Open.Nat.Protocol.Tcp, StringTable.GetString833());
                        }
                    }
                    catch (Exception)
                    {
                        // Silent fail, retry later
                    }

                    // Wait 5 minutes before next refresh attempt
                    try
                    {
                        // Cancelling the token ends the wait at once and leaves the loop through
                        // the break below.
                        await Task.Delay(TimeSpan.FromMinutes(5), token);
                    }
                    catch (OperationCanceledException)
                    {
                        break; // Exit cleanly
                    }
                }
            }, token);
        }

        /// <summary>
        /// Synchronized covers only scheduling the task; the mapping itself runs later on the
        /// thread pool and its errors are swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StartPortMappingOpen(int port)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    SettingsRoot settingsRoot = GetConfig();
                    bool isUPnPEnabled = settingsRoot.Settings.OpenPortsViaUPnP;
                    string strategy = Singleton.Instanz.GetConfig().Settings.SecureStreamingStrategy;
                    // A null, empty or KeepOriginal strategy counts as unsecured. Example: UPnP
                    // enabled and no strategy set opens the port; any other strategy leaves it
                    // closed.
                    bool isStreamingSecured = !string.IsNullOrEmpty(strategy) && !strategy.Equals(SecureStreamingStrategies.KeepOriginal);

                    // UPnP should only open if the user wants it AND the stream is NOT secured
                    if (isUPnPEnabled && !isStreamingSecured)
                    {
                        NatPortMapper npm = new NatPortMapper();
                        await npm.OpenSinglePort(global::Open.Nat.Protocol.Tcp, "10070", port);
                    }
                }
                catch (Exception) { }
            });
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StartPortMappingClose(int port)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    SettingsRoot settingsRoot = GetConfig();
                    if (settingsRoot.Settings.OpenPortsViaUPnP)
                    {
                        NatPortMapper npm = new NatPortMapper();
                        await npm.CloseSinglePort(global::Open.Nat.Protocol.Tcp, "10070", port);
                    }
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Undoes RequestBlockPort: removes and cancels the pending 10-second wait so the guard is
        /// not started later, then stops the guard. The guard remains registered in portGuards.
        /// </summary>
        internal async Task ReleasePort(int localPort)
        {
            // 1. Kill the 10s task if it is still running
            if (_activeRequests.TryRemove(localPort, out var cts))
            {
                try 
                { 
                    // Cancel and Dispose share one try; an ObjectDisposedException from a source
                    // already disposed elsewhere is ignored.
                    cts.Cancel(); 
                    cts.Dispose();
                } catch (ObjectDisposedException) { }
            }

            // 2. Release the actual UPnP port if the guard exists
            ConnectionAcceptor guard = GetPortGuard(localPort);
            if (guard != null)
            {
                try
                {
                    // Stop errors are swallowed so a failing guard does not break the release.
                    await guard.StopAsync();
                }
                catch (Exception)
                {
                }
            }
        }

        // Lets the web logic cancel a pending block request manually
        public void CancelBlockPortRequest(int localPort)
        {
            // Cancels the pending wait but leaves its entry in the dictionary; a later
            // RequestBlockPort or ReleasePort replaces or removes it.
            _activeRequests.TryGetValue(localPort, out var cts);
            cts?.Cancel();
        }

        /// <summary>
        /// Snapshot paths mapped to file names; entries are added with TryAdd and never removed in
        /// this class.
        /// </summary>
        public ConcurrentDictionary<string, string> GetThumbnails()
        {
            return thumbnails;
        }

        public int GetMaxRuntimeAfterPlaying()
        {
            return maxRuntimeAfterPlaying;
        }

        /// <summary>
        /// Text that does not parse as an int leaves the previous value in place.
        /// </summary>
        public void SetMaxRuntimeAfterPlaying(string seconds)
        {
            if (int.TryParse(seconds, out int secondsAsInt))
                maxRuntimeAfterPlaying = secondsAsInt;
        }

        /// <summary>
        /// Comparing with true treats a null setting as false; requires SetConfig to have been
        /// called.
        /// </summary>
        private bool isDoNotGenerateSnapshotsWhileWatching()
        {
            return config.Settings.doNotGenerateSnapshotsWhileWatching == true;
        }

        /// <summary>
        /// Fed with Unix seconds; read by CheckThumbnailAccess and by the one-second loop.
        /// </summary>
        internal void SetLastThumbnailAccess(long timestamp)
        {
            lastThumbnailAccess = timestamp;
        }

        /// <summary>
        /// Sets keepRunningSnapshot from how long ago the thumbnail page was accessed: more than
        /// 240 seconds means false. Example: last access at 1000, now 1250 gives 250 &gt; 240, so
        /// it turns false. The log line is written only on the switch from true to false.
        /// </summary>
        internal Task CheckThumbnailAccess()
        {
            if ((DateTimeOffset.UtcNow.ToUnixTimeSeconds() - lastThumbnailAccess) > 240
                )
            {
                if (this.keepRunningSnapshot)
                {
                    WriteLine("exiting as nobody looks at the health page");
                }
                this.keepRunningSnapshot = false;
            }
            else
            {
                this.keepRunningSnapshot = true;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs until ShuttingDown(true): reloads the channel config when it changes, then visits
        /// every configured channel, waits for a free tuner, plays it briefly, saves a JPEG
        /// thumbnail and parses the EPG from VLC's log. Callers await it for the whole lifetime of
        /// the app.
        /// </summary>
        public async Task GenerateAllThumbnails()
        {
            await Task.Delay(5000);
            // Thumbnails go under the config folder so they are writable even when the install
            // folder is protected.
            string folderPath = Path.Combine(ConfigDirectory, "www/theme/tuner_images");

            // Create the folder if it doesn't exist
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // Initialize a single LibVLC instance for the snapshots
            string[] vlcOptionsNormal =
            {
                "--no-audio",
                "--no-video-title-show",
                "--network-caching",
                "200",

                "--file-caching",
                "200",
                "--live-caching",
                "200",

                "--avcodec-threads",
                "4",

                // --- STRICT MDT / DRM REJECTION ---
                "--no-drop-late-frames",
                "--no-skip-frames",

                $"--plugin-path={GetVlcPluginPath()}"
            };

            // Compatibility options: same caching but hardware decoding off and a single decoder
            // thread.
            string[] vlcOptionsCompat =
            {
                "--no-audio",
                "--no-video-title-show",
                "--network-caching",
                "200",

                "--file-caching",
                "200",
                "--live-caching",
                "200",

                "--avcodec-hw=none",
                "--avcodec-threads",
                "1",

                // --- STRICT MDT / DRM REJECTION ---
                "--no-drop-late-frames",
                "--no-skip-frames",

                $"--plugin-path={GetVlcPluginPath()}"
            };

            // One LibVLC instance serves all snapshots; compatibility options apply only when the
            // setting is exactly true.
            var thumbVlc = new LibVLC(Instanz.GetConfig().Settings.TranscoderCompatibilityMode==true? vlcOptionsCompat: vlcOptionsNormal);

            // Thread-safe queue to capture VLC logs
            var vlcLogQueue = new ConcurrentQueue<string>();

            // Every VLC log line goes into the queue; it is drained after each capture and passed
            // to ParseEpgBlock, which is where EPG data comes from.
            this._vlcLogHandler = (s, e) =>
            {
                vlcLogQueue.Enqueue($"[{e.Level}] {e.Message}");
            };

            // Attach to the LibVLC Log event
            thumbVlc.Log += this._vlcLogHandler;

            await Task.Delay(200);
            await Task.Delay(10000);
            // The flag is checked here and before and after each capture, so shutdown ends the
            // loop within one step; each exit disposes the LibVLC instance.
            while (!shuttingDown)
            {
                string dynamicFile = Path.Combine(Singleton.Instanz.ConfigDirectory, "web_data_channelconfig.json");
                //Check the file timestamp
                if (File.Exists(dynamicFile))
                {
                    DateTime currentWriteTime = System.IO.File.GetLastWriteTime(dynamicFile);

                    // The file is parsed only when its write time changes, so an unchanged file
                    // costs one timestamp read per pass.
                    if (currentWriteTime != lastJsonWriteTime)
                    {
                        try
                        {
                            string txt = File.ReadAllText(dynamicFile);

                            // The write time is recorded before parsing, so a malformed file is
                            // not retried until it is written again.
                            lastJsonWriteTime = currentWriteTime;
                            List<SavedServer>? newData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SavedServer>>(txt);

                            if (newData != null)
                            {
                                // --- CARRY OVER EPG DATA LOGIC ---
                                if (this.savedChannels != null)
                                {
                                    // EPG lists survive a reload: old channels are matched by
                                    // server IP and then by case-insensitive name. Example: a
                                    // reloaded "zdf hd" keeps the EPG collected for "ZDF HD".
                                    foreach (var newServer in newData)
                                    {
                                        // Find all old channels for this specific server
                                        var oldChannelsForServer = this.savedChannels
                                            .Where(s => s.serverIp == newServer.serverIp)
                                            .SelectMany(s => s.channels)
                                            .ToList();

                                        foreach (var newChannel in newServer.channels)
                                        {
                                            // Match the old EPG if it exists
                                            var matchedOld = oldChannelsForServer.FirstOrDefault(c => c.name != null && c.name.Equals(newChannel.name, StringComparison.OrdinalIgnoreCase));
                                            if (matchedOld != null)
                                            {
                                                newChannel.currentEpg = matchedOld.currentEpg;
                                            }
                                        }
                                    }
                                }
                                this.savedChannels = newData;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                List<SavedServer> overrideChannels = this.savedChannels;
                // FALLBACK: If web_data_channelconfig.json failed or is missing, use default
                if (this.savedChannels == null)
                {
                    overrideChannels = JsonConvert.DeserializeObject<List<SavedServer>>(GetDefaultChannels());
                }
                // Nothing to capture; wait five seconds before looking for the file again.
                if (overrideChannels==null)
                {
                    await Task.Delay(5000);
                }
                else
                {
                    foreach (SavedServer oneServerAsInChannelConfig in overrideChannels)
                    {
                        foreach (SavedChannel savedChannel in oneServerAsInChannelConfig.channels)
                        {
                            if (shuttingDown)
                            {
                                thumbVlc.Dispose();
                                return;
                            }
                            await Task.Delay(250);
                            // Config entries are matched to discovered servers by exact IP;
                            // entries without a matching server are skipped.
                            var mappedToServer = Instanz.GetServers().FirstOrDefault(s => s.ip.Equals(oneServerAsInChannelConfig.serverIp));
                            if (mappedToServer != null)
                            {
                                bool waitingForTuner = true;
                                // Waits, re-checking every two seconds, while the user watches
                                // with snapshots disabled, a channel scan runs, this server's
                                // tuner limit is reached, or StopAllTuners is set.
                                while (waitingForTuner)
                                {
                                    if (shuttingDown) { thumbVlc.Dispose(); return; }

                                    var dict = StreamManager.GetInstance().GetStreams();
                                    bool hasActiveVideo = dict != null && dict.Count > 0;

                                    if ((Instanz.isDoNotGenerateSnapshotsWhileWatching() && hasActiveVideo) || isChannelScanRunning())
                                    {
                                        await Task.Delay(2000);
                                        continue;
                                    }

                                    // --- CONTINUOUS TUNER CHECK ---
                                    if (mappedToServer.maxTuners > 0)
                                    {
                                        int tunersUsed = 0;
                                        if (dict != null)
                                        {
                                            foreach (var status in dict.Values)
                                            {
                                                if (status != null && !string.IsNullOrEmpty(status.GetUrl()) && status.GetUrl().Contains(mappedToServer.ip))
                                                {
                                                    tunersUsed++;
                                                }
                                            }
                                        }

                                        // Example: maxTuners 4 and four live streams on this IP
                                        // keep the loop waiting; a limit of 0 or less is not
                                        // checked.
                                        if (tunersUsed >= mappedToServer.maxTuners)
                                        {
                                            // Limit reached, wait 2s to allow video to expire normally
                                            await Task.Delay(2000);
                                            continue;
                                        }
                                    }

                                    if (StopAllTuners)
                                    {
                                        await Task.Delay(2000);
                                    }
                                    else
                                    {
                                        waitingForTuner = false;
                                    }
                                }

                                Instanz.GetChannels().TryGetValue(mappedToServer.id, out Dictionary<int, ChannelItem> availableChannels);
                                // No channel table for this server id; sleep one second and move
                                // to the next channel.
                                if (availableChannels == null)
                                {
                                    // Server not found
                                    Thread.Sleep(1000);
                                }
                                else
                                {
                                    Instanz.WriteLine("[Snapshot] Getting a snapshot of " + savedChannel.name + " from server " + mappedToServer.ip);

                                    ChannelPlayer mediaPlayer = null;
                                    // Strips " HD", "HD+" and "HD-+" case-insensitively before the
                                    // exact match. Example: "ZDF HD" becomes "ZDF", which matches
                                    // a table name "ZDF" once '+' is removed from it.
                                    string channelNameWithoutHd = Regex.Replace(savedChannel.name, "\\s+HD|HD\\+|HD-\\+", string.Empty, RegexOptions.IgnoreCase).Trim();

                                    ChannelItem channel = availableChannels.Values.FirstOrDefault(c => c.getName().Replace("+","").Equals(channelNameWithoutHd));

                                    if (channel == null)
                                    {
                                        // Fallback: a table name, with '+' removed, that contains
                                        // the full configured name. If neither matches, the
                                        // channel is logged and skipped without the usual pause.
                                        channel = availableChannels.Values.FirstOrDefault(c => (c.getName().Replace("+", "")).Contains(savedChannel.name));
                                        if (channel == null)
                                        {
                                            Instanz.WriteLine("[Snapshot] " + savedChannel.name + " not found on server " + mappedToServer.ip);
                                            continue;
                                        }
                                    }

                                    string fileName = channel.getName() ?? string.Empty;
                                    // Lowercases and removes path-invalid characters and
                                    // whitespace for the file name; cleanFilename also removes
                                    // '+'. Example: "RTL+ HD" gives "rtl+hd" and "rtlhd", so
                                    // doCopy is true.
                                    fileName = Regex.Replace(fileName.ToLower(), @"[\\/:*?""<>|\s]", "");

                                    var cleanFilename = Regex.Replace(fileName.ToLower(), @"[\\/:*?""<>|\s]", "");
                                    cleanFilename = Regex.Replace(cleanFilename, @"[+]", "");
                                    string fullPath = Path.Combine(folderPath, $"{fileName}.jpg");

                                    string cleanFullPath = Path.Combine(folderPath, $"{cleanFilename}.jpg");
                                    bool doCopy = !fileName.Equals(cleanFilename);

                                    // The first two options come from StringTable; the second gets
                                    // a currently free port appended.
                                    string[] options =
                                    [
                                        StringTable.GetString920(),
                                        StringTable.GetString883() + NetworkHelper.GetFreePort().ToString(),
                                        ":start-time=0",
                                        ":http-continuous",
                                        ":rtp-timeout=5000"
                                    ];

                                    // The link's localhost is replaced with the server's IP, and a
                                    // query value from a new GUID's hash makes each request URL
                                    // different.
                                    var media = new Media(thumbVlc, new Uri(channel.getLink().Replace("localhost", mappedToServer.ip) + "?snapshotGuid=" + Guid.NewGuid().ToString().GetHashCode().ToString()), options);
                                    mediaPlayer = new ChannelPlayer(thumbVlc);
                                    mediaPlayer.SetChannelName(channel.getName());

                                    // Allocate the hidden window
                                    IntPtr hiddenHwnd = CreateWindowEx(0, "Static", "VLC_Hidden", 0, 0, 0, 1, 1, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

                                    // Attach it to VLC as the Video Output Handle
                                    mediaPlayer.Hwnd = hiddenHwnd;

                                    mediaPlayer.Media = media;

                                    currentChannelNameThumbnails = channel.getName();

                                    // The handlers only set ChannelPlayer flags;
                                    // StopAndCleanupAsync reads IsStarted to decide whether Stop
                                    // is needed.
                                    mediaPlayer.Playing += (sender, e) => 
                                    {
                                        Instanz.WriteLine("Playing: " + mediaPlayer.GetChannelName());
                                        mediaPlayer.SetStarted(true); 
                                    };
                                    mediaPlayer.EncounteredError += (sender, e) => 
                                    {
                                        Instanz.WriteLine("EncounteredError: " + mediaPlayer.GetChannelName());
                                        mediaPlayer.SetFailed(true); 
                                    };

                                    mediaPlayer.EndReached += (sender, e) => 
                                    {
                                        Instanz.WriteLine("EndReached: " + mediaPlayer.GetChannelName());
                                        mediaPlayer.SetStarted(false); 

                                        // Cleanup runs on the thread pool instead of inside the
                                        // VLC event callback; LibVLCSharp advises against calling
                                        // back into libvlc from its events.
                                        _ = Task.Run(async () =>
                                        {
                                            if (mediaPlayer.State != VLCState.Stopped) 
                                            {
                                                await StopAndCleanupAsync(mediaPlayer);
                                            }
                                        });
                                    };

                                    mediaPlayer.Stopped += (sender, e) => 
                                    {
                                        Instanz.WriteLine("Stopped: " + mediaPlayer.GetChannelName());
                                        mediaPlayer.SetStarted(false);
                                        mediaPlayer.SetStopped(true);
                                    };

                                    mediaPlayer.Opening += (sender, e) => 
                                    {
                                        mediaPlayer.SetStarted(true); 
                                    };

                                    // --- EXECUTION PHASE ---
                                    bool success = false;
                                    // Capture sequence: play muted, wait 10 seconds (15 for
                                    // multicast RTP links), snapshot at width 220 with height 0 so
                                    // VLC keeps the aspect ratio, then wait 3 seconds. If
                                    // StopAllTuners turns on, the delays throw, the error is
                                    // logged and success stays false.
                                    try
                                    {
                                        mediaPlayer.SetVideoTitleDisplay(Position.Disable, 0);
                                        mediaPlayer.Mute = true;
                                        mediaPlayer.Play();

                                        await Task.Delay(10000, Singleton.abortToken); //timeshift

                                        
                                        if (channel.getLink().Contains("rtp") && channel.getLink().Contains("mcast"))
                                        {
                                            await Task.Delay(5000, Singleton.abortToken); // RTP
                                        }

                                        success = mediaPlayer.TakeSnapshot(0, fullPath, 220, 0); 

                                        // Brief pause to let the file system save the JPG
                                        await Task.Delay(3000, Singleton.abortToken);
                                    }
                                    catch (Exception ex)
                                    {
                                        Instanz.WriteLine($"[Snapshot Error] Failed to start stream or save file for {channel.getName()}: {ex.Message}");
                                    }
                                    finally
                                    {
                                        // This guarantees VLC drops the connection and frees the tuner, even if play fails!
                                        await StopAndCleanupAsync(mediaPlayer);

                                        // --- DESTROY THE HIDDEN WINDOW ---
                                        if (hiddenHwnd != IntPtr.Zero) DestroyWindow(hiddenHwnd);
                                    }

                                    // --- DRAIN AND PARSE VLC LOGS DIRECTLY IN MEMORY ---
                                    // Grabs every log created between starting the stream and now
                                    StringBuilder sb = new StringBuilder();
                                    // Takes everything VLC logged since the previous drain; that
                                    // includes lines from this capture's playback, which carry the
                                    // EPG and service tables.
                                    while (vlcLogQueue.TryDequeue(out string logLine))
                                    {
                                        sb.AppendLine(logLine);
                                    }

                                    if (sb.Length > 0)
                                    {
                                        string fullLogText = sb.ToString();

                                        // Parse the block while it is still in memory
                                        ParseEpgBlock(fullLogText, savedChannel);
                                    }

                                    // --- COPY SUCCESSFUL SNAPSHOT TO FOLDER ---
                                    if (success)
                                    {
                                        if (File.Exists(fullPath))
                                        {
                                            // Small pause to let the file system release the file
                                            await Task.Delay(1000);

                                            if (doCopy)
                                            {
                                                try
                                                {
                                                    // Copies (overwrites) the file to the new standardized location
                                                    File.Copy(fullPath, cleanFullPath, true);
                                                    // TryAdd keeps an existing entry, so a path already
                                                    // listed is not updated.
                                                    thumbnails.TryAdd(cleanFullPath, cleanFilename);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Instanz.WriteLine($"[Snapshot Warning] Failed to create clean copy {cleanFilename}.jpg: {ex.Message}");
                                                }
                                            }
                                            thumbnails.TryAdd(fullPath, fileName);
                                        }
                                    }
                                    // Discards any lines logged after the drain so they do not mix
                                    // into the next channel's EPG parse.
                                    vlcLogQueue.Clear();

                                    // Check cancellation before the delay so the loop breaks instantly on exit
                                    if (shuttingDown)
                                    {
                                        thumbVlc.Dispose();
                                        return;
                                    }

                                    // Pause between channels: 20 seconds while the health page is
                                    // watched, 60 seconds otherwise, none while StopAllTuners is
                                    // set, since the next tuner wait handles that.
                                    if (!StopAllTuners)
                                    {
                                        if (!keepRunningSnapshot)
                                        {
                                            await Task.Delay(60000);
                                        }
                                        else
                                        {
                                            await Task.Delay(20000);
                                        }
                                    }
                                }
                            }
                        }
                        // With takeSnapshotsContinously false, the loop sleeps a day after
                        // finishing each server's channels; null counts as true and keeps going.
                        if (!(Singleton.Instanz.GetConfig().Settings.takeSnapshotsContinously ?? true))
                        {
                            await Task.Delay(1000*60*60*24);//one day
                        }
                    }
                }
            }
            thumbVlc?.Dispose();
        }

        /// <summary>
        /// Idempotent stop: the cleaned-up flag lets EndReached and the finally block both call it
        /// with only one doing the work. It stops a started player, detaches and disposes its
        /// Media, and parks the player for the one-second loop to dispose later.
        /// </summary>
        private static async Task StopAndCleanupAsync(ChannelPlayer mediaPlayer)
        {
            if (mediaPlayer != null && !mediaPlayer.IsCleanedUp())
            {
                mediaPlayer.SetCleanedUp(true);
                if (mediaPlayer.IsStarted())
                {
                    // Stop is skipped for players that never reported Opening or Playing, or that
                    // already stopped.
                    mediaPlayer.Stop();
                }
                try
                {
                    Media media = mediaPlayer.Media;
                    mediaPlayer.Media = null;
                    media?.Dispose();
                }
                catch (Exception)
                {
                }
                snapshotMediaPlayerListFinished.Enqueue(mediaPlayer);
            }
        }

        /// <summary>
        /// Asks a public geo-IP service for this machine's country with an 8-second timeout and
        /// stores the trimmed, upper-cased code. A missing code leaves the old value; any error
        /// resets it to empty.
        /// </summary>
        public async Task DetectServerCountryAsync()
        {
            try
            {
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(8); // We don't want to wait for more than 8 secs

                var response = await client.GetStringAsync("http://ip-api.com/json/");
                var locationData = JObject.Parse(response);

                string countryCode = (string)locationData["countryCode"];

                if (!string.IsNullOrWhiteSpace(countryCode))
                {
                    ServerCountryCode = countryCode.Trim().ToUpperInvariant();
                    WriteLine($"[Geo-IP] Server country detected as: {ServerCountryCode}");
                }
                else
                {
                    WriteLine("[Geo-IP] Could not find countryCode in response.");
                }
            }
            catch (Exception ex)
            {
                WriteLine($"[Geo-IP] Failed to determine server country: {ex.Message}");
                // Fallback: keep ServerCountryCode empty
                ServerCountryCode = "";
            }
        }

        /// <summary>
        /// Places the HTTPS ACL batch file in the config folder once: an existing copy ends the
        /// method, otherwise it is copied from the install folder or extracted from an embedded
        /// resource whose name ends with the file name. Errors are logged, not thrown.
        /// </summary>
        public void EnsureHttpsAclBatExists()
        {
            string destDir = this.ConfigDirectory;
            string targetFile = Path.Combine(destDir, "RUN_AS_ADMIN_FIRST_add_https_acl_for_current_exe.bat");

            // If it's already in the config folder (meaning it was successfully extracted before), we're done
            if (File.Exists(targetFile))
            {
                return;
            }

            string sourceFile = Path.Combine(InstallDirectory, "RUN_AS_ADMIN_FIRST_add_https_acl_for_current_exe.bat");

            try
            {
                if (File.Exists(sourceFile))
                {
                    // OPTION 1: The file was shipped as an external file in the installer (Velopack)
                    File.Copy(sourceFile, targetFile, true);
                    WriteLine($"[HTTPS Setup] Found external script and moved to config: {targetFile}");
                }
                else
                {
                    // OPTION 2: The file is embedded inside the .exe (Single File)
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string? resourceName = assembly.GetManifestResourceNames()
                        .FirstOrDefault(n => n.EndsWith("RUN_AS_ADMIN_FIRST_add_https_acl_for_current_exe.bat", StringComparison.OrdinalIgnoreCase));

                    if (resourceName != null)
                    {
                        using Stream? stream = assembly.GetManifestResourceStream(resourceName);
                        // A resource stream that cannot be opened leaves no file and writes no log
                        // line.
                        if (stream != null)
                        {
                            using FileStream fileStream = File.Create(targetFile);
                            stream.CopyTo(fileStream);
                            WriteLine($"[HTTPS Setup] Extracted embedded script to config: {targetFile}");
                        }
                    }
                    else
                    {
                        WriteLine($"[HTTPS Setup Error] Script not found in external folder or embedded resources.");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLine($"[HTTPS Setup Error] Could not setup script file: {ex.Message}");
            }
        }

        /// <summary>
        /// Launches the batch file from the config folder; a missing file shows a warning and
        /// nothing runs.
        /// </summary>
        public void RunHttpsAclBat()
        {
            string targetFile = Path.Combine(this.ConfigDirectory, "RUN_AS_ADMIN_FIRST_add_https_acl_for_current_exe.bat");

            if (!File.Exists(targetFile))
            {
                MessageBox.Show($"Setup script not found at:\n{targetFile}\n\nPlease restart the application to extract it.",
                                "SAT-IP Transcoder", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = targetFile,
                WorkingDirectory = this.ConfigDirectory, // Crucial so the .bat and .exe run together
                UseShellExecute = true // Allows Windows to prompt for Admin rights if needed
            };

            // UseShellExecute lets the Windows shell run the .bat directly; the process is not
            // awaited.
            Process.Start(psi);
        }

        /// <summary>
        /// Appended to both LibVLC option sets as --plugin-path, so it must be set before
        /// GenerateAllThumbnails builds them.
        /// </summary>
        public void SetVlcPluginPath(string path)
        {
            this.pluginsPath = path;
        }

        public String GetVlcPluginPath()
        {
            return this.pluginsPath;
        }
        /// <summary>
        /// Appends an event to its service's list; -1 means no EIT service header was seen yet, so
        /// such events are dropped.
        /// </summary>
        private void SaveEvent(TempEpgEvent evt, int serviceId, Dictionary<int, List<TempEpgEvent>> dict)
        {
            if (serviceId == -1) return;

            if (!dict.ContainsKey(serviceId))
                dict[serviceId] = new List<TempEpgEvent>();

            dict[serviceId].Add(evt);
        }

        /// <summary>
        /// Line-by-line state machine over VLC's log: SDT lines remember a service id, a following
        /// name line binds that id to a channel name, EIT headers switch the current service, and
        /// event lines open an event that title and text lines then fill. Only services whose name
        /// matches targetChannel add EPG items.
        /// </summary>
        public void ParseEpgBlock(string fullLogText, SavedChannel targetChannel)
        {
            string[] lines = fullLogText.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

            var tempEvents = new Dictionary<int, List<TempEpgEvent>>();
            var channelNames = new Dictionary<int, string>();

            int currentServiceId = -1;
            TempEpgEvent currentEvt = null;
            int sdtServiceId = -1;

            foreach (var line in lines)
            {
                // SDT service ids are held separately from the EIT id, because the name line that
                // follows belongs to this SDT entry.
                var sdtMatch = Regex.Match(line, @"\* service id=(\d+) eit");
                if (sdtMatch.Success)
                {
                    sdtServiceId = int.Parse(sdtMatch.Groups[1].Value);
                    continue;
                }

                var svcMatch = Regex.Match(line, @"new EIT service_id=(\d+)");
                if (svcMatch.Success)
                {
                    // A new EIT header closes the open event under the previous service before
                    // switching.
                    if (currentEvt != null) SaveEvent(currentEvt, currentServiceId, tempEvents);
                    currentEvt = null;
                    currentServiceId = int.Parse(svcMatch.Groups[1].Value);
                    continue;
                }

                var dateMatch = Regex.Match(line, @"event id=(\d+) start_time:(\d+) duration=(\d+)");
                if (dateMatch.Success)
                {
                    if (currentEvt != null) SaveEvent(currentEvt, currentServiceId, tempEvents);

                    // Example: duration=5400 sets the end 90 minutes after the start; both times
                    // are converted to local time.
                    long startUnix = long.Parse(dateMatch.Groups[2].Value);
                    int duration = int.Parse(dateMatch.Groups[3].Value);

                    currentEvt = new TempEpgEvent
                    {
                        StartTime = DateTimeOffset.FromUnixTimeSeconds(startUnix).LocalDateTime,
                        EndTime = DateTimeOffset.FromUnixTimeSeconds(startUnix + duration).LocalDateTime,
                        Title = "",
                        Description = ""
                    };
                    continue;
                }

                // Title is the first quoted part; a second part other than "(null)" is appended
                // after " - ".
                var titleMatch = Regex.Match(line, @"short event lang=\w* '(.*?)' : '(.*?)'");
                if (titleMatch.Success && currentEvt != null)
                {
                    currentEvt.Title = titleMatch.Groups[1].Value;
                    if (titleMatch.Groups[2].Success && titleMatch.Groups[2].Value != "(null)")
                    {
                        currentEvt.Title += " - " + titleMatch.Groups[2].Value;
                    }
                    continue;
                }

                var descMatch = Regex.Match(line, @"- text='(.*)'");
                if (descMatch.Success && currentEvt != null)
                {
                    // Text chunks are appended with a trailing space, and literal backslash-n
                    // sequences become real newlines.
                    string chunk = descMatch.Groups[1].Value.TrimEnd('\'');
                    currentEvt.Description += chunk.Replace(@"\n", "\n") + " ";
                    continue;
                }

                var nameMatch = Regex.Match(line, @"- type=\d+ provider=(.*?) name=(.+)");
                if (nameMatch.Success)
                {
                    if (currentEvt != null) SaveEvent(currentEvt, currentServiceId, tempEvents);
                    currentEvt = null;

                    // Binds the name to the last SDT service id; it becomes -1 if no SDT line came
                    // first.
                    string name = nameMatch.Groups[2].Value.Trim(); // Trims whitespace
                    channelNames[sdtServiceId] = name;
                    continue;
                }
            }

            // Flushes the last open event, which no later header closed.
            if (currentEvt != null) SaveEvent(currentEvt, currentServiceId, tempEvents);

            // Names are compared after lowercasing and removing '+' and spaces. Example: "ZDF HD"
            // and "zdf hd" both become "zdfhd".
            foreach (var nameEntry in channelNames)
            {
                int serviceId = nameEntry.Key;
                string discoveredName = nameEntry.Value;

                // Clean up both names: lowercase, remove '+', and remove spaces for bulletproof comparison
                string cleanDiscovered = discoveredName.ToLower().Replace("+", "").Replace(" ", "");
                string cleanTarget = targetChannel.name.ToLower().Replace("+", "").Replace(" ", "");

                // Now "ARD" exactly matches "ARD" (or "ard" vs "ARD")
                bool isMatch = cleanDiscovered == cleanTarget;

                if (isMatch && tempEvents.ContainsKey(serviceId))
                {
                    if (targetChannel.currentEpg == null)
                        targetChannel.currentEpg = new List<EpgItem>();

                    // Duplicate events with the same start and title are reduced to the first,
                    // then ordered by start.
                    var parsedEvents = tempEvents[serviceId]
                        .GroupBy(e => new { e.StartTime, e.Title })
                        .Select(g => g.First()) // Take the first instance if we have duplicates
                        .OrderBy(e => e.StartTime);

                    foreach (var evt in parsedEvents)
                    {
                        // An item with the same start time already present is kept and the parsed
                        // one skipped, so repeated captures do not duplicate EPG entries.
                        bool exists = targetChannel.currentEpg.Any(existingItem =>
                            existingItem.getStart() == evt.StartTime);

                        if (!exists)
                        {
                            // Display text is the title and start time on the first line, followed
                            // by the description.
                            var formattedTitle = $"{evt.Title} | {evt.StartTime.ToShortTimeString()}\n{evt.Description}";
                            var epgItem = new EpgItem(discoveredName, evt.StartTime, evt.EndTime, formattedTitle);
                            targetChannel.currentEpg.Add(epgItem);
                        }
                    }

                    // Sort chronologically
                    targetChannel.currentEpg = targetChannel.currentEpg.OrderBy(e => e.getStart()).ToList();

                    // Cleanup: Remove anything older than 4 hours dynamically
                    DateTime cleanupThreshold = DateTime.Now.AddHours(-4);

                    // Example: at 20:00, items that ended before 16:00 are removed.
                    targetChannel.currentEpg.RemoveAll(e => e.getStop() < cleanupThreshold);
                }
            }
        }

        /// <summary>
        /// Passing true cancels both timer loops and the UPnP refresh for good, since their sources
        /// are readonly and never recreated; the flag makes GenerateAllThumbnails exit at its next
        /// check. Passing false only clears the flag.
        /// </summary>
        internal void ShuttingDown(bool isShuttingDown)
        {
            if (isShuttingDown) 
            { 
                WriteLine("Shutting application down");
                _ctsMinute.Cancel();
                _ctsSecond.Cancel();
                StopPortMappingRefresh(); // Shut down UPnP
            }
            shuttingDown = isShuttingDown;
        }

        /// <summary>
        /// Stores the web host so later code can reach it through getApp.
        /// </summary>
        internal void setApp(WebApplication app)
        {
            this.app = app;
        }

        internal void setHostTask(Task hostTask)
        {
            this.hostTask = hostTask;
        }

        internal WebApplication getApp()
        {
            return this.app;
        }

        internal Task getHostTask()
        {
            return this.hostTask;
        }

        /// <summary>
        /// Built-in fallback channel list in the same JSON shape as the saved config: one server
        /// with one channel and an empty EPG.
        /// </summary>
        internal string GetDefaultChannels()
        {
         return @"
        [
          {
               ""serverNumber"": 1,
               ""serverIp"": ""192.168.178.190"",
               ""modelName"": ""SAT>IP Octoview"",
               ""maxTuners"": 30,
               ""channels"": [
                 {
                      ""name"": ""ZDF HD"",
                      ""currentEpg"": []
                 }
               ]
          }
        ]
        ";
        }

        /// <summary>
        /// Writes a starter channel config only when the file is missing and servers are already
        /// known. Each distinct server IP gets one entry, numbered from 1, with a single default
        /// channel; write errors are ignored.
        /// </summary>
        public void EnsureDefaultChannelsJsonExists()
        {
            string fullPath = Path.Combine(this.ConfigDirectory, "web_data_channelconfig.json");

            //  EXIT EARLY IF FILE EXISTS
            if (File.Exists(fullPath))
            {
                return;
            }

            //  INITIALIZE MAPPED SERVERS
            List<Servers> mappedServers = Instanz.GetServers();

            //  EXIT EARLY IF NO SERVERS ARE DISCOVERED
            if (mappedServers == null || !mappedServers.Any())
            {
                return;
            }

            // Deduplicate servers by IP to prevent redundant JSON blocks
            List<Servers> uniqueServers = mappedServers.DistinctBy(t => t.ip).ToList();
            List<SavedServer> newServers = new List<SavedServer>();

            for (int i = 0; i < uniqueServers.Count; i++)
            {
                Servers server = uniqueServers[i];

                // Create default channel
                SavedChannel defaultChannel = new SavedChannel("ZDF HD", "ZDF HD", string.Empty);

                SavedServer srv = new SavedServer
                {
                    serverNumber = i + 1,
                    serverIp = server.ip,
                    modelName = server.model,
                    maxTuners = server.maxTuners, // Use initialized server data
                    channels = new List<SavedChannel> { defaultChannel }
                };

                newServers.Add(srv);
            }

            // Save to file with clean formatting
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };
                string jsonOutput = Newtonsoft.Json.JsonConvert.SerializeObject(newServers, settings);
                File.WriteAllText(fullPath, jsonOutput);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes sure every distinct server IP has an &lt;ip&gt;.xml channel file in the config
        /// folder, creating a one-channel default where missing.
        /// </summary>
        public void EnsureDefaultChannelFilesExist()
        {
            List<Servers> mappedServers = Instanz.GetServers();
            if (mappedServers == null || !mappedServers.Any()) return;

            // Deduplicate servers by IP to avoid redundant checks
            var uniqueServers = mappedServers.DistinctBy(t => t.ip).ToList();

            foreach (Servers server in uniqueServers)
            {
                string expectedFilename = server.ip + ".xml";
                string fullPath = Path.Combine(this.ConfigDirectory, expectedFilename);

                if (!File.Exists(fullPath))
                {
                    CreateDefaultChannelFile(fullPath);
                }
            }
        }

        /// <summary>
        /// Builds a channelTable document with the xsi namespace and a single channel entry and
        /// saves it as UTF-8; any error leaves no file.
        /// </summary>
        private void CreateDefaultChannelFile(string outputPath)
        {
            try
            {
                // Generate Channel Table
                var root = new XElement("channelTable",
                    new XAttribute(XNamespace.Xmlns + "xsi", @"http://www.w3.org/2001/XMLSchema-instance"));

                var channel = new XElement("channel",
                                new XAttribute("x_xxx", "x0"),
                                new XAttribute("number", "1"),
                                new XElement("freq", "12515"),
                                new XElement("pol", "H"),
                                new XElement("sr", "27500"),
                                new XElement("src", "1"),
                                new XElement("name", "ZDF HD"),
                                new XElement("thumbnail", "true"),
                                new XElement("pids", "0,8191,2002,2003"),
                                new XElement("tuneType", "DVBS2"),
                                new XElement("ro", "0.35"),
                                new XElement("context", "Hauptprogramm."),
                                new XElement("modulation", "8PSK")
                            );

                root.Add(channel);

                // Save to disk
                XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null), root);
                doc.Save(outputPath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads &lt;ip&gt;.xml for each server and turns each channel entry into a ChannelItem
        /// with a stream URL built for the server's model. Missing files are skipped silently;
        /// other read errors show a message box and skip that server.
        /// </summary>
        internal ConcurrentDictionary<string, Dictionary<int, ChannelItem>> LoadChannelsFromDiskPlusGenerateLinks()
        {

            ConcurrentDictionary<string, Dictionary<int, ChannelItem>> allChannels = new ConcurrentDictionary<string, Dictionary<int, ChannelItem>>();
            foreach (Servers server in Instanz.GetServers())
            {
                channelTable channelTable = null;
                FileStream fileStream = null;
                string expectedFilename = server.ip + ".xml";

                try
                {
                    using (fileStream = new FileStream(Path.Combine(this.ConfigDirectory, expectedFilename), FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(channelTable));
                        // The XML must deserialize into channelTable; an InvalidOperationException
                        // from the serializer is reported as a malformed channel file.
                        channelTable = (channelTable)serializer.Deserialize(fileStream);
                    }
                }
                catch (FileNotFoundException)
                {
                    // Skip missing files silently. 
                    continue;
                }
                catch (InvalidOperationException ex)
                {
                    if (ex.InnerException != null)
                    {
                        MessageBox.Show($"{expectedFilename} does not seem to be a well formed channel file. {ex.InnerException.Message}", "SAT-IP Channel Deserialize Error.", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show($"{expectedFilename} does not seem to be a well formed channel file.", "SAT-IP Channel Deserialize Error.", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    continue;
                }
                catch (IOException ex)
                {
                    // Catch File Locking / In-Use Issues without crashing WPF
                    MessageBox.Show($"File operation error: {ex.Message}", "File Locked / IO Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    continue;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(
                        $"Unexpected error reading '{expectedFilename}':\n{ex.Message}",
                        "Data Load Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    continue;
                }

                if (channelTable != null)
                {
                    Dictionary<int, ChannelItem> channelDictPerServer = new Dictionary<int, ChannelItem>();
                    // Tables are keyed by server id even though files are chosen by IP, so servers
                    // sharing an IP read the same file.
                    allChannels.TryAdd(server.id, channelDictPerServer);

                    foreach (channelTableChannel c in channelTable.channel)
                    {
                        string modelLower = server.model?.ToLowerInvariant() ?? string.Empty;
                        // Model checks are on the lowercased model name; a null model falls
                        // through to the generic URL.
                        bool isModelInvertedOctoMaxx = modelLower.Contains("octomaxx") || modelLower.Contains("octotune");

                        // Ensure the final channel item includes the required PIDs for SAT>IP server optimal functionality
                        string mandatoryPids = c.pids;
                        if (!string.IsNullOrEmpty(mandatoryPids))
                        {
                            // Adds PID 1515 to non-empty PID lists that do not contain it.
                            // Example: "0,8191,2002,2003" becomes "0,8191,2002,2003,1515"; an
                            // empty list is left empty.
                            if (!mandatoryPids.Contains("1515"))
                            {
                                mandatoryPids += ",1515"; // Append HbbTV PID if missing
                            }
                        }

                        string mrl;
                        // First branch: an HTTP URL on httpPort (80 when 0) with the tune type
                        // both as a path segment and as a lowercased query value, plus optional
                        // rolloff, modulation, FEC, PMT and CI parameters.
                        if (modelLower.Contains("tvheadend"))
                        {
                            mrl = "http://" + server.ip + ":" + (server.httpPort == 0 ? 80 : server.httpPort)
                                            + "/stream/auto/"
                                            + c.tuneType                                                  // native TVH enum, eg "DVBS" or "DVBS2"
                                            + "?tts="
                                            + c.tuneType.ToLower().Replace(" ", "")                        // legacy tts param, eg "dvbs" or "dvbs2"
                                            + (string.IsNullOrEmpty(c.ro)
                                                     ? "" : "&ro=" + c.ro)                               // rolloff
                                            + (string.IsNullOrEmpty(c.modulation)
                                                     ? "" : "&mod=" + c.modulation.ToLower())            // modulation
                                                          + "&src=" + c.src
                                                          + "&freq=" + (c.freq)                          // kHz
                                                          + "&sr=" + (c.sr)
                                                          + "&pol=" + c.pol
                                            + (c.fecSpecified
                                                     ? "&fec=" + c.fec.ToString()                        // FEC
                                                     : "")
                                            + (string.IsNullOrEmpty(c.x_pmt)
                                                      ? "" : "&pnum=" + c.x_pmt)                         // PMT id
                                            + (string.IsNullOrEmpty(c.x_ci)
                                                      ? "" : "&ci=" + c.x_ci)                            // CI slot
                                                          + "&pids=" + mandatoryPids;                        // all PIDs
                        }
                        else if (isModelInvertedOctoMaxx)
                        {
                             // This branch includes rtspPort (554 when 0) and adds each optional
                             // parameter only when set; symbol rate is omitted when 0, and there
                             // is no PMT or CI parameter.
                             mrl = "rtsp://" + server.ip + ":" + (server.rtspPort == 0 ? 554 : server.rtspPort)
                                             + "/?src=" + c.src
                                             + "&freq=" + c.freq
                                             + (string.IsNullOrEmpty(c.bw)
                                                 ? ""
                                                 : "&bw=" + c.bw)
                                             + (string.IsNullOrEmpty(c.pol)
                                                 ? ""
                                                 : "&pol=" + c.pol)
                                             + (string.IsNullOrEmpty(c.tuneType)
                                                 ? ""
                                                 : "&tuneType=" + c.tuneType.ToLower().Replace(" ", ""))
                                             + (string.IsNullOrEmpty(c.modulation)
                                                 ? ""
                                                 : "&msys=" + c.modulation.ToLower())
                                             + (string.IsNullOrEmpty(c.specinv)
                                                 ? ""
                                                 : "&specinv=" + c.specinv)
                                             + (c.sr == 0
                                                 ? ""
                                                 : "&sr=" + c.sr)
                                             + (c.fecSpecified
                                                 ? "&fec=" + c.fec.ToString()
                                                 : "")
                                             + "&pids=" + mandatoryPids;
                        }
                        else if (modelLower.Contains("ctmaxx") && !modelLower.Contains("8p"))
                        {
                             // This branch and the next build the same URL as the generic case
                             // below: no port, required pol, tuneType and sr, optional rolloff,
                             // modulation, FEC, PMT and CI.
                             mrl = "rtsp://" + server.ip + "/?src=" + c.src
                                             + "&freq=" + c.freq
                                             + "&pol=" + c.pol
                                             + (string.IsNullOrEmpty(c.ro)
                                                 ? ""
                                                 : "&ro=" + c.ro)
                                             + "&tuneType=" + c.tuneType.ToLower().Replace(" ", "")
                                             + (string.IsNullOrEmpty(c.modulation)
                                                 ? ""
                                                 : "&msys=" + c.modulation.ToLower())
                                             + "&sr=" + c.sr
                                             + (c.fecSpecified
                                                 ? "&fec=" + c.fec.ToString()
                                                 : "")
                                             + (string.IsNullOrEmpty(c.x_pmt)
                                                 ? ""
                                                 : "&pnum=" + c.x_pmt)
                                             + (string.IsNullOrEmpty(c.x_ci)
                                                 ? ""
                                                 : "&ci=" + c.x_ci)
                                             + "&pids=" + mandatoryPids;
                        }
                        else if (modelLower.Contains("ctmaxx") && modelLower.Contains("8p"))
                        {
                             mrl = "rtsp://" + server.ip + "/?src=" + c.src
                                             + "&freq=" + c.freq
                                             + "&pol=" + c.pol
                                             + (string.IsNullOrEmpty(c.ro)
                                                 ? ""
                                                 : "&ro=" + c.ro)
                                             + "&tuneType=" + c.tuneType.ToLower().Replace(" ", "")
                                             + (string.IsNullOrEmpty(c.modulation)
                                                 ? ""
                                                 : "&msys=" + c.modulation.ToLower())
                                             + "&sr=" + c.sr
                                             + (c.fecSpecified
                                                 ? "&fec=" + c.fec.ToString()
                                                 : "")
                                             + (string.IsNullOrEmpty(c.x_pmt)
                                                 ? ""
                                                 : "&pnum=" + c.x_pmt)
                                             + (string.IsNullOrEmpty(c.x_ci)
                                                 ? ""
                                                 : "&ci=" + c.x_ci)
                                             + "&pids=" + mandatoryPids;
                        }
                        else
                        {
                         mrl = "rtsp://" + server.ip + "/?src=" + c.src
                                                      + "&freq=" + c.freq
                                                      + "&pol=" + c.pol

                                                // Add Rolloff if present
                                                      + (string.IsNullOrEmpty(c.ro)
                                                          ? "" : "&ro=" + c.ro)

                                                // Keep tune_type aligned with tvheadend mrl.
                                                      + "&tuneType=" + c.tuneType.ToLower().Replace(" ", "")

                                                // Add Modulation if present
                                                      + (string.IsNullOrEmpty(c.modulation)
                                                          ? "" : "&msys=" + c.modulation.ToLower())

                                                      + "&sr=" + c.sr

                                                // Add FEC if present
                                                      + (c.fecSpecified
                                                          ? "&fec=" + c.fec.ToString()
                                                          : "")

                                                // Add PMT ID if the XML provided one
                                                      + (string.IsNullOrEmpty(c.x_pmt)
                                                          ? "" : "&pnum=" + c.x_pmt)

                                                // Add CI Slot if the XML provided one
                                                      + (string.IsNullOrEmpty(c.x_ci)
                                                          ? "" : "&ci=" + c.x_ci)

                                                      + "&pids=" + mandatoryPids;
                             
                        }

                        // The thumbnail flag is used only when the XML specified it, otherwise
                        // false; the channel number is the dictionary key, so a duplicate number
                        // keeps the first entry.
                        var init = new ChannelItem((int)c.number, c.name, mrl, string.Empty, c.thumbnailSpecified == true ? c.thumbnail : false, c.context);

                        channelDictPerServer.TryAdd((int)c.number, init);
                    }
                }
            }
            return allChannels;
        }
    }
}
