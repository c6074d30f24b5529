/*
 * Holds one display row of stream status: channel, viewers, quality, relay count, transcoder and
 * internal port. Its string forms join the viewer ids.
 */
using System.Collections.Generic;
using App.Resources;

namespace SAT_IP_Transcoder.main;

public class Info
{
	public string transcoder { get; set; }

	public long proxiesNumber { get; set; }

	public string channelName { get; set; }

	public int internalStreamPort { get; set; }

	public byte quality { get; set; }

	public HashSet<string> viewerIds { get; set; }

	/// <summary>
	/// Throws if viewerIds is null, because string.Join rejects a null collection.
	/// </summary>
	public string viewerIdsAsString => string.Join(StringTable.CachedString088(), viewerIds);

	public override string ToString()
	{
		return channelName + StringTable.Fl() + string.Join(StringTable.CachedString284(), viewerIds) + StringTable.FM()
			+ quality + StringTable.Fm() + proxiesNumber + StringTable.FN()
			+ transcoder + StringTable.FN() + internalStreamPort;
	}
}
