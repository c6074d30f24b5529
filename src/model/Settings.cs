/*
 * Holds the application settings: snapshot and transcoder options, the server list, streaming
 * protocol and port choices, and credentials.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SAT_IP_Transcoder.model;

public class Settings
{
    /// <summary>
    /// These flags are nullable, so a missing value can be told apart from an explicit false.
    /// </summary>
    public bool? takeSnapshotsContinously { get; set; }

    public bool? doNotGenerateSnapshotsWhileWatching { get; set; }

    public bool? TranscoderCompatibilityMode { get; set; }

    public bool? writeVlcLogs { get; set; }

    public bool? keepOriginalFps { get; set; }

    public string SecureStreamingStrategy { get; set; }

    public string StreamQuality { get; set; }

    public string bitRate { get; set; }

    /// <summary>
    /// Required fails validation only when a member is null. For the non-nullable bool members
    /// below it always passes, because a missing value reads as false.
    /// </summary>
    [Required]
    public List<Servers> Servers { get; set; }

    [Required]
    public bool OpenPortsViaUPnP { get; set; }

    [Required]
    public bool UseSsl { get; set; }

    [Required]
    public bool UseHttp { get; set; }

    [Required]
    public bool UseBasicAuth { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    /// <summary>
    /// The ports, FirstStreamPort and the runtime limit are stored as text, so nothing here checks
    /// that they are numbers.
    /// </summary>
    [Required]
    public string HttpsPort { get; set; }

    public string HttpPort { get; set; }

    public string CertPass { get; set; }

    public string DnsEntry { get; set; }

    public string FirstStreamPort { get; set; }

    public string maxRuntimeAfterTranscoderStop { get; set; }
}
