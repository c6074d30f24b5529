/*
 * Mutable counterpart of Transponder that adds a name. Every value can be set after construction,
 * and nothing is checked.
 */
namespace SAT_IP_Transcoder.scan
{
	public class TransponderDto
	{
		public int freq { get; set; }

		public string pol { get; set; }

		public string msys { get; set; }

		public string mtype { get; set; }

		public int sr { get; set; }

		public string fec { get; set; }

		public string name { get; set; }
	}
}
