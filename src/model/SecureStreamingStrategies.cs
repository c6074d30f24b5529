namespace SAT_IP_Transcoder.model
{
    // The values of Settings.SecureStreamingStrategy, as App.Main writes them
    public static class SecureStreamingStrategies
    {
        // "1": no secure stream, the tuner's stream is relayed as it is (token protected)
        public const string KeepOriginal = "1";

        // "3": with SSL, the stream is proxied through the HTTPS server
        public const string ProxyFfmpeg = "3";
    }
}
