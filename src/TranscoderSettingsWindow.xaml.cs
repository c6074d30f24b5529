/*
 * A settings dialog that copies the transcoder options of a SettingsRoot into checkboxes, a
 * bitrate combo box and quality radio buttons. On save it writes the controls back into that same
 * object, stores it as indented JSON in Settings.json under the configured directory, and then
 * passes it to SetConfig. The constructor also changes the passed object: a missing or unknown
 * StreamQuality becomes "medium" even if the dialog is cancelled.
 */
using System;
using System.IO;
using System.Windows;
using Newtonsoft.Json;
using SAT_IP_Transcoder.model;

namespace SAT_IP_Transcoder
{
    public partial class TranscoderSettingsWindow : Window
    {
        /// <summary>
        /// This is the caller's own instance, not a copy. Control values are written into it before
        /// the file write, so they stay even when saving fails.
        /// </summary>
        public SettingsRoot CurrentSettings { get; private set; }

        public TranscoderSettingsWindow(SettingsRoot settings)
        {
            InitializeComponent();
            CurrentSettings = settings;

            // Load current values into controls
            CbCompatibilityMode.IsChecked = settings.Settings.TranscoderCompatibilityMode;
            CbDoNotGenerateThumbnailsWhilePlaying.IsChecked = settings.Settings.doNotGenerateSnapshotsWhileWatching;
            CbKeepOriginalFps.IsChecked = settings.Settings.keepOriginalFps;

            // Set ComboBox value
            if (!string.IsNullOrEmpty(settings.Settings.bitRate))
                CmbBitrate.Text = settings.Settings.bitRate;
            else
                CmbBitrate.Text = "dynamic (Adaptive Bitrate)"; // Default selection

            // Set RadioButton value for StreamQuality
            switch (settings.Settings.StreamQuality?.ToLower() ?? "medium")
            {
                case "low":
                    RbLow.IsChecked = true;
                    break;
                case "high":
                    RbHigh.IsChecked = true;
                    break;
                // The match ignores case through ToLower, and null falls back to "medium". Any
                // other value, such as "ultra", selects Medium and overwrites the stored value.
                default:
                    RbMedium.IsChecked = true;
                    settings.Settings.StreamQuality = "medium";
                    break;
            };
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Update settings from controls
            CurrentSettings.Settings.TranscoderCompatibilityMode = CbCompatibilityMode.IsChecked == true;
            CurrentSettings.Settings.doNotGenerateSnapshotsWhileWatching = CbDoNotGenerateThumbnailsWhilePlaying.IsChecked == true;
            CurrentSettings.Settings.keepOriginalFps = CbKeepOriginalFps.IsChecked == true;

            // The combo box text is stored unchanged. An empty string is saved as is and shows as
            // the adaptive default when the dialog is next opened.
            CurrentSettings.Settings.bitRate = CmbBitrate.Text;

            if (RbLow.IsChecked == true)
            { CurrentSettings.Settings.StreamQuality = "low"; }
            else if (RbHigh.IsChecked == true)
            {
                CurrentSettings.Settings.StreamQuality = "high";
            }
            else 
            {
                CurrentSettings.Settings.StreamQuality = "medium";
            };

            try
            {
                // The file is written before SetConfig. If the write throws, the running config is
                // not updated and the dialog stays open showing the error.
                string configFile = Path.Combine(main.Singleton.Instanz.ConfigDirectory, "Settings.json");
                string json = JsonConvert.SerializeObject(CurrentSettings, Formatting.Indented);
                File.WriteAllText(configFile, json);

                main.Singleton.Instanz.SetConfig(CurrentSettings);

                MessageBox.Show(
                    "Die Einstellungen wurden erfolgreich gespeichert.",
                    "Einstellungen",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Fehler beim Speichern der Konfiguration: " + ex.Message,
                    "Fehler",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
