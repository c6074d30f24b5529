/*
 * Describes one recording entry by its name, a size number and a modified string.
 */
namespace SAT_IP_Transcoder.http
{
    public class RecordingListItem
    {
        public string name { get; set; }
        public long size { get; set; }
        public string modified { get; set; }
    }
}
