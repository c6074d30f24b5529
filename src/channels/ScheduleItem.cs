/*
 * One schedule entry; MatchMode defaults to "contains", Enabled defaults to true, and EndUtc may
 * be null.
 */
using System;

namespace SAT_IP_Transcoder.channels
{
    public class ScheduleItem
    {
        public string Id { get; set; }

        public string MatchMode { get; set; } = "contains";

        public string ChannelName { get; set; }

        public string Title { get; set; }

        public bool Enabled { get; set; } = true;

        public DateTime StartUtc { get; set; }

        public DateTime? EndUtc { get; set; }
    }
}
