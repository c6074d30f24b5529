/*
 * Wraps Settings under a JSON key named "Settings", which matches a file whose top-level object
 * holds that key.
 */
using Newtonsoft.Json;

namespace SAT_IP_Transcoder.model;

public class SettingsRoot
{
    [JsonProperty("Settings")]
    public Settings Settings { get; set; }
}
