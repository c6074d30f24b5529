/*
 * Entry point of a Windows tray-style server that bridges SAT>IP tuners to web clients. Main keeps
 * a single instance, raises process priority, and loads the LibVLC native libraries. If
 * settings.json is missing it runs a dialog-driven first-time setup. It then validates the
 * settings against a JSON schema, fills in defaults, and writes back any changes. Optionally it
 * creates and loads an SSL certificate, configures Kestrel HTTPS/HTTP listeners, Basic
 * authentication and Carter routes, reserves one stream port per tuner entry, and loads channels.
 * It starts the web host before handing the thread to the WPF message loop. The shared singleton
 * carries config, servers, channels and the web app to the rest of the program, so SetConfig must
 * happen before the Kestrel callbacks run.
 */
using Streaming;
using LibVLCSharp.Shared;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using SAT_IP_Transcoder.channels;
using SAT_IP_Transcoder.model;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Threading;
using Carter;
using System.Collections.Concurrent;
using System.Xml;

namespace SAT_IP_Transcoder
{
    /// <summary>
    /// Main WPF Application class for SAT>IP Anywhere Server.
    /// Handles application startup, exception logging, and LibVLCSharp initialization.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Information-class value passed to SetProcessInformation to select the process
        /// power-throttling setting.
        /// </summary>
        private const int ProcessPowerThrottling = 4;
        /// <summary>
        /// Used both as the structure version and as the control-mask bit, which selects
        /// execution-speed throttling as the setting being changed.
        /// </summary>
        private const uint PROCESS_POWER_THROTTLING_EXECUTION_SPEED = 0x1;
        /// <summary>
        /// Priority class handed to SetPriorityClass so stream and web work is scheduled ahead of
        /// normal-priority processes.
        /// </summary>
        private const uint ABOVE_NORMAL_PRIORITY_CLASS = 0x00008000;

        // Structure for SetProcessInformation
        private struct PROCESS_POWER_THROTTLING_STATE
        {
            /// <summary>
            /// Field order and types must match the native structure, because it is passed by
            /// reference together with its Marshal.SizeOf size.
            /// </summary>
            public uint Version;
            public uint ControlMask;
            public uint StateMask;
        }

