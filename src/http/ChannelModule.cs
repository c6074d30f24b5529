using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Resources;
using Carter;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using SAT_IP_Transcoder.channels;
using SAT_IP_Transcoder.http.model;
using SAT_IP_Transcoder.main;
using SAT_IP_Transcoder.model;
using Streaming;

namespace SAT_IP_Transcoder.http
{
    // The command route: token, start and stop a stream, record, list and delete recordings
    public class ChannelModule : ICarterModule
    {
        public void AddRoutes(IEndpointRouteBuilder app)
        {
            var route = app.MapPost(StringTable.GetString763(), HandleCommand);

            if (Singleton.Instanz.GetConfig().Settings.UseBasicAuth)
            {
                route.RequireAuthorization();
            }
        }

        private static async Task<IResult> HandleCommand(ChannelRequest request)
        {
            Servers server = string.IsNullOrEmpty(request?.Id) ? null : Singleton.Instanz.GetSpecificServer(request.Id);
            if (server == null)
            {
                return Results.NotFound("Unbekannter SAT>IP-Server: " + request?.Id);
            }

            string command = request.Command ?? string.Empty;
            if (command.Equals("token", StringComparison.OrdinalIgnoreCase))
            {
                string token = Guid.NewGuid().ToString(StringTable.EO());
                Singleton.Instanz.SetToken(server.id, token);
                return Results.Text(token);
            }

            string recordingsFolder = Path.Combine(Singleton.Instanz.ConfigDirectory, StringTable.Gf(), server.id);
            if (command.Equals("recordings", StringComparison.OrdinalIgnoreCase))
            {
                List<RecordingListItem> recordings = Directory.Exists(recordingsFolder)
                    ? new DirectoryInfo(recordingsFolder).GetFiles()
                        .OrderByDescending(f => f.LastWriteTime)
                        .Select(f => new RecordingListItem { name = f.Name, size = f.Length, modified = f.LastWriteTime.ToString("s") })
                        .ToList()
                    : new List<RecordingListItem>();
                return Results.Json(recordings);
            }

            if (command.Equals("delete", StringComparison.OrdinalIgnoreCase))
            {
                return DeleteRecording(server.id, recordingsFolder, Path.GetFileName(request.FileName ?? string.Empty));
            }

            bool start = command.Equals("start", StringComparison.OrdinalIgnoreCase);
            bool record = command.Equals(StringTable.dR(), StringComparison.OrdinalIgnoreCase);
            if (!start && !record && !command.Equals(StringTable.dU(), StringComparison.OrdinalIgnoreCase)
                && !command.Contains(StringTable.dP()) && !command.Contains(StringTable.dp()) && !command.Contains(StringTable.dQ()))
            {
                return Results.BadRequest("Unbekannter Befehl: " + command);
            }

            ChannelItem channel = FindChannel(server.id, request.ChannelName);
            if (channel == null && (start || record))
            {
                return Results.NotFound("Unbekannter Kanal: " + request.ChannelName);
            }

            int port = int.Parse(server.port);
            if (start)
            {
                // App.Main guards every server port; the relay binds the same port
                await Singleton.Instanz.ReleasePort(port);
                Singleton.Instanz.CancelBlockPortRequest(port);
                Singleton.Instanz.StartPortMappingOpen(port);
            }

            long.TryParse(request.Duration, out long durationSeconds);
            await Singleton.Instanz.GetQueueWriter().WriteAsync(Tuple.Create(
                server.id,
                port,
                channel ?? new ChannelItem(0, request.ChannelName, string.Empty, string.Empty, false, string.Empty),
                command,
                request.Quality ?? string.Empty,
                request.FileName ?? string.Empty,
                durationSeconds));
            return Results.Ok();
        }

        private static ChannelItem FindChannel(string serverId, string channelName)
        {
            if (string.IsNullOrWhiteSpace(channelName)
                || Singleton.Instanz.GetChannels() == null
                || !Singleton.Instanz.GetChannels().TryGetValue(serverId, out Dictionary<int, ChannelItem> channels))
            {
                return null;
            }
            return channels.Values.FirstOrDefault(c => string.Equals(c?.getName(), channelName, StringComparison.OrdinalIgnoreCase));
        }

        private static IResult DeleteRecording(string serverId, string recordingsFolder, string fileName)
        {
            string filePath = Path.Combine(recordingsFolder, fileName);
            if (string.IsNullOrEmpty(fileName) || !File.Exists(filePath))
            {
                return Results.NotFound(new DeleteRecordingResult { Success = false, Message = "Aufnahme nicht gefunden.", FileName = fileName });
            }

            RecordingManager recordings = RecordingManager.GetInstance();
            if (recordings.IsRecording(serverId) && string.Equals(Path.GetFullPath(recordings.GetFilePath(serverId) ?? string.Empty), Path.GetFullPath(filePath), StringComparison.OrdinalIgnoreCase))
            {
                return Results.Conflict(new DeleteRecordingResult { Success = false, Message = "Die Aufnahme läuft noch.", FileName = fileName });
            }

            File.Delete(filePath);
            return Results.Ok(new DeleteRecordingResult { Success = true, Message = "Aufnahme gelöscht.", FileName = fileName });
        }
    }
}
