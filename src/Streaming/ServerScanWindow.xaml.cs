/*
 * Lets the user pick one server from a deduplicated list, choose a source number and a transponder
 * lineup, and then scan every transponder of that lineup in turn. For each transponder,
 * ScanButton_Click builds a tune query with BuildServerTuneQuery, captures the stream with
 * SatIpRtspUnicastProbe and reads services with ServiceTableReader. When services carry a PmtPid,
 * it tunes a second time so PmtPidReader can read their elementary pids. Results are merged per
 * program number in a dictionary, shown as a summary and logged. WriteTransponderSchedulesJson
 * writes them as channel lines whose tune URLs come from BuildChannelUrl. Lineups come from JSON
 * files in the config directory, which are seeded from built-in lists the first time they are
 * needed, or from a generated frequency sweep.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Resources;
using Newtonsoft.Json;
using SAT_IP_Transcoder.main;
using SAT_IP_Transcoder.model;
using SAT_IP_Transcoder.scan;

namespace Streaming
{
    public partial class ServerScanWindow : Window
    {
        /// <summary>
        /// Set only when a scan actually starts, so it stays null if the dialog is closed before
        /// any scan was started; callers read it through GetSelectedServer once the dialog has
        /// returned.
        /// </summary>
        private ServerChoice selectedServer;

        /// <summary>
        /// Bound as the list box's ItemsSource in the constructor; LoadServers clears and refills
        /// it, and being observable lets the bound list follow those changes.
        /// </summary>
        private readonly ObservableCollection<ServerChoice> servers = new ObservableCollection<ServerChoice>();

        /// <summary>
        /// Returns the server of the last started scan, not necessarily the list box's current
        /// selection, and null if no scan was started.
        /// </summary>
        public ServerChoice GetSelectedServer()
        {
            return selectedServer;
        }

        private void SetSelectedServer(ServerChoice server)
        {
            selectedServer = server;
        }

        /// <summary>
        /// LoadServers runs before the ItemsSource binding so the list appears already filled; the
        /// first entry is preselected only when at least one server survived deduplication,
        /// otherwise the selection stays empty and the scan button shows a prompt instead of
        /// scanning.
        /// </summary>
        public ServerScanWindow(IEnumerable<Servers> loadedServers)
        {
            InitializeComponent();
            LoadServers(loadedServers);
            serverListBox.ItemsSource = servers;
            if (servers.Count > 0)
            {
                serverListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Builds one ServerChoice per distinct address: null entries and rows with a blank ip are
        /// dropped, the rest are grouped by the trimmed ip ignoring case, and the first row of each
        /// group supplies every setting. For example, three rows whose ip differs only in
        /// surrounding spaces become one entry with SlotCount 3 and the first row's ports, model
        /// and tuner count.
        /// </summary>
        private void LoadServers(IEnumerable<Servers> loadedServers)
        {
            servers.Clear();
            // A null input leaves the list empty rather than throwing.
            if (loadedServers == null)
            {
                return;
            }

            foreach (var group in loadedServers
                .Where(s => !string.IsNullOrWhiteSpace(s?.ip))
                .GroupBy(s => s.ip.Trim(), StringComparer.OrdinalIgnoreCase))
            {
                var first = group.First();
                // A non-positive RTSP port falls back to 554 and a non-positive tuner count to 1;
                // httpPort is copied unchanged, even when it is zero.
                var port = first.rtspPort > 0 ? first.rtspPort : 554;
                var maxTuners = first.maxTuners > 0 ? first.maxTuners : 1;
                // A blank model is replaced by a fixed StringTable text; BuildServerTuneQuery
                // later calls Contains on Model, so Model must never be null here.
                servers.Add(new ServerChoice
                {
                    Ip        = group.Key,
                    Model     = string.IsNullOrWhiteSpace(first.model) ? StringTable.CachedString244() : first.model,
                    RtspPort  = port,
                    HttpPort  = first.httpPort,
                    MaxTuners = maxTuners,
                    SlotCount = group.Count() // = # rows for this server in the list (informational)
                });
            }
        }

        /// <summary>
        /// Generates a lineup instead of reading a file: every frequency from 10700 in steps of 19
        /// up to 12750, each with both pol values and each of the three combos. The last frequency
        /// reached is 10700 + 107 × 19 = 12733, so the loops yield 108 frequencies × 2 × 3 = 648
        /// transponders, and BuildTranspondersFromSelectedSource asks for confirmation before using
        /// this list.
        /// </summary>
        private static List<Transponder> GetBuiltinTransponders()
        {
            var list = new List<Transponder>();

            (string msys, string mtype, int sr, string fec)[] combos =
            {
                (StringTable.CachedString245(), StringTable.CachedString246(), 22000, StringTable.CachedString247()),
                (StringTable.CachedString248(), StringTable.CachedString249(), 27500, StringTable.CachedString250()),
                (StringTable.CachedString248(), StringTable.CachedString249(), 22000, StringTable.CachedString251())
            };
            for (var freq = 10700; freq <= 12750; freq += 19)
            {
                foreach (var pol in new[] { StringTable.CachedString252(), StringTable.CachedString253() })
                {
                    foreach (var c in combos)
                    {
                        list.Add(new Transponder(freq, pol, c.msys, c.mtype, c.sr, c.fec));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Picks the lineup from the Tag of the selected lineup combo item, falling back to a
        /// default tag when no tagged item is selected, and compares tags ignoring case. One tag
        /// selects the generated sweep, three tags select the HotBird file, and any other tag
        /// selects the Astra file.
        /// </summary>
        private List<Transponder> BuildTranspondersFromSelectedSource()
        {
            var scanDir = Path.Combine(Singleton.Instanz.ConfigDirectory, StringTable.CachedString040());
            // Creating an existing directory does nothing; this call must come before the seeding
            // writes below, which put the lineup files into this directory.
            Directory.CreateDirectory(scanDir);
            var selectedTag = StringTable.CachedString254();
            if (lineupComboBox?.SelectedItem is ComboBoxItem taggedItem && taggedItem.Tag != null)
            {
                selectedTag = taggedItem.Tag.ToString();
            }
            if (string.Equals(selectedTag, StringTable.CachedString255(), StringComparison.OrdinalIgnoreCase))
            {
                // Declining the confirmation returns an empty list, which ScanButton_Click treats
                // as nothing to scan, stopping before any control is disabled.
                if (MessageBox.Show(StringTable.CachedString256(),
                    StringTable.CachedString257(), MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return new List<Transponder>();
                }
                return GetBuiltinTransponders();
            }
            if (string.Equals(selectedTag, StringTable.CachedString259(), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(selectedTag, StringTable.CachedString260(), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(selectedTag, StringTable.CachedString261(), StringComparison.OrdinalIgnoreCase))
            {
                var hotBirdFile = Path.Combine(scanDir, StringTable.CachedString262());
                // The file is seeded from GetHotBirdJsonContent only when absent, so edits made to
                // it on disk are kept, and later changes to the built-in list never reach an
                // existing file.
                if (!File.Exists(hotBirdFile))
                {
                    File.WriteAllText(hotBirdFile, GetHotBirdJsonContent(), Encoding.UTF8);
                }
                return LoadTransponders(hotBirdFile);
            }
            var scanFile = Path.Combine(scanDir, StringTable.CachedString258());
            // Same seeding rule as the HotBird file: an existing Astra file is read as it is on
            // disk.
            if (!File.Exists(scanFile))
            {
                File.WriteAllText(scanFile, GetAstraJsonContent(), Encoding.UTF8);
            }
            return LoadTransponders(scanFile);
        }

        /// <summary>
        /// Reads and parses a lineup file. A null or empty list, and any failure to read or parse,
        /// falls back to the built-in Astra list whichever file was asked for. A failure is also
        /// logged and shown as a warning dialog, so this method can block until the user dismisses
        /// it.
        /// </summary>
        private static List<Transponder> LoadTransponders(string jsonPath)
        {
            try
            {
                // A file holding only a JSON null deserialises to null, which the next check
                // treats like an empty list.
                var items = JsonConvert.DeserializeObject<List<TransponderDto>>(File.ReadAllText(jsonPath));
                if (items == null || items.Count == 0)
                {
                    // Going through the list overload gives the fallback rows the same
                    // normalisation as rows read from a file.
                    return LoadTransponders(GetAstraTransponders());
                }
                return LoadTransponders(items);
            }
            catch (Exception ex)
            {
                // The error is logged and shown before the fallback, so a broken lineup file still
                // produces a scan, of the Astra list.
                Singleton.Instanz.WriteLine(StringTable.CachedString263() + ex.Message);
                MessageBox.Show(StringTable.CachedString264() + ex.Message,
                                StringTable.CachedString257(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return LoadTransponders(GetAstraTransponders());
            }
        }

        /// <summary>
        /// Turns each DTO into a Transponder: pol, msys and mtype are trimmed and lower-cased, fec
        /// is only trimmed, blanks get fixed StringTable defaults, and a non-positive symbol rate
        /// becomes 27500. freq passes through unchecked, so a row without a frequency arrives as 0.
        /// For example a pol of "  AB " becomes "ab", and sr 0 becomes 27500.
        /// </summary>
        private static List<Transponder> LoadTransponders(List<TransponderDto> items)
        {
            return items.Select(dto => new Transponder(
                dto.freq,
                string.IsNullOrWhiteSpace(dto.pol) ? StringTable.CachedString252() : dto.pol.Trim().ToLowerInvariant(),
                string.IsNullOrWhiteSpace(dto.msys) ? StringTable.CachedString248() : dto.msys.Trim().ToLowerInvariant(),
                string.IsNullOrWhiteSpace(dto.mtype) ? StringTable.CachedString249() : dto.mtype.Trim().ToLowerInvariant(),
                dto.sr > 0 ? dto.sr : 27500,
                string.IsNullOrWhiteSpace(dto.fec) ? StringTable.CachedString250() : dto.fec.Trim()
            )).ToList();
        }

        /// <summary>
        /// Serialises the built-in Astra list with indentation; it only seeds the lineup file on
        /// first use.
        /// </summary>
        private static string GetAstraJsonContent()
        {
            return JsonConvert.SerializeObject(GetAstraTransponders(), Formatting.Indented);
        }

        /// <summary>
        /// Serialises the built-in HotBird list with indentation; it only seeds the HotBird lineup
        /// file on first use.
        /// </summary>
        private static string GetHotBirdJsonContent()
        {
            return JsonConvert.SerializeObject(GetHotBirdTransponders(), Formatting.Indented);
        }

        /// <summary>
        /// Keeps each row of the long built-in tables down to one call.
        /// </summary>
        private static TransponderDto CreateDto(int freq, string pol, string msys, string mtype, int sr, string fec)
        {
            return new TransponderDto { freq = freq, pol = pol, msys = msys, mtype = mtype, sr = sr, fec = fec };
        }

        /// <summary>
        /// Built-in lineup of 35 rows that seeds the Astra file and serves as the fallback in
        /// LoadTransponders. Each pol, msys, mtype and fec value is read from StringTable once into
        /// a local, so each row only names one of them; symbol rates are written directly.
        /// </summary>
        private static List<TransponderDto> GetAstraTransponders()
        {
            var polA = StringTable.CachedString252();
            var polB = StringTable.CachedString253();
            var msysA = StringTable.CachedString245();
            var msysB = StringTable.CachedString248();
            var mtypeA = StringTable.CachedString246();
            var mtypeB = StringTable.CachedString249();
            var fecA = StringTable.CachedString247();
            var fecB = StringTable.CachedString250();
            var fecC = StringTable.CachedString251();
            var fecD = StringTable.CachedString265();

            return new List<TransponderDto>
            {
                CreateDto(10774, polA, msysA, mtypeA, 22000, fecB),
                CreateDto(10891, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(10995, polA, msysA, mtypeA, 22000, fecC),
                CreateDto(11053, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11068, polB, msysB, mtypeB, 22000, fecC),
                CreateDto(11112, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11229, polB, msysA, mtypeA, 22000, fecA),
                CreateDto(11244, polA, msysB, mtypeB, 22000, fecC),
                CreateDto(11273, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11302, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11347, polB, msysA, mtypeA, 22000, fecA),
                CreateDto(11362, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11376, polB, msysA, mtypeA, 22000, fecA),
                CreateDto(11494, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11509, polB, msysB, mtypeB, 22000, fecC),
                CreateDto(11523, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11538, polB, msysB, mtypeB, 22000, fecC),
                CreateDto(11552, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11553, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11582, polA, msysA, mtypeA, 22000, fecA),
                CreateDto(11778, polB, msysA, mtypeB, 29500, fecD),
                CreateDto(11836, polA, msysB, mtypeB, 27500, fecB),
                CreateDto(11973, polB, msysB, mtypeB, 27500, fecB),
                CreateDto(12110, polA, msysB, mtypeB, 27500, fecB),
                CreateDto(12148, polA, msysB, mtypeB, 27500, fecB),
                CreateDto(12188, polA, msysB, mtypeB, 27500, fecB),
                CreateDto(12207, polB, msysA, mtypeA, 29700, fecA),
                CreateDto(12226, polA, msysB, mtypeB, 27500, fecB),
                CreateDto(12344, polA, msysA, mtypeB, 27500, fecD),
                CreateDto(12460, polA, msysB, mtypeB, 27500, fecB),
                CreateDto(12480, polB, msysB, mtypeB, 27500, fecB),
                CreateDto(12545, polA, msysB, mtypeB, 22000, fecC),
                CreateDto(12604, polA, msysB, mtypeB, 22000, fecC),
                CreateDto(12610, polB, msysA, mtypeA, 22000, fecB),
                CreateDto(12663, polA, msysB, mtypeB, 22000, fecC)
            };
        }

        /// <summary>
        /// Built-in lineup that seeds the HotBird file. Rows are scanned in list order, which is
        /// mostly but not strictly ascending, and several frequencies appear twice with different
        /// pol values. Each such row is a separate transponder to tune, so it costs its own probe
        /// and pause.
        /// </summary>
        private static List<TransponderDto> GetHotBirdTransponders()
        {
            var polA = StringTable.CachedString252();
            var polB = StringTable.CachedString253();
            var msysA = StringTable.CachedString245();
            var msysB = StringTable.CachedString248();
            var mtypeA = StringTable.CachedString246();
            var mtypeB = StringTable.CachedString249();
            var fecA = StringTable.CachedString247();
            var fecB = StringTable.CachedString250();
            var fecC = StringTable.CachedString251();
            var fecE = StringTable.CachedString266();
            var fecF = StringTable.CachedString267();
            var fecG = StringTable.CachedString092();

            return new List<TransponderDto>
            {
                CreateDto(10962, polA, msysB, mtypeB, 16666, fecB),
                CreateDto(10970, polB, msysA, mtypeA, 30000, fecC),
                CreateDto(10974, polA, msysA, mtypeA, 2660, fecC),
                CreateDto(10978, polA, msysA, mtypeA, 2660, fecC),
                CreateDto(10982, polA, msysA, mtypeA, 2660, fecC),
                CreateDto(10986, polA, msysA, mtypeA, 2660, fecC),
                CreateDto(10997, polA, msysB, mtypeB, 3333, fecC),
                CreateDto(11001, polA, msysB, mtypeB, 3200, fecB),
                CreateDto(11006, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(11012, polB, msysB, mtypeB, 30000, fecC),
                CreateDto(11014, polA, msysB, mtypeB, 9600, fecB),
                CreateDto(11021, polA, msysB, mtypeB, 2222, fecB),
                CreateDto(11027, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(11031, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(11039, polA, msysA, mtypeA, 4800, fecA),
                CreateDto(11045, polA, msysB, mtypeB, 4800, fecB),
                CreateDto(11053, polA, msysB, mtypeB, 8000, fecB),
                CreateDto(11054, polB, msysA, mtypeA, 30000, fecB),
                CreateDto(11062, polA, msysB, mtypeB, 4820, fecB),
                CreateDto(11068, polA, msysB, mtypeB, 2400, fecC),
                CreateDto(11071, polA, msysB, mtypeB, 2200, fecC),
                CreateDto(11096, polB, msysB, mtypeB, 30000, fecC),
                CreateDto(11096, polA, msysB, mtypeB, 30000, fecC),
                CreateDto(11128, polA, msysA, mtypeB, 3150, fecC),
                CreateDto(11137, polA, msysB, mtypeB, 2960, fecC),
                CreateDto(11138, polB, msysA, mtypeB, 13000, fecE),
                CreateDto(11142, polA, msysB, mtypeB, 2221, fecC),
                CreateDto(11146, polA, msysB, mtypeB, 3330, fecG),
                CreateDto(11152, polA, msysB, mtypeB, 2222, fecG),
                CreateDto(11156, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(11157, polA, msysB, mtypeB, 3180, fecC),
                CreateDto(11161, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(11161, polA, msysB, mtypeB, 3180, fecC),
                CreateDto(11165, polA, msysB, mtypeB, 3180, fecC),
                CreateDto(11169, polB, msysB, mtypeB, 3333, fecC),
                CreateDto(11169, polA, msysB, mtypeB, 3180, fecC),
                CreateDto(11173, polA, msysB, mtypeB, 3180, fecC),
                CreateDto(11174, polB, msysB, mtypeB, 2200, fecG),
                CreateDto(11177, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(11178, polB, msysB, mtypeB, 3600, fecC),
                CreateDto(11180, polA, msysA, mtypeA, 2960, fecC),
                CreateDto(11183, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(11187, polA, msysB, mtypeB, 2080, fecC),
                CreateDto(11191, polA, msysB, mtypeB, 2070, fecF),
                CreateDto(11195, polA, msysA, mtypeA, 4000, fecC),
                CreateDto(11196, polB, msysB, mtypeB, 3200, fecC),
                CreateDto(11458, polB, msysA, mtypeA, 3200, fecB),
                CreateDto(11462, polB, msysA, mtypeA, 3200, fecB),
                CreateDto(11466, polB, msysA, mtypeA, 3200, fecB),
                CreateDto(11470, polB, msysA, mtypeA, 3200, fecB),
                CreateDto(11472, polA, msysB, mtypeB, 23450, fecC),
                CreateDto(11473, polB, msysA, mtypeA, 3200, fecB),
                CreateDto(11477, polB, msysA, mtypeA, 3200, fecB),
                CreateDto(11480, polB, msysA, mtypeA, 3200, fecB),
                CreateDto(11486, polB, msysA, mtypeA, 3200, fecB),
                CreateDto(11490, polB, msysB, mtypeB, 3200, fecC),
                CreateDto(11496, polB, msysB, mtypeB, 2960, fecC),
                CreateDto(11500, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(11504, polB, msysB, mtypeB, 3200, fecC),
                CreateDto(11509, polA, msysB, mtypeB, 30000, fecA),
                CreateDto(11518, polB, msysB, mtypeB, 2222, fecG),
                CreateDto(11521, polB, msysB, mtypeB, 2222, fecG),
                CreateDto(11524, polB, msysB, mtypeB, 2222, fecG),
                CreateDto(11528, polB, msysB, mtypeB, 2960, fecG),
                CreateDto(11540, polA, msysB, mtypeB, 3600, fecC),
                CreateDto(11545, polA, msysB, mtypeB, 4425, fecC),
                CreateDto(11550, polA, msysA, mtypeB, 2110, fecC),
                CreateDto(11558, polB, msysB, mtypeB, 30000, fecA),
                CreateDto(11566, polA, msysA, mtypeB, 3200, fecC),
                CreateDto(11573, polA, msysB, mtypeB, 1800, fecC),
                CreateDto(11574, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(11577, polA, msysB, mtypeB, 2222, fecG),
                CreateDto(11594, polB, msysB, mtypeB, 25000, fecA),
                CreateDto(11596, polA, msysA, mtypeB, 22000, fecB),
                CreateDto(11622, polB, msysB, mtypeB, 2960, fecC),
                CreateDto(11624, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(11624, polA, msysB, mtypeB, 2960, fecC),
                CreateDto(11626, polB, msysB, mtypeB, 2300, fecC),
                CreateDto(11627, polA, msysB, mtypeB, 4444, fecC),
                CreateDto(11633, polB, msysB, mtypeB, 2222, fecF),
                CreateDto(11637, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(11642, polB, msysB, mtypeB, 2220, fecC),
                CreateDto(11647, polA, msysB, mtypeB, 3333, fecG),
                CreateDto(11649, polB, msysB, mtypeB, 2960, fecG),
                CreateDto(11651, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(11652, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(11656, polB, msysB, mtypeB, 3200, fecC),
                CreateDto(11660, polA, msysA, mtypeA, 7500, fecB),
                CreateDto(11667, polA, msysB, mtypeB, 2960, fecC),
                CreateDto(11675, polA, msysB, mtypeB, 2222, fecG),
                CreateDto(11676, polB, msysB, mtypeB, 24444, fecB),
                CreateDto(11680, polA, msysB, mtypeB, 1666, fecA),
                CreateDto(11683, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(11691, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(11691, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(11727, polB, msysB, mtypeB, 27000, fecC),
                CreateDto(11746, polA, msysB, mtypeB, 27500, fecC),
                CreateDto(11775, polB, msysA, mtypeA, 27500, fecB),
                CreateDto(11794, polA, msysB, mtypeB, 27500, fecC),
                CreateDto(11797, polB, msysB, mtypeB, 8800, fecC),
                CreateDto(11807, polB, msysA, mtypeA, 8000, fecB),
                CreateDto(11821, polA, msysB, mtypeB, 17000, fecB),
                CreateDto(11824, polB, msysB, mtypeB, 8000, fecB),
                CreateDto(11853, polA, msysA, mtypeA, 25000, fecA),
                CreateDto(11855, polB, msysB, mtypeB, 30000, fecB),
                CreateDto(11880, polA, msysA, mtypeA, 20000, fecA),
                CreateDto(11883, polB, msysB, mtypeB, 4800, fecC),
                CreateDto(11916, polB, msysB, mtypeB, 30000, fecB),
                CreateDto(11958, polB, msysB, mtypeB, 27500, fecC),
                CreateDto(11977, polA, msysB, mtypeB, 27500, fecC),
                CreateDto(11986, polB, msysB, mtypeB, 9600, fecC),
                CreateDto(11999, polB, msysA, mtypeA, 11666, fecA),
                CreateDto(12009, polB, msysB, mtypeB, 4444, fecB),
                CreateDto(12015, polA, msysB, mtypeB, 27500, fecC),
                CreateDto(12034, polB, msysB, mtypeB, 27500, fecC),
                CreateDto(12054, polA, msysB, mtypeB, 27500, fecC),
                CreateDto(12073, polB, msysA, mtypeA, 27500, fecC),
                CreateDto(12079, polA, msysB, mtypeB, 6400, fecC),
                CreateDto(12086, polA, msysB, mtypeB, 2960, fecC),
                CreateDto(12090, polA, msysB, mtypeB, 2960, fecC),
                CreateDto(12095, polA, msysB, mtypeB, 4800, fecC),
                CreateDto(12103, polA, msysA, mtypeA, 8333, fecA),
                CreateDto(12123, polA, msysA, mtypeA, 15000, fecB),
                CreateDto(12130, polB, msysB, mtypeB, 27500, fecC),
                CreateDto(12188, polB, msysB, mtypeB, 27500, fecC),
                CreateDto(12196, polA, msysA, mtypeA, 9600, fecA),
                CreateDto(12209, polA, msysA, mtypeA, 10000, fecB),
                CreateDto(12213, polB, msysA, mtypeA, 5833, fecA),
                CreateDto(12219, polA, msysB, mtypeB, 6500, fecB),
                CreateDto(12220, polB, msysB, mtypeB, 4800, fecC),
                CreateDto(12228, polB, msysB, mtypeB, 8400, fecC),
                CreateDto(12238, polB, msysB, mtypeB, 7200, fecC),
                CreateDto(12245, polA, msysA, mtypeA, 27500, fecC),
                CreateDto(12265, polB, msysB, mtypeB, 27500, fecC),
                CreateDto(12303, polB, msysB, mtypeB, 27500, fecC),
                CreateDto(12329, polA, msysA, mtypeA, 6666, fecA),
                CreateDto(12336, polA, msysB, mtypeB, 5520, fecB),
                CreateDto(12344, polB, msysB, mtypeB, 30000, fecB),
                CreateDto(12346, polA, msysB, mtypeB, 9600, fecB),
                CreateDto(12356, polA, msysA, mtypeA, 7100, fecA),
                CreateDto(12379, polA, msysB, mtypeB, 30000, fecB),
                CreateDto(12380, polB, msysB, mtypeB, 27500, fecB),
                CreateDto(12422, polB, msysB, mtypeB, 27500, fecB),
                CreateDto(12422, polA, msysB, mtypeB, 30000, fecB),
                CreateDto(12442, polA, msysB, mtypeB, 2963, fecF),
                CreateDto(12447, polA, msysB, mtypeB, 2400, fecB),
                CreateDto(12455, polA, msysA, mtypeA, 10800, fecA),
                CreateDto(12458, polB, msysB, mtypeB, 30000, fecB),
                CreateDto(12509, polA, msysB, mtypeB, 3333, fecC),
                CreateDto(12513, polA, msysB, mtypeB, 2215, fecC),
                CreateDto(12516, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(12519, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(12524, polB, msysB, mtypeB, 22500, fecA),
                CreateDto(12540, polA, msysB, mtypeB, 30000, fecB),
                CreateDto(12559, polB, msysB, mtypeB, 27500, fecA),
                CreateDto(12562, polA, msysA, mtypeA, 2960, fecC),
                CreateDto(12576, polA, msysB, mtypeB, 2090, fecF),
                CreateDto(12578, polA, msysB, mtypeB, 2222, fecC),
                CreateDto(12588, polB, msysB, mtypeB, 22500, fecB),
                CreateDto(12588, polA, msysA, mtypeA, 3200, fecC),
                CreateDto(12595, polA, msysA, mtypeA, 4800, fecC),
                CreateDto(12605, polB, msysB, mtypeB, 27500, fecA),
                CreateDto(12606, polA, msysB, mtypeB, 2222, fecF),
                CreateDto(12611, polA, msysB, mtypeB, 5924, fecC),
                CreateDto(12617, polA, msysB, mtypeB, 3333, fecC),
                CreateDto(12620, polB, msysB, mtypeB, 2244, fecC),
                CreateDto(12621, polA, msysB, mtypeB, 3333, fecC),
                CreateDto(12624, polB, msysB, mtypeB, 2170, fecC),
                CreateDto(12627, polB, msysB, mtypeB, 2278, fecF),
                CreateDto(12632, polB, msysB, mtypeA, 2220, fecF),
                CreateDto(12635, polB, msysA, mtypeA, 2240, fecC),
                CreateDto(12639, polB, msysA, mtypeA, 5000, fecC),
                CreateDto(12641, polA, msysB, mtypeB, 30000, fecA),
                CreateDto(12646, polB, msysA, mtypeA, 4000, fecC),
                CreateDto(12651, polB, msysA, mtypeA, 5000, fecB),
                CreateDto(12658, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(12673, polB, msysB, mtypeB, 9600, fecB),
                CreateDto(12685, polA, msysB, mtypeB, 30000, fecB),
                CreateDto(12687, polB, msysB, mtypeB, 11400, fecB),
                CreateDto(12669, polA, msysB, mtypeB, 22500, fecB),
                CreateDto(12711, polB, msysB, mtypeB, 2278, fecF),
                CreateDto(12714, polB, msysB, mtypeB, 2960, fecC),
                CreateDto(12718, polB, msysB, mtypeB, 2278, fecC),
                CreateDto(12721, polB, msysB, mtypeB, 2278, fecF),
                CreateDto(12723, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(12728, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(12729, polA, msysB, mtypeB, 27500, fecA),
                CreateDto(12731, polB, msysB, mtypeB, 2222, fecC),
                CreateDto(12746, polB, msysB, mtypeB, 2222, fecC)
            };
        }

        /// <summary>
        /// Runs the whole scan on the UI thread with awaits. It checks the selection, raises the
        /// global scan flag, resolves source and lineup, and disables the inputs. It then probes
        /// each transponder in turn and finally reports, saves and closes. A failure on one
        /// transponder is written into the summary and the loop continues; failures elsewhere reach
        /// the outer catch, which keeps the window open. The finally block restores cursor,
        /// controls and scan flag on every path past the early returns.
        /// </summary>
        private async void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(serverListBox.SelectedItem is ServerChoice selected))
            {
                MessageBox.Show(StringTable.GetString795(), StringTable.CachedString257(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The flag is raised before the early-return checks below, so each of those returns
            // must clear it itself; from the try block onward the finally block does it.
            Singleton.Instanz.setChannelScanRunning(true);
            SetSelectedServer(selected);

            // GetValueOrDefault turns a missing source into 1, so from here on source always has a
            // value and both the summary and the queries always carry a source number.
            int? source = SelectedSource().GetValueOrDefault(1);
            var transponders = BuildTranspondersFromSelectedSource();
            if (transponders.Count == 0)
            {
                MessageBox.Show(StringTable.GetString796(), StringTable.CachedString257());
                Singleton.Instanz.setChannelScanRunning(false);
                return;
            }

            // Same scan directory as the lineup files; the capture files and the result file are
            // written here.
            var outputRoot = Path.Combine(Singleton.Instanz.ConfigDirectory, StringTable.CachedString040());
            try
            {
                Directory.CreateDirectory(outputRoot);
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.GetString797() + ex.Message, StringTable.CachedString257(), MessageBoxButton.OK, MessageBoxImage.Error);
                Singleton.Instanz.setChannelScanRunning(false);
                return;
            }

            // Disabling the inputs stops the user from starting a second scan, by the button or by
            // a double-click on the list, and from changing the selection while this async handler
            // is suspended at an await.
            scanButton.IsEnabled = false;
            cancelButton.IsEnabled = false;
            serverListBox.IsEnabled = false;
            if (sourceComboBox != null) sourceComboBox.IsEnabled = false;
            if (lineupComboBox != null) lineupComboBox.IsEnabled = false;

            // Keyed by program number across all transponders, so services with the same number on
            // different transponders compete for one entry, as decided further down.
            var found = new Dictionary<int, ScannedChannel>();
            var summary = new StringBuilder();
            // Report header with server address and port, source and transponder count; later
            // lines are appended per transponder and per service.
            summary.AppendLine(StringTable.GetString798() + selected.Ip + StringTable.CachedString017() + (selected.RtspPort > 0 ? selected.RtspPort : 554));
            summary.AppendLine(StringTable.GetString799() + (source.HasValue ? source.Value.ToString() : StringTable.GetString800()));
            summary.AppendLine(StringTable.GetString801() + transponders.Count);
            summary.AppendLine();

            try
            {
                try
                {
                    // The wait cursor applies to the whole application until the finally block
                    // resets it.
                    Mouse.OverrideCursor = Cursors.Wait;
                    var count = transponders.Count;
                    for (var i = 0; i < count; i++)
                    {
                        var tp = transponders[i];
                        var step = i + 1;
                        // Progress shows step of count, for example 3 of 35 for the third Astra
                        // row, followed by the frequency and the upper-cased pol.
                        SetStatusText(StringTable.GetString802() + step + StringTable.GetString803() + count + StringTable.CachedString133() + tp.FreqMhz + StringTable.CachedString224() + tp.Pol.ToUpperInvariant() + StringTable.GetString804());

                        // The first pass passes an explicit pid list from StringTable rather than
                        // relying on the parameter default.
                        var scanQuery = BuildServerTuneQuery(selected, tp.FreqMhz, tp.Pol, tp.Msys, tp.Mtype, tp.Sr, tp.Fec, source, StringTable.GetString805());
                        // Dots in the ip become underscores so the address can be part of a file
                        // name.
                        var safeIp = selected.Ip.Replace('.', '_');
                        var captureFile = Path.Combine(outputRoot, StringTable.CachedString238() + safeIp + StringTable.CachedString239() + tp.FreqMhz + tp.Pol + StringTable.CachedString239() + DateTime.Now.ToString(StringTable.GetString806()) + StringTable.CachedString241());
                        // Each transponder gets a new probe with a 10-second capture; RunAsync
                        // returns the path of the file actually written, and that path, not
                        // captureFile, is what gets read.
                        var probe = new SatIpRtspUnicastProbe(selected.Ip, selected.RtspPort)
                        {
                            CaptureSeconds = 10,
                            OutFile        = captureFile,
                            TuneQuery      = scanQuery
                        };

                        try
                        {
                            // An exception from the probe, from reading the file length or from
                            // the service reader skips to the catch below, so that transponder
                            // contributes no services.
                            var finalFile = await probe.RunAsync();
                            var capBytes  = new FileInfo(finalFile).Length;
                            var services  = ServiceTableReader.LoadServicesFromFile(finalFile);
                            summary.AppendLine(StringTable.GetString807() + step + StringTable.CachedString189() + count + StringTable.GetString808() + tp.FreqMhz + tp.Pol + StringTable.GetString809() + capBytes + StringTable.GetString810() + services.Count);

                            // Services are processed only when the capture has at least 188 bytes
                            // and the reader found at least one service. A capture below 188 bytes
                            // gets its own summary note. A larger capture with zero services adds
                            // nothing beyond its line above.
                            if (capBytes >= 188 && services.Count > 0)
                            {
                                // Zero PmtPids and duplicates are dropped and the rest sorted
                                // ascending, so a single second tune can carry all of them.
                                var pmtPids = services
                                    .Select(s => s.PmtPid)
                                    .Where(pid => pid > 0)
                                    .Distinct()
                                    .OrderBy(x => x)
                                    .ToList();

                                // The first capture is the default input for PMT parsing; it is
                                // replaced only if the second pass produces at least 188 bytes.
                                var pmtCaptureBytes = File.ReadAllBytes(finalFile);
                                if (pmtPids.Count > 0)
                                {
                                    // The second pass asks only for the collected PmtPids, joined
                                    // with the StringTable separator.
                                    var pidsParam = StringTable.GetString811() + string.Join(StringTable.CachedString284(), pmtPids);
                                    var pmtQuery = BuildServerTuneQuery(selected, tp.FreqMhz, tp.Pol, tp.Msys, tp.Mtype, tp.Sr, tp.Fec, source, pidsParam);
                                    var pmtCaptureFile = Path.Combine(outputRoot,
                                        StringTable.CachedString238() + safeIp + StringTable.CachedString239() + tp.FreqMhz + tp.Pol + StringTable.CachedString239() + DateTime.Now.ToString(StringTable.GetString806()) + StringTable.GetString812());
                                    // Second probe on the same transponder with an 8-second
                                    // capture and its own file-name suffix, so both captures
                                    // remain on disk.
                                    var pmtProbe = new SatIpRtspUnicastProbe(selected.Ip, selected.RtspPort)
                                    {
                                        CaptureSeconds = 8,
                                        OutFile        = pmtCaptureFile,
                                        TuneQuery      = pmtQuery
                                    };
                                    try
                                    {
                                        var pmtOut = await pmtProbe.RunAsync();
                                        if (new FileInfo(pmtOut).Length >= 188)
                                        {
                                            pmtCaptureBytes = File.ReadAllBytes(pmtOut);
                                        }
                                    }
                                    catch (Exception pmtPassEx)
                                    {
                                        // A failed second pass is only noted; the services are
                                        // still recorded, with their pids read from the first
                                        // capture's bytes.
                                        summary.AppendLine(StringTable.GetString813() + pmtPassEx.Message);
                                    }
                                }

                                foreach (var service in services)
                                {
                                    // A null result from PmtPidReader becomes an empty list, so
                                    // scoring and comparing counts below never meet null.
                                    var elementaryPids = PmtPidReader.ReadElementaryPids(pmtCaptureBytes, service.PmtPid) ?? new List<int>();
                                    summary.AppendLine(StringTable.GetString814() + service + StringTable.GetString815() + service.PmtPid + StringTable.GetString816() + string.Join(StringTable.CachedString284(), elementaryPids) + StringTable.GetString817());

                                    // The first sighting of a program number is stored as it is.
                                    if (!found.TryGetValue(service.ProgramNumber, out var existing))
                                    {
                                        found[service.ProgramNumber] = new ScannedChannel
                                        {
                                            Service        = service,
                                            Tp             = tp,
                                            Src            = source,
                                            ElementaryPids = elementaryPids
                                        };
                                    }
                                    else
                                    {
                                        // On a repeat sighting, the higher ServiceNameScore wins.
                                        // The replacement keeps the better-named record via
                                        // MergeServiceRecord but takes the new transponder and
                                        // pids. For example, an entry with 0 pids, a name and a
                                        // PmtPid scores 15, so a new sighting with 2 pids, no name
                                        // and a PmtPid (200 + 0 + 5 = 205) replaces it and still
                                        // keeps the existing record with its name.
                                        var existingScore = ServiceNameScore(existing);
                                        if (ServiceNameScore(service, elementaryPids, tp) > existingScore)
                                        {
                                            found[service.ProgramNumber] = new ScannedChannel
                                            {
                                                Service        = MergeServiceRecord(existing.Service, service),
                                                Tp             = tp,
                                                Src            = source,
                                                ElementaryPids = elementaryPids
                                            };
                                        }
                                        else
                                        {
                                            // When the new sighting does not win, it can still
                                            // supply a missing name, which replaces the whole
                                            // stored ServiceRecord while Tp stays. It can also
                                            // supply a longer pid list.
                                            if (string.IsNullOrEmpty(existing.Service.ServiceName) && !string.IsNullOrEmpty(service.ServiceName))
                                            {
                                                existing.Service = service;
                                            }
                                            if ((existing.ElementaryPids?.Count ?? 0) < elementaryPids.Count)
                                            {
                                                existing.ElementaryPids = elementaryPids;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (capBytes < 188)
                            {
                                summary.AppendLine(StringTable.GetString818());
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one transponder is sorted by its message text. A match
                            // on GetString819 writes a fixed short line, and a match on
                            // GetString779 keeps only the first line of a possibly multi-line
                            // message. Anything else keeps the whole message. The full exception
                            // is logged in every case and the loop goes on with the next
                            // transponder.
                            var msg = ex.Message ?? StringTable.CachedString003();
                            if (msg.Contains(StringTable.GetString819(), StringComparison.OrdinalIgnoreCase)
                                || msg.StartsWith(StringTable.GetString819(), StringComparison.OrdinalIgnoreCase))
                            {
                                summary.AppendLine(StringTable.GetString807() + step + StringTable.CachedString189() + count + StringTable.GetString808() + tp.FreqMhz + tp.Pol + StringTable.GetString820());
                            }
                            else if (msg.Contains(StringTable.GetString779(), StringComparison.OrdinalIgnoreCase))
                            {
                                var firstLine = msg.Split('\n')[0].Trim();
                                summary.AppendLine(StringTable.GetString807() + step + StringTable.CachedString189() + count + StringTable.GetString808() + tp.FreqMhz + tp.Pol + StringTable.CachedString224() + firstLine);
                            }
                            else
                            {
                                summary.AppendLine(StringTable.GetString807() + step + StringTable.CachedString189() + count + StringTable.GetString808() + tp.FreqMhz + tp.Pol + StringTable.GetString821() + msg);
                            }
                            Singleton.Instanz.WriteLine(StringTable.GetString822() + tp.FreqMhz + StringTable.CachedString133() + ex);
                        }

                        // An 800 ms pause follows every transponder, after success or failure,
                        // including the last one before the results are shown.
                        await Task.Delay(800);
                    }

                    // found.Count is the number of distinct program numbers, not the number of
                    // transponders that produced results.
                    SetStatusText(StringTable.GetString823() + found.Count);

                    summary.AppendLine();
                    summary.AppendLine(StringTable.GetString824() + found.Count + StringTable.GetString825());
                    // Listed here in program-number order, whereas the result file orders channels
                    // by name.
                    foreach (var channel in found.Values.OrderBy(x => x.Service.ProgramNumber))
                    {
                        summary.AppendLine(channel.Service.ToString());
                    }

                    string serversJsonPath = null;
                    // The result file is written only when at least one channel was found;
                    // otherwise serversJsonPath stays null and the dialog leaves out both the path
                    // and the opening step.
                    if (found.Count > 0)
                    {
                        serversJsonPath = WriteTransponderSchedulesJson(outputRoot, selected.Ip, selected.RtspPort, found.Values);
                        summary.AppendLine();
                        summary.AppendLine(StringTable.GetString826() + serversJsonPath);
                    }

                    Singleton.Instanz.WriteLine(summary.ToString());
                    // The dialog shows at most the first 1500 characters of the summary plus a
                    // StringTable marker, while the log line above keeps the full text; the icon
                    // becomes a warning when nothing was found.
                    MessageBox.Show(
                        (summary.Length > 1500 ? summary.ToString().Substring(0, 1500) + StringTable.GetString827() : summary.ToString()) +
                        (serversJsonPath != null ? StringTable.GetString828() + serversJsonPath : StringTable.CachedString003()),
                        StringTable.GetString829(), MessageBoxButton.OK,
                        found.Count > 0 ? MessageBoxImage.Information : MessageBoxImage.Warning);

                    // Opens the written file through Process.Start, using a program name and
                    // argument text taken from StringTable.
                    if (serversJsonPath != null)
                        Process.Start(StringTable.CachedString164(), StringTable.GetString830() + serversJsonPath + StringTable.CachedString165());

                    // Setting DialogResult works only for a window opened with ShowDialog; WPF
                    // throws InvalidOperationException otherwise, which the catch below would
                    // report. The window closes only on this success path.
                    DialogResult = true;
                    Close();
                }
                catch (Exception ex)
                {
                    // Errors outside the per-transponder handler, such as a failure writing the
                    // result file, clear the status text and are shown with the server address and
                    // logged; the window stays open so another scan can be started.
                    SetStatusText(StringTable.CachedString003());
                    MessageBox.Show(StringTable.GetString831() + selected.Ip + StringTable.GetString784() + ex.Message, StringTable.CachedString257(), MessageBoxButton.OK, MessageBoxImage.Error);
                    Singleton.Instanz.WriteLine(StringTable.GetString832() + ex);
                }
            }
            finally
            {
                // Also runs after Close on the success path, re-enabling the controls and clearing
                // the global scan flag in every case.
                Mouse.OverrideCursor = null;
                scanButton.IsEnabled = true;
                cancelButton.IsEnabled = true;
                serverListBox.IsEnabled = true;
                if (sourceComboBox != null) sourceComboBox.IsEnabled = true;
                if (lineupComboBox != null) lineupComboBox.IsEnabled = true;
                Singleton.Instanz.setChannelScanRunning(false);
            }
        }

        /// <summary>
        /// Scores a stored channel using its own pid list and transponder.
        /// </summary>
        private static int ServiceNameScore(ScannedChannel channel)
        {
            return ServiceNameScore(channel.Service, channel.ElementaryPids, channel.Tp);
        }

        /// <summary>
        /// Each elementary pid is worth 100 points, a usable name 10 and a positive PmtPid 5, so
        /// the pid count always dominates: name and PmtPid together add only 15. A name is unusable
        /// when blank or, after trimming, equal to StringTable.CachedString063. Example: 3 pids, a
        /// name and a PmtPid give 315; 2 pids with neither give 200.
        /// </summary>
        private static int ServiceNameScore(ServiceRecord service, List<int> elementaryPids, Transponder tp)
        {
            var pidCount = elementaryPids?.Count ?? 0;
            var nameBonus = string.IsNullOrWhiteSpace(service.ServiceName) || service.ServiceName.Trim() == StringTable.CachedString063() ? 0 : 10;
            var pmtBonus = service.PmtPid > 0 ? 5 : 0;
            return pidCount * 100 + nameBonus + pmtBonus;
        }

        /// <summary>
        /// Chooses which whole ServiceRecord to keep when a better-scoring sighting replaces an
        /// entry. The candidate wins unless the existing record has a usable name and the candidate
        /// does not. No fields are combined; one complete record is returned.
        /// </summary>
        private static ServiceRecord MergeServiceRecord(ServiceRecord existing, ServiceRecord candidate)
        {
            if (string.IsNullOrWhiteSpace(existing.ServiceName) || existing.ServiceName.Trim() == StringTable.CachedString063())
            {
                return candidate;
            }
            if (string.IsNullOrWhiteSpace(candidate.ServiceName) || candidate.ServiceName.Trim() == StringTable.CachedString063())
            {
                return existing;
            }
            return candidate;
        }

        /// <summary>
        /// Does nothing while the status control does not exist yet; Dispatcher.Invoke runs the
        /// update synchronously on the window's thread, which also works when the caller is already
        /// on that thread.
        /// </summary>
        private void SetStatusText(string text)
        {
            if (statusText == null)
            {
                return;
            }
            Dispatcher.Invoke(() => statusText.Text = text);
        }

        /// <summary>
        /// Joins the tune parts with a StringTable separator. The source part is put in front only
        /// for a source of 1 or more, so a null or zero source leaves it out entirely. pids
        /// defaults to 0,17,18.
        /// </summary>
        public static string BuildTuneQuery(int freqMhz, string pol, string msys, string mtype, int sr, string fec, int? src, string pids = "0,17,18")
        {
            var parts = new List<string>
            {
                StringTable.CachedString268() + freqMhz,
                StringTable.CachedString269() + pol,
                StringTable.CachedString270() + msys,
                StringTable.CachedString271() + mtype,
                StringTable.CachedString272() + sr,
                StringTable.CachedString273() + fec,
                StringTable.CachedString274() + pids
            };
            if (src.HasValue && src.Value >= 1)
            {
                parts.Insert(0, StringTable.CachedString275() + src.Value);
            }
            return string.Join(StringTable.CachedString276(), parts);
        }

        /// <summary>
        /// Server-specific variant used by the scan. The source part is always present and defaults
        /// to 1, and two fixed parts follow pol. After joining, every occurrence of
        /// StringTable.CachedString281 is removed or extended by a replacement text. The
        /// replacement is cleared when the server's Model contains StringTable.CachedString278, so
        /// Model must not be null. The finished query is logged before it is returned.
        /// </summary>
        public static string BuildServerTuneQuery(ServerChoice server, int freqMhz, string pol, string msys, string mtype, int sr, string fec, int? src, string pids = "0,17,18")
        {
            var srcId = src.HasValue && src.Value >= 1 ? src.Value : 1;
            var replacement = msys.Equals(StringTable.CachedString245(), StringComparison.OrdinalIgnoreCase) ? StringTable.CachedString277() : StringTable.CachedString277();
            if (server.Model.Contains(StringTable.CachedString278()))
            {
                replacement = StringTable.CachedString003();
            }
            var parts = new List<string>
            {
                StringTable.CachedString275() + srcId,
                StringTable.CachedString268() + freqMhz,
                StringTable.CachedString269() + pol,
                StringTable.CachedString279(),
                StringTable.CachedString280(),
                StringTable.CachedString270() + msys,
                StringTable.CachedString271() + mtype,
                StringTable.CachedString272() + sr,
                StringTable.CachedString273() + fec,
                StringTable.CachedString274() + pids
            };
            var query = string.Join(StringTable.CachedString276(), parts);
            // With an empty replacement the matched text is deleted; otherwise it becomes
            // CachedString282 followed by the replacement.
            if (string.IsNullOrEmpty(replacement))
            {
                query = query.Replace(StringTable.CachedString281(), StringTable.CachedString003());
            }
            else
            {
                query = query.Replace(StringTable.CachedString281(), StringTable.CachedString282() + replacement);
            }
            Singleton.Instanz.WriteLine(StringTable.CachedString283() + query);
            return query;
        }

        /// <summary>
        /// Reads the source number from the selected combo item's Tag; no selected item, a missing
        /// or non-numeric Tag, or a value below 1 all yield null.
        /// </summary>
        private int? SelectedSource()
        {
            if (sourceComboBox?.SelectedItem is ComboBoxItem item &&
                item.Tag != null && int.TryParse(item.Tag.ToString(), out var sourceNumber) && sourceNumber >= 1)
            {
                return sourceNumber;
            }
            return null;
        }

        /// <summary>
        /// Ends the dialog without a result; this button is disabled for the whole of a running
        /// scan.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// A double-click on a server runs the same handler as the scan button; the list box is
        /// disabled during a scan, so this cannot start a second one.
        /// </summary>
        private void ServerListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (serverListBox.SelectedItem is ServerChoice)
            {
                ScanButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Builds the tune URL stored per channel. It has the source part only for a source of 1 or
        /// more, then the transponder's tuning parts and a pid list. That list holds 0, 17, 18, the
        /// PmtPid when positive and every positive elementary pid. The SortedSet drops duplicates
        /// and sorts, so PmtPid 100 with elementary pids 101, 102 and 0 gives 0,17,18,100,101,102.
        /// A non-positive port falls back to 554.
        /// </summary>
        private static string BuildChannelUrl(string ip, int port, Transponder tp, int? src, ServiceRecord service, List<int> elementaryPids)
        {
            var rtspPort = port > 0 ? port : 554;
            var parts = new List<string>();
            if (src.HasValue && src.Value >= 1) parts.Add(StringTable.CachedString275() + src.Value);
            parts.Add(StringTable.CachedString268() + tp.FreqMhz);
            parts.Add(StringTable.CachedString269() + tp.Pol);
            parts.Add(StringTable.CachedString270() + tp.Msys);
            parts.Add(StringTable.CachedString271() + tp.Mtype);
            parts.Add(StringTable.CachedString272() + tp.Sr);
            parts.Add(StringTable.CachedString273() + tp.Fec);
            var pidSet = new SortedSet<int> { 0, 17, 18 };
            if (service.PmtPid > 0)
            {
                pidSet.Add(service.PmtPid);
            }
            if (elementaryPids != null)
            {
                foreach (var p in elementaryPids)
                {
                    if (p <= 0) continue;
                    pidSet.Add(p);
                }
            }
            parts.Add(StringTable.CachedString274() + string.Join(StringTable.CachedString284(), pidSet));

            return StringTable.CachedString285() + ip + StringTable.CachedString017() + rtspPort + StringTable.CachedString286() + string.Join(StringTable.CachedString276(), parts);
        }

        /// <summary>
        /// Writes the result file into the scan directory, with the ip and a timestamp in its name,
        /// so each scan creates a new file. After two header lines, each channel adds a line with
        /// program number, name and a type label, then its tune URL from BuildChannelUrl. Channels
        /// are sorted by name ignoring case, then by program number. The text is UTF-8 without a
        /// byte-order mark, and the returned path feeds the summary and the opening step.
        /// </summary>
        private string WriteTransponderSchedulesJson(string outputRoot, string sourceIp, int sourcePort, IEnumerable<ScannedChannel> channels)
        {
            Directory.CreateDirectory(outputRoot);
            var safeIp = sourceIp.Replace('.', '_');
            var fileName = Path.Combine(outputRoot, StringTable.CachedString287() + safeIp + StringTable.CachedString239() + DateTime.Now.ToString(StringTable.CachedString240()) + StringTable.CachedString288());

            var json = new StringBuilder();
            json.AppendLine(StringTable.CachedString289());
            json.AppendLine(StringTable.CachedString290() + DateTime.Now.ToString(StringTable.CachedString291()));
            foreach (var channel in channels
                .OrderBy(c => c.Service.ServiceName ?? StringTable.CachedString003(), StringComparer.OrdinalIgnoreCase)
                .ThenBy(c => c.Service.ProgramNumber))
            {
                var svc  = channel.Service;
                // A blank name becomes a StringTable prefix followed by the program number, so
                // every line carries some name.
                var name = !string.IsNullOrWhiteSpace(svc.ServiceName) ? svc.ServiceName.Trim() : StringTable.CachedString292() + svc.ProgramNumber;
                string type;
                // ServiceType picks one of three StringTable labels: 2 gets the first, 1, 22, 25
                // and 31 share the second, and every other value, including 0, gets the third.
                switch (svc.ServiceType)
                {
                    case 2:
                        type = StringTable.CachedString293();
                        break;
                    case 1:
                    case 22:
                    case 25:
                    case 31:
                        type = StringTable.CachedString294();
                        break;
                    default:
                        type = StringTable.CachedString295();
                        break;
                }
                // The first name field receives the escaped name, while the trimmed name is
                // appended unescaped at the end of the line.
                json.AppendLine(StringTable.CachedString296() + svc.ProgramNumber + StringTable.CachedString297() + EscapeJsonString(name) + StringTable.CachedString298() + type + StringTable.CachedString299() + name);
                json.AppendLine(BuildChannelUrl(sourceIp, sourcePort, channel.Tp, channel.Src, channel.Service, channel.ElementaryPids));
            }

            File.WriteAllText(fileName, json.ToString(), new UTF8Encoding(false));
            return fileName;
        }

        /// <summary>
        /// Formats one channel as a single line from ScannedChannel's Sid, Name, Src and
        /// Polarization plus the transponder's frequency, symbol rate and fec. It uses the same pid
        /// rule as BuildChannelUrl. Polarization is upper-cased, and the server port is used as
        /// given, without the 554 fallback.
        /// </summary>
        public string BuildScannedChannelJsonLine(ScannedChannel ch, string serverIp, int serverPort)
        {
            var pol = ch.Polarization.ToString().ToUpper();
            var pidSet = new SortedSet<int> { 0, 17, 18 };
            if (ch.Service.PmtPid > 0)
            {
                pidSet.Add(ch.Service.PmtPid);
            }
            if (ch.ElementaryPids != null)
            {
                foreach (var pid in ch.ElementaryPids)
                {
                    if (pid > 0)
                    {
                        pidSet.Add(pid);
                    }
                }
            }
            var pids = string.Join(StringTable.CachedString284(), pidSet);
            return StringTable.CachedString296() + ch.Sid + StringTable.CachedString297() + ch.Name + StringTable.CachedString299() + ch.Name
                + StringTable.CachedString082() + StringTable.CachedString285() + serverIp + StringTable.CachedString017() + serverPort
                + StringTable.CachedString300() + ch.Src + StringTable.CachedString301() + ch.Tp.FreqMhz
                + StringTable.CachedString302() + pol + StringTable.CachedString303() + ch.Tp.Sr
                + StringTable.CachedString304() + ch.Tp.Fec + StringTable.CachedString305() + pids;
        }

        /// <summary>
        /// Replaces each of three StringTable texts with one fixed replacement text, in that order;
        /// null and empty input are returned unchanged.
        /// </summary>
        private static string EscapeJsonString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            return input.Replace(StringTable.CachedString306(), StringTable.CachedString224())
                        .Replace(StringTable.CachedString082(), StringTable.CachedString224())
                        .Replace(StringTable.CachedString284(), StringTable.CachedString224());
        }
    }
}