        /// <summary>
        /// The boolean result is never checked by the caller, so if the call fails, the default
        /// throttling simply stays in place and startup continues.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool SetProcessInformation(
            IntPtr hProcess,
            int processInformationClass,
            ref PROCESS_POWER_THROTTLING_STATE info,
            int size);

        /// <summary>
        /// Returns a pseudo-handle to the calling process, which does not need to be closed.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// Like SetProcessInformation, its result is ignored; on failure the process keeps its
        /// normal priority.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool SetPriorityClass(IntPtr hProcess, uint dwPriorityClass);

        /// <summary>
        /// Turns off Windows execution-speed throttling for this process and raises its priority
        /// class, so background stream handling is not slowed while the window is unfocused. It is
        /// called once, early in Main.
        /// </summary>
        private static void DisableBackgroundThrottling()
        {
            // ControlMask names the throttling kind being controlled, and StateMask 0 sets that
            // kind to off. Together they opt the process out of execution-speed throttling.
            var state = new PROCESS_POWER_THROTTLING_STATE
            {
                Version = PROCESS_POWER_THROTTLING_EXECUTION_SPEED,
                ControlMask = PROCESS_POWER_THROTTLING_EXECUTION_SPEED,
                StateMask = 0 // 0 = disable throttling
            };

            var hProcess = GetCurrentProcess();
            // The size is taken from the managed struct layout (three uints), which the native
            // call uses to read the structure.
            SetProcessInformation(hProcess, ProcessPowerThrottling, ref state,
                Marshal.SizeOf(typeof(PROCESS_POWER_THROTTLING_STATE)));

            // Set process priority too
            SetPriorityClass(hProcess, ABOVE_NORMAL_PRIORITY_CLASS);
        }

        /// <summary>
        /// Runs when application.Run is called at the end of Main. Subscribing here ties the
        /// logoff/shutdown cleanup to the running WPF application.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call raises the Startup event before the session handler is attached.
            base.OnStartup(e);
            SessionEnding += App_SessionEnding;
        }

        /// <summary>
        /// WPF windows and MessageBox require the main thread to be single-threaded apartment. Main
        /// itself opens dialogs before the App object exists.
        /// </summary>
        [STAThread]
        public static void Main()
        {

            // Declared at method scope because the Kestrel and certificate-selector lambdas below
            // capture these variables and read them when the host is built and on each TLS
            // handshake.
            SettingsRoot config = null;
            X509Certificate2 cert = null;
            // A named system mutex acquired at creation. createdNew is false when another process
            // already created it, which signals a running instance. The using block holds the
            // mutex until application.Run returns.
            using (Mutex mutex = new Mutex(true, "SAT_IP_Anywhere", out bool createdNew))
            {
                if (!createdNew)
                {
                    // The second instance shows a message and returns without touching config,
                    // ports or the web server.
                    MessageBox.Show("SAT>IP Server is already running!");
                    return;
                }
                // The singleton's WriteLine is the shared log/console output used throughout
                // startup.
                main.Singleton.Instanz.WriteLine("Starting SAT>IP Server, (Press Q to quit application) ...");

                // reduces idle CPU load if application is in the background and not focused on its window
                DisableBackgroundThrottling();

                // Detect the server's country information
                main.Singleton.Instanz.DetectServerCountryAsync();

                // ---------------------------------------------------------
                // Exception Handling
                // ---------------------------------------------------------
                AppDomain.CurrentDomain.UnhandledException +=
                    (sender, e) => LogException((Exception)e.ExceptionObject, "Domain Exception");

                // ---------------------------------------------------------
                // Initialize LibVLCSharp natives
                // ---------------------------------------------------------
                var pathToLibVLCNativeLibraries = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib", "win-x64"));
                // LibVLC must be pointed at its native folder before any LibVLC object is created.
                // The same folder's plugins subdirectory is passed on for later player setup.
                Core.Initialize(pathToLibVLCNativeLibraries);
                // The trailing backslash keeps the path in directory form for the consumer.
                main.Singleton.Instanz.SetVlcPluginPath(Path.GetFullPath(Path.Combine(pathToLibVLCNativeLibraries, @"plugins\")));

                // The certificate lives under ConfigDirectory/ssl. The certificate creation below
                // creates that folder before writing certificate.pfx.
                string configPath = Path.Combine(main.Singleton.Instanz.ConfigDirectory, "ssl");
                string certPath = Path.Combine(configPath, "certificate.pfx");
                // Only this web folder is created later in Main if missing. The schema path, by
                // contrast, is read from the application install directory rather than the config
                // directory.
                string webConfigPath = Path.Combine(main.Singleton.Instanz.ConfigDirectory, "web");
                // Both the first-run wizard and the loader below use this path. The SettingsWindow
                // dialog is expected to write the file there, which is checked after it closes.
                string settingsFilePath = Path.Combine(main.Singleton.Instanz.ConfigDirectory, "settings.json");
                // The schema ships with the application. File.ReadAllText throws if it is absent,
                // before any settings are applied.
                string jsonSchemaFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources", "json-validation-schema.json");

                // ---------------------------------------------------------
                // Make sure that the settings.json file exists in the config directory
                // If no settings.json, create one with prompts for new values
                if (!File.Exists(settingsFilePath))
                {
                    // First-run path: the settings are built in memory and only reach disk through
                    // the SettingsWindow dialog. If the user cancels, nothing is written and the
                    // next start repeats this setup.
                    SettingsRoot configRoot = new SettingsRoot();
                    Settings newSettings = new Settings();
                    configRoot.Settings = newSettings;
                    newSettings.Servers = new List<Servers>();

                    // YES enables SSL with HTTPS port 48630. NO leaves HttpsPort at whatever the
                    // Settings constructor gives it.
                    if (MessageBox.Show("FIRST TIME SETUP...\n\nIf the settings.json file was not in the application's data directory, Select YES to create Secure HTTPS port via SSL Encryption ? Select NO to use the server with HTTP unencrypted) ...", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        newSettings.UseSsl = true;
                        newSettings.HttpsPort = "48630";
                        MessageBox.Show("You Selected a Secure server.\nThe settings.json file will be created in the data directory.\nYou can activate additional settings.\n- Enable SSL = Create a Secure port. Defaults to 48630.\n- Use UPnP Port Forwarding = Instead of manually adding this ports to the router, the program can do it automatically. (If supported by the router.)\n- Enable HTTP = It is possible to keep and listen both ports simultaneously, 48630 Secure port and port 48620 HTTP port. (It uses the SSL to secure the connection only with the user. It will not use the SSL when it's connected to the Satellite tuner.)", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.None);
                    }
                    else
                    {
                        newSettings.UseSsl = false;
                        MessageBox.Show("You Selected an unencrypted server.\nThe settings.json file will be created in the data directory.\nYou can activate additional settings.\n- Enable SSL = Create a Secure port. Defaults to 48630.\n- Use UPnP Port forwarding = Instead of manually adding this ports to the router, the program can do it automatically. (If supported by the router.)\n- Enable HTTP = It is possible to keep and listen both ports simultaneously, 48630 Secure port and port 48620 HTTP port. (It uses the SSL to secure the connection only with the user. It will not use the SSL when it's connected to the Satellite tuner.)", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.None);
                    }

                    // The UPnP question is asked only on the SSL path. Without SSL,
                    // OpenPortsViaUPnP keeps the value the Settings object was created with.
                    if (newSettings.UseSsl) // with ssl, it will auto-continue port forwarding
                    {
                        if (MessageBox.Show("FIRST TIME SETUP...\n\nSelect YES to use automatic port forwarding ? (UPnP) If you select NO, you will have to manually add two ports to your router, one for the Secure web interface and another for the tuner stream) ...", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            newSettings.OpenPortsViaUPnP = true;
                            MessageBox.Show("You Selected port forwarding via UPnP.\nThe settings.json file will be created in the data directory.\nYou can activate additional settings.\n- Enable SSL = Create a Secure port. Defaults to 48630.\n- Use UPnP Port forwarding = Instead of manually adding this ports to the router, the program can do it automatically. (If supported by the router.)\n- Enable HTTP = It is possible to keep and listen both ports simultaneously, 48630 Secure port and port 48620 HTTP port. (It uses the SSL to secure the connection only with the user. It will not use the SSL when it's connected to the Satellite tuner.)", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.None);
                        }
                        else
                        {
                            newSettings.OpenPortsViaUPnP = false;
                            MessageBox.Show("You Selected port not selecting UPnP. Attention: You will have to manually add two ports to your router, one for the Secure web interface and another for the tuner stream.\nThe settings.json file will be created in the data directory.\nYou can activate additional settings.\n- Enable SSL = Create a Secure port. Defaults to 48630.\n- Use UPnP Port forwarding = Instead of manually adding this ports to the router, the program can do it automatically. (If supported by the router.)\n- Enable HTTP = It is possible to keep and listen both ports simultaneously, 48630 Secure port and port 48620 HTTP port. (It uses the SSL to secure the connection only with the user. It will not use the SSL when it's connected to the Satellite tuner.)", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.None);
                        }
                    }

                    // With SSL the plain HTTP listener is optional. Without SSL it is switched on
                    // unconditionally in the else branch, so there is always at least one
                    // listener.
                    if (newSettings.UseSsl)
                    {
                        if (MessageBox.Show("FIRST TIME SETUP...\n\nDo you want to also create the unencrypted port HTTP port ? Select YES to create a non Secure (unencrypted) port. If you select NO, NO port will be created and you will need to revert the configuration to create it...", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            newSettings.HttpPort = lib.Constants.defaultHttpPort;
                            newSettings.UseHttp = true;
                            MessageBox.Show("You Selected also using a second unencrypted port.\nIt adds automatically an http port and the server initializes both on startup.\nIt will default to port 48620.\nIt can be changed later through the reverted configuration.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.None);

                        }
                        else
                        {
                            newSettings.UseHttp = false;
                            MessageBox.Show("You Selected also using a second unencrypted port.\nNO http port will be created. Once again you will have to revert the configuration to generate it.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.None);
                        }
                    }
                    else
                    {
                        // The non-SSL case always enables HTTP on the default port, because
                        // otherwise Kestrel would be given no endpoint.
                        newSettings.HttpPort = lib.Constants.defaultHttpPort;
                        newSettings.UseHttp = true;
                    }

                    // Falls back to 51111 unless FirstStreamPort already parses to a positive
                    // integer. For example, "51200" keeps 51200, while null, "abc", "0" or "-5"
                    // all give 51111.
                    int preconfiguredFirstStreamPort = 51111;
                    if (int.TryParse(newSettings.FirstStreamPort, out int firstStreamPort) && firstStreamPort > 0)
                    {
                        preconfiguredFirstStreamPort = firstStreamPort;
                    }

                    // 32 consecutive ports from the base are checked as one block, matching the 32
                    // entries each block allows.
                    if (!NetworkHelper.IsPortRangeFree(preconfiguredFirstStreamPort, 32))
                    {
                        // Asks the helper for another 32-port base, bounded by 60000. A positive
                        // result is taken as a usable base and replaces FirstStreamPort.
                        int suggestedBase = NetworkHelper.FindFreePortRange(preconfiguredFirstStreamPort, 32, 60000);
                        if (suggestedBase > 0)
                        {
                            main.Singleton.Instanz.WriteLine(
                                $"First stream port is not aligned to VR Firewall block boundaries (32-port blocks). " +
                                $"Current block: {preconfiguredFirstStreamPort}-{preconfiguredFirstStreamPort + 31}. " +
                                $"Use block {suggestedBase}-{suggestedBase + 31} instead.");

                            newSettings.FirstStreamPort = suggestedBase.ToString();
                        }
                        else
                        {
                            // During first-time setup this is only a warning. FirstStreamPort
                            // keeps its previous value and setup continues, unlike the loader
                            // below, which exits in the same situation.
                            MessageBox.Show(
                                $"FIRST-TIME SETUP WARNING\n\nFirst stream port is not aligned to VR Firewall block boundaries.\n" +
                                $"Window 7 / Vista Compatibility is Enabled, so each port must start at a {32}-port block boundary (e.g. 32, 64, 96, 51104, ...).\n\n" +
                                $"No valid suggested port found near {preconfiguredFirstStreamPort} to correct this. Please manually set the first stream port to an aligned value before continuing.",
                                "SAT>IP Anywhere Server, Stream port Configuration Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        main.Singleton.Instanz.WriteLine($"First stream port block {preconfiguredFirstStreamPort}-{preconfiguredFirstStreamPort + 31} is properly aligned to VR Firewall block boundaries.");
                        main.Singleton.Instanz.WriteLine($"Port {preconfiguredFirstStreamPort} is properly aligned to VR Firewall block boundaries.");
                        // Stores the chosen base back as a string, so a default of 51111 becomes
                        // an explicit "51111" in the new settings.
                        newSettings.FirstStreamPort = preconfiguredFirstStreamPort.ToString();
                    }

                    // ---------------------------------------------------------
                    // Invoke discovery service and fill the servers with the resulting discovery
                    var devices = SatIpDiscovery_new.DiscoverSatIpServersAsync().Result;

                    // Discovery returned at least one device: entries are generated automatically,
                    // then shown for editing. The else branch handles an empty or null result by
                    // offering manual entry.
                    if (devices != null && devices.Count > 0)
                    {
                        // currentPort is a running index across all devices, not per device. This
                        // keeps ids and stream ports consecutive over the whole list.
                        int currentPort = 0;
                        int deviceCounter = 0;
                        foreach (SatIpDiscovery_new.SatIpDevice device in devices)
                        {
                            // Each device contributes at most 16 entries. When MaxTuners is
                            // reported, the cap becomes MaxTuners*2: MaxTuners 4 gives 8 entries,
                            // MaxTuners 10 gives 20 and is still held at 16 by the loop, and
                            // MaxTuners 0 gives 16.
                            for (int tuners = 0; tuners < 16; tuners++)
                            {
                                if (tuners >= (device.MaxTuners != 0 ? device.MaxTuners * 2 : 16))
                                {
                                    break;
                                }

                                // The id is 1-based and the port is the base plus the running
                                // index. For example, with FirstStreamPort "51104", the third
                                // entry overall gets id "3" and port "51106". A non-numeric base
                                // falls back to 51111.
                                Servers recoveredServer = new Servers()
                                {
                                    id = (currentPort + 1).ToString(),
                                    model = device.FriendlyName,
                                    ip = device.IpAddress,
                                    port = ((int.TryParse(newSettings.FirstStreamPort, out int firstPort) ? firstPort : 51111) + currentPort).ToString(),
                                    protocol = "RTP",
                                    httpPort = device.HttpPort,
                                    rtspPort = device.RtspPort,
                                    command = "addpids",
                                    maxTuners = device.MaxTuners
                                };
                                currentPort++;
                                newSettings.Servers.Add(recoveredServer);
                            }
                            deviceCounter++;
                        }

                        // ---------------------------------------------------------
                        // Open the device list window to allow editing the discovered servers
                        DeviceListWindow configwindow = new DeviceListWindow(configRoot);
                        // The edited list replaces the generated one only if the dialog returned
                        // true and produced a list. Closing it otherwise keeps the discovered
                        // entries.
                        if (configwindow.ShowDialog() == true && configwindow.GetServers() != null)
                        {
                            newSettings.Servers = configwindow.GetServers();
                        }


                        // Without SSL, any empty or different strategy is overwritten with
                        // KeepOriginal, so a secure-stream mode cannot be selected when there is
                        // no HTTPS listener.
                        if (!newSettings.UseSsl)
                        {

                            // force secure streaming strategy to 1 (No Secure stream) if SSL is not enabled
                            if (string.IsNullOrWhiteSpace(newSettings.SecureStreamingStrategy) || (!newSettings.SecureStreamingStrategy.Equals(SecureStreamingStrategies.KeepOriginal)))
                            {
                                newSettings.SecureStreamingStrategy = SecureStreamingStrategies.KeepOriginal;
                            }
                        }

                        // The settings dialog receives the same configRoot instance, so edits made
                        // in the device list and here end up in one object graph.
                        SettingsWindow settingsWindow = new SettingsWindow(configRoot); // Create the window
                        if (settingsWindow.ShowDialog() != true)
                        {
                            MessageBox.Show("Configuration was not completed.\nThe application will now exit. You can always revert and start the application to open the SAT>IP Server's settings window.\nThe next starts of this application will skip this settings windows.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Information);
                            // Exits the process directly. No settings file has been written on
                            // this path, so the next start enters first-time setup again.
                            Environment.Exit(0);
                            return; // Exit if cancelled
                        }
                        else
                        {
                            // A confirmed dialog is still treated as failure if settings.json does
                            // not exist afterwards, because the loader below reads it from disk.
                            if (!File.Exists(settingsFilePath))
                            {
                                MessageBox.Show("The settings.json file was not created.\nThe application will now exit. You can always revert the configuration and start the application to open the SAT>IP Server's settings window.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Error);
                                Environment.Exit(0);
                            }
                        }
                    }
                    else
                    {
                        // No devices found: the user either chooses manual entry or the process
                        // exits without writing any settings.
                        if (MessageBox.Show("No SAT>IP tuners were found on the network.\nDo you want to manually add server entries?", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            MessageBox.Show("Configuration was not completed.\nThe application will now exit. You can always revert and start the application to open the SAT>IP Server's settings window.\nThe next starts of this application will skip this settings windows.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Information);
                            Environment.Exit(0);
                        }
                        DeviceListWindow configwindow = new DeviceListWindow(configRoot);
                        // Manual entry must yield at least one server. A cancelled dialog, a null
                        // list or an empty list all end the process.
                        if (configwindow.ShowDialog() != true || configwindow.GetServers() == null || configwindow.GetServers().Count == 0)
                        {
                            MessageBox.Show("Configuration was not completed.\nThe application will now exit. You can always revert the configuration and start the application to either re-run the discovery or manually add servers.\nThe next starts of this application will skip this settings windows.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Information);
                            Environment.Exit(0);
                        }

                        // the device list window already has the property for accessing the servers.
                        newSettings.Servers = configwindow.GetServers();

                        // Open the Settings Window
                        SettingsWindow settingsWindow = new SettingsWindow(configRoot); // Create the window
                        // Same completion rule as the discovery branch: the dialog must confirm
                        // and settings.json must then exist on disk.
                        if (settingsWindow.ShowDialog() != true)
                        {
                            MessageBox.Show("Configuration was not completed.\nThe application will now exit. You can always revert and start the application to open the SAT>IP Server's settings window.\nThe next starts of this application will skip this settings windows.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Information);
                            Environment.Exit(0);
                            return; // Exit if cancelled
                        }
                        else
                        {
                            if (!File.Exists(settingsFilePath))
                            {
                                MessageBox.Show("The settings.json file was not created.\nThe application will now exit. You can always revert the configuration and start the application to open the SAT>IP Server's settings window.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Error);
                                Environment.Exit(0);
                            }
                        }

                        // Shown only on the manual-entry path after the file is confirmed present.
                        MessageBox.Show("Configuration was completed.\nA settings.json file was created in the application's data directory.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Information);

                    }
                }


                // ---------------------------------------------------------
                // Load configuration
                string settingsFile = File.ReadAllText(settingsFilePath);
                // The whole file is parsed as a JObject and checked against the schema before
                // typed deserialisation, so structural problems are reported as schema messages. A
                // file that is not a JSON object throws here instead.
                var schema = JSchema.Parse(File.ReadAllText(jsonSchemaFilePath));
                IList<string> validationErrors;
                if (!JObject.Parse(settingsFile).IsValid(schema, out validationErrors))
                {
                    foreach (var err in validationErrors) { }
                    // All schema messages are joined one per line in a single dialog, and the
                    // process then exits without loading anything.
                    MessageBox.Show("Invalid configuration file: " + string.Join("\n", validationErrors), "Configuration Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(0);
                }

                // Typed deserialisation happens only after the schema check passes. A JSON literal
                // null would still yield null, which is handled next.
                config = JsonConvert.DeserializeObject<SettingsRoot>(settingsFile);
                
                // A missing Settings object is fatal. The raw file text and the SettingsRoot
                // property names are shown to help diagnose a mismatch between the file and the
                // model.
                if (config == null || config.Settings == null)
                {
                    MessageBox.Show("Invalid configuration file.", "Configuration Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    MessageBox.Show(settingsFile, "Configuration Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    MessageBox.Show($"Deserialized config is null: {(config == null)}\n" + $"config.GetType().FullName = {config?.GetType().FullName}\n" +  $"Property names: {string.Join(", ", (config ?? new SettingsRoot()).GetType().GetProperties().Select(p => p.Name))}", "Configuration Details");
                    Environment.Exit(1);
                    return;
                }

                // Validate FirstStreamPort
                bool settingsDirty = false;
                // Repeats the first-run port-range check on loaded settings. Here a replacement
                // base marks the file dirty, and finding no replacement ends the process.
                if (config?.Settings != null)
                {
                    int preconfiguredFirstStreamPort = 51111;
                    if (int.TryParse(config.Settings.FirstStreamPort, out int firstStreamPort) && firstStreamPort > 0)
                    {
                        preconfiguredFirstStreamPort = firstStreamPort;
                    }

                    if (!NetworkHelper.IsPortRangeFree(preconfiguredFirstStreamPort, 32))
                    {
                        int suggestedBase = NetworkHelper.FindFreePortRange(preconfiguredFirstStreamPort, 32, 60000);
                        if (suggestedBase > 0)
                        {
                            main.Singleton.Instanz.WriteLine(
                                $"First stream port is not aligned to VR Firewall block boundaries (32-port blocks). " +
                                $"Current block: {preconfiguredFirstStreamPort}-{preconfiguredFirstStreamPort + 31}. " +
                                $"Use block {suggestedBase}-{suggestedBase + 31} instead.");

                            // The corrected base is saved later through settingsDirty. The
                            // per-server port reassignment below then uses it as the new base.
                            config.Settings.FirstStreamPort = suggestedBase.ToString();
                            settingsDirty = true;
                        }
                        else
                        {
                            MessageBox.Show(
                                $"Invalid First Stream Port\n\nFirst stream port is not aligned to VR Firewall block boundaries.\n" +
                                $"Window 7 / Vista Compatibility is Enabled, so each port must start at a {32}-port block boundary (e.g. 32, 64, 96, 51104, ...).\n\n" +
                                $"No valid suggested port found near {preconfiguredFirstStreamPort}. Please manually set the first stream port to an aligned value in settings.json and restart the application.",
                                "SAT>IP Anywhere Server, Stream port Configuration Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            // With no usable 32-port block near the configured base, startup
                            // stops, because every tuner entry needs its own stream port.
                            Environment.Exit(1);
                        }
                    }
                    else
                    {
                        main.Singleton.Instanz.WriteLine($"Port {preconfiguredFirstStreamPort} is properly aligned to VR Firewall block boundaries.");
                        // Normalises FirstStreamPort to the integer actually used. For example, an
                        // unparsable value becomes "51111" and is marked dirty because "0" differs
                        // from "51111".
                        config.Settings.FirstStreamPort = preconfiguredFirstStreamPort.ToString();
                        if ((firstStreamPort.ToString() ?? "") != config.Settings.FirstStreamPort)
                        {
                            settingsDirty = true;
                        }
                    }
                }

                // Default bitRate if not set
                if (config?.Settings != null && string.IsNullOrEmpty(config.Settings.bitRate))
                {
                    // Stores "0" when bitRate is null or empty. The value is a string, matching
                    // the other numeric settings.
                    config.Settings.bitRate = "0"; // Default to 0
                    settingsDirty = true;
                }

                // convert server ip to an ip address, in case it's not before (from older versions of this program)
                if (config?.Settings?.Servers != null)
                {
                    foreach (Servers server in config.Settings.Servers)
                    {
                        // An entry whose ip is not a bare address but parses as an endpoint is
                        // reduced to the address part. Values that parse as neither are left
                        // unchanged.
                        if (!string.IsNullOrWhiteSpace(server.ip) && !IPAddress.TryParse(server.ip, out var _))
                        {
                            if (IPEndPoint.TryParse(server.ip, out var endpoint))
                            {
                                server.ip = endpoint.Address.ToString();
                                settingsDirty = true;
                            }
                        }
                    }
                }

                // ---------------------------------------------------------
                // Initialize default port closing strategies if not set (for backward compatibility)
                if (config?.Settings?.Servers != null)
                {
                    foreach (var server in config.Settings.Servers)
                    {
                        // Entries written without portClosingStrategy receive "immediate", and the
                        // change is logged per server ip.
                        if (server.portClosingStrategy == null)
                        {
                            server.portClosingStrategy = "immediate";
                            main.Singleton.Instanz.WriteLine("Set default port closing strategy for server " + server.ip);
                            settingsDirty = true;
                        }
                    }
                }

                // ---------------------------------------------------------
                // Initialize default token strategies if not set (for backward compatibility)
                if (config?.Settings?.Servers != null)
                {
                    foreach (var server in config.Settings.Servers)
                    {
                        // Same backfill for tokenStrategy, also defaulting to "immediate".
                        if (server.tokenStrategy == null)
                        {
                            server.tokenStrategy = "immediate";
                            main.Singleton.Instanz.WriteLine("Set default token strategy for server " + server.ip);
                            settingsDirty = true;
                        }
                    }
                }

                // ---------------------------------------------------------
                // Auto-assign unique ports for each tuner
                if (config.Settings.Servers != null && config.Settings.Servers.Any())
                {
                    // Ports are reassigned when FirstStreamPort is null or differs from the first
                    // server's port. For example, with base "51104" and three servers, the ports
                    // become 51104, 51105 and 51106 in list order.
                    if (config.Settings.FirstStreamPort == null || !config.Settings.FirstStreamPort.Equals(config.Settings.Servers.First().port))
                    {
                        if (config.Settings.FirstStreamPort != null)
                        {
                            // An unparsable FirstStreamPort falls back to 51111 as the base for
                            // the reassignment.
                            int basePort = int.TryParse(config.Settings.FirstStreamPort, out var configuredBasePort) ? configuredBasePort : 51111;
                            for (int serverIndex = 0; serverIndex < config.Settings.Servers.Count; serverIndex++)
                            {
                                Servers? server = config.Settings.Servers[serverIndex];
                                server.port = (basePort + serverIndex).ToString();
                            }
                        }
                        else
                        {
                            // When no base is configured, the first server's port is adopted as
                            // FirstStreamPort instead of renumbering the servers.
                            config.Settings.FirstStreamPort = config.Settings.Servers.First().port;
                        }

                        // This block writes the file immediately rather than through
                        // settingsDirty. A write failure is shown but does not stop startup, and
                        // the in-memory ports stay reassigned.
                        try
                        {
                            string settingsFilePath2 = Path.Combine(main.Singleton.Instanz.ConfigDirectory, "settings.json");
                            string updatedSettingsJson = JsonConvert.SerializeObject(config, formatting: Newtonsoft.Json.Formatting.Indented);
                            File.WriteAllText(settingsFilePath2, updatedSettingsJson);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Failed to apply assigned ports: " + ex.Message, "Settings Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }

                // Set default maxRuntimeAfterTranscoderStop if not set (for backward compatibility)
                if (config.Settings.Servers != null && config.Settings.Servers.Any() && config.Settings.maxRuntimeAfterTranscoderStop == null)
                {
                    // Defaults to "10" when servers exist but no value was stored. It is written
                    // at once and also flagged dirty, so it is written again at the end.
                    config.Settings.maxRuntimeAfterTranscoderStop = "10";
                    try
                    {
                        string settingsFilePath2 = Path.Combine(main.Singleton.Instanz.ConfigDirectory, "settings.json");
                        string updatedSettingsJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                        File.WriteAllText(settingsFilePath2, updatedSettingsJson);
                        settingsDirty = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Failed to apply assigned max runtime: " + ex.Message, "Settings Save Error", MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                }

                // Set default SecureStreamingStrategy if not set (for backward compatibility)
                if (string.IsNullOrWhiteSpace(config.Settings.SecureStreamingStrategy))
                {
                    // With SSL the default streaming strategy is ProxyFfmpeg, otherwise
                    // KeepOriginal. This applies only when the stored value is empty or
                    // whitespace.
                    config.Settings.SecureStreamingStrategy = config.Settings.UseSsl ? SecureStreamingStrategies.ProxyFfmpeg : SecureStreamingStrategies.KeepOriginal;
                    settingsDirty = true;
                }

                // The nullable flags below are backfilled one by one. Each unset value gets a
                // fixed default and marks the file for rewriting, so the next start finds them
                // set.
                if (!config.Settings.takeSnapshotsContinously.HasValue)
                {
                    config.Settings.takeSnapshotsContinously = true;
                    settingsDirty = true;
                }

                if (!config.Settings.TranscoderCompatibilityMode.HasValue)
                {
                    config.Settings.TranscoderCompatibilityMode = false;
                    settingsDirty = true;
                }
                
                if (!config.Settings.writeVlcLogs.HasValue)
                {
                    config.Settings.writeVlcLogs = false;
                    settingsDirty = true;
                }

                if (!config.Settings.doNotGenerateSnapshotsWhileWatching.HasValue)
                {
                    config.Settings.doNotGenerateSnapshotsWhileWatching = false;
                    settingsDirty = true;
                }

                if (!config.Settings.keepOriginalFps.HasValue)
                {
                    config.Settings.keepOriginalFps = false;
                    settingsDirty = true;
                }

                // StreamQuality is a string setting and defaults to "2" when missing.
                if (config.Settings.StreamQuality == null)
                {
                    config.Settings.StreamQuality = "2";
                    settingsDirty = true;
                }

                // All defaults and corrections above are persisted in one write. On failure the
                // in-memory values are still used for this run.
                if (settingsDirty)
                {
                    try
                    {
                        string settingsFilePathUpdated = Path.Combine(main.Singleton.Instanz.ConfigDirectory, "settings.json");
                        string updatedSettingsJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                        File.WriteAllText(settingsFilePathUpdated, updatedSettingsJson);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Failed to save updated settings: " + ex.Message, "Settings Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                // Passed as the raw string from settings. The singleton is responsible for
                // interpreting it.
                main.Singleton.Instanz.SetMaxRuntimeAfterPlaying(config.Settings.maxRuntimeAfterTranscoderStop);

                // ---------------------------------------------------------
                // Clear assigned channels, in case the app is restarted 
                config.Settings.Servers.ForEach(static s => s.AssignedChannels.Clear());

                // The config must be registered before the Kestrel callbacks run, because they
                // read ports through GetConfig rather than the local variable.
                main.Singleton.Instanz.SetConfig(config);

                // Creates the web config folder if it is missing. Nothing in Main writes to it.
                if (!Directory.Exists(webConfigPath))
                {
                    Directory.CreateDirectory(webConfigPath);
                }

                // ---------------------------------------------------------
                // Open the Password Window, if the certificate file does not exist

                if (config.Settings.UseSsl)
                {

                    AdminChecker.IsAdministrator();

                    // First SSL start without a certificate file: the certificate is created, the
                    // password and host name are saved, and the process exits so the next start
                    // loads the new file.
                    if (!File.Exists(certPath))
                    {
                        MessageBox.Show("Creating Certificate ID for SSL. The Password window will now open. Accept the name in the window or, set your own DDns DNS name and password. It will open the window until the process is completed.", "SSL Certificate Error", MessageBoxButton.OK, MessageBoxImage.Information);
                        InputWindow inputWindow = new InputWindow("Create SSL Certificate");
                        // ShowDialog blocks until the window closes. Anything other than true ends
                        // the process without creating a certificate.
                        bool? dialogResult = inputWindow.ShowDialog(); // Blocking Dialog

                        if (dialogResult == true)
                        {
                            // Accessing the public properties here
                            string ddns = inputWindow.DdnsResult;
                            string password = inputWindow.PasswordResult;

                            // Creates the ssl folder, which may not exist yet, before the
                            // certificate file is written into it.
                            Directory.CreateDirectory(configPath);
                            // The DDNS name given here becomes the certificate subject, and the
                            // server certificate selector below only returns the certificate for
                            // that same name.
                            NetworkHelper.CreateSelfSignedCertificate(certPath, password, ddns);

                            // A short pause after writing the certificate before the settings file
                            // is rewritten.
                            Thread.Sleep(500);

                            // The password is kept in settings.json because the certificate load
                            // below opens the .pfx with CertPass.
                            config.Settings.CertPass = password;
                            config.Settings.DnsEntry = ddns;
                            File.WriteAllText(settingsFilePath, JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented));

                            MessageBox.Show("You can run the application from now on.\nNext time you start it, the Web Server Settings window will open. It will open up the Setup web page in the default browser. Where you can view the login credentials of the Sat>IP Anywhere Server.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Information);
                            Thread.Sleep(2000);
                            // Ends this run after certificate creation. The web server is only
                            // configured on the next start, when the file exists.
                            Environment.Exit(0);
                        }
                        else
                        {
                            Thread.Sleep(2000);
                            Environment.Exit(0);
                        }
                    }
                }

                // -----------------------------------------------------------------
                // Display info
                    main.Singleton.Instanz.WriteLine("Loading Program");
                // Version comes from the executing assembly's metadata.
                main.Singleton.Instanz.WriteLine($"Satip-Transcoder version: {Assembly.GetExecutingAssembly().GetName().Version}");
                main.Singleton.Instanz.WriteLine("Start-up Program path: " + AppDomain.CurrentDomain.BaseDirectory);
                main.Singleton.Instanz.WriteLine("Settings folder: " + main.Singleton.Instanz.ConfigDirectory);
                main.Singleton.Instanz.WriteLine("SSL Enabled : " + config.Settings.UseSsl);
                main.Singleton.Instanz.WriteLine("HTTP Enabled : " + config.Settings.UseHttp);
                main.Singleton.Instanz.WriteLine("UPNP Port Forwarding Enabled : " + config.Settings.OpenPortsViaUPnP);
                main.Singleton.Instanz.WriteLine("DDNS DNS Entry : " + config.Settings.DnsEntry);
                main.Singleton.Instanz.WriteLine("Secure IP Stream Strategy to Client (phones, pc's) : " + config.Settings.SecureStreamingStrategy);

                // ---------------------------------------------------------
                // Start the channel dispatcher and the stream watchdog
                ChannelDispatcher.Start();
                // The dispatcher, watchdog and recording monitor are started before the web host
                // is built, so they are running when requests arrive.
                StreamManager.StartWatchdog();
                RecordingManager.GetInstance().StartMonitoring();

                // Initialize web server Builder
                WebApplicationBuilder builder = WebApplication.CreateBuilder();

                // -------------------------------------------------------------------------------------------
                // Load SSL Certificate before any configuration

                if (config.Settings.UseSsl)
                {

                    // A certificate file with an empty stored password cannot be opened. The user
                    // re-enters the name and password, which are saved without regenerating the
                    // certificate.
                    if (File.Exists(certPath) && string.IsNullOrEmpty(config.Settings.CertPass))
                    {
                        MessageBox.Show("The SSL Certificate Password has been changed or deleted. The Password window will now open. Modify the name in the window or, set your own DDns name and password. It will open the window until the process is completed.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Information);
                        InputWindow inputWindow = new InputWindow("Create SSL Certificate");

                        bool? dialogResult = inputWindow.ShowDialog(); // Blocking Dialog

                        // Only a confirmed dialog updates the settings. Cancelling exits, because
                        // loading the .pfx without its password would fail.
                        if (dialogResult == true)
                        {
                            // Accessing the public properties here
                            string ddns = inputWindow.DdnsResult;
                            string password = inputWindow.PasswordResult;

                            config.Settings.CertPass = password;
                            config.Settings.DnsEntry = ddns;
                            File.WriteAllText(settingsFilePath, JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented));

                            MessageBox.Show("The SSL Certificate Name and Password have been updated.\nYou can run the application from now on.\nThere is no need to create or manage the certs. When adding certificate in the webserver's settings page, it will prompt for the password. Right click the Windows server's system tray icon to find the webserver settings access.", "SAT>IP Anywhere Server, First Time Run", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            Thread.Sleep(2000);
                            Environment.Exit(0);
                        }
                    }

                    // Reset before loading so a failed load leaves cert null and triggers the
                    // explicit exit below.
                    cert = null;
                    try
                    {
                        // UserKeySet places the private key in the current user's key store, and
                        // PersistKeySet keeps it there after the object is disposed. A wrong
                        // password throws and ends the process.
                        cert = new X509Certificate2(
                            certPath,
                            config.Settings.CertPass,
                            X509KeyStorageFlags.UserKeySet |
                            X509KeyStorageFlags.PersistKeySet
                        );
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error loading SSL Certificate: " + ex.Message, "SSL Certificate Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        Environment.Exit(0);
                    }

                    if (cert == null)
                    {
                        MessageBox.Show("SSL Certificate is not loaded.\nThis may lead to a deadlock. Program exit forced.", "SSL Certificate Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        Environment.Exit(0);
                    }

                    // A certificate without a private key cannot serve TLS, so startup stops here
                    // instead of failing at the first handshake.
                    if (!cert.HasPrivateKey)
                    {
                        MessageBox.Show("The certificate is missing a private key!\nThis may lead to a deadlock. Program exit forced.", "SSL Certificate Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        Environment.Exit(0);
                    }

                    // force a key access before use
                    try
                    {
                        // Touches the RSA private key now so access or permission problems surface
                        // as a startup dialog rather than during a client connection.
                        var testKey = cert.GetRSAPrivateKey();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("SSL Certificate Cannot be accessed to use its Private key:\n" + ex.Message, "SSL Certificate Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        Environment.Exit(0);
                    }

                    // Configuration of Kestrel web server
                    builder.WebHost.ConfigureKestrel(options =>
                    {
                        // Limits are set on the shared options object. The HTTP block below sets
                        // the same values again, so both listeners use them.
                        options.Limits.KeepAliveTimeout = TimeSpan.FromSeconds(15); // Reduce default to 15 seconds from 130 seconds
                        options.Limits.RequestHeadersTimeout = TimeSpan.FromSeconds(5);
                        options.AddServerHeader = false; // Remove the 'Server' header for security.. hides the software used

                        try
                        {
                            // The port is read through the singleton's config set earlier. A
                            // non-numeric HttpsPort throws FormatException, which the catch below
                            // reports.
                            int port = int.Parse(main.Singleton.Instanz.GetConfig().Settings.HttpsPort);
                            // Checks for another program on the port before Listen is configured,
                            // so the user gets a specific message instead of a bind error later.
                            if (NetworkHelper.IsPortInUse(port))
                            {
                                MessageBox.Show($"Secure port {port} is already in use by another program." + "\nPlease select another port and stop the server, then modify the server's port, then save, and forward the port on the router.\nThe application will now exit.", "SAT>IP Anywhere Server, Secure SSL Port error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                Environment.Exit(0);
                            }
                            // Listens on all IPv4 interfaces on the HTTPS port and attaches TLS
                            // with per-connection certificate selection.
                            options.Listen(System.Net.IPAddress.Any, port, listenOptions =>
                            {
                                listenOptions.UseHttps(httpsOptions =>
                                {
                                    // Called for each TLS handshake with the requested server
                                    // name. The certificate is returned only when that name equals
                                    // DnsEntry, ignoring case. A different name, or no name at all
                                    // (hostName null), returns null and the connection is refused.
                                    httpsOptions.ServerCertificateSelector = (connectionContext, hostName) =>
                                    {
                                        if (string.Equals(hostName, config.Settings.DnsEntry, StringComparison.OrdinalIgnoreCase))
                                        {
                                            return cert;
                                        }
                                        return null; // null = disconnect
                                    };
                                });
                            });
                        }
                        catch (Exception)
                        {
                            // Catches any exception from parsing or listener setup inside the
                            // callback and exits, since the HTTPS endpoint cannot be created.
                            MessageBox.Show("Configuration error. Secure SSL Port must be an integer (default 48630). Program ended forcedly. Please delete the settings.json file to revert to the default configuration.", "SAT>IP Anywhere Server, Secure SSL Port error", MessageBoxButton.OK, MessageBoxImage.Information);
                            Environment.Exit(0);
                        }
                    });
                }

                // A second ConfigureKestrel registration adds the plain HTTP endpoint to the same
                // options. With both flags set, the server listens on both ports.
                if (config.Settings.UseHttp)
                {
                    // Configuration of Kestrel web server
                    builder.WebHost.ConfigureKestrel(options =>
                    {
                        options.Limits.KeepAliveTimeout = TimeSpan.FromSeconds(15); // Reduce default to 15 seconds from 130 seconds
                        options.Limits.RequestHeadersTimeout = TimeSpan.FromSeconds(5);
                        options.AddServerHeader = false; // Remove the 'Server' header for security.. hides the software used

                        try
                        {
                            // HttpPort is parsed the same way. A missing or non-numeric value
                            // lands in the catch and ends the process.
                            int port = int.Parse(main.Singleton.Instanz.GetConfig().Settings.HttpPort);
                            if (NetworkHelper.IsPortInUse(port))
                            {
                                MessageBox.Show($"Unencrypted port {port} is already in use by another program." + "\nPlease select another port and stop the server, then modify the server's port, then save, and forward the port on the router.\nThe application will now exit.", "SAT>IP Anywhere Server, No SSL HTTP Port error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                Environment.Exit(0);
                            }
                            // The plain endpoint has no certificate, so it accepts any host name
                            // on all IPv4 interfaces.
                            options.Listen(System.Net.IPAddress.Any, port);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Configuration error. Unencrypted port is not an Integer (default 48620). Program ended forced. Please delete the settings.json file to revert to the default configuration.", "SAT>IP Anywhere Server, No SSL HTTP Port error", MessageBoxButton.OK, MessageBoxImage.Information);
                            Environment.Exit(0);
                        }
                    });
                }

                // add basic authentication to http requests on the server
                if (config.Settings.UseBasicAuth)
                {
                    // Registers BasicAuthHandler as both the default authenticate and challenge
                    // scheme, so unauthenticated requests are answered with that scheme's
                    // challenge.
                    builder.Services.AddAuthentication(options =>
                    {
                        options.DefaultAuthenticateScheme = "BasicAuthentication";
                        options.DefaultChallengeScheme = "BasicAuthentication";
                    })
                    .AddScheme<AuthenticationSchemeOptions, BasicAuthHandler>(
                        "BasicAuthentication",
                        options => options.ClaimsIssuer = "LocalApp");

                    // Authorization services are registered only with Basic authentication. The
                    // matching middleware below is added under the same flag.
                    builder.Services.AddAuthorization();
                }

                // ---------------------------------------------------------
                // Get the assembly containing the Carter routes
                var assembly = typeof(App).Assembly;

                // Add Carter with the assembly catalog
                var assemblyCatalog = new Carter.DependencyContextAssemblyCatalog(new[] { assembly });
                // Carter scans only this assembly for route modules. They are mapped onto the app
                // by MapCarter after the middleware is added.
                builder.Services.AddCarter(assemblyCatalog);

                
                // Building the app runs the ConfigureKestrel callbacks registered above, which is
                // where the port checks and parsing actually happen.
                WebApplication app_web = builder.Build();
                // Unhandled request exceptions are re-executed against /error, which logs them and
                // returns a generic 500 problem response.
                app_web.UseExceptionHandler("/error");
                app_web.Map("/error", (HttpContext context) =>
                {
                    // The original exception is available through the handler feature only while
                    // re-executing for the error path.
                    var exception = context.Features.Get<IExceptionHandlerPathFeature>()?.Error;
                    
                    if (exception != null)
                    {
                        main.Singleton.Instanz.WriteLine($"Error: {exception.Message}");
                        main.Singleton.Instanz.WriteLine($"Stack: {exception.StackTrace}");
                    }

                    // The client receives a fixed message, and the exception text goes only to the
                    // log.
                    return Results.Problem(
                        detail: "An unexpected error occurred while processing your request.",
                        statusCode: 500,
                        title: "An internal error occurred."
                    );
                });

                // activate the usage of .Net built-in methods for authorizing a user
                if (config.Settings.UseBasicAuth)
                {
                    // Added after the exception handler and before the routes, so authentication
                    // applies to every Carter endpoint.
                    app_web.UseAuthentication();
                    app_web.UseAuthorization(); 
                }

                // Maps every Carter module found in the assembly catalog registered above.
                app_web.MapCarter();

                // Concurrent channels
                // Key is the channel stream name
                // Value is a dictionary with the ports as the keys for playlists
                main.Singleton.Instanz.SetServers(config.Settings.Servers);
                
                // Initialize a port guard for each server in case the server uses a port that is already in use by another program)
                main.Singleton.Instanz.GetServers()?.ForEach(s =>
                    {
                        try
                        {
                            // Each tuner entry's stream port is taken by a ConnectionAcceptor. A
                            // non-numeric port throws and ends with exit code 1, while a port
                            // already in use ends with exit code 0.
                            int port = int.Parse(s.port);
                            var guardedPort = new ConnectionAcceptor(port);
                            if (!guardedPort.Start())
                            {
                                MessageBox.Show($"Failed to reserve port {s.port} because it's in use. The app will stop now...", "Port Reservation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                Environment.Exit(0);
                            }
                            // Guards are kept in the singleton by port number so other code can
                            // find the acceptor for a given stream port.
                            main.Singleton.Instanz.AddPortGuard(port, guardedPort);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show($"Failed to reserve port {s.port} because -> " + ex.Message, "Port Reservation Error", MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            Environment.Exit(1);
                        }
                    }
                );

                // Create sample channels.json and channel files if they don't exist on first run
                main.Singleton.Instanz.EnsureDefaultChannelsJsonExists();
                // Default channel files are created before channels are loaded, so the load below
                // always has input on a first run.
                main.Singleton.Instanz.EnsureDefaultChannelFilesExist();

                // Maps each channel stream name to a dictionary of ChannelItems keyed by port. The
                // empty instance is replaced by the loaded one on the next statement.
                ConcurrentDictionary<string, Dictionary<int, ChannelItem>> all_channels = new ConcurrentDictionary<string, Dictionary<int, ChannelItem>>();

                // Always generate channels from JSON on startup to ensure the web server starts with channel data loaded
                all_channels = main.Singleton.Instanz.LoadChannelsFromDiskPlusGenerateLinks();

                // Channels are published to the singleton before the host starts, so the first
                // requests see loaded channel data.
                main.Singleton.Instanz.SetChannels(all_channels);

                // start the port mapping refresher
                main.Singleton.Instanz.StartPortMappingRefresh();

                // Generate all thumbnails
                Task.Run(() =>
                {
                    // Thumbnail generation runs on a thread-pool thread, so startup and the web
                    // server do not wait for it.
                    main.Singleton.Instanz.GenerateAllThumbnails();
                });

                // The web app and its start task are stored in the singleton so other code can
                // reach them, for example during shutdown.
                main.Singleton.Instanz.setApp(app_web);

                // Start async
                Task hostTask = app_web.StartAsync();
                // StartAsync is not awaited: the WPF loop starts while the host finishes starting,
                // and the task records the outcome.
                main.Singleton.Instanz.setHostTask(hostTask);

                // The WPF Application object is created only after the web host is running. Every
                // earlier dialog ran without it.
                App application = new App();
                // UI-thread exceptions are shown and marked handled, so the GUI keeps running.
                // Non-UI exceptions go to the domain handler and error.log instead.
                application.DispatcherUnhandledException += (s, e) =>
                {
                    MessageBox.Show($"GUI Crash: {e.Exception.Message}\n{e.Exception.StackTrace}");
                    e.Handled = true;
                };

                // Loads the application's XAML. Don't remove.
                application.InitializeComponent();

                MainWindow mainWindow = new MainWindow();
                // Blocks until the WPF application shuts down. OnStartup runs first and attaches
                // the session-ending handler, and the using block, with its mutex, ends after this
                // returns.
                application.Run(mainWindow);

            }//using
        }

        /// <summary>
        /// Invoked when Windows ends the session. It tells the singleton to shut down and closes
        /// the main window, and any error is swallowed because the session is ending anyway.
        /// </summary>
        private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            try
            {
                // The true argument is passed straight to the singleton's shutdown routine.
                main.Singleton.Instanz.ShuttingDown(true);
                Current.MainWindow?.Close();
            }
            catch (Exception)
            {
                // Ignore any errors during emergency exit
            }
        }

        // ---------------------------------------------------------
        // Log exceptions to file
        private static void LogException(Exception ex, string type)
        {
            try
            {
                // Entries are appended to error.log in the config directory, so a log survives
                // restarts and grows over time.
                string logFile = Path.Combine(main.Singleton.Instanz.ConfigDirectory, "error.log");
                string message = $"-------------------------------------------------\n" +
                                 $"{DateTime.Now}: {type}\n" +
                                 $"Message: {ex.Message}\n" +
                                 $"StackTrace: {ex.StackTrace}\n";

                // Loop through inner exceptions
                var inner = ex.InnerException;
                // level numbers each nested exception from 1 outward. For example, an exception
                // with two nested causes produces entries [1] and [2].
                int level = 1;
                while (inner != null)
                {
                    message += $"\nInnerException [{level}]: {inner.Message}\n" +
                               $"StackTrace: {inner.StackTrace}\n";
                    inner = inner.InnerException;
                    level++;
                }

                // Appends one block per exception, closed by a line of 50 dashes. If writing
                // fails, the catch shows both the original and the logging error in a dialog.
                File.AppendAllText(logFile, message + "\n" + new string('-', 50) + "\n");
            }
            catch (Exception e)
            {
                // Show the error if logging fails
                MessageBox.Show($"Error Occured: {ex.Message}\t{e.Message}", "Program Error", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }


    }

}
