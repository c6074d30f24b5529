/*
 * Finds SAT>IP servers on the local IPv4 networks by sending an SSDP M-SEARCH, then reads each
 * responder's UPnP description over HTTP. For each adapter that is up, not loopback and not
 * skipped as virtual, it sends the search from every IPv4 address and listens on that socket until
 * a 15-second window ends. Replies that mention the SAT>IP device type yield a LOCATION URL. The
 * description at that URL is fetched and its X_SATIPCAP value parsed for a tuner count, then
 * ParseDeviceFromLocationAsync fetches the same URL again to build the device record. One list,
 * shared by all addresses and deduplicated by location, is returned after every interface has been
 * handled in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SAT_IP_Transcoder.main
{
    public class SatIpDiscovery_newer
    {
        /// <summary>
        /// Sent as the ST search target and also used to pick out matching replies.
        /// </summary>
        private const string SatIpServerDeviceType = "urn:ses-com:device:SatIPServer:1";

        public static async Task<List<SatIpDeviceNewer>> DiscoverSatIpServersAsync()
        {
            var devices = new List<SatIpDeviceNewer>();
            // The standard SSDP multicast group and port.
            var multicastIp = IPAddress.Parse("239.255.255.250");
            var multicastEndPoint = new IPEndPoint(multicastIp, 1900);

            // Get all valid network interfaces
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up &&
                           i.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            foreach (var ni in networkInterfaces)
            {
                // Lowercased so the virtual-adapter checks below ignore case.
                var adapterDescription = ni.Description.ToLower();
                // Skip virtual adapters
                if (adapterDescription.Contains("vethernet") || adapterDescription.Contains("wsl"))
                    continue;

                var properties = ni.GetIPProperties();
                foreach (var unicastIp in properties.UnicastAddresses)
                {
                    // Only IPv4 addresses are used, since the multicast group and the
                    // MulticastInterface option below are IPv4.
                    if (unicastIp.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) // IPv4
                        continue;

                    var localIp = unicastIp.Address;

                    // Binding to port 0 lets the OS pick a free port, and responders reply by
                    // unicast to that port. The socket is disposed at the end of each address's
                    // iteration.
                    using var client = new UdpClient(new IPEndPoint(localIp, 0));

                    // Set outgoing interface for multicast
                    client.Client.SetSocketOption(
                        SocketOptionLevel.IP,
                        SocketOptionName.MulticastInterface,
                        localIp.GetAddressBytes());

                    // MX: 3 asks responders to spread their replies over up to 3 seconds, well
                    // inside the 15-second listening window.
                    string discoveryMessage =
                        "M-SEARCH * HTTP/1.1\r\n" +
                        $"HOST: {multicastIp}:1900\r\n" +
                        $"ST: {SatIpServerDeviceType}\r\n" +
                        "MX: 3\r\n" +
                        "MAN: \"ssdp:discover\"\r\n\r\n";

                    var msgBytes = Encoding.UTF8.GetBytes(discoveryMessage);
                    await client.SendAsync(msgBytes, msgBytes.Length, multicastEndPoint);

                    // Listening always runs until this token cancels, so each IPv4 address adds
                    // about 15 seconds to discovery even if nothing answers.
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                    try
                    {
                        // One pending receive is kept and reused across loop passes, so WhenAny
                        // never starts a second receive on the socket while one is outstanding.
                        var receiveTask = client.ReceiveAsync();
                        while (!cts.IsCancellationRequested)
                        {
                            // The one-second delay wakes the loop when no datagram arrives, so
                            // cancellation is rechecked at least once a second. When the token
                            // cancels, the delay ends cancelled, WhenAny returns it, and the loop
                            // condition exits.
                            var completedTask = await Task.WhenAny(receiveTask, Task.Delay(1000, cts.Token));
                            if (completedTask != receiveTask) continue;

                            var result = await receiveTask;
                            // A new receive is started right after a datagram completes, so the
                            // next reply is already being awaited.
                            receiveTask = client.ReceiveAsync();
                            var response = Encoding.UTF8.GetString(result.Buffer);

                            // The shorter substring also matches replies that carry the device
                            // type without the full urn prefix.
                            if (response.Contains(SatIpServerDeviceType) || response.Contains("SatIPServer:1"))
                            {
                                string location = ExtractHeader(response, "LOCATION");
                                // Because the list is shared across interfaces, a server heard
                                // through two adapters is added only once.
                                if (!string.IsNullOrEmpty(location) && !devices.Exists(d => d.Location == location))
                                {
                                    using var httpClient = new HttpClient();
                                    httpClient.Timeout = TimeSpan.FromSeconds(3);

                                    XDocument xmlDoc;
                                    try
                                    {
                                        var xmlContent = await httpClient.GetStringAsync(location);
                                        xmlDoc = XDocument.Parse(xmlContent);
                                    }
                                    catch (Exception)
                                    {
                                        // Inside the while loop, continue skips this reply and
                                        // goes back to waiting for the next datagram.
                                        continue; // Description not readable, keep listening for other servers
                                    }

                                    // Define namespaces from UPnP specification
                                    XNamespace ns = "urn:schemas-upnp-org:device-1-0";
                                    XNamespace satipNs = "urn:ses-com:satip";

                                    // Look for device element
                                    var device = xmlDoc.Descendants(ns + "device").FirstOrDefault();

                                    // Try to extract X_SATIPCAP using proper namespace
                                    string satipCap = null;
                                    // If no UPnP device element exists, satipCap stays null and
                                    // the tuner count ends as 0.
                                    if (device != null)
                                    {
                                        // First try with satip namespace
                                        satipCap = device.Element(satipNs + "X_SATIPCAP")?.Value;

                                        // If not found, try searching for any element named "X_SATIPCAP"
                                        if (satipCap == null)
                                        {
                                            // The fallback matches X_SATIPCAP by local name in any
                                            // namespace and at any depth under the device.
                                            satipCap = device.Descendants()
                                                .FirstOrDefault(x => x.Name.LocalName == "X_SATIPCAP")?.Value;
                                        }
                                    }

                                    int totalTuners = 0;
                                    int usedTuners = 0;
                                    int maxTuners = 0;

                                    // Parse SAT>IP capabilities string properly
                                    if (!string.IsNullOrEmpty(satipCap))
                                    {
                                        // Each comma-separated part is matched by exact,
                                        // case-sensitive prefix, and a later matching part
                                        // overwrites an earlier value. For example,
                                        // "Tuner=4,tunercount=4" gives maxTuners 4 and totalTuners
                                        // 4. A value that fails int.TryParse sets its variable to
                                        // 0.
                                        var parts = satipCap.Split(',');

                                        foreach (var part in parts)
                                        {
                                            // Check for possible "Tuner=" format variations
                                            if (part.StartsWith("Tuner="))
                                            {
                                                int.TryParse(part.Replace("Tuner=", ""), out maxTuners);
                                            }
                                            else if (part.StartsWith("NumTuners="))
                                            {
                                                // NumTuners= format
                                                int.TryParse(part.Replace("NumTuners=", ""), out maxTuners);
                                            }
                                            else if (part.StartsWith("Tuners="))
                                            {
                                                // Tuners= format
                                                int.TryParse(part.Replace("Tuners=", ""), out maxTuners);
                                            }

                                            // Extract total tuners
                                            if (part.StartsWith("tunercount="))
                                            {
                                                int.TryParse(part.Replace("tunercount=", ""), out totalTuners);
                                            }

                                            // Extract used tuners
                                            if (part.StartsWith("tunerused="))
                                            {
                                                int.TryParse(part.Replace("tunerused=", ""), out usedTuners);
                                            }
                                        }
                                    }

                                    // A malformed location makes new Uri throw here, and the
                                    // general catch below ends listening on this address. No RTSP
                                    // port is known at this point, so 0 is passed.
                                    var dev = await ParseDeviceFromLocationAsync(location, new Uri(location).Port, 0, maxTuners);

                                    // A null result means the second description fetch failed, and
                                    // the server is left out.
                                    if (dev != null) devices.Add(dev);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Normal timeout, continue with next interface
                    }
                    catch (Exception)
                    {
                        // Any other failure ends listening on this address and moves on to the
                        // next one.
                        continue; // Try next interface
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Downloads the description again with a 5-second timeout and fills a device record from
        /// plain text tag lookups. It returns null if the download or any field derivation throws.
        /// </summary>
        private static async Task<SatIpDeviceNewer> ParseDeviceFromLocationAsync(string locationUrl, int httpPort, int rtspPort, int maxTuners)
        {
            try
            {
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(5);

                var xmlContent = await client.GetStringAsync(locationUrl);

                return new SatIpDeviceNewer
                {
                    Location = locationUrl,
                    BaseUrl = locationUrl.Substring(0, locationUrl.LastIndexOf('/')),
                    IpAddress = new Uri(locationUrl).Host,
                    HttpPort = httpPort,
                    RtspPort = rtspPort,
                    Port = new Uri(locationUrl).Port,
                    FriendlyName = ExtractXmlValue(xmlContent, "friendlyName"),
                    Manufacturer = ExtractXmlValue(xmlContent, "manufacturer"),
                    ModelName = ExtractXmlValue(xmlContent, "modelName"),
                    Uuid = ExtractXmlValue(xmlContent, "UDN").Replace("uuid:", ""),
                    MaxTuners = maxTuners
                };
            }
            catch
            {
                return null;
            }
        }

        private static string ExtractHeader(string response, string header)
        {
            var lines = response.Split(new[] { "\r\n" }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                if (line.StartsWith(header + ":", StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(header.Length + 1).Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first exact "&lt;tag&gt;" with no attributes or namespace prefix and returns
        /// the text up to the next closing tag, with HTML entities such as &amp;amp; decoded.
        /// Returns "" when either tag is missing.
        /// </summary>
        private static string ExtractXmlValue(string xml, string tagName)
        {
            var openTag = $"<{tagName}>";
            var closeTag = $"</{tagName}>";

            var startIndex = xml.IndexOf(openTag);
            if (startIndex == -1) return "";

            startIndex += openTag.Length;
            var endIndex = xml.IndexOf(closeTag, startIndex);
            if (endIndex == -1) return "";

            return WebUtility.HtmlDecode(xml.Substring(startIndex, endIndex - startIndex));
        }

        /// <summary>
        /// Holds what discovery learned about one server. Port and HttpPort both come from the
        /// location URL, while RtspPort is set to 0 by discovery.
        /// </summary>
        public class SatIpDeviceNewer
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
            public int RtspPort { get; set; }
            public int MaxTuners { get; set; }

            /// <summary>
            /// Produces a one-line label that combines the name, address, manufacturer and model.
            /// </summary>
            public override string ToString()
            {
                return $"{FriendlyName} ({IpAddress}) - {Manufacturer} {ModelName}";
            }
        }
    }
}
