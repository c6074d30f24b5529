/*
 * Lets the user assign channels to transcoder servers by drag and drop, and saves those
 * assignments as JSON. On construction, the window binds itself as DataContext and fills the
 * server list with one entry per distinct IP. It then merges channels from each server's cached
 * XML channel file into VisibleChannels, where the first occurrence of a name wins. Last, it
 * restores saved assignments from the JSON file, matching channels by name. Dragging from the
 * channel list uses one data format and copies a channel onto a server, while dragging within the
 * assigned list uses a second format and reorders it.
 */
namespace SAT_IP_Transcoder.main
{
    using global::App.Resources;
    using SAT_IP_Transcoder.channels;
    using SAT_IP_Transcoder.model;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Interaktionslogik für ChannelsWindowOld.xaml
    /// </summary>
    public partial class ChannelsWindowOld : Window
    {
        // Channels-Datenquelle
        public ObservableCollection<channelTableChannel> VisibleChannels { get; set; } = new();
        /// <summary>
        /// Servers from Singleton.Instanz.GetServers(), reduced to the first entry per ip; this is
        /// TranscoderList's ItemsSource and the set that saving and restoring both iterate over.
        /// </summary>
        private List<Servers> uniqueServers { get; set; } = new();
        public ChannelsWindowOld()
        {
            InitializeComponent();
            this.DataContext = this;
            LoadAllData();
            LoadSavedConfiguration(); // restore previous assignments last, after all data is ready
        }

        /// <summary>
        /// Fills uniqueServers and VisibleChannels, returning at once if VisibleChannels already
        /// has items so a second call cannot duplicate channels. A failure reading servers is shown
        /// in a message box, and loading then continues with whatever uniqueServers already held.
        /// </summary>
        private void LoadAllData()
        {
            if (VisibleChannels != null && VisibleChannels.Count > 0)
            {
                return;
            }

            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                // get all servers
                var allServers = Singleton.Instanz.GetServers();

                // filter them by unique IPs
                uniqueServers = allServers.DistinctBy(t => t.ip).ToList();

                TranscoderList.ItemsSource = uniqueServers;

            }
            catch (Exception ex) { MessageBox.Show("Failed to read the server list: " + ex.Message); }

