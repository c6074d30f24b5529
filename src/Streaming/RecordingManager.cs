/*
 * Records channel streams to disk with LibVLC and starts and stops them from per-server schedule
 * files. StartRecordingAsync builds the output path and the LibVLC output options, then stores a
 * RecordingSession in Sessions under its server id. Sessions end in StopRecordingAsync, through a
 * duration timer, a caller, the player's EndReached event, or the scheduler; that method then
 * remuxes the finished file. StartMonitoring arms a timer that runs SyncSchedulesAsync about once
 * a minute. Each run reads every server's schedule, stops sessions whose schedule item has
 * expired, and starts at most one due item per server. activeSchedules records which schedule item
 * owns each running session, so a later run can tell scheduled sessions from ones started by
 * callers.
 */
using App.Resources;
using LibVLCSharp.Shared;
using Newtonsoft.Json;
using SAT_IP_Transcoder.channels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using main = SAT_IP_Transcoder.main;

namespace Streaming
{
    /// <summary>
    /// Process-wide singleton obtained through GetInstance; all session and schedule state lives in
    /// its concurrent dictionaries, keyed by server id.
    /// </summary>
    internal class RecordingManager
    {
        /// <summary>
        /// Per-server state for one running recording: the LibVLC objects to dispose, the token
        /// that cancels its duration timer, and flags updated by player events.
        /// </summary>
        public class RecordingSession
        {
            public string ServerId;
            public string FilePath;
            public string ChannelName;
            public MediaPlayer MediaPlayer;
            public Media Media;
            public CancellationTokenSource Cts;
            /// <summary>
            /// Set by the Playing event and cleared by the error, end and stop events;
            /// StopRecordingAsync checks it together with MediaPlayer.IsPlaying to decide whether
            /// to call Stop.
            /// </summary>
            public bool IsPlaying;
            public bool HasError;
            /// <summary>
            /// Quality flag copied from qualityFlags when the session starts: 0 by default, 1 for
            /// the quality names listed in SetQualityFlag.
            /// </summary>
            public byte Quality;
        }

        /// <summary>
        /// Created lazily under instanceLock on the first GetInstance call.
        /// </summary>
        private static RecordingManager instance;

        private static readonly object instanceLock = new object();
        /// <summary>
        /// Running sessions keyed by server id; at most one per server, because StartRecordingAsync
        /// first stops the old one and then uses TryAdd.
        /// </summary>
        public readonly ConcurrentDictionary<string, RecordingSession> Sessions = new ConcurrentDictionary<string, RecordingSession>();
        /// <summary>
        /// Quality flag per server set by SetQualityFlag; servers with no entry are recorded with
        /// flag 0.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> qualityFlags = new ConcurrentDictionary<string, byte>();
        /// <summary>
        /// Maps a server id to the id of the schedule item that started its current recording;
        /// servers recorded on a caller's request have no entry here.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> activeSchedules = new ConcurrentDictionary<string, string>();

        private Timer monitorTimer;

        /// <summary>
        /// Set to 1 while a schedule check runs, so a timer tick that arrives before the previous
        /// check finishes returns at once.
        /// </summary>
        private int checkRunning;

        /// <summary>
        /// Holds the LibVLC instance last returned by StreamManager; GetLibVlc refreshes it on
        /// every call.
        /// </summary>
        private LibVLC libVlc;

        /// <summary>
        /// Takes the lock on every call, not only the first, so concurrent first callers all get
        /// the same instance.
        /// </summary>
        public static RecordingManager GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new RecordingManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Timer callback; the task is discarded because RunCheckAsync catches and logs its own
        /// exceptions.
        /// </summary>
        private void OnTimer(object state)
        {
            _ = RunCheckAsync();
        }

