/*
 * Carries a channel request as plain string properties, each null until set; Duration and Quality
 * are kept as text and not parsed here.
 */
using Carter;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using System.Text.Json;
using static System.Net.Mime.MediaTypeNames;

namespace SAT_IP_Transcoder.http.model
{
    public class ChannelRequest
    {
        public string Id { get; set; }
        public string ChannelName { get; set; }
        public string Quality { get; set; }
        public string Command { get; set; }
        public string Url { get; set; }
        public string FileName { get; set; }
        public string Duration { get; set; }
    }
}
