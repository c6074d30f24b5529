using App.Resources;
using LibVLCSharp.Shared;

namespace Streaming
{
    internal class ChannelPlayer : LibVLCSharp.Shared.MediaPlayer
    {

        private LibVLCSharp.Shared.MediaPlayer? mediaPlayer;
        private int cid;
        private string? fn;
        private bool ms;
        private List<SatIpStreamRelay> SegmentList = new List<SatIpStreamRelay>();
        private DateTime LastTimeReceived = DateTime.UtcNow;
        private bool locked;
        private bool muted;
        private bool hidden;
        private bool pinned;
        private bool favorite;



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

        public bool IsMuted()
        {
            return muted;
        }

        public void SetMuted(bool v)
        {
            muted = v;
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

        public void SetPinned(bool v)
        {
            pinned = v;
        }

        public bool IsPinned()
        {
            return pinned;
        }

        public void SetFavorite(bool v)
        {
            favorite = v;
        }

        public bool IsFavorite()
        {
            return favorite;
        }

        public DateTime GetLastUpdated()
        {
            return LastTimeReceived;
        }

        public void Touch()
        {
            LastTimeReceived = DateTime.UtcNow;
        }

        public void SetChannelIndex(int id)
        {
            this.cid = id;

        }
        public int GetChannelIndex()
        {
            return this.cid;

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

        public void SetAutoPlay(bool m)
        {
            ms = m;
        }
        public bool IsAutoPlay()
        {
            return ms;
        }

        private byte fPidCount = 0;
        public void SetVolume(byte v)
        {
            fPidCount = v;
        }
        public byte GetVolume()
        {
            return fPidCount;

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

        private bool setup_cleanup = false;
        internal bool IsBusy()
        {
            return setup_cleanup;
        }

        internal void SetBusy(bool v)
        {
            setup_cleanup = v;
        }
    }
}
