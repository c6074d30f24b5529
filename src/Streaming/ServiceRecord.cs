/*
 * Holds one service found in a transport stream: its program number, PmtPid, service and provider
 * names, and type. It also turns these into one text line for display or logging.
 */
using App.Resources;

namespace Streaming;

public class ServiceRecord
{
	public int ProgramNumber { get; set; }

	public int PmtPid { get; set; }

	public string ServiceName { get; set; } = StringTable.CachedString003();

	public string ProviderName { get; set; } = StringTable.CachedString003();

	public int ServiceType { get; set; }

	public override string ToString()
	{
		// The values go in a fixed order between fixed table strings. Only ServiceType is
		// formatted, using a format string taken from the table.
		return $"{StringTable.CachedString312()}{ProgramNumber}{StringTable.CachedString313()}{PmtPid}{StringTable.CachedString314()}{ServiceType.ToString(StringTable.CachedString315())}{StringTable.CachedString316()}{ServiceName}{StringTable.CachedString317()}{ProviderName}{StringTable.CachedString318()}";
	}
}