        /// <summary>
        /// Maps a quality name, compared lower-cased, to flag 0 or flag 1. A name in neither list
        /// leaves any earlier flag for the server unchanged, and empty arguments are ignored.
        /// </summary>
        public void SetQualityFlag(string serverId, string quality)
        {
            if (string.IsNullOrEmpty(serverId) || string.IsNullOrEmpty(quality))
            {
                return;
            }
            string key = quality.ToLower();
            if (key == StringTable.dw() || key == StringTable.EA())
            {
                qualityFlags[serverId] = 0;
            }
            else if (key == StringTable.dX() || key == StringTable.dx() || key == StringTable.dY() || key == StringTable.dy() || key == StringTable.dZ() || key == StringTable.dz()
                || key == StringTable.EB() || key == StringTable.Eb() || key == StringTable.Ea() || key == StringTable.EC() || key == StringTable.Ec())
            {
                qualityFlags[serverId] = 1;
            }
        }

        /// <summary>
        /// Fetches the LibVLC instance from StreamManager each time so recordings and remuxing
        /// share the streaming engine.
        /// </summary>
        private LibVLC GetLibVlc()
        {
            libVlc = StreamManager.GetLibVlc();
            return libVlc;
        }

        /// <summary>
        /// Starts recording a stream to the server's recording folder for durationSeconds. It
        /// replaces any recording already running for the server and returns once playback has been
        /// started, not when recording ends.
        /// </summary>
        public async Task StartRecordingAsync(string serverId, string streamUrl, string channelName, string fileName, long durationSeconds)
        {
            if (string.IsNullOrWhiteSpace(serverId) || string.IsNullOrWhiteSpace(streamUrl))
            {
                main.Singleton.Instanz.WriteLine(StringTable.GetString853());
                return;
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                main.Singleton.Instanz.WriteLine(StringTable.GetString854());
                return;
            }
            // Tears down any earlier session for this server first, including its remux, so the
            // TryAdd below normally succeeds.
            await StopRecordingAsync(serverId);
            byte quality = 0;
            // TryGetValue leaves quality at 0 when no flag was set for the server.
            qualityFlags.TryGetValue(serverId, out quality);
            // Same root folder, under ConfigDirectory, that SyncSchedulesAsync scans for schedule
            // files, with one subfolder per server id.
            string path = Path.Combine(main.Singleton.Instanz.ConfigDirectory, StringTable.Gf(), serverId);
            Directory.CreateDirectory(path);
            // Path.GetFileName drops any directory part of fileName, so the file always lands in
            // the server's folder.
            string filePath = Path.Combine(path, Path.GetFileName(fileName));
            // A name ending in the Ga() extension has its last four characters swapped for the
            // CachedString241() extension; any other name gets that extension appended unless it
            // already has it.
            if (filePath.EndsWith(StringTable.Ga(), StringComparison.OrdinalIgnoreCase))
            {
                filePath = filePath.Substring(0, filePath.Length - 4) + StringTable.CachedString241();
            }
            else if (!filePath.EndsWith(StringTable.CachedString241(), StringComparison.OrdinalIgnoreCase))
            {
                filePath += StringTable.CachedString241();
            }
            // The rewritten path is used only inside the LibVLC option strings; filePath itself
            // stays in native form for file checks and remuxing.
            string mrl = filePath.Replace(StringTable.CachedString340(), StringTable.CachedString189());
            // A missing config or setting falls back to CachedString100(), which selects
            // GetString856(); CachedString215() is passed through unchanged, and every other value
            // selects GetString855().
            string streamQuality = main.Singleton.Instanz.GetConfig()?.Settings?.StreamQuality ?? StringTable.CachedString100();
            string streaming_Codec;
            if (streamQuality.Equals(StringTable.CachedString215(), StringComparison.OrdinalIgnoreCase))
            {
                streaming_Codec = StringTable.CachedString215();
            }
            else
            {
                streaming_Codec = streamQuality.Equals(StringTable.CachedString100(), StringComparison.OrdinalIgnoreCase) ? StringTable.GetString856() : StringTable.GetString855();
            }
            bool keepOriginalFps = main.Singleton.Instanz.GetConfig()?.Settings?.keepOriginalFps ?? false;
            string fpsOption = keepOriginalFps ? StringTable.CachedString003() : StringTable.GetString857();
            // Default muxer; URLs starting with GetString859() or GetString860() switch it to
            // GetString861(), or to GetString862() when they also contain DZ().
            string muxer = StringTable.GetString858();
            if (streamUrl != null)
            {
                if (streamUrl.StartsWith(StringTable.GetString859()) || streamUrl.StartsWith(StringTable.GetString860()))
                {
                    muxer = StringTable.GetString861();
                    if (streamUrl.Contains(StringTable.DZ()))
                    {
                        muxer = StringTable.GetString862();
                    }
                }
            }
            // A nonzero quality flag uses the GetString864()/GetString865() template and flag 0
            // the GetString867()/GetString868() one; both carry the fps option, codec, muxer and
            // output path.
            string options_media = ((!quality.Equals((byte)0))
                ? (StringTable.GetString863() + fpsOption + StringTable.GetString864() + streaming_Codec + StringTable.GetString865() + muxer + StringTable.GetString866() + mrl + StringTable.GetString845())
                : (StringTable.GetString863() + fpsOption + StringTable.GetString867() + streaming_Codec + StringTable.GetString868() + muxer + StringTable.GetString866() + mrl + StringTable.GetString845()));
            int channelIndex = 0;
            // A stream already served by StreamManager for the same URL and quality is recorded
            // from that player's label and port instead of from the source URL.
            StreamManager.Streams.TryGetValue(Tuple.Create(streamUrl, quality), out var player);
            if (player != null && player.GetLabel() != null)
            {
                streamUrl = player.GetLabel();
                channelIndex = player.GetStreamPort();
            }
            bool isStreamRoute = false;
            if (streamUrl != null && streamUrl.Contains(StringTable.DZ()))
            {
                isStreamRoute = true;
            }
            // When a running stream was found, the URL is rebuilt from its port. For a URL without
            // DZ() the options are reduced to the GetString870() template with only the muxer and
            // output path, leaving out the fps and codec parts.
            if (channelIndex != 0)
            {
                streamUrl = StringTable.GetString762() + channelIndex + StringTable.GetString869();
                if (!isStreamRoute)
                {
                    options_media = StringTable.GetString870() + muxer + StringTable.GetString866() + mrl + StringTable.GetString845();
                    main.Singleton.Instanz.WriteLine(StringTable.GetString871() + streamUrl + StringTable.GetString872() + options_media);
                }
                else
                {
                    main.Singleton.Instanz.WriteLine(StringTable.GetString871() + streamUrl + StringTable.GetString873() + options_media);
                }
            }
            // One player and media object per session; both are stored in the session and disposed
            // by StopRecordingAsync.
            LibVLC libVLC = GetLibVlc();
            MediaPlayer mediaPlayer = new MediaPlayer(libVLC);
            Media media = new Media(libVLC, streamUrl, FromType.FromLocation);
            media.AddOption(StringTable.GetString874() + options_media);
            media.AddOption(StringTable.GetString875());
            media.AddOption(StringTable.GetString876());
            media.AddOption(StringTable.GetString877());
            media.AddOption(StringTable.GetString878());
            media.AddOption(StringTable.GetString879());
            media.AddOption(StringTable.GetString880());
            media.AddOption(StringTable.GetString847());
            media.AddOption(StringTable.ez());
            // The first check guards against a null URL; the second repeats the prefix test
            // ignoring case and adds GetString886() for both prefixes.
            if (streamUrl != null)
            {
                if (streamUrl.StartsWith(StringTable.GetString859()) || streamUrl.StartsWith(StringTable.GetString860()))
                {
                    media.AddOption(StringTable.GetString881());
                    media.AddOption(StringTable.GetString882());
                    media.AddOption(StringTable.GetString883() + NetworkHelper.GetFreePort());
                }
            }
            if (streamUrl.StartsWith(StringTable.GetString859(), StringComparison.OrdinalIgnoreCase) || streamUrl.StartsWith(StringTable.GetString860(), StringComparison.OrdinalIgnoreCase))
            {
                media.AddOption(StringTable.GetString886());
            }
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // A missing channel name is stored as CachedString003() so log lines and the session
            // never hold null.
            RecordingSession session = new RecordingSession
            {
                ServerId = serverId,
                FilePath = filePath,
                ChannelName = channelName ?? StringTable.CachedString003(),
                MediaPlayer = mediaPlayer,
                Media = media,
                Cts = cancellationTokenSource,
                Quality = quality
            };
            // The handlers below capture the session object, so they update its flags even after
            // StopRecordingAsync has removed it from Sessions.
            mediaPlayer.Playing += delegate
            {
                session.IsPlaying = true;
                main.Singleton.Instanz.WriteLine(StringTable.GetString838() + channelName + StringTable.GetString839() + quality + StringTable.GetString840() + filePath);
            };
            mediaPlayer.EncounteredError += delegate
            {
                session.IsPlaying = false;
                session.HasError = true;
                main.Singleton.Instanz.WriteLine(StringTable.GetString841() + channelName);
            };
            // Ends the session when the source stream finishes; StopRecordingAsync's TryRemove
            // makes this call a no-op if the duration timer or a caller has already stopped it.
            mediaPlayer.EndReached += delegate
            {
                session.IsPlaying = false;
                main.Singleton.Instanz.WriteLine(StringTable.GetString842() + channelName);
                _ = StopRecordingAsync(serverId);
            };
            mediaPlayer.Stopped += delegate
            {
                session.IsPlaying = false;
                main.Singleton.Instanz.WriteLine(StringTable.GetString843() + channelName);
            };
            // Covers another start for the same server that added its session after this call's
            // StopRecordingAsync; the new objects are disposed and the existing session is kept.
            if (!Sessions.TryAdd(serverId, session))
            {
                media.Dispose();
                mediaPlayer.Dispose();
                cancellationTokenSource.Dispose();
                main.Singleton.Instanz.WriteLine(StringTable.GetString887() + serverId);
                return;
            }
            // Duration timer: cancelling Cts in StopRecordingAsync ends the delay with
            // TaskCanceledException, which is swallowed, so only a full, uncancelled wait stops
            // the recording.
            _ = Task.Run(async delegate
            {
                try
                {
                    // The cast to int caps the delay at about 24.8 days of seconds;
                    // schedule-driven calls stay far below that because SyncSchedulesAsync clamps
                    // to 10800 s, which is 10,800,000 ms.
                    await Task.Delay((int)(durationSeconds * 1000), cancellationTokenSource.Token);
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        // Logs whole minutes by integer division; for example 10800 s gives
                        // 10,800,000 ms / 60000 = 180.
                        main.Singleton.Instanz.WriteLine(StringTable.ka() + (int)(durationSeconds * 1000) / 60000 + StringTable.kB() + serverId);
                        await StopRecordingAsync(serverId);
                    }
                }
                catch (TaskCanceledException)
                {
                }
            }, cancellationTokenSource.Token);
            // Play starts asynchronously; the Playing handler logs once data actually flows.
            mediaPlayer.Play(media);
            await Task.Yield();
            main.Singleton.Instanz.WriteLine(StringTable.GetString888() + serverId + StringTable.GetString839() + quality + StringTable.dt() + filePath);
        }

