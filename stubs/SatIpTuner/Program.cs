// Stand-in for a SAT>IP tuner (a device), for the tests: only what the program talks to.
// SSDP: answers an M-SEARCH for urn:ses-com:device:SatIPServer:1 with its LOCATION.
// HTTP: serves that device description (friendly name, X_SATIPCAP with the tuner count, its RTSP port).
// RTSP: OPTIONS, SETUP (client_port), PLAY, TEARDOWN with Session and Transport headers; after PLAY it sends
// the MPEG-TS file it is given over RTP/UDP to the client port, round and round, until TEARDOWN.
// Usage: SatIpTuner <ts-file> <address> <http-port> <rtsp-port> [tuners]
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: SatIpTuner <ts-file> <address> <http-port> <rtsp-port> [tuners]");
    return 2;
}

byte[] ts = File.ReadAllBytes(args[0]);
IPAddress address = IPAddress.Parse(args[1]);
int httpPort = int.Parse(args[2]);
int rtspPort = int.Parse(args[3]);
int tuners = args.Length > 4 ? int.Parse(args[4]) : 2;
string uuid = $"5a7e1b00-0000-4000-8000-{httpPort:x12}";
var streams = new ConcurrentDictionary<string, CancellationTokenSource>();
var clientPorts = new ConcurrentDictionary<string, IPEndPoint>();
int nextSession = 1000;

var http = new TcpListener(address, httpPort);
http.Start();
var rtsp = new TcpListener(address, rtspPort);
rtsp.Start();
var ssdp = new UdpClient();
ssdp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
ssdp.Client.Bind(new IPEndPoint(IPAddress.Any, 1900));
ssdp.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"), address);

_ = Task.Run(AnswerSsdpAsync);
_ = Task.Run(async () => { while (true) _ = ServeHttpAsync(await http.AcceptTcpClientAsync()); });
_ = Task.Run(async () => { while (true) _ = ServeRtspAsync(await rtsp.AcceptTcpClientAsync()); });
Console.WriteLine("ready");
await Task.Delay(Timeout.Infinite);
return 0;

async Task AnswerSsdpAsync()
{
    while (true)
    {
        UdpReceiveResult request = await ssdp.ReceiveAsync();
        string text = Encoding.ASCII.GetString(request.Buffer);
        if (!text.StartsWith("M-SEARCH") || !(text.Contains("urn:ses-com:device:SatIPServer:1") || text.Contains("ssdp:all")))
        {
            continue;
        }
        byte[] answer = Encoding.ASCII.GetBytes(
            "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\n" +
            $"LOCATION: http://{address}:{httpPort}/desc.xml\r\n" +
            "SERVER: Linux/1.0 UPnP/1.1 SatIpTuner/1.0\r\nST: urn:ses-com:device:SatIPServer:1\r\n" +
            $"USN: uuid:{uuid}::urn:ses-com:device:SatIPServer:1\r\nBOOTID.UPNP.ORG: 1\r\nCONFIGID.UPNP.ORG: 0\r\nDEVICEID.SES.COM: 1\r\n\r\n");
        await ssdp.SendAsync(answer, answer.Length, request.RemoteEndPoint);
    }
}

async Task ServeHttpAsync(TcpClient client)
{
    using (client)
    {
        using NetworkStream stream = client.GetStream();
        await ReadHeadAsync(stream);
        string body =
            "<?xml version=\"1.0\"?>\r\n<root xmlns=\"urn:schemas-upnp-org:device-1-0\" xmlns:satip=\"urn:ses-com:satip\">" +
            "<specVersion><major>1</major><minor>1</minor></specVersion><device>" +
            "<deviceType>urn:ses-com:device:SatIPServer:1</deviceType><friendlyName>Stand-in SAT&gt;IP Tuner</friendlyName>" +
            "<manufacturer>SAT-IP Test</manufacturer><modelName>Stand-in Tuner</modelName>" +
            $"<UDN>uuid:{uuid}</UDN><satip:X_SATIPCAP>DVBS2-{tuners}</satip:X_SATIPCAP>" +
            $"<satip:X_SATIPRTSPPORT>{rtspPort}</satip:X_SATIPRTSPPORT></device></root>";
        byte[] content = Encoding.UTF8.GetBytes(body);
        byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
        await stream.WriteAsync(head);
        await stream.WriteAsync(content);
    }
}