            // all known devices
            foreach (var t in uniqueServers)
            {
                // Each server's channel file is named by its ip followed by the suffix from
                // StringTable.CachedString329() and sits in the application folder; servers
                // without such a file contribute no channels.
                string deviceChannelsFile = t.ip + StringTable.CachedString329();
                string deviceChannelsFilePath = Path.Combine(baseFolder, deviceChannelsFile);

                if (File.Exists(deviceChannelsFilePath))
                {
                    channelTable savedChannelPackage = null;
                    // Any exception while reading one file, including malformed XML, is swallowed
                    // by the empty catch, so the remaining servers are still read.
                    try
                    {
                        using (var fileStream = new FileStream(deviceChannelsFilePath, FileMode.Open, FileAccess.Read))
                        {
                            var serializer = new XmlSerializer(typeof(channelTable));
                            savedChannelPackage = (channelTable)serializer.Deserialize(fileStream);
                        }

                        // loop über alle im savedChannelPackage enthalten channel
                        if (savedChannelPackage?.channel != null)
                        {
                            foreach (var ch in savedChannelPackage.channel)
                            {
                                // bei schon vorhandenen gucken ob mit channel.name vergleichen
                                bool channelAlreadyVisible = VisibleChannels.Any(v => v.name == ch.name);

                                // Names are compared exactly and case-sensitively, so if two
                                // servers both list a channel named "News", only the instance from
                                // the server processed first is shown; its EPGName starts out
                                // equal to its name.
                                if (!channelAlreadyVisible)
                                {
                                    ch.EPGName = ch.name;
                                    VisibleChannels.Add(ch);
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Loads the previously saved channel-to-transcoder assignments from
        /// the saved assignments file and re-populates each server’s AssignedChannels.
        /// Channels that are no longer present in the live source are restored from the
        /// JSON data itself (url, epgName, name).
        /// </summary>
        private void LoadSavedConfiguration()
        {
            // Nothing can be restored without servers to attach channels to, and lookups below
            // depend on LoadAllData having filled both collections.
            if (uniqueServers == null || uniqueServers.Count == 0) return;
            if (VisibleChannels == null) return;

            // The file name from StringTable.CachedString332() is the same one SaveButton_Click
            // writes to; a missing file just means nothing was saved yet.
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.CachedString332());
            if (!File.Exists(filePath)) return;

            try
            {
                string rawJson = File.ReadAllText(filePath);
                // A file containing only null yields null and returns without changes, while
                // malformed JSON throws and is reported by the catch at the end.
                var configList = JsonConvert.DeserializeObject<List<SavedServer>>(rawJson);
                if (configList == null) return;

                foreach (var savedServer in configList)
                {
                    // Servers are matched by ip only, not by serverNumber; a saved entry for an ip
                    // no longer present is skipped, and a server that already has assigned
                    // channels is left alone so restoring does not add duplicates.
                    var matchingServer = uniqueServers.FirstOrDefault(s => s.ip.Equals(savedServer.serverIp));
                    if (matchingServer == null || (matchingServer.AssignedChannels != null && matchingServer.AssignedChannels.Count > 0))
                        continue;

                    if (savedServer.channels == null) continue;

                    foreach (var savedChannel in savedServer.channels)
                    {
                        // First try to find the live channel by exact name match
                        var liveChannel = VisibleChannels.FirstOrDefault(c => c.name == savedChannel.name);

                        // A match reuses the live object from VisibleChannels, so the same
                        // instance sits in both collections and the saved epgName overwrites its
                        // EPGName on that shared instance.
                        if (liveChannel != null)
                        {
                            // Restore any custom EPG name override
                            liveChannel.EPGName = savedChannel.epgName;
                            matchingServer.AssignedChannels.Add(liveChannel);
                        }
                        else if (savedChannel.url != null)
                        {
                            // Channel not found in live source – restore from the saved JSON data
                            var restoredChannel = new channelTableChannel
                            {
                                name = savedChannel.name,
                                EPGName = savedChannel.epgName,
                                url = savedChannel.url
                            };
                            // A saved channel with no live match and a null url is dropped
                            // silently; otherwise a new object is built carrying only name,
                            // EPGName and url.
                            matchingServer.AssignedChannels.Add(restoredChannel);
                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show("Failed to restore the saved channel assignments: " + ex.Message); }
        }

        /// <summary>
        /// Starts a copy drag as soon as the left button goes down, with no movement threshold. The
        /// clicked channel is found by climbing from the original source to the enclosing
        /// ListBoxItem, and it is selected first so the selection matches what is dragged.
        /// </summary>
        private void ChannelListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var listBox = sender as ListBox;
            var selectedChannel = ChannelsWindow.FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject)?.Content as channelTableChannel;
            if (listBox != null && selectedChannel != null)
            {
                listBox.SelectedItem = selectedChannel;
                // The format from StringTable.CachedString337() marks a drag from the channel
                // list; TranscoderList accepts only this format.
                DataObject data = new DataObject(StringTable.CachedString337(), selectedChannel);
                // DoDragDrop runs until the drag ends, and the drop handlers perform the actual
                // assignment.
                DragDrop.DoDragDrop(listBox, data, DragDropEffects.Copy);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Build a list of servers that have channels assigned
                var configList = uniqueServers
                    .Where(s => s.AssignedChannels.Any())
                    .Select((s, index) => new SavedServer
                    {
                        serverNumber = index + 1,
                        serverIp = s.ip,
                        modelName = s.model,
                        maxTuners = s.maxTuners,
                        // Store name, EPGName and the URL for each channel
                        channels = s.AssignedChannels.Select(ch => new SavedChannel(ch.name, ch.EPGName, ch.url)).ToList()
                    })
                    .ToList();

                string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
                string fileName = StringTable.CachedString332();
                string filePath = Path.Combine(baseFolder, fileName);

                // Enable pretty printing (Indented)
                var jsonSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };
                string jsonOutput = JsonConvert.SerializeObject(configList, jsonSettings);

                // WriteAllText replaces any existing file, so a server whose channels were all
                // removed disappears from the saved configuration.
                File.WriteAllText(filePath, jsonOutput);

                // The confirmation embeds configList.Count between two StringTable texts; any
                // failure while building or writing is instead reported with the text from
                // CachedString336 plus the exception message.
                MessageBox.Show($"{StringTable.CachedString333()}{configList.Count}{StringTable.CachedString334()}", StringTable.CachedString335());
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.CachedString336() + ex.Message);
            }
        }



        /// <summary>
        /// Reorder drags carrying the CachedString338 format get DragDropEffects.None here, so an
        /// assigned channel cannot be dropped onto a server.
        /// </summary>
        private void TranscoderList_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(StringTable.CachedString337()))
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;

            e.Handled = true;
        }
        private void TranscoderList_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(StringTable.CachedString337()))
            {
                var sourceItem = e.Data.GetData(StringTable.CachedString337()) as channelTableChannel;

                // Check if we dropped on a listbox item? or listbox
                var hitTest = VisualTreeHelper.HitTest(TranscoderList, e.GetPosition(TranscoderList))?.VisualHit;
                // The hit test returns the deepest visual under the cursor, so the loop climbs
                // parents until it reaches a ListBoxItem or runs out; a drop on empty space leaves
                // hitTest null and nothing happens.
                while (hitTest != null && !(hitTest is ListBoxItem))
                {
                    hitTest = VisualTreeHelper.GetParent(hitTest);
                }

                // The target server is the item under the cursor, not the current selection.
                if (hitTest is ListBoxItem targetItem && targetItem.Content is Servers target)
                {
                    // Contains keeps an entry the list already holds from being added again, so
                    // dropping the same channel twice on one server adds it once; after adding,
                    // the target server becomes the selected one.
                    if (target != null && !target.AssignedChannels.Contains(sourceItem))
                    {
                        target.AssignedChannels.Add(sourceItem);
                        TranscoderList.SelectedItem = target;
                    }
                }
            }
        }
        private void AssignedChannelsList_DragOver(object sender, DragEventArgs e)
        {
            // accept channels dragged from either list
            if (e.Data.GetDataPresent(StringTable.CachedString338()) ||
                e.Data.GetDataPresent(StringTable.CachedString337()))
                e.Effects = DragDropEffects.Move;

            e.Handled = true;
        }
        /// <summary>
        /// Only the reorder format is acted on: the dragged channel moves to the index of the item
        /// it was dropped onto, within the selected server's AssignedChannels.
        /// </summary>
        private void AssignedChannelsList_Drop(object sender, DragEventArgs e)
        {
            // drop in the list of already assigned channels
            if (e.Data.GetDataPresent(StringTable.CachedString338()))
            {
                var movedItem = e.Data.GetData(StringTable.CachedString338()) as channelTableChannel;
                var selectedServer = TranscoderList.SelectedItem as Servers;

                if (movedItem == null || selectedServer == null)
                    return;

                var channels = selectedServer.AssignedChannels;

                // Zielposition bestimmen
                var hitTest = VisualTreeHelper.HitTest(AssignedChannelsList, e.GetPosition(AssignedChannelsList));
                var visual = hitTest?.VisualHit;
                ListBoxItem targetItem = ChannelsWindow.FindAncestor<ListBoxItem>(visual);

                // Fallback: nichts verschieben, wenn Ziel nicht erkannt wird
                if (targetItem == null)
                    return;

                var targetChannel = targetItem.Content as channelTableChannel;

                // With channels [A, B, C, D], dragging A onto C gives oldIndex 0 and targetIndex
                // 2, and Move yields [B, C, A, D]; dropping onto itself changes nothing.
                int targetIndex = channels.IndexOf(targetChannel);
                int oldIndex = channels.IndexOf(movedItem);

                if (oldIndex != -1 && targetIndex != -1 && oldIndex != targetIndex)
                {
                    channels.Move(oldIndex, targetIndex);
                }
            }
        }
        /// <summary>
        /// The null check runs before ShowDialog in the &amp;&amp; chain, so the dialog only
        /// appears when a server is selected. The new channel exists only in that server's
        /// AssignedChannels, not in VisibleChannels.
        /// </summary>
        private void AddManualChannel_Click(object sender, RoutedEventArgs e)
        {
            var selectedServer = TranscoderList.SelectedItem as Servers;
            var dialog = new Streaming.InputDialog { Owner = this };

            if (selectedServer != null && dialog.ShowDialog() == true)
            {
                selectedServer.AssignedChannels.Add(new channelTableChannel { name = dialog.ChannelName, EPGName = dialog.EpgName, url = dialog.Url });
            }
        }
        /// <summary>
        /// Removal only takes the channel out of the selected server's AssignedChannels; the same
        /// instance stays in VisibleChannels.
        /// </summary>
        private void RemoveChannel_Click(object sender, RoutedEventArgs e)
        {
            var selectedServer = TranscoderList.SelectedItem as Servers;
            var selectedAssignedChannel = AssignedChannelsList.SelectedItem as channelTableChannel;

            if (selectedServer != null && selectedAssignedChannel != null)
            {
                selectedServer.AssignedChannels.Remove(selectedAssignedChannel);
            }
        }
        /// <summary>
        /// Same removal as RemoveChannel_Click, triggered by the Delete key.
        /// </summary>
        private void AssignedChannelsList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var selectedServer = TranscoderList.SelectedItem as Servers;
                var selectedAssignedChannel = AssignedChannelsList.SelectedItem as channelTableChannel;

