// Stand-in for the VideoView control of LibVLCSharp.WPF (a renderer, not served as a package).
// It only holds the MediaPlayer that PlayerWindow hands it; without a window handle given to it,
// libvlc shows the video in a window of its own.
using System.Windows.Controls;
using LibVLCSharp.Shared;

namespace LibVLCSharp.WPF
{
    public class VideoView : ContentControl, IDisposable
    {
        public MediaPlayer? MediaPlayer { get; set; }

        public void Dispose()
        {
            MediaPlayer = null;
        }
    }
}
