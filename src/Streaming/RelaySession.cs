using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.Resources;

namespace Streaming
{
    class RelaySession
    {
        private bool stopped;
        class ListenerConfig
        {
            public IPAddress Address;
            public ushort ListenPort;
            public ushort TargetPort;
            public TcpListener listener;

            public ListenerConfig(string address, string listenPort, string targetPort)
            {
                Address = IPAddress.Parse(address);
                ListenPort = ushort.Parse(listenPort, NumberStyles.Integer, CultureInfo.InvariantCulture);
                TargetPort = ushort.Parse(targetPort, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
        }
        class ClientContext
        {
            public ListenerConfig Config;
            public TcpClient Client;
        }
        private RelaySession.ListenerConfig config;

        public DateTime LastActivityUtc()
        {
            return this.lastActivity;
        }

        private ChannelPlayer player;
        private string channelKey;
        private string sourceTag;
        private byte slot;
        private bool running = true;
        private DateTime lastActivity = DateTime.UtcNow;
        private Thread relayThread;

        public bool IsStopped()
        {
            return this.stopped;
        }

        public ChannelPlayer GetPlayer()
        {
            return this.player;
        }

        public void SetPlayer(ChannelPlayer player)
        {
            this.player = player;
        }

        public bool IsRunning()
        {
            return this.running;
        }

        public string GetChannelKey()
        {
            return this.channelKey;
        }

        public string GetSourceTag()
        {
            return this.sourceTag;
        }

        public byte GetSlot()
        {
            return this.slot;
        }

        private TcpClient client;
        private TcpClient target;

        public RelaySession(string channelKey, string sourceTag, byte slot)
        {
            this.channelKey = channelKey;
            this.sourceTag = sourceTag;
            this.slot = slot;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void StopForKey(string key)
        {
            if (!key.Equals(this.channelKey) && !key.Equals(StringTable.dO()))
            {
                return;
            }
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gl() + this.config.ListenPort.ToString() + StringTable.CachedString224() + this.config.TargetPort.ToString());
            this.running = false;
            if (this.stopped)
            {
                SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString712());
                return;
            }
            Thread.Sleep(100);
            if (this.client != null)
            {
                try
                {
                    this.client.Close();
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gO());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine((ex?.ToString()) ?? StringTable.CachedString003());
                }
                this.client.Dispose();
            }
            if (this.target != null)
            {
                try
                {
                    this.target.Close();
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gO());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine((ex?.ToString()) ?? StringTable.CachedString003());
                }
                this.target.Dispose();
            }
            if (this.config.listener != null)
            {
                try
                {
                    this.config.listener.Stop();
                }
                catch (Exception ex)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString713());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine((ex?.ToString()) ?? StringTable.CachedString003());
                }
                this.config.listener.Dispose();
                this.config.listener = null;
            }
            if (this.relayThread != null)
            {
                this.relayThread.Join();
            }
            this.client = null;
            this.target = null;
            this.stopped = true;
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gN());
        }

        public void StartFromArgs(string[] args)
        {
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.go());
            try
            {
                this.config = new RelaySession.ListenerConfig(args[0], args[1], args[2]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(StringTable.gP());
                Console.WriteLine(ex.Message);
                return;
            }
            this.Listen(this.config);
        }

        private void Listen(object state)
        {
            ListenerConfig listenerConfig = (ListenerConfig)state;
            TcpListener ts = listenerConfig.listener = new TcpListener(IPAddress.Any, listenerConfig.TargetPort);
            ts.Server.LingerState = new LingerOption(true, 0);
            ts.ExclusiveAddressUse = false;
            ts.Start();
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.gp() + listenerConfig.TargetPort.ToString() + StringTable.gQ() + listenerConfig.ListenPort.ToString() + StringTable.CachedString063());
            try
            {
                if (this.running && ts != null)
                {
                    try
                    {
                        TcpClient tcpClient = ts.AcceptTcpClient();
                        tcpClient.Client.LingerState = new LingerOption(true, 0);
                        this.relayThread = new Thread(this.Relay);
                        this.relayThread.Priority = ThreadPriority.Highest;
                        Thread thread = this.relayThread;
                        ClientContext context = new ClientContext();
                        context.Config = listenerConfig;
                        context.Client = tcpClient;
                        thread.Start(context);
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString709() + listenerConfig.TargetPort.ToString() + StringTable.gQ() + listenerConfig.ListenPort.ToString() + StringTable.CachedString063());
                    }
                    catch (Exception ex2)
                    {
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString710());
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine((ex2?.ToString()) ?? StringTable.CachedString003());
                        this.StopForKey(this.channelKey);
                        return;
                    }
                }
                else
                {
                    throw new Exception(StringTable.GetString714());
                }
            }
            catch (Exception ex3)
            {
                SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString715());
                SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine((ex3?.ToString()) ?? StringTable.CachedString003());
                this.running = false;
                this.StopForKey(this.channelKey);
            }
            finally
            {
                try
                {
                    listenerConfig.listener.Stop();
                }
                catch (Exception ex4)
                {
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString713());
                    SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine((ex4?.ToString()) ?? StringTable.CachedString003());
                }
            }
        }

        private void Relay(object state)
        {
            if (!this.running)
            {
                return;
            }
            ClientContext context = (ClientContext)state;
            this.client = context.Client;
            this.client.ReceiveTimeout = 8000;
            this.client.SendTimeout = 8000;
            this.client.LingerState = new LingerOption(false, 8);
            this.client.Client.LingerState = new LingerOption(false, 8);
            RelaySession.ListenerConfig listenerConfig = context.Config;
            SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString711());
            using (NetworkStream clientStream = this.client.GetStream())
            {
                try
                {
                    this.target = new TcpClient(StringTable.CachedString221(), listenerConfig.ListenPort);
                }
                catch (SocketException)
                {
                    this.running = false;
                    return;
                }
                this.target.Client.LingerState = new LingerOption(true, 0);
                using (NetworkStream targetStream = this.target.GetStream())
                {
                    targetStream.Socket.LingerState = new LingerOption(true, 0);
                    int waited;
                    for (waited = 0; !this.player.IsStarted() && waited < 2000; waited++)
                    {
                        Thread.Sleep(1);
                    }
                    try
                    {
                        listenerConfig.listener.Stop();
                    }
                    catch (Exception ex)
                    {
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine(StringTable.GetString713());
                        SAT_IP_Transcoder.main.Singleton.Instanz.WriteLine((ex?.ToString()) ?? StringTable.CachedString003());
                    }
                    if (!this.running)
                    {
                        return;
                    }
                    listenerConfig.listener.Server.Close();
                    byte[] clientBuffer = new byte[4096];
                    byte[] targetBuffer = new byte[4096];
                    while (this.running)
                    {
                        if (this.running && clientStream.DataAvailable)
                        {
                            try
                            {
                                int bytesRead = clientStream.Read(clientBuffer, 0, clientBuffer.Length);
                                targetStream.Write(clientBuffer, 0, bytesRead);
                                targetStream.Flush();
                                this.lastActivity = DateTime.UtcNow;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (this.running && targetStream.DataAvailable)
                        {
                            try
                            {
                                int bytesReturned = targetStream.Read(targetBuffer, 0, targetBuffer.Length);
                                clientStream.Write(targetBuffer, 0, bytesReturned);
                                clientStream.Flush();
                                this.lastActivity = DateTime.UtcNow;
                            }
                            catch (Exception)
                            {
                                Thread.Sleep(5);
                            }
                        }
                        if (this.running)
                        {
                            Thread.Sleep(2);
                        }
                    }
                    return;
                }
            }
        }
    }
}
