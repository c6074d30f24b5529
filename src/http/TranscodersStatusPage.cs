/*
 * Serves a transcoder status web page and the JSON feed that the page polls. AddRoutes maps two
 * GET endpoints and puts both behind authorization only when the config's basic-auth setting is
 * on. The page's script fetches /TranscoderStatus on load and then every five seconds. Each time,
 * it rebuilds a table from the returned array and swaps the table into the status section.
 * GetTranscoderData builds that array by walking the stream manager's streams.
 */
using Carter;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using SAT_IP_Transcoder.model;
using Streaming;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SAT_IP_Transcoder.http
{
    public class TranscodersStatusPage : ICarterModule
    {
        public void AddRoutes(IEndpointRouteBuilder app)
        {
            // The setting is read once, when routes are registered, so toggling UseBasicAuth
            // afterwards does not change which endpoints require authorization.
            if (main.Singleton.Instanz.GetConfig().Settings.UseBasicAuth)
            {
                app.MapGet("/HTMLTranscoderStatus", () => GetStatusPage()).RequireAuthorization();
                app.MapGet("/TranscoderStatus", () => GetTranscoderData()).RequireAuthorization();
            }
            else
            {
                app.MapGet("/HTMLTranscoderStatus", () => GetStatusPage());
                app.MapGet("/TranscoderStatus", () => GetTranscoderData());

            }
        }

        public IResult GetStatusPage()
        {
            return Results.Content(GetHtmlContent(), "text/html", Encoding.UTF8);
        }

        private string GetHtmlContent()
        {
            // Braces inside the JavaScript are doubled so the interpolated string keeps them
            // literal, and quotes are doubled for the HTML attributes. The script reads fields
            // such as i.channelName and i.viewerIds by name, so renaming a TranscoderInfo member
            // changes what that column receives.
            return $@"
                <html>
                    <head>
                        <title>SAT>IP-Anywhere Transcoder Status Page</title>
                    <script>
                        function refreshTranscoderStatusSection() {{
                          fetch('/TranscoderStatus')
                            .then(response => response.json()) // Status als JSON abrufen
                            .then(infos => {{
                              const table = document.createElement('table');
                              [['Channel', 'Transcoder', 'Quality', 'Proxies', 'Viewers', 'Internal Port']]
                                .concat(infos.map(i => [i.channelName, i.transcoder, i.quality, i.proxiesNumber, i.viewerIds, i.internalStreamPort]))
                                .forEach(values => {{ const row = table.insertRow(); values.forEach(v => row.insertCell().textContent = v); }});
                              document.getElementById('transcoderStatusSection').replaceChildren(table); // Inhalt austauschen
                            }})
                            .catch(error => console.error('Fehler beim Aktualisieren des Abschnitts:', error));
                        }}
                        setInterval(refreshTranscoderStatusSection, 5000);
                    </script>
                    </head>
                    <body style=""background-color:powderblue"" onload=""refreshTranscoderStatusSection()"">
                    <h1>SAT>IP-Anywhere Transcoder Status Page</h1>
                    <p> <b>IPTV-Stream</b> (old)</p>
				    <p> UDP- or RTP-Stream:<input type = ""text"" value = ""udp://@239.YOU.RET.VALUE:<STREAM_PORT>?pkt_size=1316&mpeg-ts-compat=1&overrun_nonfatal=1&fifo_size=250000"" style = ""width:840px; "" readonly ></p>
				    <p> UDP-Stream: <input type = ""text"" value = ""udp://IP-OF-YOUR-TRANSCODER-SERVER:{main.Singleton.Instanz.GetConfig().Settings.HttpPort}/24hbr"" style = ""width:400px; "" readonly ></p>
                    <p> <b>IPTV-Stream (New)</b> (name is extracted from sender, syntax is like 'InternalPortPerServer' but status page is accessable over many hardware and software players)</p>
				    <p> UDP-Stream: <input type = ""text"" value = ""udp://IP-OF-YOUR-TRANSCODER-SERVER:{main.Singleton.Instanz.GetServers().First().port}/24hbr"" style = ""width:400px; "" readonly ></p>
                    <section id=""transcoderStatusSection"">
                    </section>
                </body>
            </html>";
        }

        public IResult GetTranscoderData()
        {
            // An empty stream set yields an empty list, which serializes to [] and leaves the page
            // with only its header row.
            List<TranscoderInfo> infos = new List<TranscoderInfo>();
            var pairs = StreamManager.GetInstance().GetStreams();
            // Each stream is keyed by a (transcoder, quality) tuple, so one channel can appear
            // once per transcoder and quality combination.
            foreach (KeyValuePair<Tuple<string, byte>, ChannelPlayer> pair in pairs)
            {
                // The key supplies transcoder and quality: a key ("x", 2) yields transcoder "x",
                // quality 2. Viewers are joined with commas, so a stream with no viewers shows an
                // empty string.
                infos.Add(new TranscoderInfo()
                {
                    channelName = pair.Value.GetChannelName(),
                    viewerIds = string.Join(",", pair.Value.GetViewers()),
                    quality = pair.Key.Item2,
                    transcoder = pair.Key.Item1,
                    proxiesNumber = pair.Value.CountRelays(),
                    internalStreamPort = pair.Value.GetStreamPort()
                });
            }
            return Results.Json(infos);
        }
    }
}
