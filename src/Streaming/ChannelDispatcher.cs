using App.Resources;
using SAT_IP_Transcoder.channels;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Streaming
{
    internal class ChannelDispatcher
    {
        static string lastTunerName = StringTable.CachedString003();
        static string lastFrequency = StringTable.CachedString003();
        static string lastModulation = StringTable.CachedString003();
        private static Task queueTask;
        public static void Start()
        {
            if (queueTask == null || queueTask.IsCompleted)
            {              
                if (cancellationSource.IsCancellationRequested) cancellationSource = new CancellationTokenSource();
                queueTask = Task.Run(() => StartObserver(cancellationSource.Token));
            }
        }
        public static void Stop()
        {
            cancellationSource.Cancel();
            queueTask?.Wait(2000);
        }
        private static async Task StartObserver(CancellationToken token)
        {
            try
            {
                await foreach (var u in SAT_IP_Transcoder.main.Singleton.Instanz.GetQueueReader().ReadAllAsync(token))
                {
                    try
                    {
                        ProcessTunerActivity(u);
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
        private static void ProcessTunerActivity(Tuple<string, int, ChannelItem, string, string, string, long> tuple)
        {
            if (tuple == null)
                return;
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.@do() + tuple.Item3.getName());
            string name = tuple.Item1;
            string frequency = tuple.Item3.getLink();
            int serviceId = tuple.Item2;
            string channelName = tuple.Item3.getName();
            string requestedUrl = tuple.Item4;
            string modulation = tuple.Item5;
            string symbolrate = tuple.Item6;
            long bitrate = tuple.Item7;
            bool isVirtualChannel = tuple.Item3.getId() < 0;
            if (requestedUrl.Equals(StringTable.CachedString003()))
            {
                if (channelName.Contains(StringTable.dP()) || channelName.Contains(StringTable.dp()) || channelName.Contains(StringTable.dQ()))
                {
                    StreamManager.GetInstance().StopStreamAsync(name, channelName);
                }
                else if (channelName.Contains(StringTable.dq()))
                {
                    StreamManager.GetInstance().SetChannelFlag(name, channelName);
                }
                else if (!frequency.Equals(StringTable.CachedString003()))
                {
                    if (lastTunerName.Equals(name) && lastFrequency != null && frequency != null && !lastFrequency.Equals(StringTable.CachedString003()) && !frequency.Equals(StringTable.CachedString003()))
                    {
                        if (lastFrequency.Equals(frequency))
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                    StreamManager.GetInstance().StartStreamAsync(name, frequency, NetworkHelper.GetFreePort(), serviceId, channelName, requestedUrl, isVirtualChannel);
                    lastTunerName = name;
                    lastFrequency = frequency;
                }
            }
            else
            {
                if (requestedUrl.Equals(StringTable.dR(), StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(frequency))
                    {
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.dr());
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(symbolrate))
                    {
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.dS());
                        return;
                    }
                    if (!string.IsNullOrEmpty(modulation))
                    {
                        RecordingManager.GetInstance().SetQualityFlag(name, modulation);
                    }

                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.ds() + name + StringTable.dT() + channelName + StringTable.dt() + symbolrate);
                    Task.Run(async () => await RecordAsync(name, frequency, symbolrate, channelName, bitrate));
                    return;
                }
                else if (requestedUrl.Equals(StringTable.dU(), StringComparison.OrdinalIgnoreCase))
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.du() + name);
                    Task.Run(async () => await StopAsync(name));
                    return;
                }
                else if (requestedUrl.Contains(StringTable.dP()) || requestedUrl.Contains(StringTable.dp()) || requestedUrl.Contains(StringTable.dQ()))
                {
                    StreamManager.GetInstance().StopStreamAsync(name, requestedUrl);
                }
                else if (!frequency.Equals(StringTable.CachedString003()))
                {
                    if (lastTunerName.Equals(name) && !string.IsNullOrEmpty(lastFrequency) && !string.IsNullOrEmpty(frequency))
                    {
                        if (lastFrequency.Equals(frequency) && modulation.Equals(lastModulation))
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                    }

                    StreamManager.GetInstance().SetChannelFlag(name, modulation);
                    StreamManager.GetInstance().StartStreamAsync(name, frequency, NetworkHelper.GetFreePort(), serviceId, channelName, requestedUrl, isVirtualChannel);
                    lastTunerName = name;
                    lastFrequency = frequency;
                }

            }
            static async Task RecordAsync(string name, string frequency, string symbolrate, string channelName, long bitrate)
            {
                try
                {
                    await RecordingManager.GetInstance().StartRecordingAsync(name, frequency, channelName, symbolrate, bitrate);
                }
                catch (Exception e)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.Kz() + e.Message);
                }
            }
            static async Task StopAsync(string name)
            {
                try
                {
                    await RecordingManager.GetInstance().StopRecordingAsync(name);
                }
                catch (Exception e)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.kA() + e.Message);
                }
            }
        }
    }
}
