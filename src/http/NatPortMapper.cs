/*
 * Creates and removes router port forwards over UPnP for the configured servers' ports and, when
 * SSL is on, for the HTTPS port. One discovered NAT device sits in a static field shared by all
 * instances. The range methods discover it on first use, while the single-port methods expect an
 * earlier discovery. Each mapping uses the same external and internal port, a 600-second lifetime
 * and the caller's protocol and description. The range methods return overall success and continue
 * past single failures, whereas the single-port methods only write failures to debug output.
 */
using Open.Nat;
using System.Diagnostics;
using System.Data;
using SAT_IP_Transcoder.main;

using System.Windows;
using System.Runtime.ConstrainedExecution;

namespace SAT_IP_Transcoder.http
{    
    public class NatPortMapper
    {
        /// <summary>
        /// Static, so a device found through one instance is reused by every other instance.
        /// </summary>
        private static NatDevice? _device=null;
        /// <summary>
        /// Lifetime in seconds passed to every Mapping this class creates or deletes.
        /// </summary>
        private int timeoutInSeconds = 600;

        public async Task<bool> FindNatDevice()
        {
            try
            {
                var discoverer = new NatDiscoverer();
                // Discovery is cancelled after 5000 ms; that case and any other exception return
                // false, as does a null device.
                using (var cts = new CancellationTokenSource(5000))
                {
                    
                    _device = await discoverer.DiscoverDeviceAsync(PortMapper.Upnp, cts); // Timeout = 5s

                }
                if (_device == null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<bool> OpenPortRange(Open.Nat.Protocol protocol, string description)
        {
            //ip -> liste von ports
            var servers = Singleton.Instanz.GetServers();
            var portsToOpen = servers.Select(s => s.port).ToList();

            //we don't write strategies-ports into UPNP and ports
            var secureStreamingStrategy = Singleton.Instanz.GetConfig().Settings.SecureStreamingStrategy;
            foreach (var server in servers)
            {
                var portClosingStrategy = server.portClosingStrategy;
                //Remove KillAtVlcDisconnect-port
                if (portClosingStrategy.ToLower() == "killatvlcdisconnect" ||
                   portClosingStrategy.ToLower() == "killatanyexit")
                {
                    
                    portsToOpen.Remove(server.port);
                }
                //Remove Secure-Streaming-Strategies
                else if (!string.IsNullOrEmpty(secureStreamingStrategy) &&
                        !secureStreamingStrategy.Equals(SAT_IP_Transcoder.model.SecureStreamingStrategies.KeepOriginal))
                {
                    portsToOpen.Remove(server.port);
                }
            }

            // The HTTPS port is added after filtering, so it is mapped even if a server on the
            // same port was removed; servers "8000" and "8001" with 8001 on KillAtAnyExit and SSL
            // on "443" give "8000", "443".
            if (Singleton.Instanz.GetConfig().Settings.UseSsl)
            {
                var httpsPort = Singleton.Instanz.GetConfig().Settings.HttpsPort;
                if (!portsToOpen.Contains(httpsPort))
                    portsToOpen.Add(httpsPort);
            }

            // Discovery runs only when no device is cached; if it fails nothing is mapped, and
            // with SSL on the user is told the HTTPS port cannot be opened.
            if (_device == null && !await FindNatDevice())
            {

                if (Singleton.Instanz.GetConfig().Settings.UseSsl)
                    ShowSslPortErrorWindow("SSL aktiviert, aber UPnP ist deaktiviert. Der HTTPS-Port kann nicht automatisch im Router geöffnet werden.");

                return false;
            }

            bool allSuccessful = true;

            foreach (var port in portsToOpen)
            {
                try
                {
                    // Non-numeric ports are skipped without counting as a failure.
                    if (!int.TryParse(port, out _))
                        continue; 
                    var mapping = new Mapping(protocol, int.Parse(port), int.Parse(port), timeoutInSeconds, description);
                    await _device.CreatePortMapAsync(mapping);
                }
                catch (Exception ex)
                {
                    // A failed port makes the result false but the loop goes on; only a failure on
                    // the HTTPS port with SSL on raises a message box.
                    allSuccessful = false;
                    if (Singleton.Instanz.GetConfig().Settings.UseSsl
                        && port == Singleton.Instanz.GetConfig().Settings.HttpsPort)
                    {
                        ShowSslPortErrorWindow(
                            $"SSL aktiviert, aber HTTPS-Port {port} konnte nicht geöffnet werden. " +
                            $"Er muss im Router manuell weitergeleitet werden. " +
                            $"Fehler: {ex?.Message ?? "Unbekannt"}"
                        );
                    }
                }
                
            }

            return allSuccessful;
        }

        public async Task<bool> ClosePortRange(Open.Nat.Protocol protocol, string description)
        {
            var servers = Singleton.Instanz.GetServers();
            // Unlike opening, no strategy filtering happens here, so every server port is targeted
            // for removal.
            var portsToClose = servers.Select(s => s.port).ToList();

            // HTTPS-Port immer dazu, falls SSL aktiv (UPnP kann die 443 ggf. nicht öffnen)
            if (Singleton.Instanz.GetConfig().Settings.UseSsl)
            {
                var httpsPort = Singleton.Instanz.GetConfig().Settings.HttpsPort;
                if (!portsToClose.Contains(httpsPort))
                    portsToClose.Add(httpsPort);
            }

            try
            {
                if (_device == null && !await FindNatDevice())
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            bool allSuccessful = true;

            foreach (var port in portsToClose)
            {
                try
                {
                    // A non-numeric port makes int.Parse throw, which is caught below and counted
                    // as a failure like any mapping error.
                    var mapping = new Mapping(protocol, int.Parse(port), int.Parse(port), timeoutInSeconds, description);
                    await _device.DeletePortMapAsync(mapping);
                }
                catch(MappingException ex)
                {
                    allSuccessful = false;
                }
                catch (Exception ex)
                {
                    allSuccessful = false;
                }
            }
            return allSuccessful;
        }

        /// <summary>
        /// Needs a device from an earlier discovery; without one, the null access throws, the
        /// exception is caught and only logged, and the caller gets no failure signal.
        /// </summary>
        internal async Task CloseSinglePort(Protocol protocol, string description, int port)
        {
            try
            {
                var mapping = new Mapping(protocol, port, port, timeoutInSeconds, description);
                await _device.DeletePortMapAsync(mapping);
            }
            catch (MappingException ex)
            {
                Debug.WriteLine($"-> Exeption in CloseSinglePort: {ex.Message}");      
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"-> Exeption in CloseSinglePort: {ex.Message}");
            }
        }

        /// <summary>
        /// Same conditions as CloseSinglePort: no discovery here, and errors reach only the debug
        /// output.
        /// </summary>
        internal async Task OpenSinglePort(Protocol protocol, string description, int port)
        {
            try
            {
                var mapping = new Mapping(protocol, port, port, timeoutInSeconds, description);
                await _device.CreatePortMapAsync(mapping);
            }
            catch (MappingException ex)
            {
                Debug.WriteLine($"-> Exeption in OpenSinglePort: {ex.Message}");
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"-> Exeption in OpenSinglePort: {ex.Message}");
            }
        }

        /// <summary>
        /// Shows a modal error box that blocks until the user presses OK.
        /// </summary>
        private void ShowSslPortErrorWindow(string errorMessage)
        {
            MessageBox.Show(
                errorMessage,
                "Fehler",
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );
        }
    }
}
