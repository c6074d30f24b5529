/*
 * Relays one TCP connection per instance. A local listening port accepts a single player
 * connection, and a background thread copies bytes both ways between that player and a remote
 * server port. Copying ends when the attached ChannelPlayer stops, when the relay is stopped, or
 * after 50 transfer errors. SocketStreamRelay uses raw Socket objects and reacts when the server
 * goes silent. TcpStreamRelay does the same job through TcpListener, TcpClient and NetworkStream.
 * In both, SetPlayer must come before Start, and Start returns once a player is accepted. Stop,
 * the close helper and the relay thread share the _running, _stopping, _closed and _stopped flags,
 * so teardown runs once whichever side ends first.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.Resources;

namespace Streaming
{
    /// <summary>
    /// Start parses the endpoint and waits for the player. Listen accepts the player connection and
    /// hands it to Relay on a background thread. _lastActivity records the last server-to-player
    /// transfer, so a caller can detect a stalled stream.
    /// </summary>
    internal class SocketStreamRelay
    {
        //Portweiterleitung von TCP auf TCP (Sockets)
        private bool _stopped = false;
        /// <summary>
        /// Cleared by Stop or by a failed accept; the relay loop checks it on each pass and exits
        /// once it is false.
        /// </summary>
        private bool _running = true;
        private SocketEndpoint _endpoint;
        private ChannelPlayer _player;
        /// <summary>
        /// Initialised at construction, so a relay that never receives server data reports its
        /// creation time as its last activity.
        /// </summary>
        private DateTime _lastActivity = DateTime.UtcNow;
        private string _clientId;
        private string _streamUrl;
        private byte _quality;
        private Thread _listenThread;
        /// <summary>
        /// Set by Listen after the accept. Stop waits on it and joins it, unless Stop is running on
        /// this very thread.
        /// </summary>
        private Thread _relayThread;
        /// <summary>
        /// Player-side socket, returned by Accept and closed by CloseSockets.
        /// </summary>
        private Socket _clientSocket;
        /// <summary>
        /// Server-side socket, opened by Relay and closed by CloseSockets before the player socket.
        /// </summary>
        private Socket _serverSocket;
        /// <summary>
        /// Marks that Stop has begun teardown, so re-entrant or concurrent Stop calls return early;
        /// Relay also checks it before calling Stop again.
        /// </summary>
        private bool _stopping = false;
        /// <summary>
        /// Set at the end of CloseSockets; Stop spins on it while a relay thread exists, before
        /// touching the listening socket.
        /// </summary>
        private bool _closed = false;

        /// <summary>
        /// Updated only when server data is forwarded to the player, so a player sending requests
        /// to a silent server still looks idle.
        /// </summary>
        public DateTime GetLastActivity() //NW-Umstecken: Inaktivitäts-Timer
        {
            return _lastActivity;
        }

        /// <summary>
        /// Becomes true only at the very end of Stop, after the joins.
        /// </summary>
        public bool IsStopped() //Thread finished
        {
            return _stopped;
        }

        public ChannelPlayer GetPlayer() //LibVLC-Instanz
        {
            return _player;
        }

        /// <summary>
        /// Must be set before Start, which calls the player without a null check. Relay reads
        /// _player on every pass, so replacing it affects a running relay, and setting null ends
        /// the loop.
        /// </summary>
        public void SetPlayer(ChannelPlayer player) //LibVLC-Instanz
        {
            _player = player;
        }

        /// <summary>
        /// Returns false as soon as a matching Stop starts, even while teardown is still running;
        /// IsStopped reports when it has finished.
        /// </summary>
        public bool IsActive() //Runtime command => Run
        {
            return _running;
        }

        public string GetClientId()
        {
            return _clientId;
        }

        /// <summary>
        /// The stream URL and quality are kept for callers only; the relay logic never reads them.
        /// </summary>
        public string GetStreamUrl()
        {
            return _streamUrl;
        }

        public byte GetQuality()
        {
            return _quality;
        }


        /// <summary>
        /// Only records identity values; no socket or thread exists until Start.
        /// </summary>
        public SocketStreamRelay(string clientId, string streamUrl, byte quality)
        {
            _clientId = clientId;
            _streamUrl = streamUrl;
            _quality = quality;
        }

        /// <summary>
        /// cmd acts as a filter. Only this relay's client id or the value from StringTable.dO() is
        /// accepted, and anything else is ignored. A null cmd throws on Equals.
        /// </summary>
        public void Stop(string cmd) //Runtime command
        {
            if (!cmd.Equals(_clientId) && !cmd.Equals(StringTable.dO()))
            {
                return;
            }

            // Cleared before the re-entry check, so even a repeated Stop tells the relay loop to
            // exit.
            _running = false;
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gl() + _endpoint.RemotePort.ToString() + StringTable.CachedString224() + _endpoint.LocalPort.ToString());

            // Later calls, including those made from CloseSockets or from the end of Relay during
            // teardown, only log and return.
            if (_stopped || _stopping)
            {
                SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gM());
                return;
            }
            _stopping = true;

            // Waits for the relay thread to finish CloseSockets. When Stop is reached from
            // CloseSockets, _closed is already true and this does not spin. Before any accept,
            // _relayThread is null and the wait is skipped.
            while (_closed == false && _relayThread != null)
            {
                Thread.Sleep(1);
            }

            if (_endpoint.ListenSocket != null)
            {
                try
                {
                    _endpoint.ListenSocket.Shutdown(SocketShutdown.Send);
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gm());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }

                // Draining ends after 1000 passes or once nothing is pending. With the 4096-byte
                // buffer, that caps it at about 4 MB. A zero-byte read does not end the loop by
                // itself; only the Available check does.
                long attempts = 0;
                byte[] buffer = new byte[4096];
                while (true)
                {
                    attempts++;
                    if (attempts > 1000 || _endpoint.ListenSocket.Available <= 0)
                    {
                        break;
                    }
                    if (_endpoint.ListenSocket.Receive(buffer) == 0)
                    {
                    }
                }

                // A zero-second linger makes the close abortive, so unsent data is dropped instead
                // of waited for.
                _endpoint.ListenSocket.LingerState = new LingerOption(enable: true, seconds: 0);
                try
                {
                    _endpoint.ListenSocket.Close(1);
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gm());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());

                    //Problem Umstecken während Stream läuft: gröberer Fehler möglich => 1 x erneut Close() probieren
                    Thread.Sleep(100);
                    try
                    {
                        // A single retry after a 100 ms pause; a second failure is ignored.
                        _endpoint.ListenSocket.Close(1); 
                    }
                    catch (Exception) 
                    {
                    }
                }
                try
                {
                    // Dispose is attempted even if both Close attempts failed.
                    _endpoint.ListenSocket.Dispose();
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gm());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
            }
            // Joining the current thread would deadlock. The join is therefore skipped when Stop
            // runs on the relay thread itself, as it does through CloseSockets or at the end of
            // Relay.
            if (_relayThread != null && _relayThread != Thread.CurrentThread)
            {
                _relayThread.Join();
            }
            if (_listenThread != null)
            {
                _listenThread.Join();
            }
            // Set only after the joins, so IsStopped turning true means teardown has finished.
            _stopped = true;
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gN());
        }

        /// <summary>
        /// Closes the server socket, then the player socket, each by Shutdown, zero linger,
        /// Close(1) and Dispose. Every step has its own try, so one failure does not skip the rest.
        /// Null sockets are skipped, so it can run before Relay has opened either socket.
        /// </summary>
        private void CloseSockets()
        {
            if (_serverSocket != null)
            {
                try
                {
                    _serverSocket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gn());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
                _serverSocket.LingerState = new LingerOption(enable: true, seconds: 0);
                try
                {
                    _serverSocket.Close(1);
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gn());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
                try
                {
                    _serverSocket.Dispose();
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gn());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
            }
            if (_clientSocket != null)
            {
                try
                {
                    _clientSocket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gn());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
                _clientSocket.LingerState = new LingerOption(enable: true, seconds: 0);
                try
                {
                    _clientSocket.Close(1);
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gO());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
                try
                {
                    _clientSocket.Dispose();
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gO());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
            }
            // Must be set before the Stop call below. Stop waits for _closed while a relay thread
            // exists, and on this same thread it would otherwise spin forever.
            _closed = true;
            if (!_stopped)
            {
                Stop(_clientId);
            }
        }

        /// <summary>
        /// args holds the address, remote port and local port, in that order. Fewer than three
        /// entries or an unparsable value is printed to the console, and Start returns without
        /// calling Stop.
        /// </summary>
        public void Start(string[] args)
        {
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.go());
            try
            {
                _endpoint = new SocketEndpoint(args[0], args[1], args[2]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.gP());
                Console.WriteLine(ex.Message);
                return;
            }

            //Warten auf Media-Instanz bis zu 2500 ms
            long attempts = 0;
            // 100 attempts of 25 ms give at most 2500 ms of waiting, plus the time spent in each
            // IsStarted call.
            while (_player.IsStarted() == false && attempts < 100)
            {
                attempts++;
                Thread.Sleep(25);
            }

            // If the player has not started, has failed, has stopped or is not playing, Start
            // aborts before any listening port is opened.
            if (_player.IsStarted() == false || _player.HasFailed() == true || _player.IsStopped() == true || _player.IsPlaying == false)
            {
                Stop(_clientId);
                return;
            }

            Listen(_endpoint);
        }

        /// <summary>
        /// Called directly from Start, so it blocks the caller. It opens the local port on every
        /// IPv4 interface and accepts exactly one player connection. If Stop closes the socket
        /// during the accept, the exception lands in the catch below.
        /// </summary>
        private void Listen(object args)
        {
            SocketEndpoint endpoint = (SocketEndpoint)args;

            //TCP-Listener für Player
            endpoint.ListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            endpoint.ListenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 1); //SOID_4K_ISSUE
            endpoint.ListenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, 0);
            endpoint.ListenSocket.ReceiveTimeout = 500;
            endpoint.ListenSocket.SendTimeout = 500;
            endpoint.ListenSocket.LingerState = new LingerOption(enable: true, seconds: 0);
            endpoint.ListenSocket.Bind(new IPEndPoint(IPAddress.Any, endpoint.LocalPort));
            // The backlog is one and only one Accept is ever made, so each relay serves a single
            // player connection.
            endpoint.ListenSocket.Listen(1);

            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gp() + endpoint.RemotePort.ToString() + StringTable.gQ() + endpoint.LocalPort.ToString() + StringTable.CachedString063());

            if (_running && endpoint.ListenSocket != null && endpoint.ListenSocket.IsBound)
            {
                try
                {
                    //auf TCP-Verbindung von Player warten
                    Socket socket = endpoint.ListenSocket.Accept();
                    // The accepted socket gets 1000 ms send and receive timeouts and a zero
                    // linger, so its later close is abortive.
                    socket.ReceiveTimeout = 1000;
                    socket.SendTimeout = 1000;
                    socket.LingerState = new LingerOption(enable: true, seconds: 0);

                    object parameter = new SocketConnectionState
                    {
                        Endpoint = endpoint,
                        ClientSocket = socket
                    };

                    // A background thread, so it does not keep the process alive on exit.
                    _relayThread = new Thread(Relay)
                    {
                        IsBackground = true,
                    };
                    _relayThread.Start(parameter);

                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString709() + endpoint.LocalPort.ToString() + StringTable.gQ() + endpoint.RemotePort.ToString() + StringTable.CachedString063());
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString710());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                    // Cleared before Stop, so the flag is false even if Stop returns early.
                    _running = false;
                    Stop(_clientId);
                }
            }
            else
            {
                // Reached when Stop already cleared _running or the bind left the socket unbound.
                // With no sockets open, CloseSockets only sets _closed and calls Stop.
                CloseSockets();
                Stop(_clientId);
            }
        }

        /// <summary>
        /// Runs on the background thread: opens the server connection to the parsed address and
        /// remote port, then pumps data both ways with 3 ms sleeps. idleLoops counts passes since
        /// server data last reached the player. At 1000 passes (roughly 3 s plus loop overhead),
        /// player-to-server forwarding pauses and the server socket is half-closed once. Any later
        /// server data resets the count and resumes forwarding.
        /// </summary>
        private void Relay(object args)
        {
            SocketConnectionState state = (SocketConnectionState)args;
            // Stored in the field so CloseSockets can close it.
            _clientSocket = state.ClientSocket;

            //TCP Client (=Player) zu Server
            IPEndPoint endPoint = new(_endpoint.Address, _endpoint.RemotePort);
            _serverSocket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            _serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 0); //SOID_4K_ISSUE
            _serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, 1);
            try
            {
                _serverSocket.ReceiveTimeout = 1000;
                _serverSocket.SendTimeout = 1000;
                _serverSocket.LingerState = new LingerOption(enable: true, seconds: 0);

                //Warten auf neue Media-Instanz
                while (_player == null || _player.IsStarted() == false)
                {
                    // Polls every 1 ms with no time limit until a started player is set.
                    Thread.Sleep(1);
                }
                // Connects only if the relay was not stopped and the player has not failed in the
                // meantime; otherwise it tears down.
                if (_running && _player != null && _player.IsStarted() && _player.HasFailed() == false)
                {
                    _serverSocket.Connect(endPoint);
                }
                else
                {
                    CloseSockets();
                    Stop(_clientId);
                    return;
                }
            }
            catch (Exception)
            {
                // Any failure during setup or connect, such as a refused connection, closes both
                // sockets and stops.
                CloseSockets();
                Stop(_clientId);
                return;
            }

            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString711());
            // One buffer serves both directions. This works because each receive is fully sent
            // before the next receive overwrites it.
            byte[] buffer = new byte[4096];
            bool shutdownSent = false;
            long errors = 0;
            long idleLoops = 0;

            // After 50 SocketExceptions across both directions the loop ends; successful transfers
            // never reset the count.
            while (errors < 50 && _running)
            {
                // A player that disappears, fails or stops ends relaying even though the sockets
                // are still open.
                if (_player == null || _player.HasFailed() == true || _player.IsStarted() == false)
                {
                    break; //Player stopped => Empfang beenden
                }
                idleLoops++;
                
                // Player data is forwarded only while idleLoops is under 1000. Once the server has
                // been silent that long, player data stays queued in the socket.
                if (_clientSocket.Available > 0 && idleLoops < 1000)
                {
                    try
                    {
                        int bytes = _clientSocket.Receive(buffer);

                        if (bytes != 0)
                        {
                            // Send can block up to the 1000 ms send timeout; a timeout raises
                            // SocketException and counts as one error.
                            _serverSocket.Send(buffer, bytes, SocketFlags.None);
                        }
                    }
                    catch (SocketException)
                    {
                        errors++;
                    }
                }
                else
                {
                    // Example: the server sends nothing for 1000 passes, so idleLoops reaches 1000
                    // and this half-close happens. shutdownSent is never reset, so it happens at
                    // most once per relay.
                    if (!shutdownSent && idleLoops > 999)
                    {
                        //Problem Umstecken während Stream läuft: gröberer Fehler möglich
                        //=> nach Streamverlust Veranlassung zum endgültigen Verbindungsabbau geben
                        shutdownSent = true;
                        try
                        {
                            _serverSocket.Shutdown(SocketShutdown.Send);
                        }
                        catch (Exception) 
                        { 
                        }
                    }
                }

                // Server-to-player direction, checked on every pass whatever the idle state.
                if (_serverSocket.Available > 0)
                {
                    try
                    {
                        int bytes2 = _serverSocket.Receive(buffer);

                        if (bytes2 != 0)
                        {
                            _clientSocket.Send(buffer, bytes2, SocketFlags.None);
                            _lastActivity = DateTime.UtcNow; //Inaktivitäts-Timer für KF_0035 => nur in dieser Richtung zu Prüfzwecken
                            idleLoops = 0; //Stream läuft => kein Streamverlust
                        }
                    }
                    catch (SocketException)
                    {
                        errors++;
                    }
                }

                if (_running)
                {
                    // Skipped once stopping, so the loop exits without another delay.
                    Thread.Sleep(3);
                }
            }

            // Both sockets are closed whatever ended the loop. CloseSockets calls Stop unless
            // teardown has finished, so the Stop below runs only if _stopping is still false.
            CloseSockets();
            if (!_stopping)
            {
                Stop(_clientId);
            }
        }

        /// <summary>
        /// Parsed form of Start's args, plus the listening socket that Listen creates and Stop
        /// tears down.
        /// </summary>
        private class SocketEndpoint
        {
            public IPAddress Address;

            public ushort RemotePort;

            public ushort LocalPort;

            public Socket ListenSocket;

            public SocketEndpoint(string address, string remotePort, string localPort)
            {
                // IPAddress.Parse throws FormatException on an invalid address, and Start catches
                // it.
                Address = IPAddress.Parse(address);
                // ushort limits ports to 0–65535, so "70000" or "-1" throws OverflowException.
                // Invariant culture makes parsing independent of the system locale.
                RemotePort = ushort.Parse(remotePort, NumberStyles.Integer, CultureInfo.InvariantCulture);
                LocalPort = ushort.Parse(localPort, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Passed to Relay as the thread argument. Relay takes ClientSocket from it but reads the
        /// endpoint from the _endpoint field.
        /// </summary>
        private class SocketConnectionState
        {
            public SocketEndpoint Endpoint;

            public Socket ClientSocket;
        }
    }

    /// <summary>
    /// Same lifecycle as SocketStreamRelay, but built on TcpListener and NetworkStream. The server
    /// host comes from StringTable.CachedString221() rather than the parsed address. There is no
    /// idle half-close, and each pass sleeps 1 ms.
    /// </summary>
    internal class TcpStreamRelay
    {
        //Portweiterleitung von TCP auf TCP
        private bool _stopped = false;
        private bool _running = true;
        private TcpEndpoint _endpoint;
        private ChannelPlayer _player;
        private DateTime _lastActivity = DateTime.UtcNow;
        private string _clientId;
        private string _streamUrl;
        private byte _quality;
        private Thread _listenThread;
        private Thread _relayThread;
        /// <summary>
        /// Set by Listen on accept and again by Relay from the state object; CloseStreams disposes
        /// it.
        /// </summary>
        private TcpClient _client;
        private NetworkStream _clientStream;
        private NetworkStream _serverStream;
        /// <summary>
        /// Marks that Stop has begun, so re-entrant calls return early and Relay skips its own Stop
        /// call.
        /// </summary>
        private bool _stopping = false;
        /// <summary>
        /// Set at the end of CloseStreams; Stop waits for it while a relay thread exists.
        /// </summary>
        private bool _closed = false;

        public DateTime GetLastActivity() //NW-Umstecken: Inaktivitäts-Timer
        {
            return _lastActivity;
        }

        public bool IsStopped() //Thread finished
        {
            return _stopped;
        }

        public ChannelPlayer GetPlayer() //LibVLC-Instanz
        {
            return _player;
        }

        public void SetPlayer(ChannelPlayer player) //LibVLC-Instanz
        {
            _player = player;
        }

        public bool IsActive() //Runtime command => Run
        {
            return _running;
        }

        public string GetClientId()
        {
            return _clientId;
        }

        public string GetStreamUrl()
        {
            return _streamUrl;
        }

        public byte GetQuality()
        {
            return _quality;
        }

        public TcpStreamRelay(string clientId, string streamUrl, byte quality)
        {
            _clientId = clientId;
            _streamUrl = streamUrl;
            _quality = quality;
        }

        /// <summary>
        /// Same filter and sequence as SocketStreamRelay.Stop, but without draining. Stopping the
        /// listener makes a pending AcceptTcpClient in Listen throw and reach its catch.
        /// </summary>
        public void Stop(string cmd) //Runtime command
        {
            if (!cmd.Equals(_clientId) && !cmd.Equals(StringTable.dO()))
            {
                return;
            }

            _running = false;
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gl() + _endpoint.RemotePort.ToString() + StringTable.CachedString224() + _endpoint.LocalPort.ToString());

            if (_stopped || _stopping)
            {
                SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gM());
                return;
            }
            _stopping = true;

            // Waits for CloseStreams to set _closed; skipped before a relay thread exists.
            while (_closed == false && _relayThread != null)
            {
                Thread.Sleep(1);
            }

            if (_endpoint.Listener != null)
            {
                try
                {
                    _endpoint.Listener.Stop(); //StopAccept
                }
                catch (Exception ex1)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gm());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex1?.ToString() ?? StringTable.CachedString003());
                    Thread.Sleep(100);//Problem bei CIBs: DirectReceive ist i.O. - DirectSend im SAT>IP-Server nach Stream-Neuaufbau durch CIB => kurze Pause geben
                }

                try
                {
                    // Dispose is attempted even if Stop failed.
                    _endpoint.Listener.Dispose();
                }
                catch (Exception ex2)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gm());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex2?.ToString() ?? StringTable.CachedString003());
                }
            }
            // Skipped on the relay thread itself, which would otherwise join itself and deadlock.
            if (_relayThread != null && _relayThread != Thread.CurrentThread)
            {
                _relayThread.Join();
            }
            if (_listenThread != null)
            {
                _listenThread.Join();
            }
            _stopped = true;
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gN());
        }

        /// <summary>
        /// Closes the server stream, then the player stream and its TcpClient, each step in its own
        /// try. NetworkStream.Close takes milliseconds, so Close(1) allows only 1 ms for pending
        /// data.
        /// </summary>
        private void CloseStreams()
        {
            if (_serverStream != null)
            {
                try
                {
                    _serverStream.Close(1);
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gn());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
                try
                {
                    _serverStream.Dispose();
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gn());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
            }
            if (_clientStream != null)
            {
                try
                {
                    _clientStream.Close(1);
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gO());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
                try
                {
                    // The player TcpClient is disposed only when its stream exists, that is after
                    // Relay has called GetStream.
                    _client.Dispose();
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gO());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                }
            }
            // Must precede the Stop call: Stop waits for _closed while a relay thread exists and
            // would otherwise spin on this thread.
            _closed = true;
            if (!_stopped)
            {
                Stop(_clientId);
            }
        }

        /// <summary>
        /// args holds the address, remote port and local port; a parse failure is printed and Start
        /// returns without calling Stop.
        /// </summary>
        public void Start(string[] args)
        {
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.go());
            try
            {
                _endpoint = new TcpEndpoint(args[0], args[1], args[2]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.gP());
                Console.WriteLine(ex.Message);
                return;
            }

            //Warten auf Media-Instanz bis zu 2500 ms
            long attempts = 0;
            // At most 100 × 25 ms = 2500 ms of waiting for the player to start.
            while (_player.IsStarted() == false && attempts < 100)
            {
                attempts++;
                Thread.Sleep(25);
            }

            if (_player.IsStarted() == false || _player.HasFailed() == true || _player.IsStopped() == true || _player.IsPlaying == false)
            {
                Stop(_clientId);
                return;
            }

            Listen(_endpoint);
        }

        /// <summary>
        /// Called directly from Start. It listens on the local port on every IPv4 interface,
        /// accepts one player, and starts Relay for that player on a background thread.
        /// </summary>
        private void Listen(object args)
        {
            TcpEndpoint endpoint = (TcpEndpoint)args;

            IPEndPoint ipEndPoint = new(IPAddress.Any, endpoint.LocalPort);
            endpoint.Listener = new TcpListener(ipEndPoint);
            endpoint.Listener.Start();
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gp() + endpoint.RemotePort.ToString() + StringTable.gQ() + endpoint.LocalPort.ToString() + StringTable.CachedString063());

            // Listener was just assigned, so only _running decides the branch here.
            if (_running && endpoint.Listener != null)
            {
                try
                {
                    //TCP-Stream von Player warten
                    _client = endpoint.Listener.AcceptTcpClient();
                    // 1000 ms timeouts and a zero linger on the player connection, matching the
                    // socket version.
                    _client.ReceiveTimeout = 1000;
                    _client.SendTimeout = 1000;
                    _client.LingerState = new LingerOption(enable: true, seconds: 0);

                    object parameter = new TcpConnectionState
                    {
                        Endpoint = endpoint,
                        ClientConnection = _client
                    };

                    _relayThread = new Thread(Relay)
                    {
                        IsBackground = true,
                    };
                    _relayThread.Start(parameter);

                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString709() + endpoint.LocalPort.ToString() + StringTable.gQ() + endpoint.RemotePort.ToString() + StringTable.CachedString063());
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString710());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(ex?.ToString() ?? StringTable.CachedString003());
                    _running = false;
                    Stop(_clientId);
                }
            }
            else
            {
                CloseStreams();
                Stop(_clientId);
            }
        }

        /// <summary>
        /// Gets the player stream, then opens a new TcpClient to the host from
        /// StringTable.CachedString221() on the remote port. Unlike the socket version, it does not
        /// wait for the player before connecting; the loop checks the player on every pass.
        /// </summary>
        private void Relay(object args)
        {
            TcpConnectionState state = (TcpConnectionState)args;
            _client = state.ClientConnection;
            _clientStream = _client.GetStream();

            //TCP Client (=Player) zu Server
            try
            {
                TcpClient tcpClient = new(StringTable.CachedString221(), _endpoint.RemotePort);
                _serverStream = tcpClient.GetStream();
            }
            catch (Exception)
            {
                CloseStreams();
                Stop(_clientId);
                return;
            }

            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString711());
            byte[] buffer = new byte[4096];
            long errors = 0;
            long idleLoops = 0;

            while (errors < 50 && _running)
            {
                if (_player == null || _player.HasFailed() == true || _player.IsStarted() == false)
                {
                    break; //Player stopped => Empfang beenden
                }
                idleLoops++;

                int bytes;
                try
                {
                    // DataAvailable guards the read so Read does not wait for data. bytes is
                    // assigned inside the condition, so the write only sees a nonzero count.
                    if (_clientStream.CanRead && _clientStream.DataAvailable && (bytes = _clientStream.Read(buffer)) != 0)
                    {
                        _serverStream.Write(buffer, 0, bytes);
                    }
                }
                catch (IOException)
                {
                    // NetworkStream reports socket failures and timeouts as IOException, so each
                    // one counts toward the 50-error limit.
                    errors++;
                }

                int bytes2;
                try
                {
                    // Server-to-player direction; _lastActivity is refreshed only here.
                    if (_serverStream.CanRead && _serverStream.DataAvailable && (bytes2 = _serverStream.Read(buffer)) != 0)
                    {
                        _clientStream.Write(buffer, 0, bytes2);
                        _lastActivity = DateTime.UtcNow; //Inaktivitäts-Timer für KF_0035 => nur in dieser Richtung zu Prüfzwecken
                    }
                }
                catch (IOException)
                {
                    errors++;
                }

                if (_running)
                {
                    // 1 ms between passes keeps the latency low at the cost of more frequent
                    // polling.
                    Thread.Sleep(1);
                }
            }

            // Streams are closed whatever ended the loop. CloseStreams normally calls Stop, so the
            // call below runs only if _stopping is still false.
            CloseStreams();
            if (!_stopping)
            {
                Stop(_clientId);
            }
        }

        /// <summary>
        /// Parses the address and ports with the same rules as SocketEndpoint. The Listener is
        /// created in Listen and stopped in Stop.
        /// </summary>
        private class TcpEndpoint
        {
            public IPAddress Address;

            public ushort RemotePort;

            public ushort LocalPort;

            public TcpListener Listener;

            public TcpEndpoint(string address, string remotePort, string localPort)
            {
                Address = IPAddress.Parse(address);
                RemotePort = ushort.Parse(remotePort, NumberStyles.Integer, CultureInfo.InvariantCulture);
                LocalPort = ushort.Parse(localPort, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Thread argument for Relay, which takes only ClientConnection from it.
        /// </summary>
        private class TcpConnectionState
        {
            public TcpEndpoint Endpoint;

            public TcpClient ClientConnection;
        }
    }
}
