/*
 * Shows a live table of active streams. A background thread at below-normal priority reads
 * StreamManager's streams every 500 ms, builds one Info row per stream, and passes the batch to
 * the UI thread, which clears and refills the bound collection. Closing the window clears the
 * running flag, so the loop exits after its current pass. Each row's copy button puts that row's
 * transcoder on the clipboard and briefly swaps the button's label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SAT_IP_Transcoder.main;
using App.Resources;

namespace Streaming;

public partial class ChannelListWindow : Window
{
	public ObservableCollection<Info> GetChannels()
	{
		return channels;
	}

	public void SetChannels(ObservableCollection<Info> value)
	{
		channels = value;
	}

	private Thread refreshThread;

	private bool isRunning = true;

	private ObservableCollection<Info> channels = new ObservableCollection<Info>();

	public ChannelListWindow()
	{
		InitializeComponent();
		channelList.ItemsSource = GetChannels();
		isRunning = true;
		refreshThread = new Thread(RunRefreshLoop);
		refreshThread.Priority = ThreadPriority.BelowNormal;
		refreshThread.Start();
	}

	private void RefreshLoop()
	{
		while (isRunning)
		{
			List<Info> items = new List<Info>();
			// Each stream key pairs a transcoder string (Item1) with a quality byte (Item2), and
			// these are copied into the row's transcoder and quality fields.
			foreach (KeyValuePair<Tuple<string, byte>, ChannelPlayer> item in StreamManager.GetInstance().GetStreams())
			{
				items.Add(new Info
				{
					channelName = item.Value.GetChannelName(),
					viewerIds = item.Value.GetViewers(),
					quality = item.Key.Item2,
					transcoder = item.Key.Item1,
					proxiesNumber = item.Value.CountRelays(),
					internalStreamPort = item.Value.GetStreamPort()
				});
			}
			// Rows are built on the worker thread and only the collection update is marshalled
			// here, because the ObservableCollection bound to channelList must be changed on the
			// dispatcher thread.
			base.Dispatcher.Invoke(delegate
			{
				GetChannels().Clear();
				foreach (Info info in items)
				{
					GetChannels().Add(info);
				}
			});
			Thread.Sleep(500);
		}
	}

	private void CopyTranscoderButton_Click(object sender, RoutedEventArgs e)
	{
		Button button = sender as Button;
		if (button != null)
		{
			Info info = button.Tag as Info;
			if (info != null)
			{
				// A row with no transcoder copies a fixed fallback string instead.
				string text = info.transcoder ?? StringTable.CachedString003();
				try
				{
					Clipboard.SetText(text);
					object originalContent = button.Content;
					button.Content = StringTable.Fk();
					// After one second the original label is put back on the UI thread. A
					// clipboard failure skips the label swap entirely.
					Task.Delay(1000).ContinueWith(delegate
					{
						return base.Dispatcher.Invoke(delegate
						{
							return button.Content = originalContent;
						});
					});
				}
				catch
				{
				}
			}
		}
	}

	private void ChannelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
	}

	protected override void OnClosed(EventArgs e)
	{
		base.OnClosed(e);
		isRunning = false;
	}

	private void RunRefreshLoop()
	{
		RefreshLoop();
	}
}
