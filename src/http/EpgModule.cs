/*
 * Serves EPG (programme guide) lookups over HTTP as small HTML pages. A channel name taken from
 * the URL is normalised, then matched against the channel lists held in
 * Singleton.Instanz.savedChannels. GetEpgLong lists every entry running now or starting within
 * five hours. GetEpgShort and GetCurrentEpg return a single entry's first line. The matching and
 * normalisation steps are duplicated in the long and short paths, so a change to one usually needs
 * the same change in the other.
 */
using System;
using System.Linq;
using Carter;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using SAT_IP_Transcoder.main;

namespace SAT_IP_Transcoder.http
{
    public class EpgModule : ICarterModule
    {
        public void AddRoutes(IEndpointRouteBuilder app)
        {
            // The group filter only forwards to the next handler, so every /epg request reaches
            // its endpoint unchanged.
            var epgGroup = app.MapGroup("/epg")
                              .AddEndpointFilter(async (context, next) =>
                              {
                                  return await next(context);
                              });

            // UseBasicAuth is read once, when the routes are registered, so a later config change
            // does not alter which endpoints need authorization.
            if (Singleton.Instanz.GetConfig().Settings.UseBasicAuth)
            {
                epgGroup.MapGet("/{*channel}", GetEpgLong).RequireAuthorization();
                app.MapGet("/{channel?}", GetEpgShort).RequireAuthorization();

                // The empty-path mappings send bare requests to the same handlers, where a null or
                // empty channel produces the bad-request reply.
                epgGroup.MapGet("", GetEpgLong).RequireAuthorization();
                app.MapGet("/", GetEpgShort).RequireAuthorization();
            }
            else
            {
                epgGroup.MapGet("/{*channel}", GetEpgLong);
                app.MapGet("/{channel?}", GetEpgShort);

                epgGroup.MapGet("", GetEpgLong);
                app.MapGet("/", GetEpgShort);
            }
        }

        /// <summary>
        /// Writes the HTML body itself and returns Results.Empty, so the framework adds nothing
        /// after the written bytes.
        /// </summary>
        private IResult GetEpgLong(HttpContext context, string channel)
        {
            if (string.IsNullOrEmpty(channel))
            {
                return Results.BadRequest("Ungültiger EPG-Anruf - wähle welchen der Sender bitte aus");
            }

            // Drops a trailing underscore plus one uppercase letter or digit, so "ARD_1" becomes
            // "ARD". "%20" is then turned back into a space.
            channel = System.Text.RegularExpressions.Regex.Replace(channel, @"_[A-Z0-9]$", "");
            channel = channel.Replace("%20", " ");

            if (Singleton.Instanz.savedChannels == null || Singleton.Instanz.savedChannels.Count == 0)
            {
                return Results.BadRequest("Keine gespeicherten Kanäle vorhanden. Bitte erst einmal Kanalliste vom Tuner holen.");
            }

            var channelKey = channel.ToLower();
            // The first channel across all servers wins when the lower-cased key is contained in
            // epgName or name. The space-stripped variants let a key without spaces such as
            // "zdfneo" match "ZDF neo".
            var targetChannel = Singleton.Instanz.savedChannels
                .SelectMany(server => server.channels)
                .FirstOrDefault(c =>
                    (c.epgName?.ToLower().Contains(channelKey) == true) ||
                    (c.name?.ToLower().Contains(channelKey) == true) ||
                    (c.epgName?.ToLower().Replace(" ", "").Contains(channelKey) == true) ||
                    (c.name?.ToLower().Replace(" ", "").Contains(channelKey) == true)
                );

            if (targetChannel == null)
            {
                Singleton.Instanz.WriteLine("Kein Kanal gefunden für EPG-Anruf: " + channel);
            }

            string ret = "";
            var epg = targetChannel?.currentEpg?.ToList();

            if (targetChannel != null && epg != null && epg.Count > 0)
            {
                ret = "EPG " + targetChannel.name + " ";
                var now = DateTime.Now;

                // Keeps entries not yet ended that start within five hours. At 20:00 a 19:30–20:30
                // show is kept, while one starting at 01:30 is not.
                var epgList = epg
                    .Where(e => e.getStop() > now && e.getStart() <= now.AddHours(5))
                    .OrderBy(e => e.getStart())
                    .ToList();

                if (epgList.Count > 0)
                {
                    foreach (var item in epgList)
                    {
                        ret += item.getEpgText() + "<br/><br/>";
                    }
                }
                else
                {
                    ret += "Keine aktuelle EPG-Info vorhanden.";
                }
            }
            else
            {
                // Only the requested name is echoed back here, and it is HTML-encoded first.
                ret = "EPG " + System.Net.WebUtility.HtmlEncode(channel) + " nicht gefunden.";
            }

            string result = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>EPG</title></head><body>" + ret + "</body></html>";

            var bytes = System.Text.Encoding.UTF8.GetBytes(result);
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength = bytes.Length;
            // Blocks on the asynchronous write so the handler can stay synchronous. ContentLength
            // is set from the UTF-8 byte count, not the character count.
            context.Response.Body.WriteAsync(bytes, 0, bytes.Length).GetAwaiter().GetResult();

            return Results.Empty;
        }

