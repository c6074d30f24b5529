using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using App.Resources;
using Microsoft.AspNetCore.Http;
using Streaming;

namespace SAT_IP_Transcoder.http
{
    public partial class StreamProxyModule
    {
        // Proxies the VLC HTTP output of a running ChannelPlayer to the client, until the client goes away
        private static async Task StreamFromVlc(HttpContext context, int internalStreamPort)
        {
            ChannelPlayer player = StreamManager.GetInstance().GetStreams().Values.FirstOrDefault(p => p.GetStreamPort() == internalStreamPort);
            if (player == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            string vlcUrl = StringTable.GetString762() + player.GetStreamPort() + StringTable.GetString869();
            try
            {
                using HttpResponseMessage vlcResponse = await VlcClient.GetAsync(vlcUrl, HttpCompletionOption.ResponseHeadersRead, context.RequestAborted);
                context.Response.StatusCode = (int)vlcResponse.StatusCode;
                context.Response.ContentType = vlcResponse.Content.Headers.ContentType?.ToString() ?? "video/mp2t";
                await vlcResponse.Content.CopyToAsync(context.Response.Body, context.RequestAborted);
            }
            catch (OperationCanceledException)
            {
            }
            catch (HttpRequestException ex)
            {
                main.Singleton.Instanz.WriteLine("VLC stream proxy failed for " + vlcUrl + ": " + ex.Message);
                if (!context.Response.HasStarted)
                {
                    context.Response.StatusCode = StatusCodes.Status502BadGateway;
                }
            }
        }
    }
}
