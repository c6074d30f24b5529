/*
 * Holds schedule items, in a list that is empty rather than null by default, and a UTC update
 * time.
 */
using System.Collections.Generic;

namespace SAT_IP_Transcoder.channels
{
    public class ScheduleDocument
    {
        public List<ScheduleItem> Items { get; set; } = new List<ScheduleItem>();

        public System.DateTime UpdatedUtc { get; set; }
    }
}
