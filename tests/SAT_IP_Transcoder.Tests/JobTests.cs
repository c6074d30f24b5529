using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using App.Resources;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using SAT_IP_Transcoder.channels;
using SAT_IP_Transcoder.http;
using SAT_IP_Transcoder.lib;
using SAT_IP_Transcoder.main;
using SAT_IP_Transcoder.model;
using SAT_IP_Transcoder.scan;
using Streaming;
using Xunit;

namespace SAT_IP_Transcoder.Tests
{
    // The jobs against the SAT>IP tuner stand-in (stubs/SatIpTuner) and libvlc
    public class JobTests : IAsyncLifetime
    {
        private const string ServerId = "tuner1";
        private readonly int httpPort = NetworkHelper.GetFreePort(), rtspPort = NetworkHelper.GetFreePort(), serverPort = NetworkHelper.GetFreePort();
        private Process tuner;
        private WebApplication app;
        private HttpClient client;
        private ConnectionAcceptor guard;

        private string ChannelLink => $"rtsp://{TestHost.Address}:{rtspPort}/?src=1&freq=12515&pol=h&msys=dvbs2&sr=27500&pids=0,17,18,4096,257,258";

        public async Task InitializeAsync()
        {
            tuner = TestHost.StartTuner(httpPort, rtspPort);
            TestHost.UseServer(ServerId, serverPort, TestHost.Address, "Stand-in Tuner");
            Singleton.Instanz.SetChannels(new ConcurrentDictionary<string, Dictionary<int, ChannelItem>>
            {
                [ServerId] = new Dictionary<int, ChannelItem> { [1] = new ChannelItem(1, "Stand-in TV", ChannelLink, "", false, "") }
            });
            guard = TestHost.GuardPort(serverPort);
            (app, client) = await TestHost.StartAsync();
        }

