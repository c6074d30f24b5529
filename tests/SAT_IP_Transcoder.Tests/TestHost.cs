using System.Reflection;
using Carter;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using SAT_IP_Transcoder.http;
using SAT_IP_Transcoder.main;
using SAT_IP_Transcoder.model;
using Streaming;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SAT_IP_Transcoder.Tests
{
    // Settings and the web server as App.Main sets them up (the windows left out: they do not load on Linux)
    internal static class TestHost
    {
        public const string User = "admin";
        public const string Password = "secret";

        public static Servers UseServer(string id, int port, string ip = "127.0.0.1", string model = "SAT>IP Octoview")
        {
            var server = new Servers { id = id, ip = ip, model = model, port = port.ToString(), maxTuners = 4, portClosingStrategy = "immediate" };
            var settings = new Settings
            {
                UseBasicAuth = true, Username = User, Password = Password, UseHttp = true, HttpPort = "48620",
                SecureStreamingStrategy = SecureStreamingStrategies.KeepOriginal, StreamQuality = "medium",
                keepOriginalFps = true, bitRate = "4500", Servers = new List<Servers> { server },
                // the defaults App.Main fills in
                takeSnapshotsContinously = false, TranscoderCompatibilityMode = false, writeVlcLogs = false, doNotGenerateSnapshotsWhileWatching = false
            };
            Singleton.Instanz.SetConfig(new SettingsRoot { Settings = settings });
            Singleton.Instanz.SetServers(settings.Servers);
            return server;
        }

        // the address of the tests' own network namespace (tests/run.sh), else loopback
        public static string Address => Environment.GetEnvironmentVariable("SATIP_TEST_ADDRESS") ?? "127.0.0.1";

        // SSDP multicast goes out only inside the tests' network namespace
        public static void RequireTestNamespace()
        {
            Assert.True(Environment.GetEnvironmentVariable("SATIP_TEST_ADDRESS") != null,
                "SSDP multicast would leave the machine: run the tests through tests/run.sh as root (test network namespace)");
        }

        // the SAT>IP tuner stand-in (stubs/SatIpTuner) with the test's TS file
        public static System.Diagnostics.Process StartTuner(int httpPort, int rtspPort)
        {
            string tuner = typeof(TestHost).Assembly.GetCustomAttributes<System.Reflection.AssemblyMetadataAttribute>().Single(a => a.Key == "SatIpTuner").Value!;
            var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet")
            {
                ArgumentList = { tuner, Path.Combine(AppContext.BaseDirectory, "standin.ts"), Address, httpPort.ToString(), rtspPort.ToString(), "2" },
                RedirectStandardOutput = true,
            })!;
            Assert.Equal("ready", process.StandardOutput.ReadLine());
            return process;
        }

        // hands a queue item to the dispatcher as its observer does
        public static void Dispatch(Tuple<string, int, SAT_IP_Transcoder.channels.ChannelItem, string, string, string, long> item)
        {
            typeof(ChannelDispatcher).GetMethod("ProcessTunerActivity", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.Invoke(null, new object[] { item });
        }

        public static async Task WaitUntil(Func<bool> condition, int seconds = 10)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++) await Task.Delay(100);
            Assert.True(condition());
        }

        // a server port held by a guard, as App.Main holds every server port; the queue starts empty
        public static ConnectionAcceptor GuardPort(int port)
        {
            var guard = new ConnectionAcceptor(port);
            Assert.True(guard.Start());
            Singleton.Instanz.AddPortGuard(port, guard);
            while (Singleton.Instanz.GetQueueReader().TryRead(out _)) { }
            return guard;
        }

        // Carter's catalog over the program's assembly; the modules are named, since scanning
        // the assembly's types would load its WPF windows
        public static async Task<(WebApplication app, HttpClient client)> StartAsync()
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Services.AddAuthentication(options =>
            {
                options.DefaultAuthenticateScheme = "BasicAuthentication";
                options.DefaultChallengeScheme = "BasicAuthentication";
            })
            .AddScheme<AuthenticationSchemeOptions, BasicAuthHandler>("BasicAuthentication", options => options.ClaimsIssuer = "LocalApp");
            builder.Services.AddAuthorization();
            builder.Services.AddCarter(new DependencyContextAssemblyCatalog(typeof(ChannelModule).Assembly), c => c
                .WithModules(typeof(ChannelModule), typeof(EpgModule), typeof(StreamProxyModule), typeof(TranscodersStatusPage))
                .WithEmptyResponseNegotiators()
                .WithEmptyValidators());
            WebApplication app = builder.Build();
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapCarter();
            await app.StartAsync();
            var client = new HttpClient { BaseAddress = new Uri(app.Urls.First()) };
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                lib.Constants.basic, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(User + ":" + Password)));
            return (app, client);
        }
    }
}
