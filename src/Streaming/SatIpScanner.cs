/*
 * Finds devices on the local network by sending one search datagram to UDP port 1900 and
 * collecting replies for about 20 seconds. Each reply containing a set server-type string has its
 * location header read. The description document at that location is then fetched, and its fields
 * are copied into a device record. Headers and XML values are found by plain string search, not by
 * a parser. Replies whose document can't be fetched or read are dropped, and results are
 * deduplicated by exact location string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using App.Resources;

namespace Streaming
{
    public class SatIpScanner
    {
        /// <summary>
        /// Mutable record for one discovered device, filled only by ParseDeviceFromLocationAsync
        /// and formatted for display by ToString.
        /// </summary>
        public class SatIpDevice2
        {
            private string friendlyName;
            private string manufacturer;
            private string modelName;
            private string uuid;
            private string location;
            private string baseUrl;
            private string ipAddress;
            private int port;

            public string GetFriendlyName() => friendlyName;
            public void SetFriendlyName(string value) => this.friendlyName = value;
            public string GetManufacturer() => manufacturer;
            public void SetManufacturer(string value) => this.manufacturer = value;
            public string GetModelName() => modelName;
            public void SetModelName(string value) => this.modelName = value;
            public string GetUuid() => uuid;
            public void SetUuid(string value) => this.uuid = value;
            public string GetLocation() => location;
            public void SetLocation(string value) => this.location = value;
            public string GetBaseUrl() => baseUrl;
            public void SetBaseUrl(string value) => this.baseUrl = value;
            public string GetIpAddress() => ipAddress;
            public void SetIpAddress(string value) => this.ipAddress = value;
            public int GetPort() => port;
            public void SetPort(int value) => this.port = value;
            public override string ToString()
            {
                return $"{GetFriendlyName()} ({GetIpAddress()}) - {GetManufacturer()} {GetModelName()}";
            }
        }
        /// <summary>
        /// Blocks the caller for at least 20 seconds, and longer if a receive or description fetch
        /// is running when the deadline passes.
        /// </summary>
        public static List<SatIpDevice2> DiscoverDevices()
        {
            var devices = new List<SatIpDevice2>();
            using (var client = new UdpClient())
            {
                client.EnableBroadcast = true;
                var message = StringTable.SsdpSearchRequest();
                byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                DateTime startTime = DateTime.UtcNow;
                client.Client.SetSocketOption(
                    SocketOptionLevel.Socket,
                    SocketOptionName.IpTimeToLive,
                    true //important to send discovery package to other subnets
                );

                client.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"));
                // A 3-second receive timeout lets the loop re-check the 20-second deadline even
                // when no replies arrive, so the overrun from waiting is at most about 3 seconds.
                client.Client.ReceiveTimeout = 3000;
                client.Send(messageBytes, messageBytes.Length, new IPEndPoint(IPAddress.Broadcast, 1900));
                while (startTime.AddSeconds(20) > DateTime.UtcNow)
                {
                    try
                    {
                        var remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                        byte[] data = client.Receive(ref remoteEndPoint);
                        var response = Encoding.UTF8.GetString(data, 0, data.Length);
                        if (response.Contains(StringTable.SatIpServerType()))
                        {
                            var location = ExtractHeader(response, StringTable.LocationHeader());
                            // Deduplication compares location strings exactly, so one device
                            // reporting two differently written URLs is added twice.
                            if (!string.IsNullOrEmpty(location) && !devices.Exists(dev => dev.GetLocation() == location))
                            {
                                // Waits synchronously for each fetch, which can take up to 5
                                // seconds, and this time counts against the 20-second window, so
                                // slow devices reduce how many replies are read.
                                var device = ParseDeviceFromLocationAsync(location).Result;
                                if (device != null)
                                {
                                    devices.Add(device);
                                }
                            }
                        }
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                        // Ends the loop early if the socket has been disposed, returning whatever
                        // devices were already collected.
                        break;
                    }
                }
                return devices;
            }
        }
        private static async Task<SatIpDevice2> ParseDeviceFromLocationAsync(string locationUrl)
        {
            try
            {
                // A new HttpClient with a 5-second timeout is created for each device.
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(5);
                    var xmlContent = await client.GetStringAsync(locationUrl);
                    var device = new SatIpDevice2();
                    device.SetLocation(locationUrl);
                    // Keeps everything before the last '/' of the location, so the final path
                    // segment is dropped. With no '/' at all, LastIndexOf gives -1, Substring
                    // throws, and the catch returns null.
                    device.SetBaseUrl(locationUrl.Substring(0, locationUrl.LastIndexOf('/')));
                    device.SetIpAddress(new Uri(locationUrl).Host);
                    device.SetPort(new Uri(locationUrl).Port);
                    device.SetFriendlyName(ExtractXmlValue(xmlContent, StringTable.CachedString018()));
                    device.SetManufacturer(ExtractXmlValue(xmlContent, StringTable.CachedString020()));
                    device.SetModelName(ExtractXmlValue(xmlContent, StringTable.CachedString022()));
                    device.SetUuid(ExtractXmlValue(xmlContent, StringTable.CachedString023()).Replace(StringTable.CachedString024(), StringTable.CachedString003()));
                    return device;
                }
            }
            catch
            {
                // Any failure, such as a network error, timeout, malformed URI or bad substring,
                // yields null, which DiscoverDevices skips.
                return null;
            }
        }
        /// <summary>
        /// Returns the trimmed text after the first line starting with the header name plus a table
        /// suffix, matched case-insensitively, or null if no line matches.
        /// </summary>
        private static string ExtractHeader(string response, string header)
        {
            var separator = StringTable.CachedString028();
            foreach (var line in response.Split(separator))
            {
                if (line.StartsWith(header + StringTable.CachedString017(), StringComparison.OrdinalIgnoreCase))
                    return line.Substring(header.Length + 1).Trim();
            }
            return null;
        }
        /// <summary>
        /// Takes the first occurrence of the built opening tag and the next closing tag after it. A
        /// missing tag of either kind gives the table default instead of an exception.
        /// </summary>
        private static string ExtractXmlValue(string xml, string tagName)
        {
            var openTag = StringTable.CachedString029() + tagName + StringTable.CachedString030();
            var closeTag = StringTable.CachedString031() + tagName + StringTable.CachedString030();
            var startIndex = xml.IndexOf(openTag);
            if (startIndex == -1) return StringTable.CachedString021();
            startIndex += openTag.Length;
            // Searching from after the opening tag keeps a closing tag that appears earlier in the
            // document from being matched.
            var endIndex = xml.IndexOf(closeTag, startIndex);
            if (endIndex == -1) return StringTable.CachedString021();
            // Decodes HTML entities in the extracted text, so &amp; becomes &.
            return WebUtility.HtmlDecode(xml.Substring(startIndex, endIndex - startIndex));
        }
    }
}
