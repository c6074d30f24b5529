using System.Windows;
using App.Resources;

namespace Streaming
{
	public partial class InputDialog : Window
	{
		public string FirstValue { get; private set; }

		public string SecondValue { get; private set; }

		public string ThirdValue { get; private set; }

		public InputDialog()
		{
			InitializeComponent();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(FirstTextBox.Text) || string.IsNullOrWhiteSpace(ThirdTextBox.Text))
			{
				System.Windows.MessageBox.Show(StringTable.CachedString324(), StringTable.CachedString325(), MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			FirstValue = FirstTextBox.Text;
			SecondValue = SecondTextBox.Text;
			ThirdValue = ThirdTextBox.Text;
			base.DialogResult = true;
		}
	}
}
