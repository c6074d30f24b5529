/*
 * Relays TCP connections from a local listening port to a fixed target host and port, once the
 * request carries the client's current token. StartAsync reads the host and both ports from its
 * arguments, binds the listener with retries and starts the accept loop. That loop hands each
 * client to ServeRequestAsync without awaiting it. ServeRequestAsync reads the request header,
 * checks the token, waits for the ChannelPlayer to start, forwards the header and then pipes both
 * directions through CopyAsync. The shared listening flag gates the accept loop and every copy
 * loop, so StopAsync, StopListener and Shutdown end active relays by clearing it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Buffers;
using App.Resources;

namespace Streaming
{
    internal class SatIpStreamRelay
    {
        #region Private Fields

        /// <summary>
        /// Set by the stop paths and by a bind that fails on all ten attempts. StopAsync and
        /// StopListener check it so that their teardown runs only once.
        /// </summary>
        private bool stopped;
        /// <summary>
        /// True only while a listener is bound. CopyAsync and AcceptLoopAsync read it, so clearing
        /// it ends their loops once their current read completes.
        /// </summary>
        private bool listening;
        private ChannelPlayer player;
        private string clientId;
        private string sessionKey;
        private byte streamType;
        /// <summary>
        /// Starts at construction time. After that it is refreshed by MarkActivity and by
        /// downstream copies, so a relay that never streams keeps its creation time.
        /// </summary>
        private DateTime lastActivity = DateTime.UtcNow;
        private bool prebufferPending = true;
        /// <summary>
        /// The Environment.TickCount64 value of the last downstream refresh of lastActivity.
        /// CopyAsync uses it to update lastActivity at most once per second.
        /// </summary>
        private long lastActivityTicks = 0;
        private int listenPort;
        private int targetPort;
        private string targetHost;
        private readonly IPAddress bindAddress = IPAddress.Any;
        private TcpListener? listener;
        private Thread? workerThread;
        private SAT_IP_Transcoder.model.Servers servers;
        /// <summary>
        /// In megabits per second, measured once per downstream copy. It stays 0 until a copy has
        /// run for three seconds.
        /// </summary>
        private double bitrate;
        /// <summary>
        /// Created just before the accept loop starts, and cancelled by StartAsync and StopAsync to
        /// interrupt a pending accept.
        /// </summary>
        private CancellationTokenSource? acceptCancellation;
        /// <summary>
        /// Read from the global config on each start. When it is null or contains KeepOriginal,
        /// requests must carry the token, and each accepted stream rotates the token.
        /// </summary>
        private string? secureStreamingStrategy;
        public double GetBitrate()
        {
            return bitrate;
        }

        public DateTime GetLastActivity()
        {
            return lastActivity;
        }

        public void MarkActivity()
        {
            lastActivity = DateTime.UtcNow;
        }

        public bool IsStopped()
        {
            return stopped;
        }

        public ChannelPlayer GetPlayer()
        {
            return player;
        }

        public void SetPlayer(ChannelPlayer player)
        {
            this.player = player;
        }

        public bool IsListening()
        {
            return listening;
        }

        public string GetClientId()
        {
            return clientId;
        }

        public string GetSessionKey()
        {
            return sessionKey;
        }

        public byte GetStreamType()
        {
            return streamType;
        }

        #endregion Public Methods

        public SatIpStreamRelay(string clientId, string sessionKey, byte streamType, SAT_IP_Transcoder.model.Servers servers, ChannelPlayer player)
        {
            this.clientId = clientId;
            this.sessionKey = sessionKey;
            this.streamType = streamType;
            this.servers = servers;
            this.player = player;
        }

        #region Public Methods

        /// <summary>
        /// args[0] is the target host, args[1] the target port and args[2] the listen port.
        /// ushort.Parse throws on a missing or out-of-range value, so the ports always fall within
        /// 0 to 65535. These three values are assigned before the listening check, so calling this
        /// on a running relay still overwrites them.
        /// </summary>
        public async Task StartAsync(string[] args)
        {
            listenPort = ushort.Parse(args[2], NumberStyles.Integer, CultureInfo.InvariantCulture);
            targetPort = ushort.Parse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture);
            targetHost = args[0];
            secureStreamingStrategy = SAT_IP_Transcoder.main.Singleton.Instanz.GetConfig().Settings.SecureStreamingStrategy;
            if (listening)
            {
                return; // server runs already
            }

            // Any listener left over from a previous start is torn down first, and each step's
            // errors are ignored, so a half-closed listener cannot block the new bind.
            try { acceptCancellation?.Cancel(); } catch { }
            try { listener?.Stop(); } catch { }
            try { listener?.Dispose(); } catch { }
            listener = null;

            // Retry-Logik für Port-Bind
            for (int attempt = 1; attempt <= 10; attempt++)
            {
                // Waits grow linearly after each failed bind: 200 ms, then 400 ms, up to 2000 ms
                // on attempt 10. That adds up to about 11 seconds before giving up.
                try
                {
                    var tcpListener = new TcpListener(IPAddress.Any, listenPort);
                    // Exklusiven Bind erzwingen
                    tcpListener.Server.ExclusiveAddressUse = true;
                    tcpListener.Start();
                    listener = tcpListener;
                    listening = true;
                    stopped = false;
                    // The token source must exist before Task.Run, because RunAcceptLoop captures
                    // acceptCancellation when it executes.
                    acceptCancellation = new CancellationTokenSource();
                    _ = Task.Run(RunAcceptLoop);
                    break; // success
                }
                catch (SocketException)
                {
                    await Task.Delay(200 * attempt);
                    // After the tenth failure the relay is marked stopped and not listening, so a
                    // later StartAsync can try again from a clean state.
                    if (attempt == 10)
                    {
                        // Give up for this port; allow retry in future start
                        listening = false;
                        stopped = true;
                        listener = null;
                    }
                }
            }
        }
        private Task RunAcceptLoop()
        {
            return AcceptLoopAsync(acceptCancellation);
        }
        /// <summary>
        /// Any accept failure, including cancellation, disposal or a socket error from Stop, ends
        /// the loop quietly.
        /// </summary>
        private async Task AcceptLoopAsync(CancellationTokenSource cancelSource)
        {
            try
            {
                while (listening && !cancelSource.IsCancellationRequested)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync(cancelSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break; // Sauberer Shutdown
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    catch (SocketException)
                    {
                        break; // Listener wird beendet
                    }
                    // Each client is served without being awaited. The Thread.Sleep that follows
                    // blocks this thread for a second, which limits accepts to about one per
                    // second.
                    _ = ServeRequestAsync(client);
                    Thread.Sleep(1000);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Stores a fresh GUID as the client's token after 5 ms. Later connections must then carry
        /// the new value, and the token just used no longer matches.
        /// </summary>
        private async Task RefreshTokenAsync()
        {
            await Task.Delay(5);
            SAT_IP_Transcoder.main.Singleton.Instanz.SetToken(GetClientId(), Guid.NewGuid().ToString(StringTable.EO()));
        }
        private async Task ServeRequestAsync(TcpClient tcpClient)
        {
            TcpClient? myClient = tcpClient;
            try
            {
                using TcpClient acceptedClient = myClient;
                using NetworkStream inputStream = acceptedClient.GetStream();

                // Stream-Timeout setzen
                inputStream.ReadTimeout = 10000;

                // Reads until the text contains the StringTable.GetString774() terminator, or
                // until more than 8192 bytes have arrived. For example, reads of 8192 and then 100
                // bytes give 8292, which stops the loop even without a terminator.
                StringBuilder? requestBuilder = new StringBuilder();
                byte[] readBuffer = new byte[8192];
                int totalBytesRead = 0;

                byte[]? buffer = null;

                // Request-Zeitlimit (max. 10 Sek.)
                string? remoteEndpoint = acceptedClient.Client.RemoteEndPoint?.ToString() ?? StringTable.GU();
                using CancellationTokenSource timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

                try
                {
                    while (true)
                    {
                        // The token source cancels after 10 seconds, and that cancellation is
                        // caught below as a silent return. A zero-byte read means the client
                        // closed before sending anything usable.
                        int bytesRead = await inputStream.ReadAsync(readBuffer, 0, readBuffer.Length, timeoutCts.Token);
                        if (bytesRead <= 0)
                            return;

                        totalBytesRead += bytesRead;
                        string? chunk = Encoding.UTF8.GetString(readBuffer, 0, bytesRead);
                        requestBuilder.Append(chunk);

                        if (requestBuilder.ToString().Contains(StringTable.GetString774()) || totalBytesRead > 8192)
                            break;
                    }

                    // The outgoing bytes are re-encoded from the accumulated text, so whatever is
                    // sent upstream is exactly the request that was checked.
                    buffer = Encoding.UTF8.GetBytes(requestBuilder.ToString());
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                string request = requestBuilder.ToString();

                if (request.Contains(StringTable.GetString1056()))
                {
                    request = request.Replace(StringTable.GetString1056(), StringTable.GetString1057());
                    // After the substitution, buffer is rebuilt so that the forwarded bytes match
                    // the rewritten request.
                    buffer = Encoding.UTF8.GetBytes(request);
                }

                string testtoken = SAT_IP_Transcoder.main.Singleton.Instanz.GetToken(GetClientId());
                // The token is enforced only when the strategy is null or includes KeepOriginal;
                // any other strategy lets every request through. On rejection the client receives
                // the error text, then the relay stops, its port is blocked and the remote
                // endpoint is logged.
                if (!request.Contains(testtoken) && (secureStreamingStrategy == null || secureStreamingStrategy.Contains(SAT_IP_Transcoder.model.SecureStreamingStrategies.KeepOriginal)))
                {
                    byte[] errorBuffer = Encoding.UTF8.GetBytes(StringTable.GetString1058());
                    await inputStream.WriteAsync(errorBuffer, 0, errorBuffer.Length);
                    _ = StopAsync(StringTable.dO());
                    SAT_IP_Transcoder.main.Singleton.Instanz.RequestBlockPort(listenPort);
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString1059() + listenPort + StringTable.KK() + remoteEndpoint);
                    return;
                }

                if (player == null)
                {
                    return;
                }

                // Polls every 100 ms until the player starts or is released. The check breaks when
                // count reaches 41, so the wait lasts at most about 4.1 seconds.
                int count = 0;
                while (player != null && !player.IsReleased() && player.IsStarted() == false)
                {
                    Thread.Sleep(100);
                    count++;
                    if (count > 40)
                    {
                        break;
                    }
                }
                // A player that never started but is not yet released is disposed here, and the
                // session ends without connecting upstream.
                if (player == null || player.IsReleased() || player.IsStarted() == false)
                {
                    if (player != null && player.IsReleased() == false)
                    {
                        (player as IDisposable)?.Dispose();
                    }
                    return;
                }

                if (secureStreamingStrategy == null || secureStreamingStrategy.Contains(SAT_IP_Transcoder.model.SecureStreamingStrategies.KeepOriginal))
                {
                    // The token is rotated only under the same strategy that enforces it, so each
                    // accepted stream uses up the token it presented.
                    _ = Task.Run(RefreshTokenAsync);
                }

                using Socket remoteSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // targetHost must be an IPv4 literal. A host name makes IPAddress.Parse throw, and
                // the outer catch then ends the session without a reply.
                await remoteSocket.ConnectAsync(IPAddress.Parse(targetHost), targetPort);
                using NetworkStream remoteStream = new NetworkStream(remoteSocket);

                await remoteStream.WriteAsync(buffer, 0, buffer.Length);

                Task inputTask = CopyAsync(inputStream, remoteStream, false);
                // Only the downstream direction, from target to client, measures bitrate and
                // refreshes activity. The method returns once both directions have finished.
                Task remoteTask = CopyAsync(remoteStream, inputStream, true);

                await Task.WhenAll(inputTask, remoteTask);
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// Fills a 128 KiB prebuffer from the target before anything reaches the client. The fill
        /// stops early only if the target closes, and a partial buffer is still sent.
        /// </summary>
        private async Task RelayStreamAsync(TcpClient tcpClient)
        {
            byte[] prebuffer = new byte[131072];
            int filled = 0;
            TcpClient? ownedClient = tcpClient;
            try
            {
                using TcpClient client = ownedClient;
                using NetworkStream clientStream = tcpClient.GetStream();

                using CancellationTokenSource timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                string request = await ReadRequestAsync(clientStream, timeoutCts.Token);

                using Socket remoteSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                await remoteSocket.ConnectAsync(IPAddress.Parse(targetHost), targetPort);
                using NetworkStream remoteStream = new NetworkStream(remoteSocket);

                string header = StringTable.Kk() + StringTable.KL() + listenPort + StringTable.CachedString028() + StringTable.Kl();

                byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                // This header write is not awaited, so it may still be in flight when the token
                // check below runs.
                _ = remoteStream.WriteAsync(headerBytes, 0, headerBytes.Length);
                string token = SAT_IP_Transcoder.main.Singleton.Instanz.GetToken(GetClientId());

                // A null request means a timeout after 5 seconds, an early close or a read error.
                // All three are rejected in the same way as a wrong token.
                if (string.IsNullOrEmpty(request) || !request.Contains(token))
                {
                    byte[] errorBuffer = Encoding.UTF8.GetBytes(StringTable.GetString1058());
                    await clientStream.WriteAsync(errorBuffer, 0, errorBuffer.Length);

                    _ = StopAsync(StringTable.dO());
                    SAT_IP_Transcoder.main.Singleton.Instanz.RequestBlockPort(listenPort);
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString1059() + listenPort + StringTable.KK() + tcpClient.Client.RemoteEndPoint);
                    return;
                }

                while (filled < 131072)
                {
                    int sizeControl = 131072 - filled;
                    int bytesRead = await remoteStream.ReadAsync(prebuffer, filled, sizeControl);
                    if (bytesRead <= 0)
                    {
                        break;
                    }
                    filled += bytesRead;
                }

                prebufferPending = false;
                await clientStream.WriteAsync(prebuffer, 0, filled);
                Task upstreamTask = CopyAsync(clientStream, remoteStream, false);
                Task downstreamTask = CopyAsync(remoteStream, clientStream, true);
                await Task.WhenAll(upstreamTask, downstreamTask);
            }
            catch (Exception)
            {
                return;
            }
        }
        internal int? GetListenPort()
        {
            // Always returns a value. When StartAsync has not run, that value is 0.
            return listenPort;
        }
        /// <summary>
        /// Returns all the accumulated text, including any bytes after the terminator, once it is
        /// found. It returns null on end of stream, cancellation or any read error. There is no
        /// size cap on the request.
        /// </summary>
        private async Task<string> ReadRequestAsync(Stream source, CancellationToken cancelToken)
        {
            StringBuilder stringBuilder = new StringBuilder();
            byte[] buffer = new byte[8192];
            try
            {
                while (true)
                {
                    int bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancelToken);
                    if (bytesRead <= 0)
                    {
                        break;
                    }

                    stringBuilder.Append(Encoding.UTF8.GetString(buffer, 0, bytesRead));
                    if (stringBuilder.ToString().Contains(StringTable.GetString774()))
                    {
                        return stringBuilder.ToString();
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }
        private async Task HandleClientAsync(TcpClient tcpClient)
        {
            TcpClient myclient = tcpClient;
            try
            {
                using var ownedClient = myclient;
                using var tcpStream = tcpClient.GetStream();
                using var StreamControlLimiter = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                string request = await ReadRequestAsync(tcpStream, StreamControlLimiter.Token);
                string token = SAT_IP_Transcoder.main.Singleton.Instanz.GetToken(GetClientId());

                if (string.IsNullOrEmpty(request) || !request.Contains(token))
                {
                    byte[] errorBuffer = Encoding.UTF8.GetBytes(StringTable.GetString1058());
                    await tcpStream.WriteAsync(errorBuffer, 0, errorBuffer.Length);

                    _ = StopAsync(StringTable.dO());
                    SAT_IP_Transcoder.main.Singleton.Instanz.RequestBlockPort(listenPort);
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString1059() + listenPort + StringTable.KK() + tcpClient.Client.RemoteEndPoint);
                    return;
                }

                using Socket serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                await serverSocket.ConnectAsync(IPAddress.Parse(targetHost), targetPort);
                using NetworkStream serverLinkStream = new NetworkStream(serverSocket);

                string header = StringTable.KM() + StringTable.KL() + targetPort + StringTable.CachedString028() + StringTable.Km();
                byte[] array = Encoding.UTF8.GetBytes(header);

                await serverLinkStream.WriteAsync(array, 0, array.Length);
                await serverLinkStream.FlushAsync();

                // Waits up to 100 × 50 ms, about 5 seconds, for the player to report IsPlaying,
                // then carries on either way.
                for (int attempt = 0; attempt < 100; attempt++)
                {
                    ChannelPlayer current = GetPlayer();
                    if (current != null && current.IsPlaying)
                    {
                        break;
                    }
                    await Task.Delay(50);
                }

                byte[] Tunebuffer = new byte[16384];
                // Reads the target's first reply into Tunebuffer until at least 50 bytes have
                // arrived, or until 100 idle waits of 100 ms (about 10 seconds) have passed. These
                // bytes are not written to the client.
                int Tbytes = await serverLinkStream.ReadAsync(Tunebuffer, 0, Tunebuffer.Length);
                int waits = 0;
                while (Tbytes < 50 && waits < 100)
                {
                    if (serverSocket.Available > 0)
                    {
                        Tbytes += await serverLinkStream.ReadAsync(Tunebuffer, Tbytes, Tunebuffer.Length - Tbytes);
                    }
                    else
                    {
                        await Task.Delay(100);
                        waits++;
                    }

                    // If a stop clears listening during the wait, the session ends before any
                    // piping starts.
                    if (!listening)
                    {
                        return;
                    }
                }

                Task upstreamTask = CopyAsync(tcpStream, serverLinkStream, false);
                Task downstreamTask = CopyAsync(serverLinkStream, tcpStream, true);
                await Task.WhenAll(upstreamTask, downstreamTask);
            }
            catch (Exception)
            {
                return;
            }
        }
        private async Task CopyAsync(Stream source, Stream destination, bool measureBitrate)
        {
            // The pool may hand back a larger array. ReadAsync(array) uses its full length, so
            // chunks can be bigger than 16384 bytes.
            byte[] array = ArrayPool<byte>.Shared.Rent(16384);
            long windowBytes = 0;
            long startTicks = Environment.TickCount64;
            bool measured = false;
            try
            {
                int length;
                // listening is checked only after a read returns, so a stop takes effect once the
                // next chunk arrives or the source closes.
                while ((length = await source.ReadAsync(array)) > 0 && listening)
                {
                    await destination.WriteAsync(array.AsMemory(0, length));
                    if (measureBitrate && !measured)
                    {
                        long elapsed = Environment.TickCount64 - startTicks;
                        // Counts bytes written between 2 and 3 seconds after the copy began. At
                        // the first chunk at or past 3 seconds, it turns that one-second window
                        // into Mbit/s. For example, 500,000 bytes in the window gives 500000 × 8 /
                        // 1e6 = 4.0.
                        if (elapsed >= 2000 && elapsed <= 3000)
                        {
                            windowBytes += length;
                        }

                        if (elapsed >= 3000)
                        {
                            bitrate = windowBytes * 8.0 / 1000000.0;
                            measured = true;
                        }
                    }

                    if (measureBitrate)
                    {
                        long tickCount = Environment.TickCount64;
                        if (tickCount - this.lastActivityTicks > 1000)
                        {
                            lastActivity = DateTime.UtcNow;
                            this.lastActivityTicks = tickCount;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // The rented array goes back to the pool on every exit path, including errors,
                // which are swallowed.
                ArrayPool<byte>.Shared.Return(array);
            }
        }

        /// <summary>
        /// Acts only for this relay's clientId or the StringTable.dO() value. The stopped flag
        /// makes repeated calls do nothing.
        /// </summary>
        public async Task StopAsync(string requestToken)
        {
            if (requestToken.Equals(clientId) || requestToken.Equals(StringTable.dO()))
            {
                if(stopped == false)
                {
                    stopped = true;
                    listening = false;
                    try { acceptCancellation?.Cancel(); } catch { }
                    listener?.Stop();
                    listener?.Dispose();
                    listener = null;
                    // After the short delay, the port is blocked and its port mapping is closed.
                    await Task.Delay(150); // Delay to allow socket to close
                    SAT_IP_Transcoder.main.Singleton.Instanz.RequestBlockPort(listenPort);
                    SAT_IP_Transcoder.main.Singleton.Instanz.StartPortMappingClose(listenPort);
                }
            }
        }

        /// <summary>
        /// Logs the ports, then closes the listener. Unlike StopAsync, it neither blocks the port
        /// nor closes the port mapping.
        /// </summary>
        public void HandleStopRequest(string value)
        {
            if (!value.Equals(clientId) && !value.Equals(StringTable.dO()))
            {
                return; // not our packet
            }

            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gl() + listenPort + StringTable.CachedString224() + targetPort.ToString());
            if (stopped)
            {
                SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString712());
                return;
            }

            // Port schließen
            StopListener();
        }

        /// <summary>
        /// Sends one request built from StringTable pieces, the host, the port and the session
        /// token. It logs the first reply chunk, at most 1024 bytes. Any error is dropped silently.
        /// </summary>
        public async Task SendRequestAsync(string host, int port, string sessionToken)
        {
            try
            {
                using TcpClient tcpClient = new TcpClient();
                await tcpClient.ConnectAsync(host, port);
                using NetworkStream stream = tcpClient.GetStream();
                string target = StringTable.CachedString285() + host + StringTable.CachedString017() + port.ToString(CultureInfo.InvariantCulture) + StringTable.CachedString189();
                StringBuilder requestBuilder = new StringBuilder();
                requestBuilder.Append(StringTable.GetString791() + target + StringTable.GetString780());
                requestBuilder.Append(StringTable.KN());
                requestBuilder.Append(StringTable.GetString794() + sessionToken + StringTable.CachedString028());
                requestBuilder.Append(StringTable.Kn());
                requestBuilder.Append(StringTable.CachedString028());
                byte[] array = Encoding.UTF8.GetBytes(requestBuilder.ToString());
                await stream.WriteAsync(array, 0, array.Length);
                await stream.FlushAsync();
                byte[] buffer = new byte[1024];
                int num = await stream.ReadAsync(buffer, 0, buffer.Length);
                string text = Encoding.UTF8.GetString(buffer, 0, num);
                SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.KO() + host + StringTable.CachedString017() + port.ToString(CultureInfo.InvariantCulture) + StringTable.Ko() + sessionToken + StringTable.KP() + text);
            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Runs without checking stopped or the token, and does not cancel acceptCancellation. The
        /// Thread.Sleep blocks the caller for 100 ms before the port is blocked.
        /// </summary>
        public void Shutdown()
        {
            listening = false;
            listener?.Stop();
            listener?.Dispose();
            stopped = true;
            Thread.Sleep(100);
            SAT_IP_Transcoder.main.Singleton.Instanz.RequestBlockPort(listenPort);
        }

        /// <summary>
        /// Clears listening so that active copy loops end after their next read.
        /// </summary>
        public void StopListener()
        {
            // Verbindung beenden
            if(stopped == false)
            {
                listening = false;
                listener?.Stop();
                listener?.Dispose();
                stopped = true;
            }
        }

        #endregion Internal Methods
    }
}
