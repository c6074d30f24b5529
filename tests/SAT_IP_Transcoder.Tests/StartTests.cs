using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using SAT_IP_Transcoder.main;
using SAT_IP_Transcoder.model;
using Streaming;
using Xunit;

namespace SAT_IP_Transcoder.Tests
{
    public class StartTests
    {
        private static bool IsValidSettings(string settingsFile, out IList<string> errors)
        {
            // as App.Main validates settings.json
            var schema = JSchema.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources", "json-validation-schema.json")));
            return JObject.Parse(settingsFile).IsValid(schema, out errors);
        }

        [Fact]
        public void SettingsSchema_AcceptsFirstRunAndOlderFiles_RejectsBrokenOnes()
        {
            // first run without SSL, as App.Main writes it: nulls for the optional fields
            var firstRun = new SettingsRoot { Settings = new Settings { UseSsl = false, UseHttp = true, HttpPort = "48620", SecureStreamingStrategy = "1", Servers = new List<Servers> { new Servers { id = "1", ip = "192.0.2.10", port = "51111", maxTuners = 4 } } } };
            Assert.True(IsValidSettings(JsonConvert.SerializeObject(firstRun, Formatting.Indented), out var errors), string.Join("\n", errors));

            string older = @"{ ""Settings"": { ""Servers"": [ { ""id"": ""1"", ""ip"": ""192.0.2.10"", ""port"": ""51111"", ""httpPort"": 0, ""rtspPort"": 554, ""maxTuners"": 4, ""AssignedChannels"": [] } ],
                ""OpenPortsViaUPnP"": true, ""UseSsl"": true, ""UseHttp"": false, ""UseBasicAuth"": true, ""Username"": ""u"", ""Password"": ""p"", ""HttpsPort"": ""48630"", ""CertPass"": ""c"", ""DnsEntry"": ""my.ddns.example"" } }";
            Assert.True(IsValidSettings(older, out errors), string.Join("\n", errors));

            Assert.False(IsValidSettings(older.Replace(@"""Servers"":", @"""OtherServers"":"), out errors));
            Assert.False(IsValidSettings(@"{ ""Other"": {} }", out errors));
            Assert.False(IsValidSettings(older.Replace(@"""port"": ""51111""", @"""port"": 51111"), out errors));
        }

        [Fact]
        public void DefaultChannelFile_LoadsWithLinksToTheServer()
        {
            var servers = new List<Servers>
            {
                new Servers { id = "a", ip = "127.0.0.11", model = "SAT>IP Octoview", port = "51111" },
                new Servers { id = "b", ip = "127.0.0.12", model = "OctoMaxx", port = "51112", rtspPort = 8554 },
                new Servers { id = "c", ip = "127.0.0.13", model = "TVHeadend", port = "51113", httpPort = 9981 },
                new Servers { id = "d", ip = "127.0.0.14", port = "51114" }, // a server without a model
            };
            Singleton.Instanz.SetServers(servers);
            try
            {
                Singleton.Instanz.EnsureDefaultChannelFilesExist();
                var channels = Singleton.Instanz.LoadChannelsFromDiskPlusGenerateLinks();

                foreach (Servers server in servers)
                {
                    var channel = Assert.Single(channels[server.id].Values);
                    Assert.Equal("ZDF HD", channel.getName());
                    Assert.Contains(server.ip, channel.getLink());
                }
                Assert.StartsWith("rtsp://127.0.0.11/?src=1&freq=12515&pol=H", channels["a"][1].getLink());
                Assert.StartsWith("rtsp://127.0.0.12:8554/?src=1&freq=12515", channels["b"][1].getLink());
                Assert.StartsWith("http://127.0.0.13:9981/stream/", channels["c"][1].getLink());
            }
            finally
            {
                servers.ForEach(s => File.Delete(Path.Combine(Singleton.Instanz.ConfigDirectory, s.ip + ".xml")));
            }
        }

        [Fact]
        public void SelfSignedCertificate_LoadsAsAppMainLoadsIt()
        {
            string certPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pfx");
            try
            {
                NetworkHelper.CreateSelfSignedCertificate(certPath, "cert-password", "my.ddns.example");

                using var cert = new X509Certificate2(certPath, "cert-password", X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet);
                Assert.True(cert.HasPrivateKey);
                Assert.NotNull(cert.GetRSAPrivateKey());
                Assert.Equal("my.ddns.example", cert.GetNameInfo(X509NameType.DnsName, false));
                Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => new X509Certificate2(certPath, "wrong"));
            }
            finally
            {
                File.Delete(certPath);
            }
        }
    }
}
