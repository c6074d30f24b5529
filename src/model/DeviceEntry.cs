/*
 * Describes one discovered device: its address, model, tuner limit, HTTP and RTSP ports, and slot
 * count. Display builds a one-line summary from these.
 */
using App.Resources;

namespace SAT_IP_Transcoder.model;

public class DeviceEntry
{
    public string Ip { get; set; }

    public string Model { get; set; }

    public int MaxTuners { get; set; }

    public int HttpPort { get; set; }

    public int RtspPort { get; set; }

    public int SlotCount { get; set; }

    /// <summary>
    /// Display leaves out both ports and shows only the address, model, tuner limit and slot count.
    /// </summary>
    public string Display => $"{Ip}{StringTable.CachedString308()}{Model}{StringTable.CachedString321()}{MaxTuners}{StringTable.CachedString322()}{SlotCount}{StringTable.CachedString323()}";
}
