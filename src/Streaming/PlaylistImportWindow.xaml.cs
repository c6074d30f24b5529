/*
 * Converts an M3U playlist into a channel XML file for a server picked in a WPF window. The
 * constructor fills the server combo box from the application singleton, keeping one entry per ip,
 * and preselects the first. The button handler requires a selected server, opens a file dialog in
 * a playlist folder under the config directory, and passes the chosen file and the server's ip to
 * ProcessM3UFile. That method pairs each header line with the next stream line to build one
 * numbered channel element. It saves the result as "<ip>.xml", reports the count, and reloads the
 * singleton's channel list from disk.
 */
using App.Resources;
using Microsoft.Win32;
using SAT_IP_Transcoder.channels;
using SAT_IP_Transcoder.model;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace Streaming
{
    public partial class PlaylistImportWindow : Window
    {
        public PlaylistImportWindow()
        {
            InitializeComponent();
            LoadNetworks();
        }

        /// <summary>
        /// If GetServers returns null the combo box stays empty. DistinctBy keeps the first server
        /// for each ip, so two entries sharing an ip show once.
        /// </summary>
        private void LoadNetworks()
        {
            List<Servers> servers = SAT_IP_Transcoder.main.Singleton.Instanz.GetServers();
            if (servers != null)
            {
                var uniqueServers = servers.DistinctBy(s => s.ip).ToList();
                ServerComboBox.ItemsSource = uniqueServers;

                if (uniqueServers.Any())
                {
                    // Preselecting the first server lets the import button work without the user
                    // choosing one.
                    ServerComboBox.SelectedIndex = 0;
                }
            }
        }



        private void BtnSelectM3U_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected server, it shows a warning and returns before any dialog opens.
            if (ServerComboBox.SelectedItem == null)
            {
                MessageBox.Show(StringTable.CachedString342(), StringTable.CachedString144(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The selected item is read through runtime binding of its ip member. This sits
            // outside any try, so a binding or cast failure is not caught in this handler.
            dynamic selectedItem = ServerComboBox.SelectedItem;
            string serverIp = (string)selectedItem.ip;

            string playlistDirectory = Path.Combine(SAT_IP_Transcoder.main.Singleton.Instanz.ConfigDirectory, StringTable.CachedString040());
            // CreateDirectory succeeds when the folder already exists, and any error is swallowed.
            // InitialDirectory then falls back to the config directory if the folder is still
            // missing.
            try
            {
                System.IO.Directory.CreateDirectory(playlistDirectory);
            }
            catch
            {
            }

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = StringTable.CachedString344(),
                Title = StringTable.CachedString345(),
                InitialDirectory = System.IO.Directory.Exists(playlistDirectory) ? playlistDirectory : SAT_IP_Transcoder.main.Singleton.Instanz.ConfigDirectory,
                CheckFileExists = true,
                Multiselect = false
            };

            // ShowDialog returns a nullable bool; cancel or close yields false and nothing is
            // imported.
            if (openFileDialog.ShowDialog() == true)
            {
                ProcessM3UFile(openFileDialog.FileName, serverIp);
            }
        }

        /// <summary>
        /// Any exception from reading, building, saving or reloading falls to the single catch at
        /// the end, which shows an error status. If the reload fails after the save, the file is
        /// already written.
        /// </summary>
        private void ProcessM3UFile(string filePath, string serverIp)
        {
            try
            {
                string[] lines = File.ReadAllLines(filePath);

                // Pending values that a header line sets and the next stream line consumes.
                string currentTitle = StringTable.CachedString003();
                string currentTvgId = StringTable.CachedString003();
                // Counts up only on stream lines, so channel numbers run 1, 2, 3… without gaps.
                // Header lines that no stream line follows consume no number.
                int channelCounter = 1;

                var root = new System.Xml.Linq.XElement(StringTable.CachedString346(), new System.Xml.Linq.XAttribute(StringTable.CachedString347(), StringTable.CachedString348()));


                foreach (var line in lines)
                {
                    // Blank lines are skipped without touching the pending title or id.
                    if (string.IsNullOrWhiteSpace(line)) continue;

                    if (line.StartsWith(StringTable.CachedString349()))
                    {
                        // Only text after the first comma is used. A header line with no comma is
                        // ignored and the previous pending values remain.
                        int commaIndex = line.IndexOf(','); if (commaIndex != -1)
                        {

                            string channelPart = line.Substring(commaIndex + 1).Trim();
                            // Every match of the table pattern is replaced in the channel text
                            // before it is split.
                            channelPart = System.Text.RegularExpressions.Regex.Replace(channelPart, StringTable.CachedString350(), StringTable.CachedString003());

                            // The split yields at most two parts, so later separators stay in the
                            // title. For example, "A<sep>B<sep>C" gives id "A" and title
                            // "B<sep>C".
                            var split = channelPart.Split(new[] { StringTable.CachedString351() }, 2, StringSplitOptions.None);
                            if (split.Length == 2)
                            {
                                currentTvgId = split[0].Trim();   
                                currentTitle = split[1].Trim();   
                            }
                            else
                            {
                                // Without a separator, the id gets a fixed table value and the
                                // whole channel text becomes the title.
                                currentTvgId = StringTable.CachedString352();
                                currentTitle = channelPart;       
                            }
                        }
                    }
                    else if (line.StartsWith(StringTable.CachedString285(), StringComparison.OrdinalIgnoreCase) ||
                             line.StartsWith(StringTable.CachedString353(), StringComparison.OrdinalIgnoreCase) ||
                             line.StartsWith(StringTable.CachedString354(), StringComparison.OrdinalIgnoreCase))
                    {

                        // Lines starting with any of three prefixes, compared case-insensitively,
                        // each produce exactly one channel element. Every field starts null and
                        // stays null if not found.
                        string? url = null;
                        string? freq = null;
                        string? pol = null;
                        string? mtype = null;
                        string? src = null;
                        string? fec = null;
                        string? sr = null;
                        string? pids = null;
                        string? trs = null;
                        string? tunerType = null;
                        string? a3 = null;
                        string? bs = null;

                        // Exceptions while parsing the query are discarded. Fields assigned before
                        // the failure keep their values, and the element is still built.
                        try
                        {

                            // The query is the text after the first '?'. With no '?', only the
                            // fixed child elements are written.
                            int queryIndex = line.IndexOf('?');

                            if (queryIndex != -1)
                            {

                                // ParseQueryString URL-decodes values and returns null for absent
                                // keys. A key repeated in the query comes back as one comma-joined
                                // string.
                                var queryParams = HttpUtility.ParseQueryString(line.Substring(queryIndex + 1));
                                url = queryParams[StringTable.CachedString355()];
                                freq = queryParams[StringTable.CachedString356()];
                                pol = queryParams[StringTable.CachedString357()];
                                mtype = queryParams[StringTable.CachedString358()];
                                src = queryParams[StringTable.CachedString359()];
                                fec = queryParams[StringTable.CachedString360()];
                                sr = queryParams[StringTable.CachedString361()];
                                pids = queryParams[StringTable.CachedString362()];
                                trs = queryParams[StringTable.CachedString363()];
                                bs = queryParams[StringTable.CachedString364()];
                                string adapterTuner = queryParams[StringTable.CachedString347()];
                                a3 = queryParams[StringTable.CachedString365()];
                                // Matches case-insensitively against three table values. Any other
                                // value leaves tunerType null, so no tuner element is added.
                                if (!string.IsNullOrEmpty(adapterTuner))
                                {
                                    if (adapterTuner.Equals(StringTable.CachedString245(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        tunerType = StringTable.CachedString366();
                                    }
                                    else if (adapterTuner.Equals(StringTable.CachedString248(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        tunerType = StringTable.CachedString367();
                                    }
                                    else if (adapterTuner.Equals(StringTable.CachedString368(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        tunerType = StringTable.CachedString369();
                                    }

                                }
                            }
                        }
                        catch (Exception)
                        {
                            //ignore
                        }

                        // Fixed children come first in a set order: number attribute, id, two
                        // constant elements, title, another constant. The optional ones follow
                        // afterwards.
                        var channelEl = new System.Xml.Linq.XElement(StringTable.CachedString370(),
                                                                                new System.Xml.Linq.XAttribute(StringTable.CachedString371(), channelCounter.ToString()),
                                                                                new System.Xml.Linq.XElement(StringTable.CachedString372(), currentTvgId),
                                                                                new System.Xml.Linq.XElement(StringTable.CachedString373(), StringTable.CachedString374()),
                                                                                new System.Xml.Linq.XElement(StringTable.CachedString375(), StringTable.CachedString376()),
                                                                                new System.Xml.Linq.XElement(StringTable.CachedString377(), currentTitle),
                                                                                new System.Xml.Linq.XElement(StringTable.CachedString378(), StringTable.CachedString379())
                                                                               );
                        // Each optional element is added only when its value is non-empty, in this
                        // order: tuner, a3, url, pol, freq, mtype, src, fec, trs, bs, sr, pids.
                        // Most reuse their query key as the element name.
                        if (!string.IsNullOrEmpty(tunerType))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString380(), tunerType));
                        }

                        if (!string.IsNullOrEmpty(a3))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString381(), a3));

                        }

                        if (!string.IsNullOrEmpty(url))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString355(), url));
                        }

                        if (!string.IsNullOrEmpty(pol))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString357(), pol));
                        }
                        if (!string.IsNullOrEmpty(freq))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString356(), freq));

                        }
                        if (!string.IsNullOrEmpty(mtype))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString358(), mtype));

                        }
                        if (!string.IsNullOrEmpty(src))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString359(), src));
                        }
                        if (!string.IsNullOrEmpty(fec))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString360(), fec));
                        }
                        if (!string.IsNullOrEmpty(trs))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString363(), trs));
                        }
                        if (!string.IsNullOrEmpty(bs))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString364(), bs));
                        }
                        if (!string.IsNullOrEmpty(sr))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString361(), sr));
                        }
                        if (!string.IsNullOrEmpty(pids))
                        {
                            channelEl.Add(new System.Xml.Linq.XElement(StringTable.CachedString362(), pids));
                        }


                        // Clearing the pending values after each stream line means a stream line
                        // with no header of its own gets the cleared values, not the previous
                        // channel's.
                        root.Add(channelEl);
                        channelCounter++;
                        currentTitle = StringTable.CachedString003();
                        currentTvgId = StringTable.CachedString003();
                    }
                }

                // The output is named after the server ip and placed in the config directory.
                // Saving overwrites any earlier import for that server.
                var fileName = serverIp + ".xml";
                var outputPath = Path.Combine(SAT_IP_Transcoder.main.Singleton.Instanz.ConfigDirectory, fileName);
                var doc = new System.Xml.Linq.XDocument(
                    new System.Xml.Linq.XDeclaration(StringTable.CachedString382(), StringTable.CachedString383(), StringTable.CachedString384()), root
                );

                doc.Save(outputPath);

                // Counts the channel elements under the root, which equals channelCounter minus
                // one.
                int finalCount = root.Elements(StringTable.CachedString370()).Count();
                StatusText.Text = StringTable.CachedString385() + finalCount + StringTable.CachedString386() + fileName;
                StatusText.Foreground = System.Windows.Media.Brushes.Green;

                MessageBox.Show(
                    $"{StringTable.CachedString387()}{finalCount}{StringTable.CachedString388()}",
                    StringTable.CachedString202(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                //CHANNELS RELOADEN
                var res = SAT_IP_Transcoder.main.Singleton.Instanz.LoadChannelsFromDiskPlusGenerateLinks();
                // The reload runs after the modal message box is dismissed, and it reads the file
                // just saved.
                SAT_IP_Transcoder.main.Singleton.Instanz.SetChannels(res);

            }
            catch (Exception ex)
            {
                // The error status is set after a failure at any stage; the message box shows the
                // exception's message.
                StatusText.Text = StringTable.CachedString389();
                StatusText.Foreground = System.Windows.Media.Brushes.Red;

                MessageBox.Show(
                    $"{StringTable.CachedString390()}{ex.Message}",
                    StringTable.CachedString144(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

    }
}
