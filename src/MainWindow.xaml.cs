/*
 * Runs the application's main window: a live CPU and memory gauge, a running-stream counter, a
 * status link, and menu items that open tool windows and run checks against the local server. Two
 * DispatcherTimers drive the display: one is started by InitializeSystemMonitor for the
 * performance counters, and one by the Loaded handler for the stream count. Each tool window has a
 * field holding its instance and an Is...Open flag whose setter also announces the matching
 * CanOpen... property, so a repeat menu click activates the open window instead of creating a
 * second one. Configuration, ports, the certificate and the API host all come from
 * main.Singleton.Instanz. The first close request is cancelled and replaced by an ordered
 * asynchronous shutdown of streams, ports and the API host, which ends in
 * Application.Current.Shutdown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
using App.Resources;
using QRCoder;
using SAT_IP_Transcoder.http;
using SAT_IP_Transcoder.model;
using SAT_IP_Transcoder.scan;
using LibVLCSharp.Shared;
using SAT_IP_Transcoder.lib;
using Streaming;

namespace SAT_IP_Transcoder
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Fires every second once the window has loaded and refreshes the stream count; it is
        /// created in MainWindow_Loaded, not in the constructor.
        /// </summary>
        private DispatcherTimer _updateTimer;
        /// <summary>
        /// Drives SystemMonitor_Tick once per second; it stays null when the performance counters
        /// cannot be created, and the null-conditional Stop in OnClosed allows for that.
        /// </summary>
        private DispatcherTimer _systemMonitorTimer;
        /// <summary>
        /// Rate counter for total processor time; it needs an earlier NextValue sample before its
        /// readings mean anything, and InitializeSystemMonitor takes that sample.
        /// </summary>
        private PerformanceCounter _cpuCounter;
        /// <summary>
        /// Reads the percentage of committed memory in use, not free memory; UpdateMemoryDisplay
        /// takes its value directly as a 0 to 100 figure.
        /// </summary>
        private PerformanceCounter _memoryCounter;
        /// <summary>
        /// Set on the first pass through OnClosing, so a later Closing event returns early and lets
        /// the window close instead of cancelling and repeating the cleanup.
        /// </summary>
        private bool _isShuttingDown = false;

        // === Window Management ===
        private PlayerWindow _activeVlcWindow = null;
        /// <summary>
        /// Each active-window field holds the instance its menu item opened, so a repeat click can
        /// call Activate on it; that window's Closed handler sets the field back to null.
        /// </summary>
        private QrWindow _activeQrWindow = null;
        private ChannelListWindow _activeTranscoderWindow = null;
        private SettingsWindow2 _activePortStrategyWindow = null;

        // === Neue Properties ===
        private bool _isStreamViewerOpen = false;
        /// <summary>
        /// Backing fields for the Is...Open properties; write to them through the properties so
        /// that the CanOpen... notifications fire.
        /// </summary>
        private bool _isQrWindowOpen = false;
        private bool _isPortStrategyWindowOpen = false;
        private bool _isTranscoderWindowOpen = false;
        private bool _isChannelsWindowOpen = false;

        /// <summary>
        /// InitializeComponent must run first because InitializeSystemMonitor and SetupDynamicLink
        /// write to named XAML elements such as CpuBarScale and StatusHyperlink.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            InitializeSystemMonitor();
            SetupDynamicLink();
        }

        // === Property Getters/Setters mit PropertyChanged ===

        public bool IsStreamViewerOpen
        {
            get => _isStreamViewerOpen;
            // The change for CanOpenStreamViewer is raised here too because that property is
            // computed from this flag and has no setter of its own to announce it.
            set
            {
                _isStreamViewerOpen = value;
                OnPropertyChanged(nameof(IsStreamViewerOpen));
                OnPropertyChanged(nameof(CanOpenStreamViewer));
            }
        }

        public bool IsQrWindowOpen
        {
            get => _isQrWindowOpen;
            // Same pattern as the stream viewer flag: the value and its negation, CanOpenQrWindow,
            // are announced together.
            set
            {
                _isQrWindowOpen = value;
                OnPropertyChanged(nameof(IsQrWindowOpen));
                OnPropertyChanged(nameof(CanOpenQrWindow));
            }
        }

        public bool IsPortStrategyWindowOpen
        {
            get => _isPortStrategyWindowOpen;
            set
            {
                _isPortStrategyWindowOpen = value;
                OnPropertyChanged(nameof(IsPortStrategyWindowOpen));
                OnPropertyChanged(nameof(CanOpenPortStrategyWindow));
            }
        }

        public bool IsTranscoderWindowOpen
        {
            get => _isTranscoderWindowOpen;
            set
            {
                _isTranscoderWindowOpen = value;
                OnPropertyChanged(nameof(IsTranscoderWindowOpen));
                OnPropertyChanged(nameof(CanOpenTranscoderWindow));
            }
        }

        public bool IsChannelsWindowOpen
        {
            get => _isChannelsWindowOpen;
            set
            {
                _isChannelsWindowOpen = value;
                OnPropertyChanged(nameof(IsChannelsWindowOpen));
                OnPropertyChanged(nameof(CanOpenChannelsWindow));
            }
        }

        // === Enable/Disable Getter für Menüpunkte ===

        public bool CanOpenStreamViewer => !IsStreamViewerOpen;
        /// <summary>
        /// Each CanOpen... property is the negation of its Is...Open flag; having no backing field,
        /// it relies on the flag's setter to raise its PropertyChanged.
        /// </summary>
        public bool CanOpenQrWindow => !IsQrWindowOpen;
        public bool CanOpenPortStrategyWindow => !IsPortStrategyWindowOpen;
        public bool CanOpenTranscoderWindow => !IsTranscoderWindowOpen;
        public bool CanOpenChannelsWindow => !IsChannelsWindowOpen;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // === Event Handlers mit Window-Management ===

        // Transcoder Window

        private void MenuTranscoderWindow_Click(object sender, RoutedEventArgs e)
        {
            // A second click while the channel list window is open only brings that window to the
            // front; the null-conditional covers a flag that is set while no instance exists.
            if (IsTranscoderWindowOpen)
            {
                _activeTranscoderWindow?.Activate();
                return;
            }

            // The flag is raised before the window is built. The Closed handler clears both the
            // field and the flag, so reopening works after the user closes the window. Show is
            // non-modal and no Owner is set.
            IsTranscoderWindowOpen = true;
            _activeTranscoderWindow = new ChannelListWindow();
            _activeTranscoderWindow.Closed += (s, args) =>
            {
                _activeTranscoderWindow = null;
                IsTranscoderWindowOpen = false;
            };
            _activeTranscoderWindow.Show();
        }

        private void InitializeSystemMonitor()
        {
            try
            {
                // Opening a counter can throw, for example when the category is unavailable or
                // access is denied; the catch then hides both indicators, and the timer is never
                // started.
                _cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                _cpuCounter.NextValue(); // First call returns 0, so initialize

                // The committed-bytes counter is primed the same way as the processor counter, so
                // the first tick shows a real value.
                _memoryCounter = new PerformanceCounter("Memory", "% Committed Bytes In Use");
                _memoryCounter.NextValue();

                _systemMonitorTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(1000) // Update every second
                };
                _systemMonitorTimer.Tick += SystemMonitor_Tick;

                // Set initial scaleX to 0.25 (25% of bar width)
                CpuBarScale.ScaleX = 0.25;
                // Both bars start at a quarter of their width until the first tick, one second
                // later, animates them to the measured values.
                MemoryBarScale.ScaleX = 0.25;

                // Started last, so the tick handler only ever runs after both counters exist.
                _systemMonitorTimer.Start();
            }
            catch (Exception ex)
            {
                // If performance counters fail (non-Windows or permissions issue)
                CpuIndicator.Visibility = Visibility.Collapsed;
                MemoryIndicator.Visibility = Visibility.Collapsed;
            }
        }

        private void SystemMonitor_Tick(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from either counter are swallowed and the timer keeps firing; because
                // the CPU read comes first, a failure there also skips the memory update for that
                // tick.
                float cpuUsage = _cpuCounter.NextValue();
                UpdateCpuDisplay(cpuUsage);

                float availableMemory = _memoryCounter.NextValue();
                UpdateMemoryDisplay(availableMemory);
            }
            catch (Exception ex)
            {
                // Silently fail if counters are no longer available
            }
        }

        private void UpdateCpuDisplay(float cpuUsage)
        {
            // Worked example: a reading of 65.34 shows as "65.3%", falls in the 50 to 80 band and
            // turns orange, and the bar scales to 0.6534 of its width. The comparisons are strict
            // less-than, so exactly 50 is already orange and exactly 80 is red.
            CpuPercentageText.Text = $"{cpuUsage:F1}%";

            // Determine color based on CPU usage
            Color targetColor;
            if (cpuUsage < 50)
                targetColor = Color.FromRgb(76, 175, 80);      // Green
            else if (cpuUsage < 80)
                targetColor = Color.FromRgb(255, 152, 0);      // Orange
            else
                targetColor = Color.FromRgb(244, 67, 54);      // Red

            // A new brush on each tick changes the text colour at once; only the bar's colour is
            // animated.
            CpuPercentageText.Foreground = new SolidColorBrush(targetColor);

            // Animate the bar scale from left edge (0% to 100%)
            double targetScale = cpuUsage / 100.0;
            AnimateBar(CpuBarScale, CpuBar, targetScale, targetColor);
        }

        private void UpdateMemoryDisplay(float memoryUsage)
        {
            MemoryPercentageText.Text = $"{memoryUsage:F1}%";

            // Determine color based on memory usage
            Color targetColor;
            // Memory uses wider bands than CPU: below 60 is blue, below 85 is orange, and anything
            // else is red. A reading of 85.0 therefore shows red and scales the bar to 0.85.
            if (memoryUsage < 60)
                targetColor = Color.FromRgb(33, 150, 243);     // Blue
            else if (memoryUsage < 85)
                targetColor = Color.FromRgb(255, 152, 0);      // Orange
            else
                targetColor = Color.FromRgb(244, 67, 54);      // Red

            MemoryPercentageText.Foreground = new SolidColorBrush(targetColor);

            // Animate the bar scale from left edge (0% to 100%)
            double targetScale = memoryUsage / 100.0;
            AnimateBar(MemoryBarScale, MemoryBar, targetScale, targetColor);
        }

        private void AnimateBar(ScaleTransform scaleTransform, Rectangle bar, double targetValue, Color targetColor)
        {
            // Animate scale
            var scaleAnimation = new DoubleAnimation
            {
                To = targetValue,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            // The animation sets only To, so each run starts from the current animated ScaleX. A
            // new BeginAnimation on the same property replaces the running one, which lets the 300
            // ms animations chain from tick to tick without jumping.
            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnimation);

            // Animate color
            var colorAnimation = new ColorAnimation
            {
                To = targetColor,
                Duration = TimeSpan.FromMilliseconds(300)
            };
            // Animating Fill in place needs the bar's Fill to be an unfrozen SolidColorBrush; an
            // exception here would reach SystemMonitor_Tick and be swallowed there.
            bar.Fill.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
        }

        private void MenuPortStrategy_Click(object sender, RoutedEventArgs e)
        {
            if (IsPortStrategyWindowOpen)
            {
                _activePortStrategyWindow?.Activate();
                return;
            }

            // The flag is set before the configuration check so it covers the whole attempt; with
            // no configuration, the else branch resets both field and flag and nothing opens.
            IsPortStrategyWindowOpen = true;
            var config = main.Singleton.Instanz.GetConfig();
            if (config != null)
            {
                _activePortStrategyWindow = new SettingsWindow2(main.Singleton.Instanz.GetConfig());
                // Owner keeps the dialog above this window. ShowDialog blocks until the dialog
                // closes, and by then the Closed handler has already cleared the field and the
                // flag.
                _activePortStrategyWindow.Owner = this;
                _activePortStrategyWindow.Closed += (s, args) =>
                {
                    _activePortStrategyWindow = null;
                    IsPortStrategyWindowOpen = false;
                };
                _activePortStrategyWindow.ShowDialog();
            }
            else
            {
                _activePortStrategyWindow = null;
                IsPortStrategyWindowOpen = false;
            }
        }

        private void MenuQrWindow_Click(object sender, RoutedEventArgs e)
        {
            if (IsQrWindowOpen)
            {
                _activeQrWindow?.Activate();
                return;
            }

            IsQrWindowOpen = true;

            // The certificate is expected in the ssl subfolder of the configuration directory,
            // under the file name from Constants.certificate_name.
            var sslDirectory = System.IO.Path.Combine(main.Singleton.Instanz.ConfigDirectory, Constants.directory_ssl);
            var certPath = System.IO.Path.Combine(sslDirectory, Constants.certificate_name); // Store certs in config directory

            var config = main.Singleton.Instanz.GetConfig();
            if (config != null)
            {
                string certPassword = config.Settings.CertPass;

                X509Certificate2 cert;
                try
                {
                    // EphemeralKeySet keeps the private key in memory instead of writing it to a
                    // key store. A wrong CertPass or a missing file throws; the error is shown and
                    // the open state is reset before returning.
                    cert = new X509Certificate2(certPath, certPassword, X509KeyStorageFlags.EphemeralKeySet);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error loading certificate: {ex.Message}", Constants.error, MessageBoxButton.OK, MessageBoxImage.Error);
                    _activeQrWindow = null;
                    IsQrWindowOpen = false;
                    return;
                }

                // Exporting as X509ContentType.Cert gives the DER-encoded public certificate
                // without the private key, so only public material goes into the QR code.
                byte[] certPubBytes = cert.Export(X509ContentType.Cert);
                string b64CertPub = Convert.ToBase64String(certPubBytes);

                using var qrGen = new QRCodeGenerator();
                // The Base64 text is encoded at the lowest error-correction level, which leaves
                // the most room for data, and rendered as a PNG with 30 pixels per module.
                using var qrData = qrGen.CreateQrCode(b64CertPub, QRCodeGenerator.ECCLevel.L);
                using var qrCode = new PngByteQRCode(qrData);
                byte[] qrBytes = qrCode.GetGraphic(30);

                // QrWindow receives the finished PNG bytes; as with the other dialogs, its Closed
                // handler clears the field and the flag.
                _activeQrWindow = new QrWindow(qrBytes);
                _activeQrWindow.Owner = this;
                _activeQrWindow.Closed += (s, args) =>
                {
                    _activeQrWindow = null;
                    IsQrWindowOpen = false;
                };
                _activeQrWindow.ShowDialog();
            }
            else
            {
                _activeQrWindow = null;
                IsQrWindowOpen = false;
            }
        }

        public void UpdateSslMenuVisibility()
        {
            // Comparing with true makes a missing configuration or settings object count as SSL
            // off, which hides both menu items.
            bool useSsl = main.Singleton.Instanz.GetConfig()?.Settings?.UseSsl == true;
            Visibility sslMenuVisibility = useSsl
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Each named menu item is checked for null before its visibility is set.
            if (MenuRegisterHttpsAcl != null)
                MenuRegisterHttpsAcl.Visibility = sslMenuVisibility;

            if (MenuCheckSslConnection != null)
                MenuCheckSslConnection.Visibility = sslMenuVisibility;
        }

        /// <summary>
        /// Runs after the XAML tree has loaded, so the count timer and the SSL menu state are set
        /// up only once their elements exist.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize and start the timer
            _updateTimer = new DispatcherTimer();
            _updateTimer.Interval = TimeSpan.FromSeconds(1);
            _updateTimer.Tick += UpdateTranscoderCount;
            _updateTimer.Start();

            UpdateSslMenuVisibility();
        }

        private void UpdateTranscoderCount(object sender, EventArgs e)
        {
            // Reads the stream collection of the StreamManager singleton on the UI thread every
            // second. A count below 4 shows in black and 4 or more in red, so 3 is black and 4 is
            // red.
            int count = StreamManager.GetInstance().GetStreams().Count;
            TranscoderCountText.Text = count.ToString();

            // Change color based on count
            TranscoderCountText.Foreground = count < 4 ?
                Brushes.Black : Brushes.Red;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stops the monitor timer and releases both counters; the null-conditionals cover the
            // case where InitializeSystemMonitor failed before creating them.
            _systemMonitorTimer?.Stop();
            _cpuCounter?.Dispose();
            _memoryCounter?.Dispose();
            base.OnClosed(e);
        }

        //////////////////////////////////////////////////////////////////
        ///MENU
        private async void MenuDocumentation_Click(object sender, RoutedEventArgs e)
        {
            string documentationPath = Constants.documentationURL;

            try
            {
                // UseShellExecute lets the shell open the documentation URL with its default
                // handler instead of trying to start it as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = documentationPath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening documentation: {ex.Message}",
                              Constants.appName,
                              MessageBoxButton.OK,
                              MessageBoxImage.Error);
            }
        }

        private async void MenuTestStream_Click(object? sender, RoutedEventArgs e)
        {
            var config = main.Singleton.Instanz.GetConfig();
            if (config == null) return;

            // The stream test goes through the local HTTP API, so it is refused with a message
            // when HTTP is switched off in the settings.
            if (!config.Settings.UseHttp)
            {
                MessageBox.Show(Constants.menu_StreamTestHTTPError, StringTable.GetString761(), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Prevent multiple windows
            if (IsStreamViewerOpen)
            {
                _activeVlcWindow?.Activate();
                return;
            }

            // Set before the network calls, so a second click during the awaits reaches the
            // Activate branch instead of starting a second test.
            IsStreamViewerOpen = true;

            try
            {
                // commandUrl targets the local HttpPort. Both payloads use only the first
                // configured server's id, and First throws on an empty list, which the outer catch
                // reports.
                var commandUrl = StringTable.GetString762() + config.Settings.HttpPort + StringTable.GetString763();
                var loginPayload = Constants.commandBodyPrefix + config.Settings.Servers.First().id + StringTable.GetString765();

                // The Base64 of username:password goes into the Authorization header with the
                // scheme named in Constants.basic; the start and stop requests reuse the same
                // header value.
                string authInfo = config.Settings.Username + ":" + config.Settings.Password;
                var authHeader = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));

                string loginJson;

                // Login to get tsChannel URL
                using (var loginClient = new HttpClient())
                {
                    var loginContent = new StringContent(
                        loginPayload,
                        Encoding.UTF8,
                        Constants.application_json);

                    loginClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue(Constants.basic, authHeader);

                    var loginResponse = await loginClient.PostAsync(commandUrl, loginContent);
                    // The body is read before EnsureSuccessStatusCode, so an error status still
                    // throws, only after reading. On success, the whole response body becomes the
                    // value appended to the channel URL.
                    loginJson = await loginResponse.Content.ReadAsStringAsync();
                    loginResponse.EnsureSuccessStatusCode();
                }

                // Uri.EscapeDataString percent-encodes the login response so it can sit inside the
                // URL; this URL points at the first server's port, not at HttpPort.
                var channelUrl =
                    StringTable.GetString762() + config.Settings.Servers.First().port + StringTable.GetString768() +
                    Uri.EscapeDataString(loginJson);

                // Start streaming
                var port = int.Parse(config.Settings.HttpPort);
                // Whatever status the start request returns, the test goes on to the player; a
                // failed connection throws into the catch below.
                var streamPayload = $"{Constants.commandBodyPrefix + config.Settings.Servers.First().id}{Constants.startCommandBody}";

                using (var streamClient = new HttpClient())
                {
                    var streamContent = new StringContent(streamPayload, Encoding.UTF8, Constants.application_json);

                    streamClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue(Constants.basic, authHeader);

                    await streamClient.PostAsync(commandUrl, streamContent);
                }

                // Create player window
                _activeVlcWindow = new PlayerWindow(channelUrl,
                    config.Settings.Servers.First().id,
                    Constants.menu_StreamTestTranscoder,
                    commandUrl);

                // On close, the open state is cleared first and then a stop command for the first
                // server is posted. The configuration is read again at that moment, and any
                // failure of the stop request is swallowed so closing the player raises no error.
                _activeVlcWindow.Closed += async (s, args) =>
                {
                    _activeVlcWindow = null;
                    IsStreamViewerOpen = false;

                    try
                    {
                        // Stop the stream on the tuner
                        using (var stopClient = new HttpClient())
                        {
                            var stopContent = new StringContent(
                                Constants.commandBodyPrefix + main.Singleton.Instanz.GetConfig().Settings.Servers.First().id + StringTable.GetString1090(),
                                Encoding.UTF8,
                                Constants.application_json);

                            stopClient.DefaultRequestHeaders.Authorization =
                                new System.Net.Http.Headers.AuthenticationHeaderValue(Constants.basic, authHeader);

                            var stopResponse = await stopClient.PostAsync(commandUrl, stopContent);
                            stopResponse.EnsureSuccessStatusCode();
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                // Show is non-modal, so this handler returns while the player runs; the stop
                // request happens later, in the Closed handler.
                _activeVlcWindow.Show();
            }
            catch (Exception ex)
            {
                // Any failure in login or start clears the flag so the menu item works again;
                // _activeVlcWindow is still null here because it is assigned only after both
                // requests have returned.
                IsStreamViewerOpen = false;
                MessageBox.Show($"{Constants.menu_StreamTestError}{ex.Message}",
                    Constants.appName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void MenuSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens modally with the current configuration object; each click builds a new dialog,
            // and ShowDialog keeps it to one at a time.
            var settingsWindow = new SettingsWindow(main.Singleton.Instanz.GetConfig())
            {
                Owner = this
            };

            settingsWindow.ShowDialog();
        }

        private void MenuImportM3u_Click(object sender, RoutedEventArgs e)
        {
            var importWindow = new PlaylistImportWindow
            {
                Owner = this
            };

            importWindow.ShowDialog();
        }

        private void MenuTranscoderSettings_Click(object sender, RoutedEventArgs e)
        {
            var transcoderSettingsWindow = new TranscoderSettingsWindow(main.Singleton.Instanz.GetConfig())
            {
                Owner = this
            };

            transcoderSettingsWindow.ShowDialog();
        }

        private void MenuOpenConfigFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string configDirectory = main.Singleton.Instanz.ConfigDirectory;

                // A null or whitespace path makes CreateDirectory throw, which the catch below
                // reports; a valid path that does not exist yet is created before Explorer opens
                // it.
                if (string.IsNullOrWhiteSpace(configDirectory) || !Directory.Exists(configDirectory))
                {
                    Directory.CreateDirectory(configDirectory);
                }

                Process.Start(new ProcessStartInfo
                {
                    FileName = Constants.explorer,
                    Arguments = Constants.quote + configDirectory + Constants.quote,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening config folder: {ex.Message}",
                                Constants.appName,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void MenuChannels_Click(object sender, RoutedEventArgs e)
        {
            var channelsWindow = new main.ChannelsWindow
            {
                Owner = this
            };

            channelsWindow.ShowDialog();
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            // Builds the version from Major, Minor, Build and Revision in that order, with
            // menu_AboutMessagePt2 between them; a null Version leaves each part empty instead of
            // throwing.
            string message = Constants.menu_AboutMessagePt1 + Assembly.GetExecutingAssembly().GetName().Version?.Major +  Constants.menu_AboutMessagePt2 + Assembly.GetExecutingAssembly().GetName().Version?.Minor + Constants.menu_AboutMessagePt2 + Assembly.GetExecutingAssembly().GetName().Version?.Build + Constants.menu_AboutMessagePt2 + Assembly.GetExecutingAssembly().GetName().Version?.Revision + Constants.menu_AboutMessagePt3;
            MessageBox.Show(message, Constants.menu_About, MessageBoxButton.OK, MessageBoxImage.None);
        }

        private async void MenuChannelScan_Click(object sender, RoutedEventArgs e)
        {
            var settings = main.Singleton.Instanz.GetConfig()?.Settings;
            var servers = settings?.Servers;
            // A missing configuration, settings object or server list, or an empty list, all end
            // in the same message.
            if (servers == null || servers.Count == 0)
            {
                MessageBox.Show(Constants.ChannelScanNoServers, Constants.ChannelScanTitle);
                return;
            }

            var choice = new ServerScanWindow(servers) { Owner = this };
            // The scan continues only when the dialog returned true and a server was actually
            // selected.
            if (choice.ShowDialog() != true || choice.GetSelectedServer() == null)
            {
                return;
            }

            var selected = choice.GetSelectedServer();
            var probe = new SatIpRtspUnicastProbe(selected.Ip, selected.RtspPort)
            {
                CaptureSeconds = 12
            };
        }

        /// <summary>
        /// Runs from the constructor and reads GetConfig().Settings without a null check, so a null
        /// configuration throws while the window is being built.
        /// </summary>
        private void SetupDynamicLink()
        {
            // The host is DnsEntry only when SSL is on and DnsEntry is set, otherwise
            // Constants.localhost. The port is HttpsPort under SSL when set, otherwise HttpPort,
            // otherwise Constants.defaultHttpPort. Example: with SSL off and HttpPort "8080", the
            // link uses the localhost host and port 8080.
            bool useSsl = false;
            if (main.Singleton.Instanz.GetConfig().Settings.UseSsl)
            {
                useSsl = true;
            }

            // Dynamische URL basierend auf aktuellen Settings
            string statusUrl = $"{Constants.httpStart}" +
                              $"{(useSsl ? Constants.sslModifier : Constants.plainModifier)}" +
                              $"{(useSsl && !string.IsNullOrEmpty(main.Singleton.Instanz.GetConfig().Settings.DnsEntry) ? main.Singleton.Instanz.GetConfig().Settings.DnsEntry : Constants.localhost)}" +
                              $":" +
                              $"{(useSsl && !string.IsNullOrEmpty(main.Singleton.Instanz.GetConfig().Settings.HttpsPort) ? main.Singleton.Instanz.GetConfig().Settings.HttpsPort : (!string.IsNullOrEmpty(main.Singleton.Instanz.GetConfig().Settings.HttpPort) ? main.Singleton.Instanz.GetConfig().Settings.HttpPort : Constants.defaultHttpPort))}" +
                              $"{Constants.transcoderStatusPath}";

            //initiate the new hyperlink
            StatusHyperlink.NavigateUri = new Uri(statusUrl);

            //set the new label
            TxtUrl.Text = statusUrl;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // URL im Browser öffnen
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops any further navigation handling after the shell has
            // opened the link in the default browser.
            e.Handled = true;
        }

        private void MenuRegisterHttpsAcl_Click(object sender, RoutedEventArgs e)
        {
            var cfg = main.Singleton.Instanz.GetConfig();

            // Each precondition fails with its own message, checked in order: missing settings,
            // SSL off, then an empty HTTPS port; the ACL check runs only when all three pass.
            if (cfg?.Settings == null)
            {
                MessageBox.Show(
                    Constants.menu_RegisterHttpsAclSettingsError,
                    Constants.menu_RegisterHttpsAcl,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            if (!cfg.Settings.UseSsl)
            {
                MessageBox.Show(
                    Constants.menu_RegisterHttpsAclSSLOffError,
                    Constants.menu_RegisterHttpsAcl,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var httpsPort = cfg.Settings.HttpsPort;
            if (string.IsNullOrWhiteSpace(httpsPort))
            {
                MessageBox.Show(
                    Constants.menu_RegisterHttpsAclHttpsPortMissing,
                    Constants.menu_RegisterHttpsAcl,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            try
            {
                // An existing reservation ends the handler with an informational message, so the
                // user is asked only when netsh lists none; a failed netsh check counts as absent.
                if (IsUrlAclPresent(httpsPort))
                {
                    MessageBox.Show(
                        Constants.menu_RegisterHttpsAclAlreadyPresentPt1 + httpsPort + Constants.menu_RegisterHttpsAclAlreadyPresentPt2,
                        Constants.menu_RegisterHttpsAcl,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                var result = MessageBox.Show(
                    Constants.menu_RegisterHttpsAclAskPt1 + httpsPort + Constants.menu_RegisterHttpsAclAskPt2,
                    Constants.menu_RegisterHttpsAcl,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                // Any answer but Yes leaves without changes. The batch file is ensured before it
                // is run, so the run step has a file to start even on first use.
                if (result != MessageBoxResult.Yes)
                    return;

                // create bat if missing
                main.Singleton.Instanz.EnsureHttpsAclBatExists();

                // run bat
                main.Singleton.Instanz.RunHttpsAclBat();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    Constants.menu_RegisterHttpsAclError + ex.Message,
                    Constants.menu_RegisterHttpsAcl,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                // Failures are both shown to the user and written to the application log through
                // WriteLine.
                main.Singleton.Instanz.WriteLine($"Register HTTPS ACL failed: {ex.Message}");
            }
        }

        private static bool IsUrlAclPresent(string httpsPort)
        {
            try
            {
                // Runs netsh http show urlacl without a window, with its output redirected so it
                // can be searched.
                using (var process = Process.Start(new ProcessStartInfo
                {
                    FileName = "netsh",
                    Arguments = "http show urlacl",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }))
                {
                    if (process == null) return false;

                    // Standard output is read to the end before waiting, so a long listing cannot
                    // fill the pipe and stall the process; WaitForExit then allows it up to 10
                    // seconds.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(10000);

                    // looking for https://+:2345/
                    string expectedReserve = $"https://+:{httpsPort}/";

                    return output.IndexOf(expectedReserve, StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
            catch
            {
                return false;
            }
        }

        private async void MenuCheckSslConnection_Click(object sender, RoutedEventArgs e)
        {
            var cfg = main.Singleton.Instanz.GetConfig();
            var settings = cfg?.Settings;

            // Returns silently unless the settings exist and UseSsl is true.
            if (settings?.UseSsl != true)
                return;

            // DNS-Eintrag verwenden, falls vorhanden
            var dns = string.IsNullOrWhiteSpace(settings.DnsEntry) ? Constants.defaultDnsEntry : settings.DnsEntry;
            // A blank DnsEntry is replaced by Constants.defaultDnsEntry. A null HttpsPort falls
            // back to a StringTable value, but an empty string is kept, because ?? replaces only
            // null.
            var httpsPort = settings.HttpsPort ?? StringTable.CachedString046();

            string url = $"{StringTable.GetString752()}{dns}:{httpsPort}{StringTable.CachedString189()}";

            try
            {
                // The application's own certificate is loaded only to read its thumbprint; if
                // loading fails, the thumbprint stays null and only standard validation applies.
                string ownThumbprint = null;
                try
                {
                    var certPath = System.IO.Path.Combine(System.IO.Path.Combine(main.Singleton.Instanz.ConfigDirectory, Constants.directory_ssl), Constants.certificate_name);
                    using var ownCert = new X509Certificate2(certPath, settings.CertPass, X509KeyStorageFlags.EphemeralKeySet);
                    ownThumbprint = ownCert.Thumbprint;
                }
                catch
                {
                }

                // The callback accepts the server certificate when the platform reports no policy
                // errors, or when its thumbprint equals the local certificate's, compared
                // case-insensitively. Anything else fails the handshake and lands in the catch.
                var handler = new HttpClientHandler
                {
                    // Eigenes selbstsigniertes Zertifikat akzeptieren, sonst normale Validierung
                    ServerCertificateCustomValidationCallback = (_, serverCert, _, errors) =>
                        errors == SslPolicyErrors.None ||
                        (ownThumbprint != null && serverCert != null &&
                         string.Equals(serverCert.Thumbprint, ownThumbprint, StringComparison.OrdinalIgnoreCase))
                };

                using var client = new HttpClient(handler);
                // A timeout after five seconds surfaces as an exception and is shown as a warning.
                client.Timeout = TimeSpan.FromSeconds(5);

                var response = await client.GetAsync(url);

                // Any HTTP status means the TLS connection succeeded, so even an error code is
                // reported as information, with its numeric value and reason phrase.
                MessageBox.Show(
                    $"{StringTable.GetString753()}{url}{StringTable.GetString754()}{(int)response.StatusCode}{StringTable.CachedString224()}{response.ReasonPhrase}",
                    Constants.menu_CheckSslConnection,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"{StringTable.GetString756()}{url}{StringTable.CachedString136()}{ex.Message}{StringTable.CachedString136()}" + StringTable.GetString757(),
                    Constants.menu_CheckSslConnection,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Because this is async void, the caller reads e.Cancel as soon as the method reaches its
        /// first await, so Cancel must be set synchronously before that point; the actual exit
        /// happens later through Application.Current.Shutdown.
        /// </summary>
        protected override async void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // A Closing event raised after cleanup has started returns here without cancelling, so
            // that close goes ahead.
            if (_isShuttingDown)
                return;

            e.Cancel = true;
            _isShuttingDown = true;

            try
            {
                // Disable UI to prevent user interaction during cleanup
                IsEnabled = false;

                // The singleton is told about the shutdown before the dispatcher, the streams and
                // the watchdog are stopped.
                main.Singleton.Instanz.ShuttingDown(true);

                // Stop dispatcher, streams and watchdog
                ChannelDispatcher.Stop();
                // ShutdownStreams is awaited in full before the watchdog is stopped.
                await StreamManager.GetInstance().ShutdownStreams();
                StreamManager.GetInstance().StopWatchdog();

                // Each server's port string is parsed to find its port guard. A non-numeric port
                // throws, which skips the remaining cleanup steps through the empty catch but
                // still reaches Shutdown.
                foreach (var server in main.Singleton.Instanz.GetServers())
                {
                    //release all reserved ports if exists
                    main.Singleton.Instanz.GetPortGuard(int.Parse(server.port))?.DisposeResources();
                }

                //close all opened WAN ports
                if (main.Singleton.Instanz.GetConfig().Settings.OpenPortsViaUPnP)
                {
                    // The UPnP port mappings are closed on a thread-pool task while the UI thread
                    // waits at most 10 seconds; errors inside are ignored, and a timeout simply
                    // lets shutdown continue.
                    var portMapper = new NatPortMapper();
                    Task.Run(async () =>
                    {
                        try { await portMapper.ClosePortRange(Open.Nat.Protocol.Tcp, Constants.portRangeMappingDescription); } catch (Exception exUPnP) { }
                    }).Wait(TimeSpan.FromSeconds(10));
                }

                // Wait for VLC cleanup to complete
                if (StreamManager.GetInstance().GetPlayer() != null)
                {
                    // VLC instance still exists, give it time to complete cleanup
                    Thread.Sleep(500);
                    StreamManager.GetInstance().ReleaseLibVlc();
                }

                // Stop API server
                await main.Singleton.Instanz.getApp().StopAsync();
                // StopAsync asks the API host to stop, and waiting on the host task afterwards
                // makes sure it has finished before the application exits.
                main.Singleton.Instanz.getHostTask().Wait();

            }
            catch (Exception exgen)
            {

            }

            // Reached even when a cleanup step threw, because the catch above is empty; Shutdown
            // then ends the application.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Goes through Close, so the exit menu uses the same OnClosing cleanup as the window's
        /// close button.
        /// </summary>
        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            // Trigger shutdown
            this.Close();
        }

    }
}
