/*
 * Modal form for a channel entry: OK copies the three text boxes into the privately set properties
 * and sets DialogResult to true, which closes the window.
 */
using System.Windows;
using App.Resources;

namespace Streaming
{
	public partial class InputDialog : Window
	{
		public string ChannelName { get; private set; }

		public string EpgName { get; private set; }

		public string Url { get; private set; }

		public InputDialog()
		{
			InitializeComponent();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// The EPG name may stay blank, but a blank channel name or URL shows a warning and
			// keeps the dialog open.
			if (string.IsNullOrWhiteSpace(ChannelNameTextBox.Text) || string.IsNullOrWhiteSpace(UrlTextBox.Text))
			{
				System.Windows.MessageBox.Show(StringTable.CachedString324(), StringTable.CachedString325(), MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			ChannelName = ChannelNameTextBox.Text;
			EpgName = EpgNameTextBox.Text;
			Url = UrlTextBox.Text;
			base.DialogResult = true;
		}
	}
}
