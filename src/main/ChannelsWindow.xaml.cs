/*
 * Lets the user assign channels to the detected servers by drag and drop and then save those
 * assignments as JSON. The server list comes from Singleton.Instanz.GetServers(), merged by IP
 * with any entries already saved in web_data_channelconfig.json. Selecting a server loads its
 * channel pool from an "<ip>.xml" file into VisibleChannels. Pool items dragged with the
 * "myChannelTableChannelFormat" data format are copied as SavedChannel objects into the selected
 * server's ChannelsObservable, and items dragged with "mySavedChannelFormat" are reordered within
 * the assigned list. Saving writes each server that has at least one channel back to the JSON file
 * and to Singleton.Instanz.savedChannels.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Serialization;
using SAT_IP_Transcoder.channels;

namespace SAT_IP_Transcoder.main;

public partial class ChannelsWindow : Window
{
    /// <summary>
    /// Channel pool for the selected server; it is cleared on every selection change and reached by
    /// XAML bindings through DataContext = this.
    /// </summary>
    public ObservableCollection<channelTableChannel> VisibleChannels { get; set; } = new();
    /// <summary>
    /// One entry per distinct server IP, rebuilt by InitializeConfiguredServers and also assigned
    /// directly as TranscoderList.ItemsSource.
    /// </summary>
    public ObservableCollection<SavedServer> ConfiguredServers { get; set; } = new();

    public ChannelsWindow()
    {
        InitializeComponent();

        // InitializeComponent has to run first because InitializeConfiguredServers writes to
        // TranscoderList, which the generated code creates.
        this.DataContext = this;
        InitializeConfiguredServers();
    }

    private void TranscoderList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A null or non-SavedServer selection, such as after ItemsSource is cleared on close,
        // empties the pool instead of leaving stale channels.
        if (TranscoderList.SelectedItem is SavedServer server)
        {
            LoadAvailableChannelsForServer(server.serverIp);
        }
        else
        {
            VisibleChannels.Clear();
        }

    }



    private void LoadAvailableChannelsForServer(string serverIp)
    {
        // Cleared before the file check so a server without a file shows an empty pool rather than
        // the previous server's channels.
        VisibleChannels.Clear();

        string filename = serverIp + ".xml";
        string serverConfigFile = Path.Combine(Singleton.Instanz.ConfigDirectory, filename);

        if (!File.Exists(serverConfigFile)) return;

        try
        {
            channelTable table = null;
            using (FileStream readStream = new FileStream(serverConfigFile, FileMode.Open, FileAccess.Read))
            {
                var serializer = new XmlSerializer(typeof(channelTable));
                table = (channelTable)serializer.Deserialize(readStream);
            }

            if (table?.channel != null)
            {
                foreach (var channel in table.channel)
                {
                    // EPGName starts as the channel name; the drop handlers pass it on as the
                    // SavedChannel's epgName.
                    channel.EPGName = channel.name;
                    VisibleChannels.Add(channel);
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Failed to read the channel file " + filename + ": " + ex.Message);
        }

    }

    /// <summary>
    /// Merges the XML files of all distinct servers into one pool, keeping the first channel seen
    /// for each exact name; it does nothing if the pool already holds items, and a file that fails
    /// to read is skipped without notice.
    /// </summary>
    private void LoadAvailableChannelsFromXmls()
    {
        if (VisibleChannels.Count > 0) return;

        var folder = Singleton.Instanz.ConfigDirectory;

        var activeServers = Singleton.Instanz.GetServers()
            .DistinctBy(t => t.ip)
            .ToList();

        foreach (var netServer in activeServers)
        {
            string filename = netServer.ip + ".xml";
            string serverConfigFile = Path.Combine(folder, filename);

            if (!File.Exists(serverConfigFile)) continue;

            try
            {
                channelTable table = null;
                using (FileStream readStream = new FileStream(serverConfigFile, FileMode.Open, FileAccess.Read))
                {
                    var serializer = new XmlSerializer(typeof(channelTable));
                    table = (channelTable)serializer.Deserialize(readStream);
                }

                if (table?.channel != null)
                {
                    foreach (var channel in table.channel)
                    {
                        if (!VisibleChannels.Any(v => v.name == channel.name))
                        {
                            string baseName = channel.name;
                            baseName = Regex.Replace(baseName, @"(0[1-9A-Za-z])+0(\s|$)", "");
                            baseName = baseName.Replace("  ", " ");

                            channel.EPGName = channel.name;
                            VisibleChannels.Add(channel);
                        }
                    }
                }
            }
            catch (Exception )
            {
            }
        }
    }

    /// <summary>
    /// Saved entries keep their stored serverNumber, model and channels, while servers with no
    /// saved entry are numbered by their position in the distinct list; for example, the third IP
    /// with no saved entry gets serverNumber 3.
    /// </summary>
    private void InitializeConfiguredServers()
    {
        ConfiguredServers.Clear();
        // DistinctBy keeps only the first server reported for each IP.
        var activeServers = Singleton.Instanz.GetServers().DistinctBy(t => t.ip).ToList();
        List<SavedServer> savedServersList = new List<SavedServer>();
        string savedServersPath = System.IO.Path.Combine(Singleton.Instanz.ConfigDirectory, "web_data_channelconfig.json");

        if (System.IO.File.Exists(savedServersPath))
        {
            try
            {
                var json = System.IO.File.ReadAllText(savedServersPath);
                // A JSON body of "null" falls back to an empty list; a read or parse error shows a
                // message and continues with the empty list, so every server then appears
                // unconfigured.
                savedServersList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SavedServer>>(json) ?? new List<SavedServer>();
            }
            catch (Exception ex) { MessageBox.Show("Failed to read the saved configuration file: " + ex.Message); }
        }

        for (int i = 0; i < activeServers.Count; i++)
        {
            var netServer = activeServers[i];
            // Matching is by IP only, so saved entries whose IP is not in the current server list
            // are not shown and are therefore not written back by SaveButton_Click.
            var savedConfig = savedServersList.FirstOrDefault(s => s.serverIp == netServer.ip);

            if (savedConfig != null)
            {
                // The saved channel list is copied into a new ObservableCollection; edits in the
                // UI touch only ChannelsObservable until the next save copies it back.
                var server = new SavedServer
                {
                    serverNumber = savedConfig.serverNumber,
                    serverIp = savedConfig.serverIp,
                    modelName = savedConfig.modelName,
                    maxTuners = savedConfig.maxTuners,
                    ChannelsObservable = new ObservableCollection<SavedChannel>(savedConfig.channels ?? new List<SavedChannel>())
                };
                ConfiguredServers.Add(server);
            }
            else
            {
                var server = new SavedServer
                {
                    serverNumber = i + 1,
                    serverIp = netServer.ip,
                    modelName = netServer.model,
                    maxTuners = netServer.maxTuners,
                    ChannelsObservable = new ObservableCollection<SavedChannel>()
                };
                ConfiguredServers.Add(server);
            }
        }

        TranscoderList.ItemsSource = ConfiguredServers;
    }

    /// <summary>
    /// Servers without assigned channels are dropped, and the rest are renumbered by their filtered
    /// position; with A (2 channels), B (0) and C (1), the file gets A as 1 and C as 2, and B is
    /// omitted. The numbers in ConfiguredServers itself are left unchanged.
    /// </summary>
    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Map the live observable lists into plain Lists for JSON serialization
            var serversToSave = ConfiguredServers
                .Where(s => s.ChannelsObservable != null && s.ChannelsObservable.Any())
                .Select((s, index) => new SavedServer
                {
                    serverNumber = index + 1, // Numbers sequentially 1, 2, 3...
                    serverIp = s.serverIp,
                    modelName = s.modelName,
                    maxTuners = s.maxTuners,
                    channels = s.ChannelsObservable.ToList() // Converts the visible UI collection back to a list
                })
                .ToList();

            // Serialize to JSON
            string savedServersPath = System.IO.Path.Combine(Singleton.Instanz.ConfigDirectory, "web_data_channelconfig.json");
            var options = new Newtonsoft.Json.JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };
            string serializedJson = Newtonsoft.Json.JsonConvert.SerializeObject(serversToSave, options);

            // Save directly to your configuration path file
            System.IO.File.WriteAllText(savedServersPath, serializedJson);

            // Update the Singleton reference so other areas of your app see the changes instantly
            Singleton.Instanz.savedChannels = serversToSave;

            // The count is taken after filtering, so servers with no channels are not included.
            MessageBox.Show($"Successfully updated configuration file with {serversToSave.Count} configured servers!", "Configuration Saved");
        }
        catch (Exception ex)
        {
            MessageBox.Show("Failed to save changes to JSON file: " + ex.Message);
        }
    }

    /// <summary>
    /// Only pool items may be dropped on the server list; marking the event handled keeps the
    /// ListBox's default drag handling from overriding the chosen effect.
    /// </summary>
    private void TranscoderList_DragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent("myChannelTableChannelFormat"))
        {
            e.Effects = DragDropEffects.Copy;
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }
        e.Handled = true;
    }
    private void TranscoderList_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent("myChannelTableChannelFormat"))
        {
            var droppedChannel = e.Data.GetData("myChannelTableChannelFormat") as channelTableChannel;
            if (droppedChannel == null) return;

            // Determine exactly where inside the TranscoderList the mouse released
            var hit = VisualTreeHelper.HitTest(TranscoderList, e.GetPosition(TranscoderList));
            // HitTest returns null when nothing is under the point, which leaves targetVisual null
            // and skips the drop.
            DependencyObject targetVisual = hit?.VisualHit;

            // Walk up the visual tree until we find a ListBoxItem (if any exists there)
            while (targetVisual != null && !(targetVisual is ListBoxItem))
            {
                targetVisual = VisualTreeHelper.GetParent(targetVisual);
            }

            // Drops on empty space, on a non-selected row or on anything that is not a SavedServer
            // row return without changes.
            if (targetVisual is ListBoxItem targetItem && targetItem.Content is SavedServer targetServer)
            {
                // MVVM RULE: Check if the hit is actually on the SELECTED server row
                if (targetServer != TranscoderList.SelectedItem)
                {
                    // It was dropped to the side or beneath, NOT on the row. Do nothing!
                    return;
                }

                // Safety check: Does the server already have this channel by name?
                bool alreadyExists = targetServer.ChannelsObservable.Any(c => c.name == droppedChannel.name);

                // Duplicates are detected by comparing the SavedChannel name getter with the pool
                // name.
                if (!alreadyExists)
                {
                    // Map visual pool object into our configuration profile class
                    var savedChannel = new SavedChannel(
                        droppedChannel.name,
                        droppedChannel.EPGName,
                        droppedChannel.url);

                    // ChannelsObservable is the bound collection, so the assigned list updates
                    // immediately.
                    targetServer.ChannelsObservable.Add(savedChannel);

                    // Re-trigger visual lock indicator
                    TranscoderList.SelectedItem = targetServer;
                }
            }
        }
    }

    /// <summary>
    /// The internal reorder format is checked first, so an assigned-list drag is always treated as
    /// a Move.
    /// </summary>
    private void AssignedChannelsList_DragOver(object sender, DragEventArgs e)
    {
        // Accept both drags FROM the pool AND drags from within THIS exact list
        if (e.Data.GetDataPresent("mySavedChannelFormat"))
        {
            // It's an internal sorting move
            e.Effects = DragDropEffects.Move;
        }
        else if (e.Data.GetDataPresent("myChannelTableChannelFormat"))
        {
            // It's a brand new drag from the server pool list
            e.Effects = DragDropEffects.Copy;
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }
        e.Handled = true;
    }

    /// <summary>
    /// Scenario A moves the dragged item to the index of the row under the cursor; with [X, Y, Z],
    /// dropping X onto Z gives source 0 and target 2, and Move produces [Y, Z, X]. A drop between
    /// rows or onto the item itself does nothing. Scenario B always appends to the end.
    /// </summary>
    private void AssignedChannelsList_Drop(object sender, DragEventArgs e)
    {
        // --- SCENARIO A: SORTING WITHIN THIS SPECIFIC LIST ---
        if (e.Data.GetDataPresent("mySavedChannelFormat"))
        {
            var droppedSavedChannel = e.Data.GetData("mySavedChannelFormat") as SavedChannel;
            var assignedServer = TranscoderList.SelectedItem as SavedServer;

            if (droppedSavedChannel == null || assignedServer == null) return;

            var sourceCollection = assignedServer.ChannelsObservable;

            // Find where the cursor is on a specific item to drop it before/after
            var hitTargetItem = VisualTreeHelper.HitTest(AssignedChannelsList, e.GetPosition(AssignedChannelsList));
            DependencyObject targetVisual = hitTargetItem?.VisualHit;

            // Null when the drop point is outside every row.
            var targetItemContainer = FindAncestor<ListBoxItem>(targetVisual);

            if (targetItemContainer != null)
            {
                var hitChannel = targetItemContainer.Content as SavedChannel;
                if (hitChannel != null)
                {
                    int targetIndex = sourceCollection.IndexOf(hitChannel);
                    // IndexOf compares by reference, so -1 means the dragged object is not in the
                    // selected server's collection, and the move is skipped.
                    int sourceIndex = sourceCollection.IndexOf(droppedSavedChannel);

                    if (sourceIndex != -1 && targetIndex != -1 && sourceIndex != targetIndex)
                    {
                        // Physically move the item inside the ObservableCollection
                        sourceCollection.Move(sourceIndex, targetIndex);
                        return; // Move complete, exit out of method!
                    }
                }
            }
        }

        // --- SCENARIO B: DRAGGING A NEW CHANNEL IN FROM THE POOL ---
        else if (e.Data.GetDataPresent("myChannelTableChannelFormat"))
        {
            var droppedChannel = e.Data.GetData("myChannelTableChannelFormat") as channelTableChannel;
            var assignedServer = TranscoderList.SelectedItem as SavedServer;

            if (droppedChannel != null && assignedServer != null)
            {
                bool alreadyExists = assignedServer.ChannelsObservable.Any(c => c.name == droppedChannel.name);

                if (!alreadyExists)
                {
                    // Uses the same name-based duplicate check as TranscoderList_Drop, but ignores
                    // the drop position and appends.
                    var savedChannel = new SavedChannel(droppedChannel.name, droppedChannel.EPGName, droppedChannel.url);
                    assignedServer.ChannelsObservable.Add(savedChannel);
                }
            }
        }
    }

/// <summary>
/// A pool drag starts on mouse down with no movement threshold; DoDragDrop blocks until the drop
/// finishes or is cancelled.
/// </summary>
private void ChannelListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
{
    ListBox listBox = sender as ListBox;
    if (listBox != null)
    {
        // The clicked element is walked up to its ListBoxItem; clicks outside a row give null and
        // start no drag.
        channelTableChannel selectedItem = FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject)?.Content as channelTableChannel;
        if (selectedItem != null)
        {
            listBox.SelectedItem = selectedItem;
            DataObject dragData = new DataObject("myChannelTableChannelFormat", selectedItem);
            DragDrop.DoDragDrop(listBox, dragData, DragDropEffects.Copy);
        }
    }
}



    /// <summary>
    /// Window-relative mouse-down position recorded by
    /// AssignedChannelsList_PreviewMouseLeftButtonDown; MouseMove measures from it to decide when a
    /// reorder drag begins.
    /// </summary>
    private System.Windows.Point _startPoint;

    private void AssignedChannelsList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _startPoint = e.GetPosition(null);
    }

    private void AssignedChannelsList_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            System.Windows.Point currentPosition = e.GetPosition(null);
            // Only the vertical part of this difference is tested, so purely horizontal movement
            // never starts a drag.
            Vector diff = _startPoint - currentPosition;

            // Check if we moved past threshold, then start the drag
            if (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                ListBox listBox = sender as ListBox;
                // Drags the ListBox's current selection, which the preceding click has normally
                // set, rather than hit-testing the item under the cursor.
                SavedChannel selectedItem = listBox?.SelectedItem as SavedChannel;

                if (selectedItem != null)
                {
                    DataObject dragData = new DataObject("mySavedChannelFormat", selectedItem);
                    DragDrop.DoDragDrop(listBox, dragData, DragDropEffects.Move);
                }
            }
        }
    }
    // Helper to find the specific ListBoxItem under the mouse cursor
    public static T FindAncestor<T>(DependencyObject obj) where T : DependencyObject
    {
        // Returns obj itself when it is already a T, and null when no ancestor is a T or obj is
        // null.
        while (obj != null && !(obj is T))
        {
            obj = VisualTreeHelper.GetParent(obj);
        }
        return obj as T;
    }

    private void AddManualChannel_Click(object sender, RoutedEventArgs e)
    {
        var assignedServer = TranscoderList.SelectedItem as SavedServer;
        // The dialog is created each time, but ShowDialog runs only when a server is selected
        // because of the short-circuit below.
        var dialog = new Streaming.InputDialog { Owner = this };

        if (assignedServer != null && dialog.ShowDialog() == true)
        {
            // Manual entries skip the duplicate-name check that the drop handlers apply.
            assignedServer.ChannelsObservable.Add(new SavedChannel(dialog.ChannelName, dialog.EpgName, dialog.Url));
        }
    }

    private void RemoveChannel_Click(object sender, RoutedEventArgs e)
    {
        var assignedServer = TranscoderList.SelectedItem as SavedServer;
        var selectedAssignedChannel = AssignedChannelsList.SelectedItem as SavedChannel;

        if (assignedServer != null && selectedAssignedChannel != null)
        {
            // Remove compares by reference, so it deletes exactly the selected instance.
            assignedServer.ChannelsObservable.Remove(selectedAssignedChannel);
        }
    }

    private void AssignedChannelsList_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Same removal as RemoveChannel_Click, triggered by the Delete key while the assigned list
        // has focus.
        if (e.Key == Key.Delete)
        {
            var assignedServer = TranscoderList.SelectedItem as SavedServer;
            var selectedAssignedChannel = AssignedChannelsList.SelectedItem as SavedChannel;

            if (assignedServer != null && selectedAssignedChannel != null)
            {
                assignedServer.ChannelsObservable.Remove(selectedAssignedChannel);
            }
        }
    }

    /// <summary>
    /// Clears the server collection and detaches ItemsSource and DataContext when the window
    /// closes; any exception during teardown is swallowed.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
        try
        {
            // Breaks index bindings cleanly before view teardown
            ConfiguredServers?.Clear();
            TranscoderList.ItemsSource = null;
            this.DataContext = null;
        }
        catch (Exception ) { }
    }

}

/// <summary>
/// Persisted shape of one server in web_data_channelconfig.json; channels holds the serialized list
/// and ChannelsObservable the bound copy, and the two are synchronized only at load and save.
/// </summary>
public class SavedServer
{
    public int serverNumber { get; set; }
    public string serverIp { get; set; }
    public string modelName { get; set; }
    /// <summary>
    /// Null on servers created in the UI until SaveButton_Click builds the copy that it writes.
    /// </summary>
    public List<SavedChannel> channels { get; set; }
    public int maxTuners { get; set; }

    // A temporary ObservableCollection for fast data binding in the UI.
    // The [JsonIgnore] tag ensures this temporary object is NOT accidentally written 
    // to your JSON file, keeping your 'web_data_channelconfig.json' clean and free of bloat!
    [JsonIgnore]
    public ObservableCollection<SavedChannel> ChannelsObservable { get; set; }
}

/// <summary>
/// One assigned channel; the stored raw name differs from what the name property returns.
/// </summary>
public class SavedChannel
{
    private string _name;
    private string _epgName;

    public List<EpgItem> currentEpg { get; set; }

    /// <summary>
    /// Null arguments become empty strings, so the name getter's Replace calls always have a string
    /// to work on for constructor-supplied values.
    /// </summary>
    public SavedChannel(string channelNameValue, string epgNameValue, string urlValue)
    {
        _name = channelNameValue ?? "";
        _epgName = epgNameValue ?? "";
        url = urlValue ?? "";
    }

    /// <summary>
    /// Serialization reads through this getter, so the JSON holds the normalized form; for example,
    /// raw "Sport_1;HD/2" is returned and saved as "Sport 1 HD 2", and "#38;" is replaced before
    /// the lone ";".
    /// </summary>
    [JsonProperty("name")]
    public string name
    {
        // Strip underscores and paths on get
        get => _name.Replace('_', ' ').Replace("#38;", " ").Replace(";", " ").Replace('/', ' ');
        set => _name = value;
    }

    [JsonProperty("epgName")]
    public string epgName
    {
        get => _epgName;
        set => _epgName = value;
    }

    /// <summary>
    /// Copied from the pool item's url or from the dialog, and defaults to an empty string when
    /// constructed with null.
    /// </summary>
    public string url { get; set; }
}