        private IResult GetEpgShort(HttpContext context, string channel)
        {
            // Unlike GetEpgLong, a missing channel is turned into "" before the regex, and the
            // saved-channel check runs before the empty-name check.
            channel = System.Text.RegularExpressions.Regex.Replace(channel ?? "", @"_[A-Z0-9]$", "");
            channel = channel.Replace("%20", " ");

            if (Singleton.Instanz.savedChannels == null || Singleton.Instanz.savedChannels.Count == 0)
            {
                Singleton.Instanz.WriteLine("Keine gespeicherten Kanäle vorhanden.");
                return Results.BadRequest("Keine gespeicherten Kanäle vorhanden. Bitte erst einmal Kanalliste vom Tuner holen.");
            }

            if (string.IsNullOrEmpty(channel))
            {
                Singleton.Instanz.WriteLine("EPG-Kanalname leer.");
                return Results.BadRequest("Ungültiger EPG-Anruf - wähle welchen der Sender bitte aus");
            }

            string result = GetCurrentEpg(channel);

            string html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>EPG</title></head><body>" + result + "</body></html>";
            var bytes = System.Text.Encoding.UTF8.GetBytes(html);
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength = bytes.Length;
            context.Response.Body.WriteAsync(bytes, 0, bytes.Length).GetAwaiter().GetResult();

            return Results.Empty;
        }

        /// <summary>
        /// Expects savedChannels to be non-null and channel to be non-null, because neither is
        /// checked here. GetEpgShort ensures both before calling.
        /// </summary>
        public static string GetCurrentEpg(string channel)
        {
            var channelKey = channel.ToLower();
            var targetChannel = Singleton.Instanz.savedChannels
                .SelectMany(server => server.channels)
                .FirstOrDefault(c =>
                    (c.epgName?.ToLower().Contains(channelKey) == true) ||
                    (c.name?.ToLower().Contains(channelKey) == true) ||
                    (c.epgName?.ToLower().Replace(" ", "").Contains(channelKey) == true) ||
                    (c.name?.ToLower().Replace(" ", "").Contains(channelKey) == true)
                );

            string result = "";
            var epg = targetChannel?.currentEpg?.ToList();

            if (targetChannel != null && epg != null && epg.Count > 0)
            {
                var now = DateTime.Now;
                // Falls back in three steps: the entry running now, else the first future entry in
                // list order, which need not be the earliest, else the first entry of the list.
                var epgItem = epg.FirstOrDefault(e => e != null && e.getStart() <= now && e.getStop() > now);

                if (epgItem == null)
                {
                    epgItem = epg.FirstOrDefault(e => e != null && e.getStart() > now);
                }

                if (epgItem == null)
                {
                    epgItem = epg[0];
                }

                if (epgItem != null)
                {
                    string text = epgItem.getEpgText();
                    // Cuts the text at the first "<br" (any case), so only the first line of the
                    // EPG text is returned.
                    var idx = text.IndexOf("<br", StringComparison.OrdinalIgnoreCase);
                    if (idx >= 0)
                        text = text.Substring(0, idx);
                    result = "EPG " + targetChannel.name + ": " + text;
                }
                else
                {
                    // Reached only when epg[0] itself is null, since both searches above skip null
                    // entries.
                    result = "EPG " + System.Net.WebUtility.HtmlEncode(channel) + " nicht gefunden.";
                }
            }
            else
            {
                result = "EPG " + System.Net.WebUtility.HtmlEncode(channel) + " nicht gefunden.";
            }

            return result;
        }
    }
}
