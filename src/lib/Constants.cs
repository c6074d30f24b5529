namespace SAT_IP_Transcoder.lib
{
    public static class Constants
    {
        public const string directory_ssl = "ssl";
        public const string certificate_name = "certificate.pfx";
        public const string error = "Error";
        public const string appName = "SAT>IP Anywhere Server";
        public const string documentationURL = "https://www.satip-anywhere.example/documentation";

        public const string menu_About = "About SAT>IP Anywhere Server";
        public const string menu_AboutMessagePt1 = "SAT>IP Anywhere Server\nVersion ";
        public const string menu_AboutMessagePt2 = ".";
        public const string menu_AboutMessagePt3 = "\n\nFinds the SAT>IP tuners in your network and streams their channels to phones and PCs.";
        public const string menu_StreamTestHTTPError = "The stream test needs the HTTP server. Please enable HTTP in the settings.";
        public const string menu_StreamTestError = "Stream test failed: ";

        // JSON bodies of the command route (ChannelModule): commandBodyPrefix + server id + the rest of the body
        public const string commandBodyPrefix = "{\"Id\":\"";
        public const string startCommandBody = "\",\"Command\":\"start\",\"ChannelName\":\"ZDF HD\",\"Quality\":\"original\"}";
        public const string application_json = "application/json";
        public const string basic = "Basic";
        public const string menu_StreamTestTranscoder = "Test stream";

        public const string httpStart = "http";
        public const string sslModifier = "s://";
        public const string plainModifier = "://";
        public const string localhost = "localhost";
        public const string defaultHttpPort = "48620";
        public const string transcoderStatusPath = "/TranscoderStatus";
        public const string defaultDnsEntry = "localhost";
        public const string explorer = "explorer.exe";
        public const string quote = "\"";

        public const string ChannelScanNoServers = "No SAT>IP server is configured. Please add a server in the settings first.";
        public const string ChannelScanTitle = "Channel scan";

        public const string menu_RegisterHttpsAcl = "Register HTTPS URL ACL";
        public const string menu_RegisterHttpsAclSettingsError = "The settings could not be loaded.";
        public const string menu_RegisterHttpsAclSSLOffError = "SSL is not enabled in the settings.";
        public const string menu_RegisterHttpsAclHttpsPortMissing = "No HTTPS port is set in the settings.";
        public const string menu_RegisterHttpsAclAlreadyPresentPt1 = "The URL reservation https://+:";
        public const string menu_RegisterHttpsAclAlreadyPresentPt2 = "/ is already present.";
        public const string menu_RegisterHttpsAclAskPt1 = "Reserve the URL https://+:";
        public const string menu_RegisterHttpsAclAskPt2 = "/ for the current user?\nWindows will ask for administrator rights.";
        public const string menu_RegisterHttpsAclError = "Registering the HTTPS URL ACL failed: ";
        public const string menu_CheckSslConnection = "Check HTTPS connection";

        // UPnP mapping description, the same as the one the port range is opened with
        public const string portRangeMappingDescription = "SAT-IP Transcoder";
    }
}