async Task ServeRtspAsync(TcpClient client)
{
    using (client)
    {
        using NetworkStream stream = client.GetStream();
        IPAddress clientAddress = ((IPEndPoint)client.Client.RemoteEndPoint!).Address;
        string? request;
        while ((request = await ReadHeadAsync(stream)) != null)
        {
            string method = request.Split(' ')[0];
            string cseq = Header(request, "CSeq") ?? "0";
            string? session = Header(request, "Session")?.Split(';')[0];
            string reply = $"RTSP/1.0 200 OK\r\nCSeq: {cseq}\r\n";
            if (method == "OPTIONS")
            {
                reply += "Public: OPTIONS, SETUP, PLAY, TEARDOWN\r\n";
            }
            else if (method == "SETUP")
            {
                Match ports = Regex.Match(request, @"client_port=(\d+)-(\d+)");
                if (!ports.Success)
                {
                    reply = $"RTSP/1.0 461 Unsupported Transport\r\nCSeq: {cseq}\r\n";
                }
                else
                {
                    session ??= Interlocked.Increment(ref nextSession).ToString("x8");
                    streams[session] = new CancellationTokenSource();
                    clientPorts[session] = new IPEndPoint(clientAddress, int.Parse(ports.Groups[1].Value));
                    reply += $"Session: {session};timeout=60\r\nTransport: RTP/AVP;unicast;client_port={ports.Groups[1].Value}-{ports.Groups[2].Value};server_port={rtspPort + 1}-{rtspPort + 2}\r\ncom.ses.streamID: 1\r\n";
                }
            }
            else if (method == "PLAY" && session != null && clientPorts.TryGetValue(session, out IPEndPoint? target))
            {
                reply += $"Session: {session}\r\nRTP-Info: url={request.Split(' ')[1]};seq=0\r\n";
                _ = Task.Run(() => SendRtpAsync(target, streams[session].Token));
            }
            else if (method == "TEARDOWN" && session != null && streams.TryRemove(session, out CancellationTokenSource? playing))
            {
                playing.Cancel();
                clientPorts.TryRemove(session, out _);
                reply += $"Session: {session}\r\n";
            }
            else if (method != "PLAY" && method != "TEARDOWN")
            {
                reply = $"RTSP/1.0 405 Method Not Allowed\r\nCSeq: {cseq}\r\n";
            }
            else
            {
                reply = $"RTSP/1.0 454 Session Not Found\r\nCSeq: {cseq}\r\n";
            }
            await stream.WriteAsync(Encoding.ASCII.GetBytes(reply + "\r\n"));
        }
    }
}

// 7 TS packets an RTP packet (payload type 33), paced at about 50 datagrams a second
async Task SendRtpAsync(IPEndPoint target, CancellationToken token)
{
    using var udp = new UdpClient(new IPEndPoint(address, 0));
    byte[] packet = new byte[12 + 7 * 188];
    packet[0] = 0x80;
    packet[1] = 33;
    ushort sequence = 0;
    int offset = 0;
    while (!token.IsCancellationRequested)
    {
        int length = Math.Min(7 * 188, ts.Length - offset);
        packet[2] = (byte)(sequence >> 8);
        packet[3] = (byte)sequence;
        uint timestamp = (uint)Environment.TickCount64 * 90;
        packet[4] = (byte)(timestamp >> 24); packet[5] = (byte)(timestamp >> 16); packet[6] = (byte)(timestamp >> 8); packet[7] = (byte)timestamp;
        Buffer.BlockCopy(ts, offset, packet, 12, length);
        await udp.SendAsync(packet, 12 + length, target);
        sequence++;
        offset = offset + length >= ts.Length ? 0 : offset + length;
        try { await Task.Delay(20, token); } catch (OperationCanceledException) { }
    }
}

static async Task<string?> ReadHeadAsync(NetworkStream stream)
{
    var head = new StringBuilder();
    byte[] one = new byte[1];
    while (!head.ToString().EndsWith("\r\n\r\n"))
    {
        if (await stream.ReadAsync(one) == 0)
        {
            return null;
        }
        head.Append((char)one[0]);
    }
    return head.ToString();
}

static string? Header(string request, string name)
{
    Match match = Regex.Match(request, "^" + name + @":\s*(.+?)\r$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    return match.Success ? match.Groups[1].Value : null;
}
