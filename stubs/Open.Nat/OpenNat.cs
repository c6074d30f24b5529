// Small replacement for the Open.NAT package (not served): only what NatPortMapper and Singleton call.
// UPnP IGD discovery over SSDP, the device description, and the SOAP AddPortMapping /
// DeletePortMapping calls to the gateway's WANIPConnection (or WANPPPConnection) service.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace Open.Nat
{
    public enum Protocol
    {
        Tcp,
        Udp
    }

    public enum PortMapper
    {
        Pmp = 1,
        Upnp = 2
    }

    public class Mapping
    {
        public Mapping(Protocol protocol, int privatePort, int publicPort, int lifetime, string description)
        {
            Protocol = protocol;
            PrivatePort = privatePort;
            PublicPort = publicPort;
            Lifetime = lifetime;
            Description = description;
        }

        public Protocol Protocol { get; }
        public int PrivatePort { get; }
        public int PublicPort { get; }
        public int Lifetime { get; }
        public string Description { get; }
    }

    public class MappingException : Exception
    {
        public MappingException(string message) : base(message)
        {
        }
    }

    public class NatDiscoverer
    {
        private static readonly IPEndPoint SsdpEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        public async Task<NatDevice> DiscoverDeviceAsync(PortMapper portMapper, CancellationTokenSource cancellationTokenSource)
        {
            CancellationToken token = cancellationTokenSource.Token;
            using var udp = new UdpClient(0);
            byte[] search = Encoding.ASCII.GetBytes(
                "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\n" +
                "ST: urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\n\r\n");
            await udp.SendAsync(search, search.Length, SsdpEndPoint);
            while (true)
            {
                UdpReceiveResult answer = await udp.ReceiveAsync(token);
                string? location = Encoding.ASCII.GetString(answer.Buffer).Split("\r\n")
                    .Where(line => line.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase))
                    .Select(line => line.Substring(9).Trim()).FirstOrDefault();
                if (location == null)
                {
                    continue;
                }
                NatDevice? device = await NatDevice.FromDescriptionAsync(new Uri(location), token);
                if (device != null)
                {
                    return device;
                }
            }
        }
    }

    public class NatDevice
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Uri _controlUrl;
        private readonly string _serviceType;
        private readonly string _localAddress;

        private NatDevice(Uri controlUrl, string serviceType, string localAddress)
        {
            _controlUrl = controlUrl;
            _serviceType = serviceType;
            _localAddress = localAddress;
        }

        internal static async Task<NatDevice?> FromDescriptionAsync(Uri location, CancellationToken token)
        {
            XDocument description = XDocument.Parse(await Http.GetStringAsync(location, token));
            XElement? service = description.Descendants().Where(e => e.Name.LocalName == "service")
                .FirstOrDefault(e => Child(e, "serviceType").Contains("WANIPConnection") || Child(e, "serviceType").Contains("WANPPPConnection"));
            if (service == null)
            {
                return null;
            }
            using var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            probe.Connect(location.Host, location.Port);
            string localAddress = ((IPEndPoint)probe.LocalEndPoint!).Address.ToString();
            return new NatDevice(new Uri(location, Child(service, "controlURL")), Child(service, "serviceType"), localAddress);
        }

        private static string Child(XElement element, string name)
        {
            return element.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim() ?? "";
        }

        public Task CreatePortMapAsync(Mapping mapping)
        {
            return SoapAsync("AddPortMapping",
                "<NewRemoteHost></NewRemoteHost>" +
                $"<NewExternalPort>{mapping.PublicPort}</NewExternalPort>" +
                $"<NewProtocol>{ProtocolName(mapping)}</NewProtocol>" +
                $"<NewInternalPort>{mapping.PrivatePort}</NewInternalPort>" +
                $"<NewInternalClient>{_localAddress}</NewInternalClient>" +
                "<NewEnabled>1</NewEnabled>" +
                $"<NewPortMappingDescription>{System.Security.SecurityElement.Escape(mapping.Description)}</NewPortMappingDescription>" +
                $"<NewLeaseDuration>{mapping.Lifetime}</NewLeaseDuration>");
        }

        public Task DeletePortMapAsync(Mapping mapping)
        {
            return SoapAsync("DeletePortMapping",
                "<NewRemoteHost></NewRemoteHost>" +
                $"<NewExternalPort>{mapping.PublicPort}</NewExternalPort>" +
                $"<NewProtocol>{ProtocolName(mapping)}</NewProtocol>");
        }

        private static string ProtocolName(Mapping mapping)
        {
            return mapping.Protocol == Protocol.Tcp ? "TCP" : "UDP";
        }

        private async Task SoapAsync(string action, string arguments)
        {
            string body = "<?xml version=\"1.0\"?>" +
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                $"<s:Body><u:{action} xmlns:u=\"{_serviceType}\">{arguments}</u:{action}></s:Body></s:Envelope>";
            using var request = new HttpRequestMessage(HttpMethod.Post, _controlUrl)
            {
                Content = new StringContent(body, Encoding.UTF8, "text/xml")
            };
            request.Headers.Add("SOAPACTION", $"\"{_serviceType}#{action}\"");
            using HttpResponseMessage response = await Http.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                string fault = await response.Content.ReadAsStringAsync();
                throw new MappingException($"{action} failed ({(int)response.StatusCode}): {fault}");
            }
        }
    }
}
