/*
 * Lets the user edit a list of SAT>IP servers, one entry per distinct IP, and turns it into a flat
 * server list with one record per virtual port. The constructor reads the first stream port and
 * groups the existing server records by IP into the bound collection. The add and remove buttons
 * edit that collection. OK builds the flat list, which GetServers returns afterwards, while
 * GetSettings returns the settings object given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using App.Resources;
using SAT_IP_Transcoder.model;

namespace Streaming
{
    /// <summary>
    /// Dialog for configuring multiple SAT>IP servers.
    /// Each entry represents one SAT>IP server; the transcoder will create
    /// one virtual server entry per slot.
    /// </summary>
    public partial class DeviceListWindow : Window
    {
        private readonly int firstStreamPort; // first virtual transcoder port
        /// <summary>
        /// Null until OK succeeds, so GetServers returns null after Cancel or after closing the
        /// window any other way.
        /// </summary>
        private List<Servers> servers;
        private SettingsRoot settings;  // original settings passed to constructor

        // Observable collection shown in the ListBox — each device is ONE entry
        private readonly ObservableCollection<DeviceEntry> devices = new ObservableCollection<DeviceEntry>();

        public DeviceListWindow(SettingsRoot settingsRoot)
        {
            InitializeComponent();
            settings = settingsRoot;
            firstStreamPort = 51111;

            // A missing, unparsable, zero or negative FirstStreamPort keeps the default of 51111.
            if (settingsRoot?.Settings != null && int.TryParse(settingsRoot.Settings.FirstStreamPort, out int configuredPort) && configuredPort > 0)
                firstStreamPort = configuredPort;

            DeviceListBox.ItemsSource = devices;

            // Populate existing entries (one device entry per distinct IP)
            LoadExistingEntries(settingsRoot);
        }

        public List<Servers> GetServers()
        {
            return servers;
        }

        public SettingsRoot GetSettings()
        {
            return settings;
        }

        // ── Load existing config ──────────────────────────────────────────

        private void LoadExistingEntries(SettingsRoot settingsRoot)
        {
            devices.Clear();
            var servers = settingsRoot?.Settings?.Servers;
            // Records with blank IPs are dropped, and IPs that differ only in case or surrounding
            // whitespace merge into one entry keyed by the trimmed IP.
            if (servers == null || servers.Count == 0) return;

            // Group by IP so each unique server = one DeviceEntry
            var grouped = servers
                .Where(s => !string.IsNullOrWhiteSpace(s.ip))
                .GroupBy(s => s.ip.Trim(), StringComparer.OrdinalIgnoreCase);

            foreach (var group in grouped)
            {
                // Model, tuner count and ports come from the first record of the group; later
                // records with the same IP only add to the count.
                var first = group.First();
                // A non-positive tuner count in that first record falls back to 2.
                int maxTuners = first.maxTuners > 0 ? first.maxTuners : 2;
                // Counts the records sharing this IP; with the clamp below, 3 records give 4 slots
                // and 40 records give 32.
                int actual = group.Count();

                // SlotCount = virtual ports to generate (min 4, max 32)
                int slotCount = Math.Min(Math.Max(actual, 4), 32);
                devices.Add(new DeviceEntry
                {
                    Ip = group.Key,
                    Model = string.IsNullOrWhiteSpace(first.model) ? StringTable.CachedString191() : first.model,
                    MaxTuners = maxTuners,
                    HttpPort = first.httpPort,
                    RtspPort = first.rtspPort,
                    SlotCount = slotCount,
                });
            }
        }

        // ── Buttons ───────────────────────────────────────────────────────

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            string ip = (IpTextBox.Text ?? StringTable.CachedString003()).Trim();
            // Only text that parses as an IP address is accepted, and the trimmed text is stored
            // as entered.
            if (!IPAddress.TryParse(ip, out _))
            {
                MessageBox.Show(StringTable.CachedString192(), StringTable.CachedString193(),
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The duplicate check ignores case against the stored IPs, so adding a server already
            // in the list is refused.
            if (devices.Any(s => s.Ip.Equals(ip, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(StringTable.CachedString194(), StringTable.CachedString193(),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string model = (ModelTextBox.Text ?? StringTable.CachedString003()).Trim();
            if (string.IsNullOrEmpty(model)) model = StringTable.CachedString195();

            int maxTuners;
            // Missing, unparsable or non-positive tuner counts default to 4.
            if (!int.TryParse(MaxTunersTextBox.Text, out maxTuners) || maxTuners < 1) maxTuners = 4;

            int httpPort;
            // Both port fields default to 0 when blank, unparsable or negative.
            if (!int.TryParse(HttpPortTextBox.Text, out httpPort) || httpPort < 0) httpPort = 0;

            int rtspPort;
            if (!int.TryParse(RtspPortTextBox.Text, out rtspPort) || rtspPort < 0) rtspPort = 0;

            // For example, 4 tuners give 8 slots, while 20 tuners would give 40 and are capped at
            // 32.
            int slotCount = Math.Min(maxTuners * 2, 32); // default: 2x maxTuners slots

            devices.Add(new DeviceEntry
            {
                Ip = ip,
                Model = model,
                MaxTuners = maxTuners,
                HttpPort = httpPort,
                RtspPort = rtspPort,
                SlotCount = slotCount,
            });
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no entry is selected.
            if (DeviceListBox.SelectedItem is DeviceEntry device) devices.Remove(device);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // At least one device is required before the flat list is built and the dialog closes.
            if (devices.Count == 0)
            {
                MessageBox.Show(StringTable.CachedString196(), StringTable.CachedString193(),
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            servers = BuildFlatServerList();
            // Setting DialogResult before Close makes ShowDialog return true to the caller.
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // ── Convert UI DeviceEntry list → flat Servers list ───────────────

        private List<Servers> BuildFlatServerList()
        {
            var result = new List<Servers>();
            // portIndex runs across all devices, so ids and ports are consecutive over the whole
            // list: with the default base, a 4-slot device followed by an 8-slot one gets ports
            // 51111 to 51114 and 51115 to 51122, with ids 1 to 12.
            int portIndex = 0;

            foreach (DeviceEntry device in devices)
            {
                for (int i = 0; i < device.SlotCount; i++)
                {
                    result.Add(new Servers
                    {
                        id = (portIndex + 1).ToString(),
                        ip = device.Ip,
                        model = device.Model,
                        port = (firstStreamPort + portIndex).ToString(),
                        portClosingStrategy = StringTable.CachedString092(),
                        tokenStrategy = StringTable.CachedString092(),
                        protocol = StringTable.CachedString070(),
                        command = StringTable.CachedString071(),
                        httpPort = device.HttpPort,
                        rtspPort = device.RtspPort,
                        maxTuners = device.MaxTuners,
                    });
                    portIndex++;
                }
            }
            return result;
        }
    }
}
