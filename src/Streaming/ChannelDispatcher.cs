/*
 * Runs one background observer that reads tuples from the queue returned by
 * Singleton.Instanz.GetQueueReader() and turns each one into a call on StreamManager or
 * RecordingManager. Start launches the observer only when none is running, and Stop cancels it and
 * waits briefly for it to end. ProcessTunerActivity first checks whether the command equals the
 * CachedString003 marker and, if so, chooses the action from the channel name; otherwise it
 * chooses from the command itself, which can start or stop a recording, stop a stream, or start
 * one. Three static fields remember the last started server, URL and quality, so a repeated
 * identical start is delayed by 200 ms.
 */
using App.Resources;
using SAT_IP_Transcoder.channels;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Streaming
{
    internal class ChannelDispatcher
    {
        /// <summary>
        /// These three values are read and written only inside ProcessTunerActivity on the observer
        /// task, and they start at the CachedString003 marker value.
        /// </summary>
        static string lastServerId = StringTable.CachedString003();
        static string lastStreamUrl = StringTable.CachedString003();
        static string lastQuality = StringTable.CachedString003();
        /// <summary>
        /// Holds the current observer task; it is null before the first Start.
        /// </summary>
        private static Task queueTask;
        public static void Start()
        {
            // A second Start while the observer is still running does nothing, so there is never
            // more than one reader of the queue from this class.
            if (queueTask == null || queueTask.IsCompleted)
            {              
                // A cancelled source cannot be reset, so after Stop a new one is made; the lambda
                // reads cancellationSource.Token when the task actually runs.
                if (cancellationSource.IsCancellationRequested) cancellationSource = new CancellationTokenSource();
                queueTask = Task.Run(() => StartObserver(cancellationSource.Token));
            }
        }
        public static void Stop()
        {
            // Cancelling makes ReadAllAsync throw OperationCanceledException, which StartObserver
            // swallows, so the task ends normally; Wait returns after at most 2000 ms even if it
            // has not.
            cancellationSource.Cancel();
            queueTask?.Wait(2000);
        }
        private static async Task StartObserver(CancellationToken token)
        {
            try
            {
                // The loop yields items as they arrive and ends only when the reader completes or
                // the token is cancelled.
                await foreach (var item in SAT_IP_Transcoder.main.Singleton.Instanz.GetQueueReader().ReadAllAsync(token))
                {
                    try
                    {
                        // The per-item try keeps one bad item from ending the loop: its error is
                        // logged and the next item is read.
                        ProcessTunerActivity(item);
                    }
                    catch (Exception e)
                    {
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine("[Dispatcher] Error while processing the queue item: " + e.Message);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
        }
        private static CancellationTokenSource cancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Example: a tuple with Item4 equal to the CachedString003 marker and a channel whose name
        /// contains none of the dP, dp, dQ or dq texts starts a stream of Item3.getLink() for
        /// server Item1.
        /// </summary>
        private static void ProcessTunerActivity(Tuple<string, int, ChannelItem, string, string, string, long> tuple)
        {
            if (tuple == null)
                return;
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.@do() + tuple.Item3.getName());
            string serverId = tuple.Item1;
            string streamUrl = tuple.Item3.getLink();
            int serverPort = tuple.Item2;
            string channelName = tuple.Item3.getName();
            string command = tuple.Item4;
            string quality = tuple.Item5;
            string fileName = tuple.Item6;
            long durationSeconds = tuple.Item7;
            // A negative channel id is passed on as the virtual-channel flag.
            bool isVirtualChannel = tuple.Item3.getId() < 0;
            if (command.Equals(StringTable.CachedString003()))
            {
                if (channelName.Contains(StringTable.dP()) || channelName.Contains(StringTable.dp()) || channelName.Contains(StringTable.dQ()))
                {
                    StreamManager.GetInstance().StopStreamAsync(serverId, channelName);
                }
                else if (channelName.Contains(StringTable.dq()))
                {
                    StreamManager.GetInstance().SetChannelFlag(serverId, channelName);
                }
                else if (!streamUrl.Equals(StringTable.CachedString003()))
                {
                    // The same server receiving the same URL as its previous start waits 200 ms
                    // before restarting; Sleep blocks the observer, so later queue items also
                    // wait.
                    if (lastServerId.Equals(serverId) && lastStreamUrl != null && streamUrl != null && !lastStreamUrl.Equals(StringTable.CachedString003()) && !streamUrl.Equals(StringTable.CachedString003()))
                    {
                        if (lastStreamUrl.Equals(streamUrl))
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                    // A fresh local port comes from GetFreePort for every start, and the returned
                    // task is not awaited, so start errors are not caught here.
                    StreamManager.GetInstance().StartStreamAsync(serverId, streamUrl, NetworkHelper.GetFreePort(), serverPort, channelName, command, isVirtualChannel);
                    lastServerId = serverId;
                    lastStreamUrl = streamUrl;
                }
            }
            else
            {
                // The recording command is compared case-insensitively; a blank URL or file name
                // is only logged, and the item is dropped.
                if (command.Equals(StringTable.dR(), StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(streamUrl))
                    {
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.dr());
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.dS());
                        return;
                    }
                    if (!string.IsNullOrEmpty(quality))
                    {
                        RecordingManager.GetInstance().SetQualityFlag(serverId, quality);
                    }

                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.ds() + serverId + StringTable.dT() + channelName + StringTable.dt() + fileName);
                    // The recording runs on the thread pool, so the observer does not block for
                    // its duration; RecordAsync logs its own failures.
                    Task.Run(async () => await RecordAsync(serverId, streamUrl, fileName, channelName, durationSeconds));
                    return;
                }
                else if (command.Equals(StringTable.dU(), StringComparison.OrdinalIgnoreCase))
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.du() + serverId);
                    Task.Run(async () => await StopAsync(serverId));
                    return;
                }
                else if (command.Contains(StringTable.dP()) || command.Contains(StringTable.dp()) || command.Contains(StringTable.dQ()))
                {
                    // Here the command text, not the channel name, is passed as the name of the
                    // stream to stop.
                    StreamManager.GetInstance().StopStreamAsync(serverId, command);
                }
                else if (!streamUrl.Equals(StringTable.CachedString003()))
                {
                    // In this branch a repeat must also match the last quality before the 200 ms
                    // wait, and lastQuality is updated only here.
                    if (lastServerId.Equals(serverId) && !string.IsNullOrEmpty(lastStreamUrl) && !string.IsNullOrEmpty(streamUrl))
                    {
                        if (lastStreamUrl.Equals(streamUrl) && quality.Equals(lastQuality))
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                    }

                    // The item's quality is stored as the channel flag before the stream starts.
                    StreamManager.GetInstance().SetChannelFlag(serverId, quality);
                    StreamManager.GetInstance().StartStreamAsync(serverId, streamUrl, NetworkHelper.GetFreePort(), serverPort, channelName, command, isVirtualChannel);
                    lastServerId = serverId;
                    lastStreamUrl = streamUrl;
                    lastQuality = quality;
                }

            }
            // Both local functions catch every exception and log the StringTable prefix plus its
            // message, so failures never reach the fire-and-forget Task.Run.
            static async Task RecordAsync(string serverId, string streamUrl, string fileName, string channelName, long durationSeconds)
            {
                try
                {
                    await RecordingManager.GetInstance().StartRecordingAsync(serverId, streamUrl, channelName, fileName, durationSeconds);
                }
                catch (Exception e)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.Kz() + e.Message);
                }
            }
            static async Task StopAsync(string serverId)
            {
                try
                {
                    await RecordingManager.GetInstance().StopRecordingAsync(serverId);
                }
                catch (Exception e)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.kA() + e.Message);
                }
            }
        }
    }
}
