/*
 * Holds the tuning parameters of one transponder. The constructor sets every value once, and the
 * properties are read-only afterward.
 */
namespace SAT_IP_Transcoder.scan
{
	public sealed class Transponder
	{
		public int FreqMhz { get; }

		public string Pol { get; }

		public string Msys { get; }

		public string Mtype { get; }

		public int Sr { get; }

		public string Fec { get; }

		public Transponder(int freqMhz, string pol, string msys, string mtype, int sr, string fec)
		{
			FreqMhz = freqMhz;
			Pol = pol;
			Msys = msys;
			Mtype = mtype;
			Sr = sr;
			Fec = fec;
		}
	}
}
