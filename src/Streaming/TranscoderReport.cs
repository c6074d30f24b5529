/*
 * Builds a fresh list describing each stream player held by StreamManager, with one TranscoderInfo
 * per entry.
 */
#region

using System.Collections.Generic;
using App.Resources;
using SAT_IP_Transcoder.model;

#endregion

namespace Streaming;

public class TranscoderReport
{
    public static List<TranscoderInfo> ListTranscoders()
    {
        List<TranscoderInfo> list = [];

        // The key's URL becomes transcoder and its byte becomes quality; the viewer ids are joined
        // into one string with a separator.
        foreach (KeyValuePair<System.Tuple<string, byte>, ChannelPlayer> item in StreamManager.GetInstance().GetStreams())
            list.Add(new TranscoderInfo
            {
                channelName = item.Value.GetChannelName(),
                viewerIds = string.Join(StringTable.CachedString088(), item.Value.GetViewers()),
                quality = item.Key.Item2,
                transcoder = item.Key.Item1,
                proxiesNumber = item.Value.CountRelays(),
                internalStreamPort = item.Value.GetStreamPort() 
            });

        return list;
    }
}
