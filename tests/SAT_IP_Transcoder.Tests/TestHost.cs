using System.Net;
using System.Net.Sockets;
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
                keepOriginalFps = true, bitRate = "4500", Servers = new List<Servers> { server }
            };
            Singleton.Instanz.SetConfig(new SettingsRoot { Settings = settings });
            Singleton.Instanz.SetServers(settings.Servers);
            return server;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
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
