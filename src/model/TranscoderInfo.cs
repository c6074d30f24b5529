/*
 * Describes one running transcode: its channel, viewers, quality level, transcoder, proxy count
 * and internal stream port.
 */
namespace SAT_IP_Transcoder.model
{
	public class TranscoderInfo
	{
		public string channelName { get; set; }

		public string viewerIds { get; set; }

		/// <summary>
		/// Quality is stored as a byte, so it is limited to 0 through 255.
		/// </summary>
		public byte quality { get; set; }

		public string transcoder { get; set; }

		public long proxiesNumber { get; set; }

		public int internalStreamPort { get; set; }
	}
}
