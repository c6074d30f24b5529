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
        private List<Servers> servers;
        private SettingsRoot settings;  // original settings passed to constructor

        // Observable collection shown in the ListBox — each device is ONE entry
        private readonly ObservableCollection<DeviceEntry> devices = new ObservableCollection<DeviceEntry>();

        public DeviceListWindow(SettingsRoot r)
        {
            InitializeComponent();
            settings = r;
            firstStreamPort = 51111;

            if (r?.Settings != null && int.TryParse(r.Settings.FirstStreamPort, out int s) && s > 0)
                firstStreamPort = s;

            DeviceListBox.ItemsSource = devices;

            // Populate existing entries (one device entry per distinct IP)
            LoadExistingEntries(r);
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

        private void LoadExistingEntries(SettingsRoot r)
        {
            devices.Clear();
            var servers = r?.Settings?.Servers;
            if (servers == null || servers.Count == 0) return;

            // Group by IP so each unique server = one DeviceEntry
            var grouped = servers
                .Where(s => !string.IsNullOrWhiteSpace(s.ip))
                .GroupBy(s => s.ip.Trim(), StringComparer.OrdinalIgnoreCase);

            foreach (var g in grouped)
            {
                var first = g.First();
                int maxTuners = first.maxTuners > 0 ? first.maxTuners : 2;
                int actual = g.Count();

                // SlotCount = virtual ports to generate (min 4, max 32)
                int slotCount = Math.Min(Math.Max(actual, 4), 32);
                devices.Add(new DeviceEntry
                {
                    Ip = g.Key,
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
            string v = (IpTextBox.Text ?? StringTable.CachedString003()).Trim();
            if (!IPAddress.TryParse(v, out _))
            {
                MessageBox.Show(StringTable.CachedString192(), StringTable.CachedString193(),
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (devices.Any(s => s.Ip.Equals(v, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(StringTable.CachedString194(), StringTable.CachedString193(),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string mod = (ModelTextBox.Text ?? StringTable.CachedString003()).Trim();
            if (string.IsNullOrEmpty(mod)) mod = StringTable.CachedString195();

            int maxTuners;
            if (!int.TryParse(MaxTunersTextBox.Text, out maxTuners) || maxTuners < 1) maxTuners = 4;

            int httpPort;
            if (!int.TryParse(HttpPortTextBox.Text, out httpPort) || httpPort < 0) httpPort = 0;

            int rtspPort;
            if (!int.TryParse(RtspPortTextBox.Text, out rtspPort) || rtspPort < 0) rtspPort = 0;

            int slotCount = Math.Min(maxTuners * 2, 32); // default: 2x maxTuners slots

            devices.Add(new DeviceEntry
            {
                Ip = v,
                Model = mod,
                MaxTuners = maxTuners,
                HttpPort = httpPort,
                RtspPort = rtspPort,
                SlotCount = slotCount,
            });
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceListBox.SelectedItem is DeviceEntry s) devices.Remove(s);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (devices.Count == 0)
            {
                MessageBox.Show(StringTable.CachedString196(), StringTable.CachedString193(),
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            servers = BuildFlatServerList();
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
            int portIndex = 0;

            foreach (DeviceEntry d in devices)
            {
                for (int i = 0; i < d.SlotCount; i++)
                {
                    result.Add(new Servers
                    {
                        id = (portIndex + 1).ToString(),
                        ip = d.Ip,
                        model = d.Model,
                        port = (firstStreamPort + portIndex).ToString(),
                        portClosingStrategy = StringTable.CachedString092(),
                        tokenStrategy = StringTable.CachedString092(),
                        protocol = StringTable.CachedString070(),
                        command = StringTable.CachedString071(),
                        httpPort = d.HttpPort,
                        rtspPort = d.RtspPort,
                        maxTuners = d.MaxTuners,
                    });
                    portIndex++;
                }
            }
            return result;
        }
    }
}
