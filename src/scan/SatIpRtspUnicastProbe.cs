/*
 * Requests a stream from the RTSP server at Host over a TCP control connection and writes the RTP
 * payload it sends back to a file. RunAsync binds an even/odd UDP port pair, connects, and sends
 * three requests in order: one with no session, one built on setupUrl that announces the local
 * ports, and one that carries the session from the second reply. It then captures for
 * CaptureSeconds and ends the session. RtspAsync exchanges each request for its reply text,
 * ParseRtspStatus reads the status code, and CaptureRtpToFileAsync removes RTP headers as packets
 * arrive.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using App.Resources;

namespace SAT_IP_Transcoder.scan;

public sealed class SatIpRtspUnicastProbe
{
    public string Host { get; }
    public int RtspPort { get; }
    public string TuneQuery { get; set; }
    /// <summary>
    /// Length of the capture window in seconds, used both as the loop limit and as a receive
    /// deadline in CaptureRtpToFileAsync.
    /// </summary>
    public int CaptureSeconds { get; set; } = 12;
    /// <summary>
    /// RunAsync and RunAsyncOld write to this path and return it. Both assume it is non-null, so
    /// setting it to null would make File.Create fail.
    /// </summary>
    public string? OutFile { get; set; }

    public SatIpRtspUnicastProbe(string host, int rtspPort)
    {
        if (string.IsNullOrWhiteSpace(host)) throw new ArgumentException(StringTable.CachedString236());
        Host = host.Trim();
        // A zero or negative port falls back to 554.
        RtspPort = rtspPort > 0 ? rtspPort : 554;
        TuneQuery = StringTable.CachedString237();
        // Dots in the host become underscores for the file name, so "a.b.c" gives "a_b_c". The
        // timestamp uses local time.
        var safe = Host.Replace('.', '_');
        OutFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
            $"{StringTable.CachedString238()}{safe}{StringTable.CachedString239()}{DateTime.Now.ToString(StringTable.CachedString240())}{StringTable.CachedString241()}");
    }

    public async Task<string> RunAsync(CancellationToken ct = default)
    {
        // The ports are bound before connecting, so the second request can name them. Both sockets
        // are disposed in the finally block whatever happens.
        var (rtpPort, rtcpPort, rtpUdp, rtcpUdp) = BindRtpPair();
        string? streamId = null;
        string? session = null;
        // The sequence number starts at 1 and is bumped once per request, the teardown included,
        // so four requests use 1 through 4.
        var cseq = 1;
        NetworkStream? stream = null;
        TcpClient? tcp = null;
        try
        {
            tcp = new TcpClient();
            // The linked source limits the connect to 5 seconds while still honouring the caller's
            // token.
            using var ctsConnect = CancellationTokenSource.CreateLinkedTokenSource(ct);
            ctsConnect.CancelAfter(5000);
            await tcp.ConnectAsync(Host, RtspPort, ctsConnect.Token);
            stream = tcp.GetStream();
            stream.ReadTimeout = 10000;
            stream.WriteTimeout = 10000;

            var resp = await RtspAsync(stream,
                $"{StringTable.GetString775()}{Host}{StringTable.CachedString017()}{RtspPort}{StringTable.GetString776()}{StringTable.GetString777()}{cseq++}{StringTable.CachedString028()}" + StringTable.GetString778(), ct);
            var setupUrl = $"{StringTable.CachedString285()}{Host}{StringTable.CachedString017()}{RtspPort}{StringTable.CachedString286()}{TuneQuery}";
            resp = await RtspAsync(stream,
                $"{StringTable.GetString779()}{setupUrl}{StringTable.GetString780()}{StringTable.GetString777()}{cseq++}{StringTable.CachedString028()}" + StringTable.GetString781() +
                $"{StringTable.GetString782()}{rtpPort}{StringTable.CachedString484()}{rtcpPort}{StringTable.GetString774()}", ct);

            // Only status 200 counts as success. An empty or unparsable reply yields 0 and throws
            // with the raw text.
            var status = ParseRtspStatus(resp);
            if (status != 200)
                throw new InvalidOperationException($"{StringTable.GetString783()}{status}{StringTable.GetString784()}{resp}");

            // If the pattern does not match, Groups[1].Value is empty. The session then stays
            // empty and the finally block sends no teardown.
            session = Regex.Match(resp, StringTable.GetString785(), RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            var streamIdMatch = Regex.Match(resp, StringTable.GetString786(), RegexOptions.IgnoreCase);
            if (streamIdMatch.Success) streamId = streamIdMatch.Groups[1].Value;
            // The third request goes to the stream-id URL when the reply carried one, otherwise
            // back to setupUrl.
            var playUrl = !string.IsNullOrEmpty(streamId)
                ? $"{StringTable.CachedString285()}{Host}{StringTable.CachedString017()}{RtspPort}{StringTable.GetString787()}{streamId}"
                : setupUrl;
            resp = await RtspAsync(stream,
                $"{StringTable.GetString788()}{playUrl}{StringTable.GetString780()}{StringTable.GetString777()}{cseq++}{StringTable.CachedString028()}" +
                $"{StringTable.GetString789()}{session}{StringTable.GetString774()}", ct);
            if (ParseRtspStatus(resp) != 200)
                throw new InvalidOperationException($"{StringTable.GetString790()}{resp}");

            await CaptureRtpToFileAsync(rtpUdp, OutFile!, CaptureSeconds, ct);
            return OutFile!;
        }
        finally
        {
            // A teardown is attempted only once a connection exists and a session was obtained. It
            // uses CancellationToken.None, so it is still sent after the caller cancels, and any
            // failure is swallowed.
            if (stream != null && !string.IsNullOrEmpty(session))
            {
                try
                {
                    // This URL is rebuilt the same way as playUrl, because playUrl is scoped to
                    // the try block.
                    var teardownUrl = string.IsNullOrEmpty(streamId) ? $"{StringTable.CachedString285()}{Host}{StringTable.CachedString017()}{RtspPort}{StringTable.CachedString286()}{TuneQuery}" : $"{StringTable.CachedString285()}{Host}{StringTable.CachedString017()}{RtspPort}{StringTable.GetString787()}{streamId}";
                    await RtspAsync(stream,
                        $"{StringTable.GetString791()}{teardownUrl}{StringTable.GetString780()}{StringTable.GetString777()}{cseq++}{StringTable.CachedString028()}" +
                        $"{StringTable.GetString789()}{session}{StringTable.GetString774()}", CancellationToken.None);
                }
                catch { }
            }

            // Each disposal is guarded on its own, so one failure does not keep the rest from
            // running.
            try { stream?.Dispose(); } catch { }
            try { tcp?.Close(); } catch { }
            try { rtpUdp.Dispose(); } catch { }
            try { rtcpUdp.Dispose(); } catch { }
            // Waits one uncancellable second before the result or exception leaves the method.
            try { await Task.Delay(1000, CancellationToken.None); } catch { }
        }
    }

    /// <summary>
    /// This variant follows the same sequence, but uses scoped disposal and sends its teardown
    /// whether or not a session was found.
    /// </summary>
    public async Task<string> RunAsyncOld(CancellationToken ct = default)
    {
        var (rtpPort, rtcpPort, rtpUdp, rtcpUdp) = BindRtpPair();
        try
        {
            using var tcp = new TcpClient();
            using var ctsConnect = CancellationTokenSource.CreateLinkedTokenSource(ct);
            ctsConnect.CancelAfter(5000);
            await tcp.ConnectAsync(Host, RtspPort, ctsConnect.Token);
            using var stream = tcp.GetStream();
            stream.ReadTimeout = 10000;
            stream.WriteTimeout = 10000;
            var cseq = 1;
            var session = StringTable.CachedString003();
            var streamId = StringTable.CachedString003();
            var resp = await RtspAsync(stream,
                $"{StringTable.GetString775()}{Host}{StringTable.CachedString017()}{RtspPort}{StringTable.GetString776()}{StringTable.GetString777()}{cseq++}{StringTable.CachedString028()}" + StringTable.GetString778(), ct);
            var setupUrl = $"{StringTable.CachedString285()}{Host}{StringTable.CachedString017()}{RtspPort}{StringTable.CachedString286()}{TuneQuery}";
            resp = await RtspAsync(stream,
                $"{StringTable.GetString779()}{setupUrl}{StringTable.GetString780()}{StringTable.GetString777()}{cseq++}{StringTable.CachedString028()}" + StringTable.GetString781() +
                $"{StringTable.GetString782()}{rtpPort}{StringTable.CachedString484()}{rtcpPort}{StringTable.GetString774()}", ct);
            var status = ParseRtspStatus(resp);
            if (status != 200) throw new InvalidOperationException($"{StringTable.GetString779()}{status}{StringTable.GetString792()}{resp.Trim()}");
            session = Regex.Match(resp, StringTable.GetString785(), RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            var streamIdMatch = Regex.Match(resp, StringTable.GetString786(), RegexOptions.IgnoreCase);
            if (streamIdMatch.Success) streamId = streamIdMatch.Groups[1].Value;
            var playUrl = !string.IsNullOrEmpty(streamId)
                ? $"{StringTable.CachedString285()}{Host}{StringTable.CachedString017()}{RtspPort}{StringTable.GetString787()}{streamId}"
                : setupUrl;
            try
            {
                resp = await RtspAsync(stream,
                    $"{StringTable.GetString788()}{playUrl}{StringTable.GetString780()}{StringTable.GetString777()}{cseq++}{StringTable.CachedString028()}" +
                    $"{StringTable.GetString789()}{session}{StringTable.GetString774()}", ct);
                // Success is judged here by a case-insensitive substring search of the third
                // reply, not by the parsed status code.
                if (resp.IndexOf(StringTable.GetString793(), StringComparison.OrdinalIgnoreCase) < 0)
                    throw new InvalidOperationException($"{StringTable.GetString790()}{resp}");
                await CaptureRtpToFileAsync(rtpUdp, OutFile!, CaptureSeconds, ct);
            }
            finally
            {
                // Tears down on playUrl when a stream id was found, otherwise on setupUrl.
                var teardownUrl = string.IsNullOrEmpty(streamId) ? setupUrl : playUrl;
                try
                {
                    await RtspAsync(stream,
                        $"{StringTable.GetString791()}{teardownUrl}{StringTable.GetString780()}{StringTable.GetString777()}{cseq++}{StringTable.CachedString028()}" +
                        $"{StringTable.GetString794()}{session}{StringTable.GetString774()}", CancellationToken.None);
                }
                catch { }
            }
            return OutFile!;
        }
        finally
        {
            rtpUdp.Dispose();
            rtcpUdp.Dispose();
        }
    }

    private static int ParseRtspStatus(string resp)
    {
        // Returns 0 for an empty reply and for a reply whose status line does not parse. Callers
        // treat any value other than 200 as failure.
        if (string.IsNullOrEmpty(resp)) return 0;
        var match = Regex.Match(resp, StringTable.CachedString242(), RegexOptions.Multiline);
        return match.Success && int.TryParse(match.Groups[1].Value, out var status) ? status : 0;
    }

    private static async Task CaptureRtpToFileAsync(UdpClient rtpUdp, string path, int seconds, CancellationToken ct)
    {
        using var fs = System.IO.File.Create(path);
        // Two limits end the capture: the wall-clock loop condition, and a linked token that
        // cancels a ReceiveAsync still waiting when time runs out.
        var end = DateTime.UtcNow.AddSeconds(seconds);
        // ReceiveAsync does not heed ReceiveTimeout: the capture's own deadline ends a wait for a packet
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(TimeSpan.FromSeconds(seconds));
        while (DateTime.UtcNow < end)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var packet = await rtpUdp.ReceiveAsync(deadline.Token);
                var data = packet.Buffer;
                var len = data.Length;
                // Packets no longer than the 12-byte fixed RTP header carry no payload and are
                // skipped.
                if (len <= 12) continue;
                var hdr = 12;
                // Bit 0x10 of the first byte flags a header extension. Its length in 32-bit words
                // sits in bytes 14–15, after a 4-byte extension header. For example, words = 2
                // gives hdr = 24, so a 100-byte packet writes 76 bytes.
                if ((data[0] & 16) != 0 && len >= 16)
                {
                    int words = (data[14] << 8) | data[15];
                    hdr = 16 + words * 4;
                    // Extensions that reach or pass the end of the packet leave no payload, so the
                    // packet is dropped.
                    if (hdr >= len) continue;
                }
                await fs.WriteAsync(data, hdr, len - hdr, ct);
            }
            catch (SocketException) { }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { break; }
        }
    }

    private static (int rtpPort, int rtcpPort, UdpClient rtpUdp, UdpClient rtcpUdp) BindRtpPair()
    {
        for (var attempt = 0; attempt < 50; attempt++)
        {
            // Port 0 lets the OS pick a free port. The probe is disposed at the end of each
            // iteration.
            using var probe = new UdpClient(0);
            var freePort = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
            // The RTP port is rounded up to even and RTCP takes the next port, so an OS choice of
            // 50001 gives the pair 50002/50003.
            var rtp = (freePort % 2 == 0) ? freePort : freePort + 1;
            var rtcp = rtp + 1;
            UdpClient? rtpUdp = null;
            try
            {
                rtpUdp = new UdpClient(new IPEndPoint(IPAddress.Any, rtp));
                var rtcpUdp = new UdpClient(new IPEndPoint(IPAddress.Any, rtcp));
                return (rtp, rtcp, rtpUdp, rtcpUdp);
            }
            catch { rtpUdp?.Dispose(); continue; }
        }
        throw new InvalidOperationException(StringTable.CachedString243());
    }

    private static async Task<string> RtspAsync(NetworkStream stream, string request, CancellationToken ct)
    {
        var bytes = Encoding.ASCII.GetBytes(request);
        await stream.WriteAsync(bytes, 0, bytes.Length, ct);
        using var ms = new MemoryStream();
        var buf = new byte[4096];
        // Replies are collected for at most 8 seconds by polling DataAvailable every 20 ms.
        // Whatever has arrived is returned on timeout, possibly an empty string.
        var deadline = DateTime.UtcNow.AddSeconds(8);
        while (DateTime.UtcNow < deadline)
        {
            ct.ThrowIfCancellationRequested();
            if (stream.DataAvailable)
            {
                var read = await stream.ReadAsync(buf, 0, buf.Length, ct);
                if (read <= 0) break;
                ms.Write(buf, 0, read);
                // The whole buffer is decoded again after each read, so a terminator split across
                // two reads is still found.
                var txt = Encoding.ASCII.GetString(ms.ToArray());
                // Returns as soon as the accumulated text contains the same terminator string that
                // ends each request.
                if (txt.Contains(StringTable.GetString774())) return txt;
            }
            else await Task.Delay(20, ct);
        }
        return Encoding.ASCII.GetString(ms.ToArray());
    }
}
