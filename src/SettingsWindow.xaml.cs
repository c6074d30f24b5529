/*
 * Implements a settings dialog that edits a SettingsRoot in place and saves it as JSON. The
 * constructor copies the stored values into the controls and only then attaches the checkbox
 * handlers. After that, toggling HTTP, SSL or authentication changes which fields can be edited,
 * clears fields that are switched off, re-runs port validation and enables or disables the proxy
 * streaming strategies. Saving runs every validator, copies the controls back into
 * CurrentSettings, overwrites Settings.json in the Singleton.Instanz config directory and closes
 * the dialog with DialogResult true.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Resources;
using Newtonsoft.Json;
using SAT_IP_Transcoder.model;

namespace SAT_IP_Transcoder
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// This is the object passed to the constructor, not a copy. Save writes into it directly,
        /// so a caller holding the same reference sees the new values as soon as validation passes,
        /// even if the file write fails afterwards.
        /// </summary>
        public SettingsRoot CurrentSettings { get; private set; }

        public SettingsWindow(SettingsRoot settings)
        {
            InitializeComponent();
            CurrentSettings = settings;

            // The values are loaded before any handler is attached, so setting IsChecked here does
            // not clear port fields or run validation.
            ChkUpnp.IsChecked = settings.Settings.OpenPortsViaUPnP;
            ChkHttp.IsChecked = settings.Settings.UseHttp;
            ChkSsl.IsChecked = settings.Settings.UseSsl;
            TxtHttpsPort.Text = settings.Settings.HttpsPort;
            TxtHttpPort.Text = settings.Settings.HttpPort;
            TxtFirstStreamPort.Text = settings.Settings.FirstStreamPort;
            ChkAuth.IsChecked = settings.Settings.UseBasicAuth;
            TxtUsername.Text = settings.Settings.Username;
            TxtPassword.Password = settings.Settings.Password;

            // Live enable/disable when toggling HTTP/SSL checkboxes
            ChkHttp.Checked += ChkHttp_StateChanged;
            ChkHttp.Unchecked += ChkHttp_StateChanged;
            ChkSsl.Checked += ChkSsl_StateChanged;
            ChkSsl.Unchecked += ChkSsl_StateChanged;
            ChkAuth.Checked += ChkAuth_StateChanged;
            ChkAuth.Unchecked += ChkAuth_StateChanged;

            // Set initial read-only state
            bool useSsl = ChkSsl.IsChecked == true;
            bool useHttp = ChkHttp.IsChecked == true;
            // Only IsReadOnly is set here. The texts are not cleared and the backgrounds are not
            // recolored the way UpdatePortReadOnlyState does it, so a stored port stays in its box
            // even when its protocol is off.
            TxtHttpsPort.IsReadOnly = !useSsl;
            TxtHttpPort.IsReadOnly = !useHttp;

            // The strategy is selected before UpdateSecureStreamingOptions runs, so with SSL off a
            // loaded or default proxy choice is disabled and then replaced.
            SelectSecureStreamingStrategy(settings.Settings.SecureStreamingStrategy);
            UpdateSecureStreamingOptions();
        }

        private void SelectSecureStreamingStrategy(string value)
        {
            // A blank or null stored value falls back to ProxyFfmpeg. Otherwise the trimmed value
            // is compared with each item's string Tag, ignoring case, and the first match wins.
            string target = string.IsNullOrWhiteSpace(value) ? SecureStreamingStrategies.ProxyFfmpeg : value.Trim();
            foreach (ComboBoxItem item in CmbSecureStreaming.Items)
            {
                if (string.Equals(item.Tag as string, target, StringComparison.OrdinalIgnoreCase))
                {
                    CmbSecureStreaming.SelectedItem = item;
                    return;
                }
            }

            // A stored value that matches no tag selects the first item in the list.
            CmbSecureStreaming.SelectedIndex = 0;
        }

        private void ChkHttp_StateChanged(object sender, RoutedEventArgs e)
        {
            UpdatePortReadOnlyState();
        }

        /// <summary>
        /// SSL affects three things: the HTTPS port field, whether the first stream port is
        /// required, and which strategies may be chosen.
        /// </summary>
        private void ChkSsl_StateChanged(object sender, RoutedEventArgs e)
        {
            UpdatePortReadOnlyState();
            UpdateSecureStreamingOptions();
        }

        private void ChkAuth_StateChanged(object sender, RoutedEventArgs e)
        {
            UpdateAuthReadOnlyState();
        }

        private void UpdatePortReadOnlyState()
        {
            bool useSsl = ChkSsl.IsChecked == true;
            bool useHttp = ChkHttp.IsChecked == true;

            // Set IsReadOnly by default, not disabled
            TxtHttpsPort.IsReadOnly = !useSsl;
            TxtHttpPort.IsReadOnly = !useHttp;

            // Turning a protocol off erases its port text. Turning it back on leaves the box
            // empty, so the validation call below immediately reports the port as missing.
            if (!useSsl)
            {
                TxtHttpsPort.Text = string.Empty;
                TxtHttpsPort.IsReadOnly = true;
            }
            else
            {
                TxtHttpsPort.IsReadOnly = false;
            }

            if (!useHttp)
            {
                TxtHttpPort.Text = string.Empty;
                TxtHttpPort.IsReadOnly = true;
            }
            else
            {
                TxtHttpPort.IsReadOnly = false;
            }

            // Set background to indicate read-only state (optional visual feedback)
            TxtHttpsPort.Background = useSsl ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightGray;
            TxtHttpPort.Background = useHttp ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightGray;

            // Re-validate transcoder port whenever an HTTP/SSL checkbox changes
            ValidatePortHttp(TxtFirstStreamPort, ErrFirstStreamPort, true);

            // Reset borders if readonly
            if (useHttp) ValidatePortHttp(TxtHttpPort, ErrHttpPort);
            else { ErrHttpPort.Visibility = Visibility.Collapsed; TxtHttpPort.BorderBrush = System.Windows.Media.Brushes.Gray; }

            if (useSsl) ValidatePortSsl(TxtHttpsPort, ErrHttpsPort);
            else { ErrHttpsPort.Visibility = Visibility.Collapsed; TxtHttpsPort.BorderBrush = System.Windows.Media.Brushes.Gray; }
        }

        /// <summary>
        /// Only the username box becomes read-only. The password box stays editable and is just
        /// emptied when authentication is turned off.
        /// </summary>
        private void UpdateAuthReadOnlyState()
        {
            bool useAuth = ChkAuth.IsChecked == true;
            TxtUsername.IsReadOnly = !useAuth;

            if (!useAuth)
            {
                TxtUsername.Text = string.Empty;
                TxtPassword.Password = string.Empty;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before anything is copied, so a failed check leaves CurrentSettings
            // untouched and keeps the dialog open.
            if (!ValidateAll())
            {
                MessageBox.Show(
                    @"Bitte beheben Sie alle Fehler in den Konfigurationsfeldern.",
                    @"Ungültige Eingabe",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning
                );
                return;
            }

            CurrentSettings.Settings.OpenPortsViaUPnP = ChkUpnp.IsChecked == true;
            CurrentSettings.Settings.UseSsl = ChkSsl.IsChecked == true;
            CurrentSettings.Settings.UseHttp = ChkHttp.IsChecked == true;
            CurrentSettings.Settings.HttpsPort = TxtHttpsPort.Text;
            CurrentSettings.Settings.HttpPort = TxtHttpPort.Text;
            CurrentSettings.Settings.FirstStreamPort = TxtFirstStreamPort.Text;
            CurrentSettings.Settings.UseBasicAuth = ChkAuth.IsChecked == true;
            CurrentSettings.Settings.Username = TxtUsername.Text;
            CurrentSettings.Settings.Password = TxtPassword.Password;
            // Every successful save empties the AssignedChannels list of every server, whatever
            // setting was changed.
            CurrentSettings.Settings.Servers.ForEach(s => s.AssignedChannels.Clear());

            string chosenSecureStrategy = GetSecureStreamingStrategy();
            // Any tag that starts with ProxyFfmpeg is saved as KeepOriginal when SSL is off. This
            // matches the options UpdateSecureStreamingOptions disables.
            if (ChkSsl.IsChecked != true && chosenSecureStrategy.StartsWith(SecureStreamingStrategies.ProxyFfmpeg, StringComparison.OrdinalIgnoreCase))
            {
                chosenSecureStrategy = SecureStreamingStrategies.KeepOriginal;
            }
            CurrentSettings.Settings.SecureStreamingStrategy = chosenSecureStrategy;

            try
            {
                string configPath = SAT_IP_Transcoder.main.Singleton.Instanz.ConfigDirectory;
                // A blank directory is turned into an exception so that it reaches the catch below
                // and is shown as a save error.
                if (string.IsNullOrWhiteSpace(configPath))
                {
                    throw new InvalidOperationException("Config path is unavailable. Please restart the application.");
                }

                string configFile = Path.Combine(configPath, "Settings.json");
                // The whole root object is serialized as indented JSON, and File.WriteAllText
                // replaces any existing Settings.json completely.
                string json = JsonConvert.SerializeObject(CurrentSettings, Formatting.Indented);
                File.WriteAllText(configFile, json);

                MessageBox.Show(
                    @"Die Einstellungen wurden erfolgreich gespeichert.",
                    @"Einstellungen",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                // DialogResult becomes true only after the write succeeds. Cancel is the only path
                // that sets it to false.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // On failure the window stays open and DialogResult is not set, but
                // CurrentSettings already holds the values copied above.
                MessageBox.Show(
                    @"Fehler beim Speichern der Konfiguration: " + ex.Message +
                    "\nBitte prüfen Sie die Berechtigungen für folgendem Ordner: " + SAT_IP_Transcoder.main.Singleton.Instanz.ConfigDirectory,
                    @"Fehler",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        private string GetSecureStreamingStrategy()
        {
            // If nothing is selected or the selected item has no string Tag, KeepOriginal is
            // returned.
            if (CmbSecureStreaming.SelectedItem is ComboBoxItem item && item.Tag is string tag)
            {
                return tag;
            }
            return SecureStreamingStrategies.KeepOriginal;
        }

        private bool ValidateAll()
        {
            bool valid = true;
            // The non-short-circuiting &= makes every validator run, so each invalid field gets
            // its red or orange marking in one pass, not only the first one.
            valid &= ValidatePortSsl(TxtHttpsPort, ErrHttpsPort);
            valid &= ValidatePortHttp(TxtHttpPort, ErrHttpPort);
            valid &= ValidatePortHttp(TxtFirstStreamPort, ErrFirstStreamPort, true);
            valid &= ValidateHttpSsl();
            valid &= ValidateUsername();
            valid &= ValidatePassword();
            return valid;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Requires at least one of HTTP and SSL. If both are off, both checkboxes get red borders;
        /// otherwise both are reset to gray.
        /// </summary>
        private bool ValidateHttpSsl()
        {
            bool sslSelected = ChkSsl.IsChecked == true;
            if (!sslSelected)
            {
                bool httpSelected = ChkHttp.IsChecked == true;
                if (!httpSelected)
                {
                    ChkHttp.BorderBrush = System.Windows.Media.Brushes.Red;
                    ChkSsl.BorderBrush = System.Windows.Media.Brushes.Red;
                    return false;
                }
            }
            ChkHttp.BorderBrush = System.Windows.Media.Brushes.Gray;
            ChkSsl.BorderBrush = System.Windows.Media.Brushes.Gray;
            return true;
        }

        private bool ValidatePortSsl(TextBox txt, TextBlock err)
        {
            bool sslSelected = ChkSsl.IsChecked == true;
            if (!sslSelected)
            {
                return true;
            }

            // The text is trimmed before the checks. For example, " 8443 " is read as 8443 and
            // passes.
            string port = txt.Text?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(port))
            {
                err.Text = StringTable.CachedString206();
                err.Visibility = System.Windows.Visibility.Visible;
                txt.BorderBrush = System.Windows.Media.Brushes.Red;
                return false;
            }

            // The regex allows only digits, so "+443" and "-1" fail, while "0443" passes and
            // parses as 443. "0" and "70000" fail the 1 to 65535 range check.
            if (!Regex.IsMatch(port, @"^\d+$") || !int.TryParse(port, out int portNumber) || portNumber < 1 || portNumber > 65535)
            {
                err.Text = StringTable.CachedString208();
                err.Visibility = System.Windows.Visibility.Visible;
                txt.BorderBrush = System.Windows.Media.Brushes.Red;
                return false;
            }

            // Ports below 1024 other than 80 and 443 are marked orange and return false here, so
            // such an HTTPS port blocks saving. For example, 22 fails while 443 passes.
            if (portNumber < 1024 && portNumber != 80 && portNumber != 443)
            {
                err.Text = StringTable.CachedString209();
                err.Visibility = System.Windows.Visibility.Visible;
                txt.BorderBrush = System.Windows.Media.Brushes.Orange;
                return false;
            }

            err.Visibility = System.Windows.Visibility.Collapsed;
            txt.BorderBrush = System.Windows.Media.Brushes.Gray;
            return true;
        }

        private bool ValidatePortHttp(TextBox txt, TextBlock err, bool orSsl = false)
        {
            // When orSsl is true, the field is required if either protocol is checked. This is how
            // the first stream port is validated.
            bool httpSelected = ChkHttp.IsChecked == true || (orSsl && ChkSsl.IsChecked == true);
            if (!httpSelected)
            {
                return true;
            }

            string port = txt.Text?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(port))
            {
                err.Text = StringTable.CachedString206();
                err.Visibility = System.Windows.Visibility.Visible;
                txt.BorderBrush = System.Windows.Media.Brushes.Red;
                return false;
            }

            // Uses the same digit and range rules as the SSL check. For example, "65536" fails
            // while "65535" passes.
            if (!Regex.IsMatch(port, @"^\d+$") || !int.TryParse(port, out int portNumber) || portNumber < 1 || portNumber > 65535)
            {
                err.Text = StringTable.CachedString208();
                err.Visibility = System.Windows.Visibility.Visible;
                txt.BorderBrush = System.Windows.Media.Brushes.Red;
                return false;
            }

            // Privileged ports only produce a warning here
            if (portNumber < 1024 && portNumber != 80 && portNumber != 443)
            {
                err.Text = StringTable.CachedString209();
                err.Visibility = System.Windows.Visibility.Visible;
                txt.BorderBrush = System.Windows.Media.Brushes.Orange;
            }
            else
            {
                err.Visibility = System.Windows.Visibility.Collapsed;
                txt.BorderBrush = System.Windows.Media.Brushes.Gray;
            }
            return true;
        }

        private void UpdateSecureStreamingOptions()
        {
            bool sslEnabled = ChkSsl.IsChecked == true;
            // Records the KeepOriginal item while walking the list so that a selection which
            // becomes disabled can move to it.
            ComboBoxItem? fallbackItem = null;
            foreach (var item in CmbSecureStreaming.Items)
            {
                if (item is not ComboBoxItem comboItem) continue;

                string tag = (comboItem.Tag as string ?? string.Empty).Trim();
                bool isProxy = tag.StartsWith(SecureStreamingStrategies.ProxyFfmpeg, StringComparison.OrdinalIgnoreCase);
                // Items whose Tag starts with ProxyFfmpeg are enabled only while SSL is checked.
                // Every other item is always enabled.
                comboItem.IsEnabled = !isProxy || sslEnabled;

                if (tag.Equals(SecureStreamingStrategies.KeepOriginal, StringComparison.OrdinalIgnoreCase))
                {
                    fallbackItem = comboItem;
                }
            }

            if (CmbSecureStreaming.SelectedItem is ComboBoxItem selectedItem && selectedItem.IsEnabled == false)
            {
                // If no KeepOriginal item exists, the first enabled item is chosen. If no item is
                // enabled, the selection becomes null and GetSecureStreamingStrategy then returns
                // KeepOriginal.
                CmbSecureStreaming.SelectedItem = fallbackItem ?? CmbSecureStreaming.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.IsEnabled);
            }
        }

        private bool ValidateUsername()
        {
            bool useAuth = ChkAuth.IsChecked == true;
            // The username is trimmed, so a value of only spaces counts as empty when
            // authentication is on.
            string username = TxtUsername.Text?.Trim() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(username) && useAuth)
            {
                ErrUsername.Text = "Benutzername ist ein Pflichtfeld bei Anmeldung!";
                ErrUsername.Visibility = Visibility.Visible;
                TxtUsername.BorderBrush = System.Windows.Media.Brushes.Red;
                return false;
            }

            // When authentication is off, this validation also empties the username box as a side
            // effect.
            ErrUsername.Visibility = Visibility.Collapsed;
            TxtUsername.BorderBrush = System.Windows.Media.Brushes.Gray;

            // Clear the field if auth is not used
            if (!useAuth)
            {
                TxtUsername.Text = string.Empty;
            }
            return true;
        }

        private bool ValidatePassword()
        {
            bool useAuth = ChkAuth.IsChecked == true;
            // The password is not trimmed. Whitespace-only input fails the first check, and any
            // other text must be at least 8 characters long.
            string password = TxtPassword.Password;

            if (string.IsNullOrWhiteSpace(password) && useAuth)
            {
                ErrPassword.Text = "Passwort ist ein Pflichtfeld bei Anmeldung!";
                ErrPassword.Visibility = Visibility.Visible;
                TxtPassword.BorderBrush = System.Windows.Media.Brushes.Red;
                return false;
            }

            // The length rule applies only with authentication on. For example, "abc1234" (7
            // characters) gets the orange message, while with authentication off it passes and the
            // box is emptied below.
            if (password.Length < 8)
            {
                if (useAuth)
                {
                    ErrPassword.Text = "Das Passwort muss mindestens 8 Zeichen lang sein!";
                    ErrPassword.Visibility = Visibility.Visible;
                    TxtPassword.BorderBrush = System.Windows.Media.Brushes.Orange;
                    return false;
                }
            }

            ErrPassword.Visibility = Visibility.Collapsed;
            TxtPassword.BorderBrush = System.Windows.Media.Brushes.Gray;

            // Clear the field if auth is not used
            if (!useAuth)
            {
                TxtPassword.Password = string.Empty;
            }
            return true;
        }
    }
}