                if (selectedServer != null && selectedAssignedChannel != null)
                {
                    selectedServer.AssignedChannels.Remove(selectedAssignedChannel);
                }
            }
        }

        /// <summary>
        /// Clears the server list and unbinds the window once it has closed; any error during this
        /// teardown is ignored.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                uniqueServers?.Clear();
                TranscoderList.ItemsSource = null;
                this.DataContext = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Pointer position, relative to the window, recorded when the left button goes down in
        /// AssignedChannelsList; MouseMove compares against it to decide when a reorder drag
        /// begins.
        /// </summary>
        private Point _startPoint;

        private void AssignedChannelsList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private void AssignedChannelsList_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var position = e.GetPosition(null);

                // Only vertical movement counts, so a horizontal drag of any length never starts a
                // reorder; the threshold is the system's minimum vertical drag distance.
                if (Math.Abs(_startPoint.Y - position.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    var listBox = sender as ListBox;
                    var selectedItem = listBox?.SelectedItem;
                    // If nothing is selected in the list, no drag starts.
                    if (selectedItem != null)
                    {
                        // The CachedString338 format is acted on only by
                        // AssignedChannelsList_Drop, which reorders within the selected server.
                        DataObject data = new DataObject(StringTable.CachedString338(), selectedItem);
                        DragDrop.DoDragDrop(listBox, data, DragDropEffects.Move);
                    }
                }
            }
        }
    }
}
