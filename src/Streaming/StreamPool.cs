/*
 * Keeps a thread-safe queue of ChannelPlayer instances sharing one LibVLC. Prewarm fills it, Rent
 * dequeues or creates a player, Return stops a started player and requeues it, and Shutdown
 * disposes queued players, then LibVLC.
 */
using System.Collections.Concurrent;
using LibVLCSharp.Shared;
using App.Resources;

namespace Streaming;

internal class StreamPool
{
	public static LibVLC SharedLibVlc = new LibVLC(StringTable.Fj(), StringTable.FK());

	private static ConcurrentQueue<ChannelPlayer> players = new ConcurrentQueue<ChannelPlayer>();

	private const int PoolSize = 16;

	public static void Prewarm()
	{
		for (int i = 0; i < PoolSize; i++)
		{
			ChannelPlayer player = new ChannelPlayer(SharedLibVlc);
			player.EnableHardwareDecoding = true;
			players.Enqueue(player);
		}
	}

	public static int AvailableCount()
	{
		return players.Count;
	}

	public static ChannelPlayer Rent()
	{
		if (players.TryDequeue(out var result))
		{
			return result;
		}
		// An empty queue never blocks Rent; because Return always enqueues, the queue can grow
		// past PoolSize.
		return new ChannelPlayer(SharedLibVlc)
		{
			EnableHardwareDecoding = true
		};
	}

	public static void Return(ChannelPlayer player)
	{
		if (player != null)
		{
			if (player.IsStarted())
			{
				player.Media?.Dispose();
				player.Media = null;
				player.Stop();
			}
			players.Enqueue(player);
		}
	}

	public static void Shutdown()
	{
		while (players.TryDequeue(out var result))
		{
			result.Dispose();
		}
		if (SharedLibVlc != null)
		{
			SharedLibVlc?.Dispose();
			SharedLibVlc = null;
		}
	}
}
