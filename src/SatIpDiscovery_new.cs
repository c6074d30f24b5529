/*
 * Finds SAT>IP servers on the local network and returns one SatIpDevice per server that answers
 * and whose description parses. For each active, non-loopback IPv4 interface address it multicasts
 * an M-SEARCH request and listens for about four seconds, collecting the location header of
 * replies that pass a marker check. The unique locations are then downloaded in parallel, and
 * ParseDeviceFromXml turns each description document into a device, with ExtractHeader pulling
 * headers out of the raw replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using App.Resources;

public class SatIpDiscovery_new
{
    /// <summary>
    /// Plain data holder filled once by ParseDeviceFromXml. Port is the port of the description
    /// URL, while HttpPort may be replaced by values read from the description.
    /// </summary>
    public class SatIpDevice
    {
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public string ModelName { get; set; }
        public string Uuid { get; set; }
        public string Location { get; set; }
        public string BaseUrl { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public int HttpPort { get; set; }
        /// <summary>
        /// Stays 0 when the description gives no usable RTSP port.
        /// </summary>
        public int RtspPort { get; set; }
        /// <summary>
        /// Sum of the tuner counts listed in the capabilities entries, or 0 when there are none.
        /// </summary>
        public int MaxTuners { get; set; }

        public override string ToString()
        {
            // Joins name, IP, manufacturer and model, with separators taken from StringTable.
            return $"{FriendlyName}{StringTable.EU()}{IpAddress}{StringTable.GetString722()}{Manufacturer}{StringTable.CachedString224()}{ModelName}";
        }
    }

    /// <summary>
    /// Performs a complete SAT>IP discovery process including M-SEARCH and device parsing.
    /// </summary>
    public static async Task<List<SatIpDevice>> DiscoverSatIpServersAsync()
    {
        var devices = new List<SatIpDevice>();

        // Multicast search parameters
        var multicastIp = IPAddress.Parse(StringTable.Eg());
        // Built once and reused as the target of every send, whatever interface it goes through.
        var multicastEndPoint = new IPEndPoint(multicastIp, 1900);

        // Get local network interfaces
        var interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
         .Where(i => i.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                     i.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);

        // Track all unique Location URLs found (deduplication)
        var foundLocations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Loop through interfaces
        foreach (var netInterface in interfaces)
        {
            // Skip adapters matched by their description
            string desc = netInterface.Description.ToLower();
            // The description is lower-cased before it is compared with the two StringTable
            // values.
            if (desc.Contains(StringTable.CachedString230()) || desc.Contains(StringTable.GetString723())) continue;

            var ipProps = netInterface.GetIPProperties();
            foreach (var addr in ipProps.UnicastAddresses)
            {
                // Only IPv4 addresses are used, because the MulticastInterface option at IP level
                // is given these four address bytes.
                if (addr.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) continue;

                var localIp = addr.Address;
                // Port 0 lets the OS pick a free local port, and replies come back to this socket.
                // Because of using var, the socket is disposed at the end of each address's pass.
                using var client = new UdpClient(new IPEndPoint(localIp, 0));

                // Bind the multicast join to this specific interface IP
                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localIp.GetAddressBytes());

                // Send M-SEARCH through this interface
                string message = StringTable.GetString724() + StringTable.GetString725() + multicastIp + StringTable.GetString726() + StringTable.GetString727();
                byte[] data = System.Text.Encoding.UTF8.GetBytes(message);
                await client.SendAsync(data, data.Length, multicastEndPoint);

                // Addresses are handled one after another, so each IPv4 address adds about four
                // seconds to discovery.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(4));
                try
                {
                    // One receive stays pending across loop passes and is replaced only after it
                    // completes, so a reply is not dropped between waits.
                    var receiveTask = client.ReceiveAsync();
                    while (!cts.IsCancellationRequested)
                    {
                        // The one-second delay only wakes the loop to check the token. When the
                        // token fires, WhenAny returns the cancelled delay without throwing and
                        // the while test ends the loop.
                        var delayTask = Task.Delay(1000, cts.Token);
                        if (await Task.WhenAny(receiveTask, delayTask) == receiveTask)
                        {
                            var result = await receiveTask;
                            receiveTask = client.ReceiveAsync();

                            string response = System.Text.Encoding.UTF8.GetString(result.Buffer);
                            // A reply is kept if it contains either marker string. Other SSDP
                            // traffic on the same group is ignored.
                            if (response.Contains(StringTable.GetString728()) || response.Contains(StringTable.Eh()))
                            {
                                string location = ExtractHeader(response, StringTable.EI());
                                if (!string.IsNullOrEmpty(location))
                                {
                                    // The case-insensitive set merges the same location reported
                                    // by several interfaces or by repeated replies.
                                    lock (foundLocations) foundLocations.Add(location);
                                }
                            }
                        }
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception) { }
            }
        }

        // One client is shared by all downloads, with a five-second limit on each request.
        using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        // Select is lazy, so the downloads start when WhenAll enumerates them, and all of them run
        // at once. A failed download or parse yields null.
        var tasks = foundLocations.Select(async location =>
        {
            try
            {
                var xml = await httpClient.GetStringAsync(location);
                return ParseDeviceFromXml(location, xml);
            }
            catch { return null; }
        });

        var results = await Task.WhenAll(tasks);
        // Null results are dropped, so only parsed devices are returned.
        devices.AddRange(results.Where(d => d != null));

        return devices;
    }

    /// <summary>
    /// Returns null on any exception, such as malformed XML or an invalid location URI.
    /// </summary>
    private static SatIpDevice? ParseDeviceFromXml(string locationUrl, string xmlString)
    {
        try
        {
            var doc = System.Xml.Linq.XDocument.Parse(xmlString);

            // Finds the first element anywhere in the document with this local name, ignoring
            // namespace and case. It returns the trimmed, HTML-decoded text, or null when no
            // element has that name.
            string? GetTagValue(string localName)
            {
                string? value = doc.Descendants().FirstOrDefault(x => x.Name.LocalName.Equals(localName, StringComparison.OrdinalIgnoreCase))?.Value;
                if (value == null) return null;
                return System.Net.WebUtility.HtmlDecode(value.Trim());
            }

            var uri = new Uri(locationUrl);
            string? capabilities = GetTagValue(StringTable.CachedString002()) ?? StringTable.CachedString003();

            // httpPort starts as the description URL's port and is then overwritten in order by
            // the port tag, by capabilities entries and by the presentation URL, so the last
            // source that applies wins.
            int httpPort = uri.Port;
            int rtspPort = 0;
            int maxTuners = 0;

            // The first of the three tag names present supplies the text. Text that is missing or
            // not numeric leaves rtspPort at 0.
            var rtspPortText = GetTagValue(StringTable.CachedString004()) ?? GetTagValue(StringTable.CachedString005()) ?? GetTagValue(StringTable.CachedString006());
            if (!string.IsNullOrEmpty(rtspPortText) && int.TryParse(rtspPortText, out int parsedRtspPort))
            {
                rtspPort = parsedRtspPort;
            }

            var httpPortText = GetTagValue(StringTable.CachedString007()) ?? GetTagValue(StringTable.CachedString008());
            if (!string.IsNullOrEmpty(httpPortText) && int.TryParse(httpPortText, out int parsedHttpPort))
            {
                httpPort = parsedHttpPort;
            }

            if (!string.IsNullOrEmpty(capabilities))
            {
                // Each comma-separated entry is trimmed and tested against the prefixes in order,
                // and only the first match acts. Tuner entries add up: entries with counts 2 and 4
                // give maxTuners 6. Replace removes the prefix before parsing, and an entry that
                // fails to parse adds 0.
                var parts = capabilities.Split(',');
                foreach (var part in parts)
                {
                    var clean = part.Trim();

                    // Tuner counts
                    if (clean.StartsWith(StringTable.CachedString009()))
                    { int.TryParse(clean.Replace(StringTable.CachedString009(), StringTable.CachedString003()), out int tuners); maxTuners += tuners; }
                    else if (clean.StartsWith(StringTable.CachedString010()))
                    { int.TryParse(clean.Replace(StringTable.CachedString010(), StringTable.CachedString003()), out int tuners); maxTuners += tuners; }
                    else if (clean.StartsWith(StringTable.CachedString011()))
                    { int.TryParse(clean.Replace(StringTable.CachedString011(), StringTable.CachedString003()), out int tuners); maxTuners += tuners; }
                    else if (clean.StartsWith(StringTable.CachedString012()))
                    { int.TryParse(clean.Replace(StringTable.CachedString012(), StringTable.CachedString003()), out int tuners); maxTuners += tuners; }
                    else if (clean.StartsWith(StringTable.CachedString013()))
                    { int.TryParse(clean.Replace(StringTable.CachedString013(), StringTable.CachedString003()), out int tuners); maxTuners += tuners; }

                    // Port parsing
                    else if (clean.StartsWith(StringTable.CachedString014()))
                    { int.TryParse(clean.Replace(StringTable.CachedString014(), StringTable.CachedString003()), out rtspPort); }
                    else if (clean.StartsWith(StringTable.CachedString015()))
                    { int.TryParse(clean.Replace(StringTable.CachedString015(), StringTable.CachedString003()), out httpPort); }
                }
            }

            string? presentationUrl = GetTagValue(StringTable.CachedString016());
            if (!string.IsNullOrEmpty(presentationUrl) && Uri.TryCreate(presentationUrl, UriKind.Absolute, out var presentationUri))
            {
                httpPort = presentationUri.Port;
            }

            return new SatIpDevice
            {
                Location = locationUrl,
                BaseUrl = locationUrl.Substring(0, locationUrl.LastIndexOf('/')),
                IpAddress = uri.Host,
                HttpPort = httpPort,
                RtspPort = rtspPort,
                Port = uri.Port,
                FriendlyName = GetTagValue(StringTable.CachedString018()) ?? StringTable.CachedString019(),
                Manufacturer = GetTagValue(StringTable.CachedString020()) ?? StringTable.CachedString021(),
                ModelName = GetTagValue(StringTable.CachedString022()) ?? StringTable.CachedString021(),
                Uuid = (GetTagValue(StringTable.CachedString023()) ?? StringTable.CachedString003()).Replace(StringTable.CachedString024(), StringTable.CachedString003()),
                MaxTuners = maxTuners
            };
        }
        catch (Exception) { return null; }
    }

    // Helper: Extract header value from SSDP response
    private static string ExtractHeader(string response, string header)
    {
        // The reply is split into lines on the separator string taken from StringTable.
        string[] lines = response.Split(new[] { StringTable.CachedString028() }, StringSplitOptions.None);
        foreach (var line in lines)
        {
            // The header name is matched case-insensitively and must be followed by the
            // StringTable separator. Substring then skips the name plus one character and trims
            // the rest.
            if (line.StartsWith(header + StringTable.CachedString017(), StringComparison.OrdinalIgnoreCase))
            {
                // Substring to remove the header prefix
                return line.Substring(header.Length + 1).Trim();
            }
        }
        // Null when no line matches. The caller checks for null or empty before using the value.
        return null;
    }
}
