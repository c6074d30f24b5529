using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using App.Resources;
using Carter;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace SAT_IP_Transcoder.http
{
    public partial class StreamProxyModule : ICarterModule
    {
        private static readonly HttpClient VlcClient;

        public void AddRoutes(IEndpointRouteBuilder app)
        {
            bool useBasicAuth = main.Singleton.Instanz.GetConfig().Settings.UseBasicAuth;
            IEndpointConventionBuilder endpointBuilder = app.MapGet(StringTable.GetString716(), StreamFromVlc)
                .WithRequestTimeout(TimeSpan.FromHours(24));

            if (useBasicAuth)
            {
                endpointBuilder.RequireAuthorization();
            }
        }

        static StreamProxyModule()
        {
            SocketsHttpHandler handler = new SocketsHttpHandler
            {
                AllowAutoRedirect = false,
                AutomaticDecompression = DecompressionMethods.None,
                PooledConnectionLifetime = TimeSpan.FromMinutes(10)
            };
            VlcClient = new HttpClient(handler)
            {
                Timeout = Timeout.InfiniteTimeSpan
            };
        }
    }
}
