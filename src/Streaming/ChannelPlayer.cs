/*
 * Combines a LibVLC media player with the bookkeeping for one streamed channel. It holds the
 * channel's flags, a set of viewer ids, a list of SatIpStreamRelay objects and the UTC time of the
 * last Touch. The constructor also builds a second MediaPlayer on the same LibVLC instance, and
 * Dispose releases it together with this one. The relay list and viewer set are handed out as the
 * live collections, so callers change this player's state directly. StopAll and StopAllParallel
 * each ask every relay to stop and then wait until it reports stopped.
 */
using App.Resources;
using LibVLCSharp.Shared;

namespace Streaming
{
    internal class ChannelPlayer : LibVLCSharp.Shared.MediaPlayer
    {

        /// <summary>
        /// Second player created in the constructor from the same LibVLC instance and released in
        /// Dispose.
        /// </summary>
        private LibVLCSharp.Shared.MediaPlayer? mediaPlayer;
        private int streamPort;
        private string? channelName;
        private bool failed;
        /// <summary>
        /// Relays in insertion order; List.Add does no duplicate check, so the same relay can
        /// appear more than once.
        /// </summary>
        private List<SatIpStreamRelay> relays = new List<SatIpStreamRelay>();
        /// <summary>
        /// Starts at construction time in UTC and moves only when Touch is called.
        /// </summary>
        private DateTime LastTimeReceived = DateTime.UtcNow;
        private bool locked;
        private bool cleanedUp;
        private bool hidden;
        private bool stopped;
        private bool started;



        /// <summary>
        /// A HashSet, so adding an id twice keeps one entry and removing an absent id does nothing.
        /// </summary>
        HashSet<string> viewerIds = new HashSet<string>();
        /// <summary>
        /// Text fields start from a table value rather than null, so their getters return non-null
        /// until set otherwise.
        /// </summary>
        private string url = StringTable.CachedString003();
        private string label = StringTable.CachedString003();
        private string title = StringTable.CachedString003();
        public ChannelPlayer(LibVLCSharp.Shared.LibVLC l) : base(l)
        {
            mediaPlayer = new LibVLCSharp.Shared.MediaPlayer(l);
        }

        /// <summary>
        /// The inner player is disposed first, then the base player; the null-conditional call
        /// skips it when it is null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            mediaPlayer?.Dispose();
            base.Dispose(disposing);
        }

        public bool GetLocked()
        {
            return locked;
        }

        public void SetLocked(bool v)
        {
            locked = v;
        }

        public bool IsCleanedUp()
        {
            return cleanedUp;
        }

        public void SetCleanedUp(bool v)
        {
            cleanedUp = v;
        }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string v)
        {
            title = v;
        }

        public bool IsHidden()
        {
            return hidden;
        }

        public void SetHidden(bool v)
        {
            hidden = v;
        }

        public string GetUrl()
        {
            return url;
        }

        public void SetUrl(string v)
        {
            url = v;
        }

        public string GetLabel()
        {
            return label;
        }

        public void SetLabel(string v)
        {
            label = v;
        }

        public void AddViewer(string viewerId)
        {
            viewerIds.Add(viewerId);
        }

        public void RemoveViewer(string viewerId)
        {
            viewerIds.Remove(viewerId);
        }

        /// <summary>
        /// Returns the live set, not a copy, so a caller's additions and removals change this
        /// player's viewers.
        /// </summary>
        public HashSet<string> GetViewers()
        {
            return viewerIds;
        }

        public void SetStopped(bool v)
        {
            stopped = v;
        }

        public bool IsStopped()
        {
            return stopped;
        }

        public void SetStarted(bool v)
        {
            started = v;
        }

        public bool IsStarted()
        {
            return started;
        }

        public DateTime GetLastUpdated()
        {
            return LastTimeReceived;
        }

        /// <summary>
        /// Stores DateTime.UtcNow, so GetLastUpdated should be compared against UTC time.
        /// </summary>
        public void Touch()
        {
            LastTimeReceived = DateTime.UtcNow;
        }

        public void SetStreamPort(int port)
        {
            this.streamPort = port;

        }
        public int GetStreamPort()
        {
            return this.streamPort;

        }
        public void SetChannelName(string name)
        {
            channelName = name;
        }

        public string GetChannelName()
        {
            return channelName;
        }
        public long CountRelays()
        {
            return relays.LongCount();
        }

        public void SetFailed(bool v)
        {
            failed = v;
        }
        public bool HasFailed()
        {
            return failed;
        }

        /// <summary>
        /// Stays 0 until SetStreamType is called.
        /// </summary>
        private byte streamType = 0;
        public void SetStreamType(byte v)
        {
            streamType = v;
        }
        public byte GetStreamType()
        {
            return streamType;

        }

        /// <summary>
        /// Returns the same instance it was given, so the call can be used inline.
        /// </summary>
        public SatIpStreamRelay AddRelay(SatIpStreamRelay c)
        {
            relays.Add(c);
            return c;
        }
        public List<SatIpStreamRelay> GetRelays()
        {
            return relays;
        }
        public void RemoveRelaysOf(string clientId)
        {
            relays.RemoveAll(x => x.GetClientId().Equals(clientId));

        }

        /// <summary>
        /// RemoveAll with Equals removes every matching entry; a relay added twice disappears
        /// entirely.
        /// </summary>
        public void RemoveRelay(SatIpStreamRelay c)
        {
            relays.RemoveAll(x => x.Equals(c));
        }
        /// <summary>
        /// Works one relay at a time: it requests a stop with a fixed reason, then polls IsStopped
        /// about every millisecond before moving on. The calling thread stays blocked for as long
        /// as any relay has not yet reported stopped.
        /// </summary>
        public void StopAll()
        {
            foreach (var c in relays)
            {
                c.StopAsync(StringTable.CachedString392());

                while (!c.IsStopped())
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Runs the same stop-and-wait per relay on thread-pool workers. It returns only when all
        /// of them finish, so the wait is roughly that of the slowest relay rather than the sum.
        /// </summary>
        public void StopAllParallel()
        {
            System.Threading.Tasks.Parallel.ForEach(relays, c =>
            {
                c.StopAsync(StringTable.CachedString392());

                while (!c.IsStopped())
                {
                    Thread.Sleep(1);
                }
            });
        }

        private bool released = false;
        internal bool IsReleased()
        {
            return released;
        }

        internal void SetReleased(bool v)
        {
            released = v;
        }
    }
}
