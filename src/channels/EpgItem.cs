/*
 * Holds one EPG entry: a channel name, start and stop times, and the entry text, each readable and
 * replaceable through get and set pairs; nothing checks that stop comes after start.
 */
using System;

namespace SAT_IP_Transcoder.channels
{
    public class EpgItem
    {
        private string channelName;
        /// <summary>
        /// volatile makes every read of epgText see the latest reference written by any thread; the
        /// other fields are not volatile.
        /// </summary>
        private volatile string epgText;

        private DateTime start;
        private DateTime stop;

        public EpgItem(string channelName, DateTime start, DateTime stop, string epgText) {
            this.channelName = channelName;
            this.epgText = epgText;
            this.start = start;
            this.stop = stop;
        }

        public string getEpgText()
        {
            return epgText;
        }

        public void setEpgText(string text)
        {
            this.epgText = text;
        }

        public string getChannelName() {
            return channelName;
        }

        public void setChannelName(string name)
        {
            this.channelName = name;
        }

        public DateTime getStart() {
            return start;
        }

        public void setStart(DateTime start) {
            this.start = start;
        }

        public DateTime getStop() {
            return stop;
        }

        public void setStop(DateTime stop) {
            this.stop = stop;
        }
    }
}
