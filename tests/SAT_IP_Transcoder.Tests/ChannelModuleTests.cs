using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using App.Resources;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using SAT_IP_Transcoder.channels;
using SAT_IP_Transcoder.lib;
using SAT_IP_Transcoder.main;
using Streaming;
using Xunit;

namespace SAT_IP_Transcoder.Tests
{
    public class ChannelModuleTests : IAsyncLifetime
    {
        private const string ServerId = "srv1";
        private readonly int port = NetworkHelper.GetFreePort();
        private WebApplication app;
        private HttpClient client;
        private ConnectionAcceptor guard;

        public async Task InitializeAsync()
        {
            TestHost.UseServer(ServerId, port);
            Singleton.Instanz.SetChannels(new ConcurrentDictionary<string, Dictionary<int, ChannelItem>>
            {
                [ServerId] = new Dictionary<int, ChannelItem> { [1] = new ChannelItem(1, "ZDF HD", "rtsp://127.0.0.1:1/?src=1&freq=11953&pol=h&msys=dvbs&sr=27500&pids=0,6100", "", false, "") }
            });
            guard = TestHost.GuardPort(port);
            (app, client) = await TestHost.StartAsync();
        }

        public async Task DisposeAsync()
        {
            guard.DisposeResources();
            await app.StopAsync();
            string folder = Path.Combine(Singleton.Instanz.ConfigDirectory, StringTable.Gf(), ServerId);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private Task<HttpResponseMessage> PostAsync(string body)
        {
            return client.PostAsync(StringTable.GetString763(), new StringContent(body, Encoding.UTF8, Constants.application_json));
        }

        private static Tuple<string, int, ChannelItem, string, string, string, long> SingleQueued()
        {
            Assert.True(Singleton.Instanz.GetQueueReader().TryRead(out var item));
            Assert.False(Singleton.Instanz.GetQueueReader().TryRead(out _));
            return item;
        }

        [Fact]
        public async Task Route_RefusesMissingAndWrongCredentials()
        {
            using var anonymous = new HttpClient { BaseAddress = client.BaseAddress };
            var body = new StringContent(Constants.commandBodyPrefix + ServerId + StringTable.GetString765(), Encoding.UTF8, Constants.application_json);
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync(StringTable.GetString763(), body)).StatusCode);

