/*
 * Probes TCP ports, picks a local address and writes a self-signed certificate. IsPortRangeFree
 * checks each port through IsPortInUse, and FindFreePortRange scans blocks with IsPortRangeFree.
 * GetPreferredLocalAddress filters interfaces and addresses, ranks them with GetInterfacePriority
 * and AddressComparer, and keeps the winner in the static cachedAddress, which later calls return
 * at once. The certificate method writes a password-protected PFX file and keeps no state.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using System;
using System.Collections.Generic;
using App.Resources;

namespace Streaming
{
    internal class NetworkHelper
    {
        /// <summary>
        /// When this holds a non-empty value, GetPreferredLocalAddress returns it without
        /// inspecting any interface; otherwise the first call that finds a candidate fills it.
        /// </summary>
        private static string cachedAddress = StringTable.CachedString003();

        /// <summary>
        /// Uses a fixed format string from StringTable under the current culture.
        /// </summary>
        public static string FormatTimestamp(DateTime time)
        {
            return time.ToString(StringTable.CachedString219());
        }
        public static bool IsPortRangeFree(int startPort, int count = 32)
        {
            // Only the start is range-checked and an end past 65535 is clamped, so 65530 with the
            // default 32 checks just 65530 to 65535. A count of zero or less checks nothing and
            // reports the range free.
            if (startPort < 1 || startPort > 65535) return false;

            int endPort = startPort + count - 1;
            if (endPort > 65535) endPort = 65535;

            for (int port = startPort; port <= endPort; port++)
            {
                if (IsPortInUse(port)) return false;
            }
            return true;
        }

        public static int FindFreePortRange(int startPort, int count = 32, int maxPort = 60000)
        {
            int port = startPort;
            // A start below 1 falls back to 51111.
            if (port < 1) port = 51111;

            // Candidates advance by whole blocks, so with start 51111 and count 32 the ranges
            // 51111-51142, 51143-51174 and so on are tried. The last block must end at or below
            // maxPort, and -1 means no block was free.
            while (port + count - 1 <= maxPort)
            {
                if (IsPortRangeFree(port, count))
                {
                    return port;
                }
                port += count;
            }
            return -1;
        }
        public static int GetFreePort()
        {
            // Port 0 lets the operating system choose an unused loopback port; the listener stops
            // before returning, so the port is only known to have been free at that moment.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static bool IsPortInUse(int port)
        {
            // Only listening TCP sockets count, whatever address they are bound to; UDP bindings
            // are not considered.
            foreach (var endPoint in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
            {
                if (endPoint.Port == port)
                {
                    return true;
                }
            }
            return false;
        }

        public static string GetLocalIPv4Address()
        {
            // Takes the first IPv4 address in the order DNS resolution of the host name returns
            // them, and throws a general Exception when there is none.
            foreach (var address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }
            throw new Exception(StringTable.CachedString220());
        }
        public static string GetPreferredLocalAddress(bool orderByFamily = true, bool includeIpv6 = true)
        {
            var comparer = new AddressComparer();
            comparer.PreferIpv6 = orderByFamily;
            
            // The cached value is returned whatever the arguments, so the filtering below runs
            // only until one call succeeds.
            if (!string.IsNullOrEmpty(cachedAddress)) return cachedAddress;

            var candidates = new List<(int score, bool isIpv6, string address)>();

            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;

                int priority = GetInterfacePriority(networkInterface);
                // A priority of 100 or more is GetInterfacePriority's marker for interfaces to
                // leave out.
                if (priority >= 100) continue;

                foreach (var unicast in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    var address = unicast.Address;
                    if (IPAddress.IsLoopback(address)) continue;

                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        var bytes = address.GetAddressBytes();
                        // Skip 169.254.x.x (link-local)
                        if (bytes[0] == 169 && bytes[1] == 254) continue;
                        // Skip 100.64.0.0/10 (carrier-grade NAT)
                        if (bytes[0] == 100 && bytes[1] >= 64 && bytes[1] <= 127) continue;
                        // IPv4 entries carry false and IPv6 entries true, the flag AddressComparer
                        // can order by.
                        candidates.Add((priority, false, address.ToString()));
                    }
                    else if (includeIpv6 && address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        if (address.IsIPv6LinkLocal) continue;
                        candidates.Add((priority, true, address.ToString()));
                    }
                }
            }

            // With no candidate, a fallback string is returned and not cached, so the next call
            // scans again.
            if (candidates.Count == 0) return StringTable.CachedString221();

            // List.Sort is not stable, so candidates the comparer calls equal can come out in any
            // order.
            candidates.Sort(comparer.CompareAddresses);

            cachedAddress = candidates[0].address;
            return candidates[0].address;
        }
        internal static int GetInterfacePriority(NetworkInterface networkInterface)
        {
            var type = networkInterface.NetworkInterfaceType;
            // Joining name and description and lower-casing them lets each marker match in either
            // field regardless of case.
            string nameAndDescription = (networkInterface.Name + StringTable.CachedString224() + networkInterface.Description).ToLowerInvariant();

            // Any of these eleven markers gives 100, which GetPreferredLocalAddress excludes.
            if (nameAndDescription.Contains(StringTable.CachedString225()) || nameAndDescription.Contains(StringTable.CachedString226()) || nameAndDescription.Contains(StringTable.CachedString227())
                || nameAndDescription.Contains(StringTable.CachedString228()) || nameAndDescription.Contains(StringTable.CachedString229()) || nameAndDescription.Contains(StringTable.CachedString230())
                || nameAndDescription.Contains(StringTable.CachedString231()) || nameAndDescription.Contains(StringTable.CachedString232()) || nameAndDescription.Contains(StringTable.CachedString233())
                || nameAndDescription.Contains(StringTable.CachedString234()) || nameAndDescription.Contains(StringTable.CachedString235()))
            {
                return 100;
            }

            int priority;
            // Lower numbers sort first: wired Ethernet types get 0, Wi-Fi gets 1 and every other
            // type gets 50.
            switch (type)
            {
                case NetworkInterfaceType.Ethernet:
                    priority = 0;
                    break;
                case NetworkInterfaceType.GigabitEthernet:
                    priority = 0;
                    break;
                case NetworkInterfaceType.FastEthernetT:
                    priority = 0;
                    break;
                case NetworkInterfaceType.Wireless80211:
                    priority = 1;
                    break;
                default:
                    priority = 50;
                    break;
            }

            return priority;
        }
        public static void CreateSelfSignedCertificate(string path, string password, string hostName)
        {
            // The 2048-bit RSA key signs with SHA-256 and PKCS#1 padding and is disposed when the
            // using block ends, after the file is written.
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest(new X500DistinguishedName(StringTable.CachedString222() + hostName), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                // The subject alternative names cover hostName, one further DNS name from
                // StringTable and the IPv4 loopback address.
                var sanBuilder = new SubjectAlternativeNameBuilder();
                sanBuilder.AddDnsName(hostName);
                sanBuilder.AddDnsName(StringTable.CachedString173());
                sanBuilder.AddIpAddress(IPAddress.Loopback);

                request.CertificateExtensions.Add(sanBuilder.Build());

                // Both usage extensions are non-critical, and the extended usage lists a single
                // OID from StringTable.
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection() { new Oid(StringTable.CachedString223()) }, false));

                // The certificate is valid for ten years from now and is exported with its private
                // key as PFX under the given password; WriteAllBytes replaces any file already at
                // path.
                var pfx = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(10))
                  .Export(X509ContentType.Pfx, password);

                File.WriteAllBytes(path, pfx);
            }
        }

        private sealed class AddressComparer
        {
            public bool PreferIpv6;

            /// <summary>
            /// Orders by score ascending, so a lower interface priority comes first. Only when
            /// PreferIpv6 is set are ties broken by family, and because false sorts before true,
            /// IPv4 candidates then precede IPv6 ones of equal score.
            /// </summary>
            internal int CompareAddresses((int score, bool isIpv6, string address) a, (int score, bool isIpv6, string address) b)
            {
                int cmp = a.score.CompareTo(b.score);
                if (cmp != 0) return cmp;
                if (PreferIpv6)
                {
                    cmp = a.isIpv6.CompareTo(b.isIpv6);
                    if (cmp != 0) return cmp;
                }
                return 0;
            }
        }
    }
}
