/*
 * A WPF dialog for a SettingsRoot: the constructor wraps Settings.Servers in an
 * ObservableCollection and binds it to serverListView. OK serializes the whole SettingsRoot as
 * indented JSON into the config directory and closes with DialogResult true. Cancel closes with
 * false and writes nothing.
 */
using App.Resources;
using Newtonsoft.Json;
using SAT_IP_Transcoder.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace Streaming
{
    public partial class SettingsWindow2 : Window
    {
        /// <summary>
        /// Stays null when the settings have no server list.
        /// </summary>
        private ObservableCollection<Servers> serversList;
        private SettingsRoot rootObject;
        public ObservableCollection<Servers> GetServers()
        {
            return serversList;
        }
        public void SetServers(ObservableCollection<Servers> value)
        {
            serversList = value;
        }
        public SettingsRoot GetSettings()
        {
            return rootObject;
        }
        private void SetSettings(SettingsRoot value)
        {
            rootObject = value;
        }
        public SettingsWindow2(SettingsRoot settingsRoot)
        {
            InitializeComponent();           
            SetSettings(settingsRoot);
            // When Servers is null, the list view is left without an items source.
            List<Servers>? servers = GetSettings().Settings.Servers;
            if (servers  != null)
            {
                SetServers(new ObservableCollection<Servers>(servers));
                this.serverListView.ItemsSource = GetServers();
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = Path.Combine(SAT_IP_Transcoder.main.Singleton.Instanz.ConfigDirectory, StringTable.CachedString041());
                // The object serialized is the SettingsRoot passed to the constructor, not
                // serversList.
                string updatedJson = JsonConvert.SerializeObject(GetSettings(), Formatting.Indented);
                // WriteAllText replaces any existing file at that path.
                File.WriteAllText(filePath, updatedJson);
                MessageBox.Show(StringTable.dV(), StringTable.CachedString202(),
                MessageBoxButton.OK, MessageBoxImage.None);
                this.DialogResult = true; 
                this.Close();
            }
            catch(Exception ex)
            {
                // On any failure, only an error box is shown and the dialog stays open with
                // DialogResult unset.
                MessageBox.Show(StringTable.dv() + ex.Message, StringTable.CachedString205(),
                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // A caller using ShowDialog gets false back.
            this.DialogResult = false;
            this.Close();
        }
    }
}