            anonymous.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(Constants.basic, Convert.ToBase64String(Encoding.UTF8.GetBytes(TestHost.User + ":wrong")));
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync(StringTable.GetString763(), body)).StatusCode);
            Assert.Null(Singleton.Instanz.GetToken(ServerId + "-none"));
        }

        [Fact]
        public async Task Token_IsTheOneTheRelayChecks()
        {
            // MainWindow's test-stream login body
            HttpResponseMessage response = await PostAsync(Constants.commandBodyPrefix + ServerId + StringTable.GetString765());
            response.EnsureSuccessStatusCode();
            string token = await response.Content.ReadAsStringAsync();
            Assert.Equal(32, token.Length);
            Assert.Equal(token, Singleton.Instanz.GetToken(ServerId));
        }

        [Fact]
        public async Task Start_QueuesOneItemAndFreesTheServerPort()
        {
            // MainWindow's test-stream start body
            (await PostAsync(Constants.commandBodyPrefix + ServerId + Constants.startCommandBody)).EnsureSuccessStatusCode();

            var item = SingleQueued();
            Assert.Equal(ServerId, item.Item1);
            Assert.Equal(port, item.Item2);
            Assert.Equal("ZDF HD", item.Item3.getName());
            Assert.Equal("start", item.Item4);
            Assert.Equal("original", item.Item5);
            Assert.Equal("", item.Item6);

            var relayListener = new TcpListener(IPAddress.Any, port);
            relayListener.Start();
            relayListener.Stop();

            // a guard that is disposed has let go of its port when Dispose returns
            int other = NetworkHelper.GetFreePort();
            using (var disposed = new ConnectionAcceptor(other))
            {
                Assert.True(disposed.Start());
            }
            relayListener = new TcpListener(IPAddress.Any, other);
            relayListener.Start();
            relayListener.Stop();
        }

        [Fact]
        public async Task UnknownServerChannelOrCommand_IsRefusedWithoutQueueItem()
        {
            Assert.Equal(HttpStatusCode.NotFound, (await PostAsync(Constants.commandBodyPrefix + "nope" + Constants.startCommandBody)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await PostAsync(Constants.commandBodyPrefix + ServerId + "\",\"Command\":\"start\",\"ChannelName\":\"Nirgendwo TV\"}")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync(Constants.commandBodyPrefix + ServerId + "\",\"Command\":\"dance\"}")).StatusCode);
            Assert.False(Singleton.Instanz.GetQueueReader().TryRead(out _));
        }

        [Fact]
        public async Task RecordAndStopRecording_ReachRecordingManager()
        {
            (await PostAsync(Constants.commandBodyPrefix + ServerId + "\",\"Command\":\"" + StringTable.dR() + "\",\"ChannelName\":\"ZDF HD\",\"FileName\":\"news\",\"Duration\":\"600\"}")).EnsureSuccessStatusCode();
            var record = SingleQueued();
            Assert.Equal(600, record.Item7);
            TestHost.Dispatch(record);
            await TestHost.WaitUntil(() => RecordingManager.GetInstance().IsRecording(ServerId));
            Assert.EndsWith(Path.Combine(StringTable.Gf(), ServerId, "news.ts"), RecordingManager.GetInstance().GetFilePath(ServerId));

            (await PostAsync(Constants.commandBodyPrefix + ServerId + "\",\"Command\":\"" + StringTable.dU() + "\"}")).EnsureSuccessStatusCode();
            TestHost.Dispatch(SingleQueued());
            await TestHost.WaitUntil(() => !RecordingManager.GetInstance().IsRecording(ServerId));
        }

        [Fact]
        public async Task Recordings_AreListedAndDeleted_ButNotWhileRecorded()
        {
            string folder = Path.Combine(Singleton.Instanz.ConfigDirectory, StringTable.Gf(), ServerId);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "done.ts"), new byte[188]);
            File.WriteAllBytes(Path.Combine(folder, "running.ts"), new byte[376]);

            var list = JArray.Parse(await (await PostAsync(Constants.commandBodyPrefix + ServerId + "\",\"Command\":\"recordings\"}")).Content.ReadAsStringAsync());
            Assert.Equal(188, list.Single(r => (string)r["name"] == "done.ts")["size"]);
            Assert.Equal(2, list.Count);

            var deleted = JObject.Parse(await (await PostAsync(Constants.commandBodyPrefix + ServerId + "\",\"Command\":\"delete\",\"FileName\":\"done.ts\"}")).Content.ReadAsStringAsync());
            Assert.True((bool)deleted["success"]);
            Assert.False(File.Exists(Path.Combine(folder, "done.ts")));

            RecordingManager.GetInstance().Sessions[ServerId] = new RecordingManager.RecordingSession { ServerId = ServerId, FilePath = Path.Combine(folder, "running.ts") };
            try
            {
                HttpResponseMessage refused = await PostAsync(Constants.commandBodyPrefix + ServerId + "\",\"Command\":\"delete\",\"FileName\":\"running.ts\"}");
                Assert.Equal(HttpStatusCode.Conflict, refused.StatusCode);
                Assert.True(File.Exists(Path.Combine(folder, "running.ts")));
            }
            finally
            {
                RecordingManager.GetInstance().Sessions.TryRemove(ServerId, out _);
            }
        }

        [Fact]
        public async Task Dispatcher_GoesOnAfterAFaultyItemAndAfterARestart()
        {
            ChannelDispatcher.Start();
            ChannelDispatcher.Stop();
            ChannelDispatcher.Start();
            try
            {
                // a channel without a link, then a stop-recording command through the route
                await Singleton.Instanz.GetQueueWriter().WriteAsync(Tuple.Create(ServerId, port, new ChannelItem(2, "No Link", null, "", false, ""), "start", "", "", 0L));
                (await PostAsync(Constants.commandBodyPrefix + ServerId + "\",\"Command\":\"" + StringTable.dU() + "\"}")).EnsureSuccessStatusCode();
                await TestHost.WaitUntil(() => !Singleton.Instanz.GetQueueReader().TryPeek(out _));
            }
            finally
            {
                ChannelDispatcher.Stop();
            }
        }

        [Fact]
        public async Task EpgRoutes_AnswerWithTheSavedChannelsEpg()
        {
            // the channels window's file, loaded by the thumbnail task as App.Main starts it (on Linux it ends at CreateWindowEx)
            string file = Path.Combine(Singleton.Instanz.ConfigDirectory, "web_data_channelconfig.json");
            File.WriteAllText(file, "[{\"serverNumber\":1,\"serverIp\":\"127.0.0.1\",\"maxTuners\":4,\"channels\":[{\"name\":\"ZDF HD\",\"epgName\":\"Zweites Deutsches Fernsehen\"},{\"name\":\"Das Erste\"}]}]");
            try
            {
                _ = Task.Run(() => Singleton.Instanz.GenerateAllThumbnails());
                await TestHost.WaitUntil(() => Singleton.Instanz.savedChannels != null, 30);

                // libvlc 3's ts demux log, drained as the thumbnail task hands it on; EIT only for ZDF HD's service
                long start = DateTimeOffset.UtcNow.AddMinutes(-10).ToUnixTimeSeconds();
                var log = new StringBuilder();
                foreach (string line in new[] {
                    "new SDT ts_id=1079 version=3 current_next=1 network_id=1",
                    "  * service id=28006 eit schedule=1 present=1 running=4 free_ca=0",
                    "    - type=25 provider=ZDFvision name=ZDF HD",
                    "  * service id=28106 eit schedule=1 present=1 running=4 free_ca=0",
                    "    - type=25 provider=ARD name=Das Erste",
                    "new EIT service_id=28006 version=0 current_next=1 ts_id=1079 network_id=1 segment_last_section_number=1 last_table_id=78",
                    $"  * event id=1 start_time:{start} duration=1800 running=4 free_ca=0",
                    "    - short event lang=deu 'heute journal' : 'Nachrichten'",
                    "    - extended event lang=deu [0/1]",
                    "       - text='mit Wetter'",
                    $"  * event id=2 start_time:{start + 1800} duration=5400 running=1 free_ca=0",
                    "    - short event lang=deu 'Der Film' : '(null)'" })
                {
                    log.AppendLine("[Debug] " + line);
                }
                foreach (var channel in Singleton.Instanz.savedChannels.Single().channels)
                {
                    Singleton.Instanz.ParseEpgBlock(log.ToString(), channel);
                }

                string epg = await client.GetStringAsync("/epg/ZDF HD");
                Assert.Contains("heute journal - Nachrichten | ", epg);
                Assert.Contains("mit Wetter", epg);
                Assert.Contains("Der Film | ", epg);
                Assert.Contains("EPG ZDF HD: heute journal - Nachrichten", await client.GetStringAsync("/zdf"));
                Assert.Contains("EPG Das Erste nicht gefunden.", await client.GetStringAsync("/epg/Das Erste"));
                Assert.Contains("heute journal - Nachrichten", await client.GetStringAsync("/epg/Zweites Deutsches"));
                Assert.Contains("EPG Tom &amp; Jerry nicht gefunden.", await client.GetStringAsync("/epg/Tom & Jerry"));
                Assert.Contains("EPG Tom &amp; Jerry nicht gefunden.", await client.GetStringAsync("/Tom & Jerry"));

                Singleton.Instanz.savedChannels = new List<SavedServer>();
                Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/epg/zdf")).StatusCode);
            }
            finally
            {
                Singleton.Instanz.savedChannels = null;
                File.Delete(file);
            }
        }
    }
}
