/*
 * Describes one server offered for selection before a scan. Display joins its address, model, RTSP
 * port, tuner limit and slot count into one line.
 */
using System.Runtime.CompilerServices;
using App.Resources;

namespace SAT_IP_Transcoder.scan
{
	public class ServerChoice
	{
		public string Ip { get; set; }

		public string Model { get; set; }

		public int RtspPort { get; set; }

		public int HttpPort { get; set; }

		public int MaxTuners { get; set; }

		public int SlotCount { get; set; }

		/// <summary>
		/// Unlike DeviceEntry.Display, this line includes the RTSP port but leaves out the HTTP
		/// port.
		/// </summary>
		public string Display => $"{Ip}{StringTable.CachedString308()}{Model}{StringTable.CachedString309()}{RtspPort}{StringTable.CachedString310()}{MaxTuners}{StringTable.CachedString311()}{SlotCount}";
	}
}
