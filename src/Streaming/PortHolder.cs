using System;
using System.Net;
using System.Net.Sockets;

namespace Streaming
{
    public class PortHolder : IDisposable
    {
        private TcpListener listener;
        private readonly int port;

        public PortHolder(int port)
        {
            this.port = port;
        }

        public bool Start()
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start(1);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Stop()
        {
            listener?.Stop();
        }

        public bool EnsureStarted()
        {
            if (listener == null || !listener.Server.IsBound)
            {
                return Start();
            }
            return true;
        }

        public void Dispose()
        {
            listener?.Stop();
        }
    }
}
