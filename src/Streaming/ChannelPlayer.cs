using App.Resources;
using LibVLCSharp.Shared;

namespace Streaming
{
    internal class ChannelPlayer : LibVLCSharp.Shared.MediaPlayer
    {

        private LibVLCSharp.Shared.MediaPlayer? mediaPlayer;
        private int streamPort;
        private string? fn;
        private bool failed;
        private List<SatIpStreamRelay> SegmentList = new List<SatIpStreamRelay>();
        private DateTime LastTimeReceived = DateTime.UtcNow;
        private bool locked;
        private bool cleanedUp;
        private bool hidden;
        private bool stopped;
        private bool started;



        HashSet<string> IgmpList = new HashSet<string>();
        private string requested_profile = StringTable.CachedString003();
        private string specified_mediaprofile = StringTable.CachedString003();
        private string specified_stream_title = StringTable.CachedString003();
        public ChannelPlayer(LibVLCSharp.Shared.LibVLC l) : base(l)
        {
            mediaPlayer = new LibVLCSharp.Shared.MediaPlayer(l);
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
            return specified_stream_title;
        }

        public void SetTitle(string v)
        {
            specified_stream_title = v;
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
            return requested_profile;
        }

        public void SetUrl(string v)
        {
            requested_profile = v;
        }

        public string GetLabel()
        {
            return specified_mediaprofile;
        }

        public void SetLabel(string v)
        {
            specified_mediaprofile = v;
        }

        public void AddTag(string tag)
        {
            IgmpList.Add(tag);
        }

        public void RemoveTag(string tag)
        {
            IgmpList.Remove(tag);
        }

        public HashSet<string> GetTags()
        {
            return IgmpList;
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
        public void SetGroup(string n)
        {
            fn = n;
        }

        public string GetGroup()
        {
            return fn;
        }
        public long CountItems()
        {
            return SegmentList.LongCount();
        }

        public void SetFailed(bool v)
        {
            failed = v;
        }
        public bool HasFailed()
        {
            return failed;
        }

        private byte streamType = 0;
        public void SetStreamType(byte v)
        {
            streamType = v;
        }
        public byte GetStreamType()
        {
            return streamType;

        }

        public SatIpStreamRelay AddItem(SatIpStreamRelay c)
        {
            SegmentList.Add(c);
            return c;
        }
        public List<SatIpStreamRelay> GetItems()
        {
            return SegmentList;
        }
        public void RemoveItemsNamed(string cid)
        {
            SegmentList.RemoveAll(x => x.GetClientId().Equals(cid));

        }

        public void RemoveItem(SatIpStreamRelay c)
        {
            SegmentList.RemoveAll(x => x.Equals(c));
        }
        public void StopAll()
        {
            foreach (var c in SegmentList)
            {
                c.StopAsync(StringTable.CachedString392());

                while (!c.IsStopped())
                {
                    Thread.Sleep(1);
                }
            }
        }

        public void StopAllParallel()
        {
            System.Threading.Tasks.Parallel.ForEach(SegmentList, c =>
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
