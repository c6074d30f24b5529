/*
 * A modal dialog that collects a lowercase DDNS host name and a password. Ok_Click checks both,
 * stores them in DdnsResult and PasswordResult, then sets DialogResult to true, which closes a
 * ShowDialog window; Cancel sets it to false.
 */
using System.Windows;
using App.Resources;


namespace SAT_IP_Transcoder;

public partial class InputWindow : Window
{
    #region Public properties

    public string? DdnsResult { get; set; }

    public string? PasswordResult { get; set; }

    #endregion Public properties

    #region Public constructors

    public InputWindow(string defaultValue = "")
    {
        InitializeComponent();
        // Focusing and selecting the default text lets typing replace it outright.
        InputTextBox.Text = defaultValue;
        InputTextBox.Focus();
        InputTextBox.SelectAll();
    }

    #endregion Public constructors

    #region Private methods

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // The checks below see the trimmed, lowercased text, e.g. "  My.Host " becomes "my.host",
        // length 7.
        var ddns = InputTextBox.Text.Trim().ToLowerInvariant();

        if (string.IsNullOrWhiteSpace(ddns) || ddns.Length < 4 || ddns.Length > 100 || !System.Text.RegularExpressions.Regex.IsMatch(ddns, StringTable.CachedString140()))
        {
            MessageBox.Show(StringTable.CachedString141(), StringTable.CachedString142(), MessageBoxButton.OK, MessageBoxImage.Error);
            InputTextBox.Focus();
        }
        else if (string.IsNullOrWhiteSpace(InputPassBox.Text))
        {
            // The password is only checked once the host name passes.
            MessageBox.Show(StringTable.CachedString143(), StringTable.CachedString144(), MessageBoxButton.OK, MessageBoxImage.Error);
        }
        else
        {
            DdnsResult = ddns;
            PasswordResult = InputPassBox.Text.Trim();
            DialogResult = true;
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    #endregion Private methods
}
