/*
 * Shows a modal message window that closes itself after a countdown: a one-second DispatcherTimer
 * lowers the remaining seconds and refreshes the countdown text until it reaches zero. Either
 * button stops the timer and closes the window, the port button only after awaiting a port-mapping
 * attempt and reporting its result in a message box.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using App.Resources;
using SAT_IP_Transcoder.http;

namespace Streaming
{
	public partial class CountdownDialog : Window
	{
		private readonly DispatcherTimer _timer;

		private readonly int _totalSeconds;

		private int _remainingSeconds;

		public static void ShowCountdownDialog(Window owner, string message, string title, int seconds = 30)
		{
			new CountdownDialog(message, title, seconds)
			{
				Owner = owner
			}.ShowDialog();
		}

		private CountdownDialog(string message, string title, int seconds)
		{
			InitializeComponent();
			base.Title = title;
			MessageTextBlock.Text = message;
			_totalSeconds = seconds;
			_remainingSeconds = _totalSeconds;
			_timer = new DispatcherTimer(DispatcherPriority.Normal);
			_timer.Interval = TimeSpan.FromSeconds(1.0);
			_timer.Tick += Timer_Tick;
			UpdateCountdownText();
			_timer.Start();
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			// With seconds = 30 the text starts at 30 and reaches 1 after 29 ticks, and the 30th
			// tick closes the window; a count of zero or less closes it on the first tick.
			_remainingSeconds--;
			if (_remainingSeconds <= 0)
			{
				_timer.Stop();
				Close();
			}
			else
			{
				UpdateCountdownText();
			}
		}

		private void UpdateCountdownText()
		{
			CountdownTextBlock.Text = $"{_remainingSeconds}{StringTable.CachedString327()}";
		}

		private async void CheckPortButton_Click(object sender, RoutedEventArgs e)
		{
			if (await new NatPortMapper().OpenPortRange(Open.Nat.Protocol.Tcp, StringTable.GetString833()))
			{
				Console.WriteLine(StringTable.GetString834());
				System.Windows.MessageBox.Show(StringTable.GetString834(), StringTable.GetString835(), MessageBoxButton.OK);
			}
			else
			{
				Console.WriteLine(StringTable.GetString836());
				System.Windows.MessageBox.Show(StringTable.GetString836(), StringTable.GetString837(), MessageBoxButton.OK);
			}
			// Stopped so no further tick runs against the closing window.
			_timer.Stop();
			Close();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			_timer.Stop();
			Close();
		}
	}
}
