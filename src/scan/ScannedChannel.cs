/*
 * Holds scan results in two shapes. Each shape links a service record and its elementary PIDs to
 * the transponder the service was found on.
 */
using System.Collections.Generic;

namespace SAT_IP_Transcoder.scan
{
	public sealed class ScannedChannelOld
	{
		/// <summary>
		/// Starts as an empty list, so PIDs can be added without a null check.
		/// </summary>
		public List<int> ElementaryPids { get; set; } = [];

		public Streaming.ServiceRecord Service { get; set; }

		public Transponder Tp { get; set; }

		public int? Src { get; set; }
	}

	public class ScannedChannel
	{
		public Transponder Tp { get; set; }

		public int TransponderFreq { get; set; }

		public char Polarization { get; set; }

		public int SymbolRate { get; set; }

		public int Fec { get; set; }

		public int Sid { get; set; }

		public string Name { get; set; }

		public Streaming.ServiceRecord Service { get; set; }

		public List<int> ElementaryPids { get; set; } = new List<int>();

		/// <summary>
		/// Src defaults to 1 here, while ScannedChannelOld leaves Src null.
		/// </summary>
		public int? Src { get; set; } = 1;
	}
}