        /// <summary>
        /// Stops and tears down the server's session, then remuxes a non-empty output file. Unknown
        /// or empty ids do nothing, and only the caller whose TryRemove succeeds does the teardown.
        /// </summary>
        public async Task StopRecordingAsync(string serverId)
        {
            if (!string.IsNullOrEmpty(serverId) && Sessions.TryRemove(serverId, out var session))
            {
                // Dropping the schedule link here means later schedule checks treat the server as
                // idle.
                activeSchedules.TryRemove(serverId, out var _);
                try
                {
                    // Cancels the duration timer so it cannot call StopRecordingAsync again;
                    // errors from a disposed source are ignored.
                    session.Cts?.Cancel();
                }
                catch
                {
                }
                try
                {
                    if (session.MediaPlayer != null)
                    {
                        // Stop is skipped when neither the event flag nor the player reports
                        // playback, as after an error.
                        if (session.IsPlaying || session.MediaPlayer.IsPlaying)
                        {
                            session.MediaPlayer.Stop();
                        }
                        // Polls up to 30 times at 100 ms, about 3 s in total, for the Stopped
                        // state; a fixed 3 s pause then follows before disposal, so a stop takes
                        // at least 3 s.
                        int waitCount = 0;
                        while (session.MediaPlayer.State != VLCState.Stopped && waitCount < 30)
                        {
                            await Task.Delay(100);
                            waitCount++;
                        }
                        await Task.Delay(3000);
                        session.MediaPlayer.Media?.Dispose();
                        session.Media?.Dispose();
                        session.MediaPlayer.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    main.Singleton.Instanz.WriteLine(StringTable.GetString889() + ex.Message);
                }
                finally
                {
                    try
                    {
                        // Disposed in finally so the token source is released even when stopping
                        // or disposing the player throws.
                        session.Cts?.Dispose();
                    }
                    catch
                    {
                    }
                }
                long fileSize = 0L;
                try
                {
                    if (File.Exists(session.FilePath))
                    {
                        fileSize = new FileInfo(session.FilePath).Length;
                    }
                }
                catch
                {
                }
                // Remuxing runs only for files with the CachedString241() extension that exist and
                // have data; a missing or empty file is only reported, with size 0.
                if (session.FilePath.EndsWith(StringTable.CachedString241(), StringComparison.OrdinalIgnoreCase) && fileSize > 0)
                {
                    await RemuxFileAsync(session.FilePath);
                }
                main.Singleton.Instanz.WriteLine(StringTable.GetString890() + serverId + StringTable.GetString891() + session.FilePath + StringTable.GetString809() + fileSize);
            }
        }

        /// <summary>
        /// Blocks the calling thread for the whole async teardown, including the waits and any
        /// remux.
        /// </summary>
        public void StopRecording(string serverId)
        {
            StopRecordingAsync(serverId).GetAwaiter().GetResult();
        }

        public bool IsRecording(string serverId)
        {
            if (!string.IsNullOrEmpty(serverId))
            {
                return Sessions.ContainsKey(serverId);
            }
            return false;
        }

        /// <summary>
        /// Returns null when the server has no session; serverId must not be null, because
        /// ConcurrentDictionary.TryGetValue throws on a null key.
        /// </summary>
        public string GetFilePath(string serverId)
        {
            if (!Sessions.TryGetValue(serverId, out var session))
            {
                return null;
            }
            return session.FilePath;
        }

        /// <summary>
        /// Keys gives a snapshot, so sessions removed meanwhile are skipped by StopRecordingAsync;
        /// servers are stopped one after another, each taking at least the 3 s teardown pause.
        /// </summary>
        public async Task StopAllAsync()
        {
            foreach (string serverId in Sessions.Keys)
            {
                await StopRecordingAsync(serverId);
            }
        }

        /// <summary>
        /// Calling it again while the timer exists does nothing; the first check runs after 15 s
        /// and the following ones every minute.
        /// </summary>
        public void StartMonitoring()
        {
            if (monitorTimer != null)
            {
                return;
            }
            monitorTimer = new Timer(OnTimer, null, TimeSpan.FromSeconds(15.0), TimeSpan.FromMinutes(1.0));
            main.Singleton.Instanz.WriteLine(StringTable.ED());
        }

        /// <summary>
        /// Change(-1, -1) disables further callbacks before disposal, and clearing the field lets
        /// StartMonitoring create a new timer.
        /// </summary>
        public void StopMonitoring()
        {
            monitorTimer?.Change(-1, -1);
            monitorTimer?.Dispose();
            monitorTimer = null;
        }

        /// <summary>
        /// Runs one schedule pass and logs any exception, so a failing pass does not end the timer
        /// cycle.
        /// </summary>
        private async Task RunCheckAsync()
        {
            // Exchange returns the old value; 1 means a pass is already running, since passes can
            // last longer than a timer period while recordings stop and remux.
            if (1 == Interlocked.Exchange(ref checkRunning, 1))
            {
                return;
            }
            try
            {
                await SyncSchedulesAsync();
            }
            catch (Exception ex)
            {
                main.Singleton.Instanz.WriteLine(StringTable.GetString901() + ex.Message);
            }
            finally
            {
                // Reset in finally so an exception cannot leave checks blocked for good.
                Interlocked.Exchange(ref checkRunning, 0);
            }
        }

        /// <summary>
        /// Each subfolder of the recording root is treated as a server id with an optional fG()
        /// JSON schedule. A server with a running scheduled recording is checked first and that
        /// recording is kept or stopped; an idle server then gets the earliest due item that
        /// resolves to a channel.
        /// </summary>
        private async Task SyncSchedulesAsync()
        {
            string path = Path.Combine(main.Singleton.Instanz.ConfigDirectory, StringTable.Gf());
            if (!Directory.Exists(path))
            {
                return;
            }
            DateTime now = DateTime.UtcNow;
            string[] directories = Directory.GetDirectories(path);
            // Unreadable or invalid schedules are logged and skipped per server, so one bad file
            // does not stop the others from being checked.
            foreach (string directory in directories)
            {
                string name = Path.GetFileName(directory);
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }
                string schedule_path = Path.Combine(directory, StringTable.fG());
                if (!File.Exists(schedule_path))
                {
                    continue;
                }
                ScheduleDocument scheduleDocument;
                try
                {
                    // A file that deserializes to null, such as the JSON literal null, is treated
                    // as an empty schedule.
                    scheduleDocument = JsonConvert.DeserializeObject<ScheduleDocument>(File.ReadAllText(schedule_path)) ?? new ScheduleDocument();
                }
                catch (Exception ex)
                {
                    main.Singleton.Instanz.WriteLine(StringTable.GetString892() + name + StringTable.CachedString133() + ex.Message);
                    continue;
                }
                scheduleDocument.Items = scheduleDocument.Items ?? new List<ScheduleItem>();
                List<ScheduleItem> enabledItems = scheduleDocument.Items.Where((ScheduleItem r) => r != null && r.Enabled).ToList();
                bool isRecording = GetInstance().IsRecording(name);
                string activeId = activeSchedules.TryGetValue(name, out var storedId) ? storedId : null;
                // A recording stays only while the item that started it is still enabled and due;
                // otherwise it is stopped. Recordings started without a schedule link are never
                // stopped here.
                if (isRecording && activeId != null)
                {
                    ScheduleItem activeItem = enabledItems.FirstOrDefault((ScheduleItem x) => string.Equals(x.Id, activeId, StringComparison.OrdinalIgnoreCase));
                    if (activeItem != null && IsDue(activeItem, now, out var _))
                    {
                        continue;
                    }
                    main.Singleton.Instanz.WriteLine(StringTable.GetString893() + name + StringTable.GetString894() + activeId);
                    await GetInstance().StopRecordingAsync(name);
                    activeSchedules.TryRemove(name, out var _);
                    isRecording = false;
                }
                // A server still recording here either kept its scheduled item or was started by a
                // caller, so no new schedule item is started for it.
                if (isRecording)
                {
                    continue;
                }
                // Due items are tried in order of start time; the first that resolves and passes
                // the title filter is started, and break limits each server to one start per pass.
                foreach (ScheduleItem item in enabledItems.OrderBy((ScheduleItem r) => r.StartUtc))
                {
                    if (!IsDue(item, now, out var timeout_sec))
                    {
                        continue;
                    }
                    if (!TryResolveChannel(name, item.ChannelName, out var streamUrl, out var channelName))
                    {
                        main.Singleton.Instanz.WriteLine(StringTable.GetString895() + name + StringTable.GetString896() + item.ChannelName);
                        continue;
                    }
                    // The title filter compares the item's title with the text GetTitleText
                    // returns for the resolved channel name, that is, the name itself.
                    if (!string.IsNullOrWhiteSpace(item.Title) && !TitleMatches(GetTitleText(channelName) ?? StringTable.CachedString003(), item.Title, item.MatchMode))
                    {
                        continue;
                    }
                    string fileName = BuildFileName(channelName, item.Title, now);
                    // The remaining time is clamped to 60 s through 10800 s; for example 30 s left
                    // records 60 s, and an open-ended item gets IsDue's 10800 s.
                    if (timeout_sec < 60)
                    {
                        timeout_sec = 60L;
                    }
                    if (timeout_sec > 10800)
                    {
                        timeout_sec = 10800L;
                    }
                    main.Singleton.Instanz.WriteLine(StringTable.GetString897() + name + StringTable.GetString898() + channelName + StringTable.dt() + fileName + StringTable.GetString899() + timeout_sec + StringTable.GetString900());
                    // Stored before starting so the next pass links the running session to this
                    // item; an item without an Id gets a new GUID string.
                    activeSchedules[name] = item.Id ?? Guid.NewGuid().ToString(StringTable.EO());
                    await GetInstance().StartRecordingAsync(name, streamUrl, channelName, fileName, timeout_sec);
                    break;
                }
            }
        }

