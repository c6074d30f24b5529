using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Streaming
{
    public class ConnectionAcceptor : IDisposable
    {
        private TcpListener listener;
        private readonly int port;
        private CancellationTokenSource cts;
        private Task acceptTask;
        private bool disposed;

        public ConnectionAcceptor(int port)
        {
            this.port = port;
        }

        public bool Start()
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start(10);
                cts = new CancellationTokenSource();
                acceptTask = Task.Run(() => AcceptLoop(cts.Token));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task AcceptLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using TcpClient client = await listener.AcceptTcpClientAsync(token);
                    string remoteEndPoint = client.Client.RemoteEndPoint?.ToString();
                    client.Close();
                }
                catch (OperationCanceledException)
                {
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception)
                {
                    await Task.Delay(500, token);
                }
            }
        }

        public void Stop()
        {
            try
            {
                cts?.Cancel();
                acceptTask?.Wait(TimeSpan.FromSeconds(2));
            }
            catch
            {
            }

            listener?.Stop();
            listener = null;
        }

        public void Dispose()
        {
            StopAsync().GetAwaiter().GetResult();
            cts?.Dispose();
            acceptTask?.Dispose();
        }

        public void DisposeResources()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;

            cts?.Cancel();
            listener?.Stop();

            try
            {
                Task running = acceptTask;
                if (running != null) running.GetAwaiter().GetResult();
            }
            catch
            {
            }

            cts?.Dispose();
            acceptTask?.Dispose();
        }

        public async Task StopAsync()
        {
            try
            {
                cts?.Cancel();

                if (acceptTask != null)
                {
                    await Task.WhenAny(acceptTask, Task.Delay(TimeSpan.FromSeconds(2))).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    listener?.Stop();
                }
                catch
                {
                }

                listener = null;
                cts?.Dispose();
                cts = null;
            }
        }
    }
}
