/*
 * Plays one stream URL in an embedded LibVLC video view. On Loaded, a player is created from
 * StreamManager's shared LibVLC instance and starts playback at once, and the buttons and volume
 * slider then act on that player directly. The first close request is cancelled so that playback
 * can be torn down asynchronously. The window then calls Close again with closeConfirmed set, so
 * the second pass is allowed through.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LibVLCSharp.Shared;
using LibVLCSharp.WPF;
using App.Resources;

namespace Streaming;

public partial class PlayerWindow : Window
{
	private LibVLC libVlc;

	private MediaPlayer mediaPlayer;

	private string streamUrl;

	private string serverId;

	private string title;

	private string commandUrl;

	private bool isStopping;

	private bool closeConfirmed;

	public PlayerWindow(string streamUrl, string serverId, string title, string commandUrl)
	{
		InitializeComponent();
		this.streamUrl = streamUrl;
		this.serverId = serverId;
		this.title = title;
		this.commandUrl = commandUrl;
		base.Loaded += OnLoaded;
		base.Closing += OnClosing;
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		try
		{
			libVlc = StreamManager.GetLibVlc();
			mediaPlayer = new MediaPlayer(libVlc);
			videoView.MediaPlayer = mediaPlayer;
			StartPlayback();
		}
		catch (Exception ex)
		{
			MessageBox.Show(StringTable.Fn() + ex.Message, StringTable.CachedString144(), MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}

	private void StartPlayback()
	{
		// Nothing plays if the player was never created or no URL was given.
		if (mediaPlayer == null || string.IsNullOrEmpty(streamUrl))
		{
			return;
		}
		try
		{
			using Media media = new Media(libVlc, new Uri(streamUrl), Array.Empty<string>());
			mediaPlayer.Play(media);
		}
		catch (Exception ex)
		{
			MessageBox.Show(StringTable.FO() + ex.Message, StringTable.CachedString144(), MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}

	private void PlayButton_Click(object sender, RoutedEventArgs e)
	{
		mediaPlayer?.Play();
	}

	private void PauseButton_Click(object sender, RoutedEventArgs e)
	{
		mediaPlayer?.Pause();
	}

	private async void StopButton_Click(object sender, RoutedEventArgs e)
	{
		await StopPlaybackAsync();
	}

	private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
	{
		if (mediaPlayer != null)
		{
			mediaPlayer.Volume = (int)e.NewValue;
		}
	}

	private async void OnClosing(object sender, CancelEventArgs e)
	{
		if (closeConfirmed)
		{
			return;
		}
		e.Cancel = true;
		try
		{
			await StopPlaybackAsync();
		}
		finally
		{
			// This flag is set before Close so the handler, when it runs again, returns at once
			// instead of cancelling a second time. Because it sits in finally, it also runs when
			// teardown throws.
			closeConfirmed = true;
			Close();
		}
	}

	private async Task StopPlaybackAsync()
	{
		// The flag is never reset, so teardown runs only once, for example when Stop is clicked
		// and the window is closed afterwards.
		if (isStopping)
		{
			return;
		}
		isStopping = true;
		try
		{
			// The view is detached, and the player is stopped, given one second, then disposed and
			// set to null. After that, the Play, Pause and volume handlers find no player and do
			// nothing.
			if (videoView != null)
			{
				videoView.MediaPlayer = null;
			}
			mediaPlayer?.Stop();
			await Task.Delay(1000);
			mediaPlayer?.Dispose();
			mediaPlayer = null;
			videoView?.Dispose();
		}
		catch (Exception ex)
		{
			MessageBox.Show(StringTable.GetString992() + ex.Message, StringTable.CachedString144(), MessageBoxButton.OK, MessageBoxImage.Warning);
		}
	}
}