        public async Task DisposeAsync()
        {
            tuner.Kill();
            guard.DisposeResources();
            await app.StopAsync();
            string folder = Path.Combine(Singleton.Instanz.ConfigDirectory, StringTable.Gf(), ServerId);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private async Task PostAndDispatch(string body)
        {
            (await client.PostAsync(StringTable.GetString763(), new StringContent(Constants.commandBodyPrefix + ServerId + body, Encoding.UTF8, Constants.application_json))).EnsureSuccessStatusCode();
            Assert.True(Singleton.Instanz.GetQueueReader().TryRead(out var item));
            TestHost.Dispatch(item);
        }

        // a player's request to the server port, as PlayerWindow sends it, and what comes back within a few seconds
        private async Task<byte[]> RequestStream(string path, int wanted)
        {
            using var player = new TcpClient();
            await player.ConnectAsync(TestHost.Address, serverPort);
            NetworkStream stream = player.GetStream();
            await stream.WriteAsync(Encoding.ASCII.GetBytes($"GET {path} HTTP/1.1\r\nHost: {TestHost.Address}:{serverPort}\r\n\r\n"));
            var received = new MemoryStream();
            byte[] buffer = new byte[65536];
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            try
            {
                int n;
                while (received.Length < wanted && (n = await stream.ReadAsync(buffer, timeout.Token)) > 0) received.Write(buffer, 0, n);
            }
            catch (Exception e) when (e is OperationCanceledException || e is IOException) { }
            return received.ToArray();
        }

        [Fact]
        public async Task Discovery_FindsTheTuner()
        {
            TestHost.RequireTestNamespace();
            var devices = await SatIpDiscovery_new.DiscoverSatIpServersAsync();

            var device = Assert.Single(devices, d => d.HttpPort == httpPort);
            Assert.Equal("Stand-in SAT>IP Tuner", device.FriendlyName);
            Assert.Equal(TestHost.Address, device.IpAddress);
            Assert.Equal($"http://{TestHost.Address}:{httpPort}", device.BaseUrl);
            Assert.Equal(rtspPort, device.RtspPort);
            Assert.Equal(2, device.MaxTuners);
        }

        [Fact]
        public async Task Scan_CapturesAndReadsTheTunersServices()
        {
            var probe = new SatIpRtspUnicastProbe(TestHost.Address, rtspPort) { CaptureSeconds = 3, TuneQuery = "src=1&freq=12515&pol=h&msys=dvbs2&sr=27500&pids=0,17,18,4096" };
            string file = await probe.RunAsync();
            try
            {
                var service = Assert.Single(ServiceTableReader.LoadServicesFromFile(file));
                Assert.Equal("Stand-in TV", service.ServiceName);
                Assert.Equal("SAT-IP Test", service.ProviderName);
                Assert.Equal(28006, service.ProgramNumber);
                Assert.Equal(4096, service.PmtPid);
                Assert.Equal(new[] { 257, 258 }, PmtPidReader.ReadElementaryPids(File.ReadAllBytes(file), service.PmtPid));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task Stream_PlaysThroughTheRelayWithTheToken()
        {
            // a start that fails on a malformed stream address leaves the watchdog unpaused
            await Assert.ThrowsAsync<UriFormatException>(() => StreamManager.GetInstance().StartStreamAsync(ServerId, "rtsp://tuner:x/", NetworkHelper.GetFreePort(), NetworkHelper.GetFreePort(), "Broken TV", "", false));
            Assert.False((bool)typeof(StreamManager).GetField("pauseWatchdog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!);
            StreamManager.GetInstance().GetStreams().TryRemove(StreamManager.GetInstance().GetStreams().Keys.Single(k => k.Item1 == "rtsp://tuner:x/"), out ChannelPlayer? broken);
            await broken!.GetRelays()[0].StopAsync(ServerId);

            var tokenResponse = await client.PostAsync(StringTable.GetString763(), new StringContent(Constants.commandBodyPrefix + ServerId + StringTable.GetString765(), Encoding.UTF8, Constants.application_json));
            string token = await tokenResponse.Content.ReadAsStringAsync();
            await PostAndDispatch("\",\"Command\":\"start\",\"ChannelName\":\"Stand-in TV\"}");
            await TestHost.WaitUntil(() => StreamManager.GetInstance().GetStreams().Values.Any(p => p.IsStarted()), 20);

            // MainWindow's stream URL: GetString762 + port + GetString768 + token
            byte[] ts = await RequestStream(new Uri(StringTable.GetString762() + serverPort + StringTable.GetString768() + token).PathAndQuery, 50000);
            Assert.True(ts.Length >= 50000, "received " + ts.Length + " bytes");
            string status = await client.GetStringAsync("/TranscoderStatus");
            Assert.Contains("Stand-in TV", status);

            // StreamProxyModule hands on the VLC output of the running player
            string proxyPath = StringTable.GetString716().Replace("{internalStreamPort:int}", (string)JArray.Parse(status)[0]["internalStreamPort"]!);
            using (HttpResponseMessage proxied = await client.GetAsync(proxyPath, HttpCompletionOption.ResponseHeadersRead))
            {
                proxied.EnsureSuccessStatusCode();
                Stream body = await proxied.Content.ReadAsStreamAsync();
                byte[] proxiedTs = new byte[20000];
                await body.ReadExactlyAsync(proxiedTs).AsTask().WaitAsync(TimeSpan.FromSeconds(20));
                Assert.Equal(0x47, proxiedTs[proxiedTs.AsSpan().IndexOf((byte)0x47) + 188]);
            }

            string refused = Encoding.ASCII.GetString(await RequestStream("/", 1));
            Assert.Contains("403", refused);

            await PostAndDispatch(StringTable.GetString1090());
            await TestHost.WaitUntil(() => StreamManager.GetInstance().GetStreams().IsEmpty || !StreamManager.GetInstance().GetStreams().Values.Any(p => p.GetRelays().Count > 0), 10);
            // the port is guarded again: the guard takes a connection and closes it at once
            await TestHost.WaitUntil(() =>
            {
                try
                {
                    using var probe = new TcpClient(TestHost.Address, serverPort);
                    probe.ReceiveTimeout = 1000;
                    return probe.GetStream().Read(new byte[1], 0, 1) == 0;
                }
                catch (Exception) { return false; }
            }, 20);
        }

        [Fact]
        public async Task RecordNow_LeavesARecordingThatIsListed()
        {
            await PostAndDispatch($"\",\"Command\":\"{StringTable.dR()}\",\"ChannelName\":\"Stand-in TV\",\"FileName\":\"standin\",\"Duration\":\"4\"}}");
            await TestHost.WaitUntil(() => RecordingManager.GetInstance().IsRecording(ServerId));
            await TestHost.WaitUntil(() => !RecordingManager.GetInstance().IsRecording(ServerId), 15);

            JArray list = new JArray();
            await TestHost.WaitUntil(() =>
            {
                var response = client.PostAsync(StringTable.GetString763(), new StringContent(Constants.commandBodyPrefix + ServerId + "\",\"Command\":\"recordings\"}", Encoding.UTF8, Constants.application_json)).Result;
                list = JArray.Parse(response.Content.ReadAsStringAsync().Result);
                return list.Any(r => ((string)r["name"]!).StartsWith("standin") && (long)r["size"]! > 10000);
            }, 20);
        }

        [Fact]
        public async Task Relay_AsksForTheTokenOnlyWithoutSecureStreaming()
        {
            Singleton.Instanz.SetToken(ServerId, "expected-token");
            foreach (string strategy in new[] { SecureStreamingStrategies.KeepOriginal, SecureStreamingStrategies.ProxyFfmpeg })
            {
                Singleton.Instanz.GetConfig().Settings.SecureStreamingStrategy = strategy;
                int port = NetworkHelper.GetFreePort();
                var relay = new SatIpStreamRelay(ServerId, ChannelLink, 0, Singleton.Instanz.GetSpecificServer(ServerId), new ChannelPlayer(StreamManager.GetLibVlc()));
                await relay.StartAsync(new[] { "127.0.0.1", "9", port.ToString() });
                using var player = new TcpClient("127.0.0.1", port);
                await player.GetStream().WriteAsync(Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\n\r\n"));
                byte[] buffer = new byte[256];
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(8));
                int n = await player.GetStream().ReadAsync(buffer, timeout.Token);
                Assert.Equal(strategy == SecureStreamingStrategies.KeepOriginal, Encoding.ASCII.GetString(buffer, 0, n).Contains("403"));
                await relay.StopAsync(StringTable.dO());
            }
        }

        [Fact]
        public async Task Upnp_OpensThePortsItsRulesSelectAndClosesThem()
        {
            TestHost.RequireTestNamespace();
            var mappings = new ConcurrentQueue<string>();
            await using WebApplication gateway = await StartGatewayAsync(mappings);
            Settings settings = Singleton.Instanz.GetConfig().Settings;
            settings.OpenPortsViaUPnP = true;
            settings.UseSsl = true;
            settings.HttpsPort = "48630";
            Singleton.Instanz.GetServers().Add(new Servers { id = "tuner2", ip = TestHost.Address, port = "51112", portClosingStrategy = "killatvlcdisconnect" });
            var mapper = new NatPortMapper();

            Assert.True(await mapper.OpenPortRange(Open.Nat.Protocol.Tcp, Constants.portRangeMappingDescription));
            Assert.Equal(new[] { "AddPortMapping " + serverPort, "AddPortMapping 48630" }.OrderBy(m => m), mappings.OrderBy(m => m));

            // with secure streaming the stream ports stay closed: in the port range and for a started stream
            mappings.Clear();
            settings.SecureStreamingStrategy = SecureStreamingStrategies.ProxyFfmpeg;
            Assert.True(await mapper.OpenPortRange(Open.Nat.Protocol.Tcp, Constants.portRangeMappingDescription));
            Singleton.Instanz.StartPortMappingOpen(51113);
            await Task.Delay(1500);
            Assert.Equal(new[] { "AddPortMapping 48630" }, mappings);

            settings.SecureStreamingStrategy = SecureStreamingStrategies.KeepOriginal;
            Singleton.Instanz.StartPortMappingOpen(51113);
            await TestHost.WaitUntil(() => mappings.Contains("AddPortMapping 51113"));

            mappings.Clear();
            Assert.True(await mapper.ClosePortRange(Open.Nat.Protocol.Tcp, Constants.portRangeMappingDescription));
            Assert.Equal(new[] { "DeletePortMapping 48630", "DeletePortMapping 51112", "DeletePortMapping " + serverPort }.OrderBy(m => m), mappings.OrderBy(m => m));
        }

        // a small UPnP internet gateway: SSDP answer, device description, WANIPConnection control URL
        private static async Task<WebApplication> StartGatewayAsync(ConcurrentQueue<string> mappings)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://{TestHost.Address}:0");
            WebApplication gateway = builder.Build();
            gateway.MapGet("/igd.xml", () => Results.Text(
                "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><deviceType>urn:schemas-upnp-org:device:InternetGatewayDevice:1</deviceType>" +
                "<deviceList><device><deviceList><device><serviceList><service><serviceType>urn:schemas-upnp-org:service:WANIPConnection:1</serviceType>" +
                "<controlURL>/ctl</controlURL></service></serviceList></device></deviceList></device></deviceList></device></root>", "text/xml"));
            gateway.MapPost("/ctl", async (HttpRequest request) =>
            {
                string body = await new StreamReader(request.Body).ReadToEndAsync();
                string action = request.Headers["SOAPACTION"].ToString().Split('#')[1].Trim('"');
                string port = System.Text.RegularExpressions.Regex.Match(body, "<NewExternalPort>(\\d+)</NewExternalPort>").Groups[1].Value;
                mappings.Enqueue(action + " " + port);
                return Results.Text("<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body/></s:Envelope>", "text/xml");
            });
            await gateway.StartAsync();
            string location = gateway.Urls.First() + "/igd.xml";

            var ssdp = new UdpClient();
            ssdp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            ssdp.Client.Bind(new IPEndPoint(IPAddress.Any, 1900));
            ssdp.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"), IPAddress.Parse(TestHost.Address));
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    UdpReceiveResult search = await ssdp.ReceiveAsync();
                    if (!Encoding.ASCII.GetString(search.Buffer).Contains("InternetGatewayDevice")) continue;
                    byte[] answer = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nST: urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\nLOCATION: {location}\r\n\r\n");
                    await ssdp.SendAsync(answer, answer.Length, search.RemoteEndPoint);
                }
            });
            gateway.Lifetime.ApplicationStopping.Register(ssdp.Dispose);
            return gateway;
        }
    }
}
