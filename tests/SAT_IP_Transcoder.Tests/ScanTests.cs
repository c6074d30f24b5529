using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SAT_IP_Transcoder.scan;
using Streaming;
using Xunit;

namespace SAT_IP_Transcoder.Tests
{
    public class ScanTests
    {
        private static byte[] Section(int tableId, byte[] header, byte[] body)
        {
            int length = header.Length + body.Length + 4; // after the length field, CRC included
            return new[] { (byte)tableId, (byte)(0xB0 | (length >> 8)), (byte)length }.Concat(header).Concat(body).Concat(new byte[4]).ToArray();
        }

        private static byte[] SdtService(int serviceId, string provider, string name)
        {
            byte[] p = Encoding.ASCII.GetBytes(provider), n = Encoding.ASCII.GetBytes(name);
            byte[] descriptor = new byte[] { 0x48, (byte)(3 + p.Length + n.Length), 0x01, (byte)p.Length }.Concat(p).Concat(new[] { (byte)n.Length }).Concat(n).ToArray();
            return new byte[] { (byte)(serviceId >> 8), (byte)serviceId, 0xFC, (byte)(0x80 | (descriptor.Length >> 8)), (byte)descriptor.Length }.Concat(descriptor).ToArray();
        }

        // the sections of one PID as TS packets; a packet in which a section starts points at it (pointer_field)
        private static IEnumerable<byte> Packets(int pid, params byte[][] sections)
        {
            byte[] stream = sections.SelectMany(s => s).ToArray();
            var starts = new List<int>();
            int at = 0;
            foreach (byte[] s in sections) { starts.Add(at); at += s.Length; }
            int pos = 0, counter = 0;
            var packets = new List<byte>();
            while (pos < stream.Length)
            {
                var packet = new List<byte> { 0x47, (byte)(pid >> 8), (byte)pid, (byte)(0x10 | (counter++ & 0xF)) };
                int start = starts.FirstOrDefault(s => s >= pos && s < pos + 183, -1);
                if (start >= 0)
                {
                    packet[1] |= 0x40;
                    packet.Add((byte)(start - pos));
                }
                int take = Math.Min(188 - packet.Count, stream.Length - pos);
                packet.AddRange(stream.Skip(pos).Take(take));
                pos += take;
                while (packet.Count < 188) packet.Add(0xFF);
                packets.AddRange(packet);
            }
            return packets;
        }

        [Fact]
        public void ServiceTable_ReadsBackToBackSdtSections()
        {
            byte[] pat = Section(0x00, new byte[] { 0, 1, 0xC1, 0, 0 }, Enumerable.Range(1, 9).SelectMany(n => new byte[] { 0, (byte)n, 0xE1, (byte)n }).ToArray());
            byte[] sdtHeader = { 0, 1, 0xC1, 0, 1, 0, 1, 0xFF };
            byte[] first = Section(0x42, sdtHeader, Enumerable.Range(1, 7).SelectMany(n => SdtService(n, "Anbieter", "Kanal " + n)).ToArray());
            byte[] second = Section(0x42, sdtHeader, Enumerable.Range(8, 2).SelectMany(n => SdtService(n, "Other", "Kanal " + n)).ToArray());
            Assert.True(first.Length > 183); // the second section starts in the packet where the first one ends

            byte[] ts = Packets(0, pat).Concat(Packets(0x11, first, second)).ToArray();
            List<ServiceRecord> services = ServiceTableReader.ParseServices(ts);

            Assert.Equal(Enumerable.Range(1, 9), services.Select(s => s.ProgramNumber));
            Assert.All(services, s => Assert.Equal("Kanal " + s.ProgramNumber, s.ServiceName));
            Assert.All(services, s => Assert.Equal(0x100 + s.ProgramNumber, s.PmtPid));
            Assert.Equal("Anbieter", services[6].ProviderName);
            Assert.Equal("Other", services[8].ProviderName);
        }

        [Fact]
        public void PmtPidReader_ReadsTheElementaryPids()
        {
            byte[] pmt = Section(0x02, new byte[] { 0, 1, 0xC1, 0, 0, 0xE2, 0x01, 0xF0, 0x00 }, new byte[] { 0x02, 0xE2, 0x01, 0xF0, 0x00, 0x04, 0xE2, 0x02, 0xF0, 0x00 });
            byte[] ts = Packets(0x101, pmt).ToArray();

            Assert.Equal(new[] { 0x201, 0x202 }, PmtPidReader.ReadElementaryPids(ts, 0x101));
            Assert.Empty(PmtPidReader.ReadElementaryPids(ts, 0x102));

            // a last entry whose ES info runs past the end of the section is not taken
            byte[] truncated = Section(0x02, new byte[] { 0, 1, 0xC1, 0, 0, 0xE2, 0x01, 0xF0, 0x00 }, new byte[] { 0x02, 0xE2, 0x01, 0xF0, 0x00, 0x04, 0xE2, 0x02, 0xF0, 0x10 });
            Assert.Equal(new[] { 0x201 }, PmtPidReader.ReadElementaryPids(Packets(0x101, truncated).ToArray(), 0x101));
        }

        [Fact]
        public async Task Probe_EndsAtItsDeadlineWhenNoRtpComes()
        {
            // an RTSP peer that answers every request but never sends RTP
            var peer = new TcpListener(IPAddress.Parse(TestHost.Address), 0);
            peer.Start();
            _ = Task.Run(async () =>
            {
                using TcpClient client = await peer.AcceptTcpClientAsync();
                NetworkStream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                string? line, cseq = "0";
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    if (line.StartsWith("CSeq:")) cseq = line.Substring(5).Trim();
                    if (line.Length == 0)
                    {
                        await stream.WriteAsync(Encoding.ASCII.GetBytes($"RTSP/1.0 200 OK\r\nCSeq: {cseq}\r\nSession: 12345678;timeout=60\r\ncom.ses.streamID: 7\r\n\r\n"));
                    }
                }
            });
            var probe = new SatIpRtspUnicastProbe(TestHost.Address, ((IPEndPoint)peer.LocalEndpoint).Port) { CaptureSeconds = 2 };

            var watch = Stopwatch.StartNew();
            Task<string> run = probe.RunAsync();
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(20000)));
            string file = await run;
            Assert.InRange(watch.Elapsed.TotalSeconds, 2, 10);
            Assert.Equal(0, new FileInfo(file).Length);
            File.Delete(file);
            peer.Stop();
        }
    }
}
