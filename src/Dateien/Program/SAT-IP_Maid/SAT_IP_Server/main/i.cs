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
    internal class RecordingManager
    {
        public class RecordingSession
        {
            public string ServerId;
            public string FilePath;
            public string ChannelName;
            public MediaPlayer MediaPlayer;
            public Media Media;
            public CancellationTokenSource Cts;
            public bool IsPlaying;
            public bool HasError;
            public byte Quality;
        }

        private static RecordingManager instance;

        private static readonly object instanceLock = new object();
        public readonly ConcurrentDictionary<string, RecordingSession> Sessions = new ConcurrentDictionary<string, RecordingSession>();
        private readonly ConcurrentDictionary<string, byte> qualityFlags = new ConcurrentDictionary<string, byte>();
        private readonly ConcurrentDictionary<string, string> activeSchedules = new ConcurrentDictionary<string, string>();

        private Timer monitorTimer;

        private int checkRunning;

        private LibVLC libVlc;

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

        private void OnTimer(object state)
        {
            state = RunCheckAsync();
        }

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

        private LibVLC GetLibVlc()
        {
            libVlc = StreamManager.GetLibVlc();
            return libVlc;
        }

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
            await StopRecordingAsync(serverId);
            byte value = 0;
            qualityFlags.TryGetValue(serverId, out value);
            string path = Path.Combine(main.Singleton.Instanz.ConfigDirectory, StringTable.Gf(), serverId);
            Directory.CreateDirectory(path);
            string filePath = Path.Combine(path, Path.GetFileName(fileName));
            if (filePath.EndsWith(StringTable.Ga(), StringComparison.OrdinalIgnoreCase))
            {
                filePath = filePath.Substring(0, filePath.Length - 4) + StringTable.CachedString241();
            }
            else if (!filePath.EndsWith(StringTable.CachedString241(), StringComparison.OrdinalIgnoreCase))
            {
                filePath += StringTable.CachedString241();
            }
            string mrl = filePath.Replace(StringTable.CachedString340(), StringTable.CachedString189());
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
            string options_media = ((!value.Equals((byte)0))
                ? (StringTable.GetString863() + fpsOption + StringTable.GetString864() + streaming_Codec + StringTable.GetString865() + muxer + StringTable.GetString866() + mrl + StringTable.GetString845())
                : (StringTable.GetString863() + fpsOption + StringTable.GetString867() + streaming_Codec + StringTable.GetString868() + muxer + StringTable.GetString866() + mrl + StringTable.GetString845()));
            int channelIndex = 0;
            StreamManager.Streams.TryGetValue(Tuple.Create(streamUrl, value), out var player);
            if (player != null && player.GetLabel() != null)
            {
                streamUrl = player.GetLabel();
                channelIndex = player.GetStreamPort();
            }
            bool flag2 = false;
            if (streamUrl != null && streamUrl.Contains(StringTable.DZ()))
            {
                flag2 = true;
            }
            if (channelIndex != 0)
            {
                streamUrl = StringTable.GetString762() + channelIndex + StringTable.GetString869();
                if (!flag2)
                {
                    options_media = StringTable.GetString870() + muxer + StringTable.GetString866() + mrl + StringTable.GetString845();
                    main.Singleton.Instanz.WriteLine(StringTable.GetString871() + streamUrl + StringTable.GetString872() + options_media);
                }
                else
                {
                    main.Singleton.Instanz.WriteLine(StringTable.GetString871() + streamUrl + StringTable.GetString873() + options_media);
                }
            }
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
            RecordingSession value6 = new RecordingSession
            {
                ServerId = serverId,
                FilePath = filePath,
                ChannelName = channelName ?? StringTable.CachedString003(),
                MediaPlayer = mediaPlayer,
                Media = media,
                Cts = cancellationTokenSource,
                Quality = value
            };
            mediaPlayer.Playing += delegate
            {
                value6.IsPlaying = true;
                main.Singleton.Instanz.WriteLine(StringTable.GetString838() + channelName + StringTable.GetString839() + value + StringTable.GetString840() + filePath);
            };
            mediaPlayer.EncounteredError += delegate
            {
                value6.IsPlaying = false;
                value6.HasError = true;
                main.Singleton.Instanz.WriteLine(StringTable.GetString841() + channelName);
            };
            mediaPlayer.EndReached += delegate
            {
                value6.IsPlaying = false;
                main.Singleton.Instanz.WriteLine(StringTable.GetString842() + channelName);
                _ = StopRecordingAsync(serverId);
            };
            mediaPlayer.Stopped += delegate
            {
                value6.IsPlaying = false;
                main.Singleton.Instanz.WriteLine(StringTable.GetString843() + channelName);
            };
            if (!Sessions.TryAdd(serverId, value6))
            {
                media.Dispose();
                mediaPlayer.Dispose();
                cancellationTokenSource.Dispose();
                main.Singleton.Instanz.WriteLine(StringTable.GetString887() + serverId);
                return;
            }
            _ = Task.Run(async delegate
            {
                try
                {
                    await Task.Delay((int)(durationSeconds * 1000), cancellationTokenSource.Token);
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        main.Singleton.Instanz.WriteLine(StringTable.ka() + (int)(durationSeconds * 1000) / 60000 + StringTable.kB() + serverId);
                        await StopRecordingAsync(serverId);
                    }
                }
                catch (TaskCanceledException)
                {
                }
            }, cancellationTokenSource.Token);
            mediaPlayer.Play(media);
            await Task.Yield();
            main.Singleton.Instanz.WriteLine(StringTable.GetString888() + serverId + StringTable.GetString839() + value + StringTable.dt() + filePath);
        }

        public async Task StopRecordingAsync(string serverId)
        {
            if (!string.IsNullOrEmpty(serverId) && Sessions.TryRemove(serverId, out var value))
            {
                activeSchedules.TryRemove(serverId, out var _);
                try
                {
                    value.Cts?.Cancel();
                }
                catch
                {
                }
                try
                {
                    if (value.MediaPlayer != null)
                    {
                        if (value.IsPlaying || value.MediaPlayer.IsPlaying)
                        {
                            value.MediaPlayer.Stop();
                        }
                        int num = 0;
                        while (value.MediaPlayer.State != VLCState.Stopped && num < 30)
                        {
                            await Task.Delay(100);
                            num++;
                        }
                        await Task.Delay(3000);
                        value.MediaPlayer.Media?.Dispose();
                        value.Media?.Dispose();
                        value.MediaPlayer.Dispose();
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
                        value.Cts?.Dispose();
                    }
                    catch
                    {
                    }
                }
                long value2 = 0L;
                try
                {
                    if (File.Exists(value.FilePath))
                    {
                        value2 = new FileInfo(value.FilePath).Length;
                    }
                }
                catch
                {
                }
                if (value.FilePath.EndsWith(StringTable.CachedString241(), StringComparison.OrdinalIgnoreCase) && value2 > 0)
                {
                    await RemuxFileAsync(value.FilePath);
                }
                main.Singleton.Instanz.WriteLine(StringTable.GetString890() + serverId + StringTable.GetString891() + value.FilePath + StringTable.GetString809() + value2);
            }
        }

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

        public string GetFilePath(string serverId)
        {
            if (!Sessions.TryGetValue(serverId, out var value))
            {
                return null;
            }
            return value.FilePath;
        }

        public async Task StopAllAsync()
        {
            foreach (string item in Sessions.Keys)
            {
                await StopRecordingAsync(item);
            }
        }

        public void StartMonitoring()
        {
            if (monitorTimer != null)
            {
                return;
            }
            monitorTimer = new Timer(OnTimer, null, TimeSpan.FromSeconds(15.0), TimeSpan.FromMinutes(1.0));
            main.Singleton.Instanz.WriteLine(StringTable.ED());
        }

        public void StopMonitoring()
        {
            monitorTimer?.Change(-1, -1);
            monitorTimer?.Dispose();
            monitorTimer = null;
        }

        private async Task RunCheckAsync()
        {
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
                Interlocked.Exchange(ref checkRunning, 0);
            }
        }

        private async Task SyncSchedulesAsync()
        {
            string path = Path.Combine(main.Singleton.Instanz.ConfigDirectory, StringTable.Gf());
            if (!Directory.Exists(path))
            {
                return;
            }
            DateTime now = DateTime.UtcNow;
            string[] directories = Directory.GetDirectories(path);
            foreach (string text in directories)
            {
                string name = Path.GetFileName(text);
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }
                string schedule_path = Path.Combine(text, StringTable.fG());
                if (!File.Exists(schedule_path))
                {
                    continue;
                }
                ScheduleDocument scheduleDocument;
                try
                {
                    scheduleDocument = JsonConvert.DeserializeObject<ScheduleDocument>(File.ReadAllText(schedule_path)) ?? new ScheduleDocument();
                }
                catch (Exception ex)
                {
                    main.Singleton.Instanz.WriteLine(StringTable.GetString892() + name + StringTable.CachedString133() + ex.Message);
                    continue;
                }
                scheduleDocument.Items = scheduleDocument.Items ?? new List<ScheduleItem>();
                List<ScheduleItem> list = scheduleDocument.Items.Where((ScheduleItem r) => r != null && r.Enabled).ToList();
                bool flag = GetInstance().IsRecording(name);
                string activeId = activeSchedules.TryGetValue(name, out var storedId) ? storedId : null;
                if (flag && activeId != null)
                {
                    ScheduleItem activeItem = list.FirstOrDefault((ScheduleItem x) => string.Equals(x.Id, activeId, StringComparison.OrdinalIgnoreCase));
                    if (activeItem != null && IsDue(activeItem, now, out var _))
                    {
                        continue;
                    }
                    main.Singleton.Instanz.WriteLine(StringTable.GetString893() + name + StringTable.GetString894() + activeId);
                    await GetInstance().StopRecordingAsync(name);
                    activeSchedules.TryRemove(name, out var _);
                    flag = false;
                }
                if (flag)
                {
                    continue;
                }
                foreach (ScheduleItem item in list.OrderBy((ScheduleItem r) => r.StartUtc))
                {
                    if (!IsDue(item, now, out var timeout_sec))
                    {
                        continue;
                    }
                    if (!TryResolveChannel(name, item.ChannelName, out var value, out var value2))
                    {
                        main.Singleton.Instanz.WriteLine(StringTable.GetString895() + name + StringTable.GetString896() + item.ChannelName);
                        continue;
                    }
                    if (!string.IsNullOrWhiteSpace(item.Title) && !TitleMatches(GetTitleText(value2) ?? StringTable.CachedString003(), item.Title, item.MatchMode))
                    {
                        continue;
                    }
                    string text2 = BuildFileName(value2, item.Title, now);
                    if (timeout_sec < 60)
                    {
                        timeout_sec = 60L;
                    }
                    if (timeout_sec > 10800)
                    {
                        timeout_sec = 10800L;
                    }
                    main.Singleton.Instanz.WriteLine(StringTable.GetString897() + name + StringTable.GetString898() + value2 + StringTable.dt() + text2 + StringTable.GetString899() + timeout_sec + StringTable.GetString900());
                    activeSchedules[name] = item.Id ?? Guid.NewGuid().ToString(StringTable.EO());
                    await GetInstance().StartRecordingAsync(name, value, value2, text2, timeout_sec);
                    break;
                }
            }
        }

        private static bool IsDue(ScheduleItem r, DateTime s, out long t)
        {
            t = 0L;
            if (r.StartUtc > s)
            {
                return false;
            }
            if (r.EndUtc.HasValue)
            {
                if (s >= r.EndUtc.Value)
                {
                    return false;
                }
                long num = (long)(r.EndUtc.Value - s).TotalSeconds;
                t = num;
                return t > 0;
            }
            t = 10800L;
            return true;
        }

        private static bool TitleMatches(string r, string s, string t)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(r))
            {
                return false;
            }
            string strA = r.Trim();
            string strB = s.Trim();
            string text = (t ?? StringTable.Ed()).Trim().ToLowerInvariant();
            if (text == StringTable.EE())
            {
                return string.Equals(strA, strB, StringComparison.OrdinalIgnoreCase);
            }
            return strA.IndexOf(strB, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool TryResolveChannel(string r, string s, out string t, out string u)
        {
            t = null;
            u = s;
            ConcurrentDictionary<string, Dictionary<int, ChannelItem>> channels = main.Singleton.Instanz.GetChannels();
            if (channels == null || !channels.TryGetValue(r, out var value) || value == null)
            {
                return false;
            }
            foreach (KeyValuePair<int, ChannelItem> item in value)
            {
                ChannelItem value2 = item.Value;
                if (value2 == null)
                {
                    continue;
                }
                string text = value2.getName() ?? StringTable.CachedString003();
                if (string.Equals(text, s, StringComparison.OrdinalIgnoreCase))
                {
                    t = value2.getLink();
                    u = text;
                    return !string.IsNullOrWhiteSpace(t);
                }
            }
            try
            {
                KeyValuePair<double, int> keyValuePair = ChannelNameMatcher.FindBestChannel(s, value);
                if (value.TryGetValue(keyValuePair.Value, out var value3) && value3 != null)
                {
                    t = value3.getLink();
                    u = value3.getName() ?? s;
                    return !string.IsNullOrWhiteSpace(t);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private static string GetTitleText(string r)
        {
            try
            {
                return r;
            }
            catch
            {
                return null;
            }
        }

        private static string BuildFileName(string r, string s, DateTime t)
        {
            string str = SanitizeFileName(string.IsNullOrWhiteSpace(s) ? r : (r + StringTable.CachedString239() + s));
            string text = t.ToString(StringTable.Ee());
            return str + StringTable.CachedString239() + text + StringTable.CachedString241();
        }

        private static string SanitizeFileName(string r)
        {
            if (string.IsNullOrWhiteSpace(r))
            {
                return StringTable.EF();
            }
            string text = Regex.Replace(r.Trim(), StringTable.Ef(), StringTable.CachedString003());
            text = Regex.Replace(text, StringTable.EG(), StringTable.CachedString224()).Trim();
            if (text.Length > 80)
            {
                text = text.Substring(0, 80).Trim();
            }
            if (string.IsNullOrEmpty(text))
            {
                return StringTable.EF();
            }
            return text;
        }

        private async Task RemuxFileAsync(string sourcePath)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            if (!File.Exists(sourcePath))
            {
                return;
            }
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
                Task.Run(() => done.TrySetResult(result: true));
            };
            transcode_player.EncounteredError += delegate
            {
                Task.Run(() => done.TrySetResult(result: false));
            };
            main.Singleton.Instanz.WriteLine(StringTable.GetString848() + sourcePath + StringTable.GetString849());
            transcode_player.Play(media);
            bool flag = await done.Task;
            transcode_player.Stop();
            if (flag && File.Exists(mp4) && new FileInfo(mp4).Length > 0)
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