        /// <summary>
        /// An item is due from StartUtc on. With an EndUtc it stays due until that time and reports
        /// the whole seconds left; with none it is always due and reports 10800 s.
        /// </summary>
        private static bool IsDue(ScheduleItem item, DateTime now, out long secondsLeft)
        {
            secondsLeft = 0L;
            if (item.StartUtc > now)
            {
                return false;
            }
            if (item.EndUtc.HasValue)
            {
                if (now >= item.EndUtc.Value)
                {
                    return false;
                }
                // Truncates toward zero: 90.7 s left gives 90, and under 1 s gives 0, which makes
                // the item not due.
                secondsLeft = (long)(item.EndUtc.Value - now).TotalSeconds;
                return secondsLeft > 0;
            }
            secondsLeft = 10800L;
            return true;
        }

        /// <summary>
        /// An empty wanted title matches everything and an empty actual title matches nothing. Mode
        /// EE() needs a case-insensitive exact match after trimming; any other mode, including the
        /// default Ed(), needs a case-insensitive substring match.
        /// </summary>
        private static bool TitleMatches(string title, string wanted, string matchMode)
        {
            if (string.IsNullOrWhiteSpace(wanted))
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(title))
            {
                return false;
            }
            string titleText = title.Trim();
            string wantedText = wanted.Trim();
            string mode = (matchMode ?? StringTable.Ed()).Trim().ToLowerInvariant();
            if (mode == StringTable.EE())
            {
                return string.Equals(titleText, wantedText, StringComparison.OrdinalIgnoreCase);
            }
            return titleText.IndexOf(wantedText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Looks up the channel by exact, case-insensitive name first and falls back to
        /// ChannelNameMatcher. It succeeds only when the chosen channel has a non-blank link.
        /// </summary>
        private static bool TryResolveChannel(string serverId, string channelName, out string streamUrl, out string resolvedName)
        {
            streamUrl = null;
            resolvedName = channelName;
            ConcurrentDictionary<string, Dictionary<int, ChannelItem>> channels = main.Singleton.Instanz.GetChannels();
            if (channels == null || !channels.TryGetValue(serverId, out var serverChannels) || serverChannels == null)
            {
                return false;
            }
            foreach (KeyValuePair<int, ChannelItem> item in serverChannels)
            {
                ChannelItem channel = item.Value;
                if (channel == null)
                {
                    continue;
                }
                // Unnamed channels compare as CachedString003() instead of null.
                string name = channel.getName() ?? StringTable.CachedString003();
                if (string.Equals(name, channelName, StringComparison.OrdinalIgnoreCase))
                {
                    streamUrl = channel.getLink();
                    resolvedName = name;
                    // An exact name match decides the result even when its link is blank; the
                    // fuzzy fallback is not tried then.
                    return !string.IsNullOrWhiteSpace(streamUrl);
                }
            }
            try
            {
                // The Value of the returned pair is used as the key into serverChannels; any
                // exception from the matcher counts as not found.
                KeyValuePair<double, int> bestMatch = ChannelNameMatcher.FindBestChannel(channelName, serverChannels);
                if (serverChannels.TryGetValue(bestMatch.Value, out var bestChannel) && bestChannel != null)
                {
                    streamUrl = bestChannel.getLink();
                    resolvedName = bestChannel.getName() ?? channelName;
                    return !string.IsNullOrWhiteSpace(streamUrl);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private static string GetTitleText(string channelName)
        {
            try
            {
                return channelName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Joins channel, optional title and the UTC time formatted with Ee(), using the
        /// CachedString239() separator, then adds the CachedString241() extension
        /// StartRecordingAsync expects.
        /// </summary>
        private static string BuildFileName(string channelName, string title, DateTime time)
        {
            string baseName = SanitizeFileName(string.IsNullOrWhiteSpace(title) ? channelName : (channelName + StringTable.CachedString239() + title));
            string timestamp = time.ToString(StringTable.Ee());
            return baseName + StringTable.CachedString239() + timestamp + StringTable.CachedString241();
        }

        /// <summary>
        /// Produces a non-empty name of at most 80 characters; blank input, or input that becomes
        /// empty after cleaning, yields EF().
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return StringTable.EF();
            }
            // Matches of Ef() are deleted, then matches of EG() are replaced with
            // CachedString224().
            string cleaned = Regex.Replace(name.Trim(), StringTable.Ef(), StringTable.CachedString003());
            cleaned = Regex.Replace(cleaned, StringTable.EG(), StringTable.CachedString224()).Trim();
            // Trimming after the cut removes whitespace left at the new end.
            if (cleaned.Length > 80)
            {
                cleaned = cleaned.Substring(0, 80).Trim();
            }
            if (string.IsNullOrEmpty(cleaned))
            {
                return StringTable.EF();
            }
            return cleaned;
        }

        /// <summary>
        /// Rewrites a finished recording into a file with the Ga() extension next to it by playing
        /// it through LibVLC with an output option. The source is deleted only when the new file
        /// exists and is not empty.
        /// </summary>
        private async Task RemuxFileAsync(string sourcePath)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            if (!File.Exists(sourcePath))
            {
                return;
            }
            // ChangeExtension keeps the folder and base name, so StopRecordingAsync's file and the
            // remuxed file differ only by extension.
            string mp4 = Path.ChangeExtension(sourcePath, StringTable.Ga());
            string mrl = mp4.Replace(StringTable.CachedString340(), StringTable.CachedString189());
            LibVLC libVLC = GetLibVlc();
            using Media media = new Media(libVLC, sourcePath, FromType.FromPath);
            media.AddOption(StringTable.GetString844() + mrl + StringTable.GetString845());
            media.AddOption(StringTable.GetString846());
            media.AddOption(StringTable.GetString847());
            using MediaPlayer transcode_player = new MediaPlayer(libVLC);
            transcode_player.EndReached += delegate
            {
                // Completing the task on a pool thread keeps the awaiting code, which stops and
                // disposes the player, from running inside LibVLC's event callback.
                Task.Run(() => done.TrySetResult(result: true));
            };
            transcode_player.EncounteredError += delegate
            {
                Task.Run(() => done.TrySetResult(result: false));
            };
            main.Singleton.Instanz.WriteLine(StringTable.GetString848() + sourcePath + StringTable.GetString849());
            transcode_player.Play(media);
            // Waits until LibVLC reports either the end of the file or an error; the using
            // declarations dispose the player and media when the method returns.
            bool success = await done.Task;
            transcode_player.Stop();
            // On failure or an empty output the source file is left in place and only a message is
            // logged.
            if (success && File.Exists(mp4) && new FileInfo(mp4).Length > 0)
            {
                main.Singleton.Instanz.WriteLine(StringTable.GetString850());
                try
                {
                    File.Delete(sourcePath);
                }
                catch (Exception ex)
                {
                    main.Singleton.Instanz.WriteLine(StringTable.GetString851() + ex.Message);
                }
            }
            else
            {
                main.Singleton.Instanz.WriteLine(StringTable.GetString852());
            }
        }
    }
}
