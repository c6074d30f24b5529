using System.Text;

namespace App.Resources
{
    internal partial class StringTable
    {
        static StringTable()
        {
            Utf8Data = Encoding.UTF8.GetBytes(string.Concat(new[]
            {
                "(unused 000)...........................................", // 000
                "(unused 001)......................", // 001
                "X_SATIPCAP", // 002
                "", // 003
                "X_SATIPRTSPPORT", // 004
                "X_RTSP_PORT", // 005
                "X-SATIP-RTSP-Port", // 006
                "X_SATIPHTTPPORT", // 007
                "X_HTTP_PORT", // 008
                "DVBS2-", // 009
                "DVBT-", // 010
                "DVBC-", // 011
                "DVBT2-", // 012
                "DVBS-", // 013
                "RTSP=", // 014
                "HTTP=", // 015
                "presentationURL", // 016
                ":", // 017
                "friendlyName", // 018
                "Unknown SAT>IP Server", // 019
                "manufacturer", // 020
                "Unknown", // 021
                "modelName", // 022
                "UDN", // 023
                "uuid:", // 024
                "(unused 025)...................", // 025
                "(unused 026)........", // 026
                "......", // 027
                "\r\n", // 028
                "<", // 029
                ">", // 030
                "</", // 031
                "(unused 032)..............", // 032
                "(unused 033)..............................", // 033
                "(unused 034)...........", // 034
                "......", // 035
                ".......", // 036
                ".......", // 037
                "....", // 038
                "(unused 039)", // 039
                "scan", // 040
                "settings.json", // 041
                ".........", // 042
                "(unused 043)......", // 043
                "(unused 044).................................................................................................................................................................................................................................................................................................", // 044
                "(unused 045)........", // 045
                "8443", // 046
                "(unused 047).....................", // 047
                "...........", // 048
                "(unused 049)......................", // 049
                "(unused 050)", // 050
                "(unused 051)........................................................................................................", // 051
                "(unused 052)...............................................", // 052
                "(unused 053)", // 053
                "(unused 054)................................................", // 054
                "(unused 055).", // 055
                "(unused 056).................................................................................", // 056
                "....", // 057
                "(unused 058)............................", // 058
                "(unused 059).............................", // 059
                "......", // 060
                "...", // 061
                "(unused 062).....", // 062
                ".", // 063
                "(unused 064)...", // 064
                "(unused 065)..................", // 065
                "..........", // 066
                "(unused 067).", // 067
                "..........", // 068
                "(unused 069)..........................", // 069
                "RTP", // 070
                "transcode", // 071
                ".........", // 072
                "(unused 073)....", // 073
                ".....", // 074
                "(unused 075)..................", // 075
                "(unused 076).........................................................................", // 076
                "(unused 077)....", // 077
                "(unused 078).........................", // 078
                "(unused 079)...", // 079
                "(unused 080)", // 080
                "(unused 081).....................................................", // 081
                "\n", // 082
                "(unused 083).......", // 083
                "(unused 084)...............................................", // 084
                "(unused 085)....", // 085
                "......", // 086
                "(unused 087)", // 087
                ", ", // 088
                "(unused 089).....", // 089
                "(unused 090)..........", // 090
                "....", // 091
                "auto", // 092
                "(unused 093)...............", // 093
                "(unused 094).........", // 094
                "(unused 095)...............................................................................................", // 095
                "(unused 096)....", // 096
                "..", // 097
                "(unused 098)................................................................................................................", // 098
                "...", // 099
                "medium", // 100
                "(unused 101)...................................................................................................", // 101
                "(unused 102)..............................", // 102
                "(unused 103).....", // 103
                "(unused 104).....", // 104
                "(unused 105)........................", // 105
                "(unused 106).......", // 106
                "(unused 107)..........................................", // 107
                "(unused 108).........", // 108
                "(unused 109)................", // 109
                "(unused 110)..................", // 110
                ".........", // 111
                "..........", // 112
                "(unused 113)..", // 113
                "(unused 114)", // 114
                "(unused 115)............", // 115
                "(unused 116).......................................", // 116
                "(unused 117)..", // 117
                "(unused 118)...", // 118
                "(unused 119)....", // 119
                "(unused 120).............................................................................................................", // 120
                "(unused 121)...............................................", // 121
                "(unused 122).........................................................................", // 122
                "(unused 123)....................................................", // 123
                "(unused 124)...", // 124
                "......", // 125
                "(unused 126)", // 126
                "....", // 127
                "...", // 128
                ".....", // 129
                ".........", // 130
                "(unused 131)", // 131
                "(unused 132).....", // 132
                ": ", // 133
                "(unused 134)......", // 134
                "(unused 135)............", // 135
                "\n\n", // 136
                "(unused 137).................................", // 137
                "...........", // 138
                "(unused 139).......................................", // 139
                "^[a-z0-9]([a-z0-9\\-]{0,61}[a-z0-9])?(\\.[a-z0-9-]{1,63})+$", // 140
                "Please enter a valid DDNS host name (e.g. myname.ddns.net). Allowed: a-z, 0-9, dots and hyphens.", // 141
                "Invalid DDNS name", // 142
                "The password is required.", // 143
                "Error", // 144
                "(unused 145)...............................................", // 145
                "(unused 146)......", // 146
                "(unused 147).......", // 147
                "(unused 148)..", // 148
                "(unused 149)...", // 149
                "(unused 150)............", // 150
                "(unused 151).............", // 151
                "(unused 152)..........", // 152
                "(unused 153)...........", // 153
                "(unused 154)........", // 154
                "(unused 155).........", // 155
                ".........", // 156
                "(unused 157)....", // 157
                "......", // 158
                "......", // 159
                "(unused 160)............", // 160
                "..", // 161
                ".", // 162
                "(unused 163)....................................................................", // 163
                "explorer.exe", // 164
                "\"", // 165
                "(unused 166)..............................", // 166
                "(unused 167).......................", // 167
                "(unused 168)..............................................................................................................................................", // 168
                ".....", // 169
                "....", // 170
                "...", // 171
                "....", // 172
                "localhost", // 173
                "....", // 174
                ".......", // 175
                "(unused 176).............", // 176
                ".........", // 177
                "(unused 178).................................................................", // 178
                "(unused 179)...................", // 179
                "(unused 180)..................", // 180
                "(unused 181)...........................", // 181
                "(unused 182)...........................", // 182
                "(unused 183)...............................................................................................................................................................................................................................................", // 183
                "(unused 184)..................", // 184
                "(unused 185).................", // 185
                ".....", // 186
                "(unused 187)....", // 187
                "..........", // 188
                "/", // 189
                "(unused 190)..............................................", // 190
                "Unknown model", // 191
                "Please enter a valid IP address.", // 192
                "Setup", // 193
                "This IP is already in the list.", // 194
                "Manual SAT>IP server", // 195
                "Add at least one server.", // 196
                "(unused 197)...........................................................", // 197
                "(unused 198)............................................", // 198
                "(unused 199)........................................", // 199
                "(unused 200)....", // 200
                "(unused 201)...............", // 201
                "Success", // 202
                "(unused 203)...........", // 203
                "........", // 204
                "Save Error", // 205
                "Port ist erforderlich", // 206
                ".....", // 207
                "Port muss zwischen 1 und 65535 liegen", // 208
                "Port unter 1024 ist reserviert (außer 80 und 443)", // 209
                "(unused 210).............", // 210
                "(unused 211).............................", // 211
                "(unused 212)..................................................", // 212
                "....", // 213
                "...", // 214
                "high", // 215
                "(unused 216).........................................................................................................................", // 216
                "(unused 217).........................", // 217
                "(unused 218)............................................................", // 218
                "yyyy-MM-dd HH:mm:ss", // 219
                "No network adapters with an IPv4 address in the system!", // 220
                "127.0.0.1", // 221
                "CN=", // 222
                "1.3.6.1.5.5.7.3.1", // 223
                " ", // 224
                "vethernet", // 225
                "vmware", // 226
                "wireguard", // 227
                "zerotier", // 228
                "wsl", // 229
                "virtual", // 230
                "openvpn", // 231
                "docker", // 232
                "tap-", // 233
                "tunnel", // 234
                "bluetooth", // 235
                "Host required", // 236
                "freq=11836&pol=h&msys=dvbs&mtype=qpsk&sr=27500&fec=34&pids=0,17,18", // 237
                "rtsp_probe_", // 238
                "_", // 239
                "yyyyMMdd_HHmmss", // 240
                ".ts", // 241
                "^RTSP/1\\.0 (\\d{3})", // 242
                "No free RTP port pair", // 243
                "SAT>IP", // 244
                "dvbs2", // 245
                "8psk", // 246
                "23", // 247
                "dvbs", // 248
                "qpsk", // 249
                "34", // 250
                "56", // 251
                "h", // 252
                "v", // 253
                "19.2", // 254
                "blind", // 255
                "Blind scan tunes 648 transponders and may take over two hours. Continue?", // 256
                "Channel scan", // 257
                "scan_transponders.json", // 258
                "hb", // 259
                "13.0", // 260
                "hotbird", // 261
                "scan_hotbird_13.0.json", // 262
                "Lineup load error: ", // 263
                "Could not read the transponder file, using the Astra 19.2E list: ", // 264
                "910", // 265
                "35", // 266
                "78", // 267
                "freq=", // 268
                "pol=", // 269
                "msys=", // 270
                "mtype=", // 271
                "sr=", // 272
                "fec=", // 273
                "pids=", // 274
                "src=", // 275
                "&", // 276
                "off", // 277
                "DIGIBIT", // 278
                "ro=0.35", // 279
                "plts=__PLTS__", // 280
                "&plts=__PLTS__", // 281
                "&plts=", // 282
                "Tune query: ", // 283
                ",", // 284
                "rtsp://", // 285
                "/?", // 286
                "scan_", // 287
                ".m3u", // 288
                "#EXTM3U", // 289
                "# Generated by SAT>IP Anywhere channel scan: ", // 290
                "yyyy-MM-dd HH:mm", // 291
                "Service ", // 292
                "Radio", // 293
                "TV", // 294
                "Other", // 295
                "#EXTINF:-1 tvg-id=\"", // 296
                "\" tvg-name=\"", // 297
                "\" group-title=\"", // 298
                "\",", // 299
                "/?src=", // 300
                "&freq=", // 301
                "&pol=", // 302
                "&msys=dvbs2&mtype=8psk&sr=", // 303
                "&fec=", // 304
                "&pids=", // 305
                "\"", // 306
                "(unused 307)...............................................................", // 307
                " — ", // 308
                " — RTSP ", // 309
                " — tuners ", // 310
                " — slots ", // 311
                "SID=", // 312
                " PMT=", // 313
                " type=0x", // 314
                "X2", // 315
                " \"", // 316
                "\" (", // 317
                ")", // 318
                "ISO-8859-1", // 319
                "ConfigValue", // 320
                " — Tuner: ", // 321
                ", uses ", // 322
                " virtual ports.", // 323
                "Required fields are missing.", // 324
                "Missing input", // 325
                "(unused 326).........................................................", // 326
                " seconds", // 327
                "(unused 328)..............................................................", // 328
                "_channel_list.xml", // 329
                "(unused 330)....", // 330
                "...", // 331
                "channels.json", // 332
                "Successfully saved: ", // 333
                " server assignments.", // 334
                "Info", // 335
                "Error saving: ", // 336
                "myChannelFormat", // 337
                "myItemFormat", // 338
                "(unused 339).......................................................", // 339
                "\\", // 340
                "(unused 341)..........................................................", // 341
                "Please select a server first.", // 342
                "..", // 343
                "M3U Playlist (*.m3u)|*.m3u|All files (*.*)|*.*", // 344
                "Select M3U file", // 345
                "channelTable", // 346
                "msys", // 347
                "dvbs,dvbs2", // 348
                "#EXTINF:", // 349
                "^\\d+\\.\\s*", // 350
                " - ", // 351
                "Imported", // 352
                "http://", // 353
                "https://", // 354
            }));
            CachedStrings = new string[355];
        }

        public static string dw()
        {
            return "qlt0";
        }

        public static string EA()
        {
            return "++quality";
        }

        public static string dX()
        {
            return "qlt1";
        }

        public static string dx()
        {
            return "qlt2";
        }

        public static string dY()
        {
            return "qlt3";
        }

        public static string dy()
        {
            return "qlt4";
        }

        public static string dZ()
        {
            return "qlt5";
        }

        public static string dz()
        {
            return "qlt6";
        }

        public static string EB()
        {
            return "+quality";
        }

        public static string Eb()
        {
            return "-quality";
        }

        public static string Ea()
        {
            return "--quality";
        }

        public static string EC()
        {
            return "---quality";
        }

        public static string Ec()
        {
            return "audio";
        }

        public static string GetString853()
        {
            return "[Recording] Cannot start recording: server id or stream URL is missing";
        }

        public static string GetString854()
        {
            return "[Recording] Cannot start recording: no file name given";
        }

        public static string Gf()
        {
            return "recordings";
        }

        public static string Ga()
        {
            return ".mp4";
        }

        public static string GetString856()
        {
            return "main";
        }

        public static string GetString855()
        {
            return "baseline";
        }

        public static string GetString857()
        {
            return "fps=25,";
        }

        public static string GetString858()
        {
            return "ts";
        }

        public static string GetString859()
        {
            return "rtsp://";
        }

        public static string GetString860()
        {
            return "http://";
        }

        public static string GetString861()
        {
            return "ts{use-key-frames}";
        }

        public static string DZ()
        {
            return "/stream/";
        }

        public static string GetString862()
        {
            return "ts{es-id-pid}";
        }

        public static string GetString863()
        {
            return "#transcode{";
        }

        public static string GetString864()
        {
            return "vcodec=h264,vb=2000,maxwidth=1280,maxheight=720,venc=x264{preset=veryfast,profile=";
        }

        public static string GetString865()
        {
            return "},acodec=mp4a,ab=128,channels=2,samplerate=48000,deinterlace}:std{access=file,mux=";
        }

        public static string GetString866()
        {
            return ",dst=\"";
        }

        public static string GetString845()
        {
            return "\"}";
        }

        public static string GetString867()
        {
            return "vcodec=h264,vb=4500,venc=x264{preset=veryfast,profile=";
        }

        public static string GetString868()
        {
            return "},acodec=mp4a,ab=192,channels=2,samplerate=48000,deinterlace}:std{access=file,mux=";
        }

        public static string GetString762()
        {
            return "http://localhost:";
        }

        public static string GetString869()
        {
            return "/";
        }

        public static string GetString870()
        {
            return "#std{access=file,mux=";
        }

        public static string GetString871()
        {
            return "[Recording] Recording from local transcoder stream ";
        }

        public static string GetString872()
        {
            return " (copy), sout: ";
        }

        public static string GetString873()
        {
            return " (transcoding), sout: ";
        }

        public static string GetString874()
        {
            return ":sout=";
        }

        public static string GetString875()
        {
            return ":sout-keep";
        }

        public static string GetString876()
        {
            return ":sout-all";
        }

        public static string GetString877()
        {
            return ":sout-mux-caching=2000";
        }

        public static string GetString878()
        {
            return ":clock-jitter=0";
        }

        public static string GetString879()
        {
            return ":clock-synchro=0";
        }

        public static string GetString880()
        {
            return ":avcodec-hw=none";
        }

        public static string GetString847()
        {
            return ":no-sout-spu";
        }

        public static string ez()
        {
            return ":no-video-title-show";
        }

        public static string GetString881()
        {
            return ":http-reconnect";
        }

        public static string GetString882()
        {
            return ":http-continuous";
        }

        public static string GetString883()
        {
            return ":rtp-client-port=";
        }

        public static string GetString886()
        {
            return ":ipv4-timeout=5000";
        }

        public static string GetString838()
        {
            return "[Recording] Recording running: ";
        }

        public static string GetString839()
        {
            return ", quality: ";
        }

        public static string GetString840()
        {
            return " -> ";
        }

        public static string GetString841()
        {
            return "[Recording] Error while recording ";
        }

        public static string GetString842()
        {
            return "[Recording] End of stream reached for ";
        }

        public static string GetString843()
        {
            return "[Recording] Recording stopped for ";
        }

        public static string GetString887()
        {
            return "[Recording] A recording is already running for server ";
        }

        public static string ka()
        {
            return "[Recording] Recording time of ";
        }

        public static string kB()
        {
            return " min elapsed, stopping recording for server ";
        }

        public static string GetString888()
        {
            return "[Recording] Recording started for server ";
        }

        public static string dt()
        {
            return ", file: ";
        }

        public static string GetString889()
        {
            return "[Recording] Error while stopping recording: ";
        }

        public static string GetString890()
        {
            return "[Recording] Recording finished for server ";
        }

        public static string GetString891()
        {
            return ", saved to ";
        }

        public static string GetString809()
        {
            return ", bytes: ";
        }

        public static string ED()
        {
            return "[Recording] Schedule monitor started";
        }

        public static string GetString901()
        {
            return "[Schedule] Error while checking schedules: ";
        }

        public static string fG()
        {
            return "schedule.json";
        }

        public static string GetString892()
        {
            return "[Schedule] Could not read schedule of server ";
        }

        public static string GetString893()
        {
            return "[Schedule] Scheduled recording on server ";
        }

        public static string GetString894()
        {
            return " is no longer due, stopping schedule ";
        }

        public static string GetString895()
        {
            return "[Schedule] Server ";
        }

        public static string GetString896()
        {
            return ": channel not found: ";
        }

        public static string GetString897()
        {
            return "[Schedule] Starting scheduled recording on server ";
        }

        public static string GetString898()
        {
            return ", channel: ";
        }

        public static string GetString899()
        {
            return ", duration: ";
        }

        public static string GetString900()
        {
            return " s";
        }

        public static string EO()
        {
            return "N";
        }

        public static string Ed()
        {
            return "contains";
        }

        public static string EE()
        {
            return "exact";
        }

        public static string Ee()
        {
            return "yyyyMMdd_HHmmss";
        }

        public static string EF()
        {
            return "recording";
        }

        public static string Ef()
        {
            return "[\\\\/:*?\"<>|\\x00-\\x1F]";
        }

        public static string EG()
        {
            return "\\s+";
        }

        public static string GetString844()
        {
            return ":sout=#std{access=file,mux=mp4,dst=\"";
        }

        public static string GetString846()
        {
            return ":sout-mp4-faststart";
        }

        public static string GetString848()
        {
            return "[Recording] Converting ";
        }

        public static string GetString849()
        {
            return " to MP4 ...";
        }

        public static string GetString850()
        {
            return "[Recording] MP4 conversion finished, deleting TS file";
        }

        public static string GetString851()
        {
            return "[Recording] Could not delete TS file: ";
        }

        public static string GetString852()
        {
            return "[Recording] MP4 conversion failed, keeping TS file";
        }

        public static string GetString833()
        {
            return "SAT-IP Transcoder";
        }

        public static string GetString920()
        {
            return ":no-audio";
        }

        public static string dO()
        {
            return "STOPALL";
        }

        public static string gl()
        {
            return "Stopping port forwarding ";
        }

        public static string gM()
        {
            return "Port forwarding already stopped.";
        }

        public static string gm()
        {
            return "Error while closing the listening socket:";
        }

        public static string gN()
        {
            return "Port forwarding stopped.";
        }

        public static string gn()
        {
            return "Error while closing the server connection:";
        }

        public static string gO()
        {
            return "Error while closing the client connection:";
        }

        public static string go()
        {
            return "Starting port forwarding...";
        }

        public static string gP()
        {
            return "Invalid port forwarding arguments:";
        }

        public static string gp()
        {
            return "Port forwarding ready: ";
        }

        public static string gQ()
        {
            return " <-> ";
        }

        public static string GetString709()
        {
            return "Player connected, relaying ";
        }

        public static string GetString710()
        {
            return "Error while accepting the player connection:";
        }

        public static string GetString711()
        {
            return "Connection to the stream server established.";
        }

        public static string GetString775()
        {
            return "OPTIONS rtsp://";
        }

        public static string GetString776()
        {
            return "/ RTSP/1.0\r\n";
        }

        public static string GetString777()
        {
            return "CSeq: ";
        }

        public static string GetString778()
        {
            return "\r\n";
        }

        public static string GetString779()
        {
            return "SETUP ";
        }

        public static string GetString780()
        {
            return " RTSP/1.0\r\n";
        }

        public static string GetString781()
        {
            return "Transport: RTP/AVP;unicast;";
        }

        public static string GetString782()
        {
            return "client_port=";
        }

        public static string CachedString484()
        {
            return "-";
        }

        public static string GetString774()
        {
            return "\r\n\r\n";
        }

        public static string GetString783()
        {
            return "SETUP status ";
        }

        public static string GetString784()
        {
            return " failed: ";
        }

        public static string GetString785()
        {
            return "Session:\\s*([^;\\r\\n]+)";
        }

        public static string GetString786()
        {
            return "com\\.ses\\.streamID:\\s*(\\d+)";
        }

        public static string GetString787()
        {
            return "/stream=";
        }

        public static string GetString788()
        {
            return "PLAY ";
        }

        public static string GetString789()
        {
            return "Session: ";
        }

        public static string GetString790()
        {
            return "PLAY failed: ";
        }

        public static string GetString791()
        {
            return "TEARDOWN ";
        }

        public static string GetString792()
        {
            return " error: ";
        }

        public static string GetString793()
        {
            return "RTSP/1.0 200";
        }

        public static string GetString794()
        {
            return "Session: ";
        }

        public static string GetString761()
        {
            return "Stream test";
        }

        public static string GetString763()
        {
            return "/channel";
        }

        public static string GetString765()
        {
            return "\",\"Command\":\"token\"}";
        }

        public static string GetString768()
        {
            return "/?token=";
        }

        public static string GetString1090()
        {
            return "\",\"Command\":\"stop\"}";
        }

        public static string GetString752()
        {
            return "https://";
        }

        public static string GetString753()
        {
            return "Connection to ";
        }

        public static string GetString754()
        {
            return " answered.\nHTTP status: ";
        }

        public static string GetString756()
        {
            return "Could not connect to ";
        }

        public static string GetString757()
        {
            return "Please check the port forwarding, the firewall and the certificate.";
        }

        public static string GU()
        {
            return "unknown";
        }

        public static string GetString1056()
        {
            return "HTTP/1.1";
        }

        public static string GetString1057()
        {
            return "HTTP/1.0";
        }

        public static string GetString1024()
        {
            return "1";
        }

        public static string GetString1058()
        {
            return "HTTP/1.1 403 Forbidden\r\nContent-Type: text/plain\r\nContent-Length: 9\r\nConnection: close\r\n\r\nForbidden";
        }

        public static string GetString1059()
        {
            return "Stream request without valid token blocked on port ";
        }

        public static string KK()
        {
            return ", client: ";
        }

        public static string Kk()
        {
            return "GET / HTTP/1.1\r\n";
        }

        public static string KL()
        {
            return "Host: localhost:";
        }

        public static string Kl()
        {
            return "Connection: keep-alive\r\n\r\n";
        }

        public static string KM()
        {
            return "GET / HTTP/1.0\r\n";
        }

        public static string Km()
        {
            return "Connection: close\r\n\r\n";
        }

        public static string GetString712()
        {
            return "Relay already stopped.";
        }

        public static string KN()
        {
            return "CSeq: 1\r\n";
        }

        public static string Kn()
        {
            return "User-Agent: SAT-IP Anywhere Server\r\n";
        }

        public static string KO()
        {
            return "TEARDOWN sent to ";
        }

        public static string Ko()
        {
            return ", session ";
        }

        public static string KP()
        {
            return ", response: ";
        }

        public static string GetString993()
        {
            return "Authorization";
        }

        public static string GetString994()
        {
            return "Missing Authorization Header";
        }

        public static string GetString995()
        {
            return "Invalid Authorization Header: ";
        }

        public static string GetString767()
        {
            return "Basic";
        }

        public static string GetString996()
        {
            return "Invalid Authorization Scheme";
        }

        public static string GetString997()
        {
            return "Invalid Base64 credentials: ";
        }

        public static string GetString998()
        {
            return "Invalid credential format";
        }

        public static string GetString999()
        {
            return "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier";
        }

        public static string GetString1000()
        {
            return "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";
        }

        public static string GetString1001()
        {
            return "Invalid Username or Password";
        }

        public static string FP()
        {
            return "WWW-Authenticate";
        }

        public static string Fp()
        {
            return "Basic realm=\"";
        }

        public static string Fk()
        {
            return "Copied!";
        }

        public static string Fl()
        {
            return " | viewers: ";
        }

        public static string FM()
        {
            return " | quality: ";
        }

        public static string Fm()
        {
            return " | proxies: ";
        }

        public static string FN()
        {
            return " | ";
        }

        public static string Fn()
        {
            return "Error initializing the player: ";
        }

        public static string FO()
        {
            return "Error starting playback: ";
        }

        public static string GetString992()
        {
            return "Error stopping playback: ";
        }

        public static string Fj()
        {
            return "--no-video-title-show";
        }

        public static string FK()
        {
            return "--no-osd";
        }

        public static string EU()
        {
            return " (";
        }

        public static string GetString722()
        {
            return ") - ";
        }

        public static string Eg()
        {
            return "239.255.255.250";
        }

        public static string GetString723()
        {
            return "wsl";
        }

        public static string GetString724()
        {
            return "M-SEARCH * HTTP/1.1\r\n";
        }

        public static string GetString725()
        {
            return "HOST: ";
        }

        public static string GetString726()
        {
            return ":1900\r\n";
        }

        public static string GetString727()
        {
            return "ST: urn:ses-com:device:SatIPServer:1\r\nMX: 3\r\nMAN: \"ssdp:discover\"\r\n\r\n";
        }

        public static string GetString728()
        {
            return "urn:ses-com:device:SatIPServer:1";
        }

        public static string Eh()
        {
            return "SatIPServer:1";
        }

        public static string EI()
        {
            return "LOCATION";
        }

        public static string GetString713()
        {
            return "Error while stopping the listener:";
        }

        public static string GetString714()
        {
            return "Relay listener is not running.";
        }

        public static string GetString715()
        {
            return "Error in relay listener:";
        }

        public static string GetString716()
        {
            return "/stream/{internalStreamPort:int}";
        }

        public static string dP()
        {
            return "stop";
        }

        public static string dp()
        {
            return "stopstream";
        }

        public static string dQ()
        {
            return "stopall";
        }

        public static string dq()
        {
            return "quality";
        }

        public static string dR()
        {
            return "record";
        }

        public static string dr()
        {
            return "[Recording] Record command without stream URL, ignored";
        }

        public static string dS()
        {
            return "[Recording] Record command without file name, ignored";
        }

        public static string ds()
        {
            return "[Recording] Record command for server ";
        }

        public static string dT()
        {
            return ", channel: ";
        }

        public static string dU()
        {
            return "stoprecord";
        }

        public static string du()
        {
            return "[Recording] Stop recording command for server ";
        }

        public static string Kz()
        {
            return "[Recording] Error while starting the recording: ";
        }

        public static string kA()
        {
            return "[Recording] Error while stopping the recording: ";
        }

        public static string CachedString392()
        {
            return "STOPALL";
        }

        public static string GetString834()
        {
            return "The ports were opened successfully via UPnP.";
        }

        public static string GetString835()
        {
            return "UPnP port forwarding";
        }

        public static string GetString836()
        {
            return "The ports could not be opened via UPnP. Please forward them manually in your router.";
        }

        public static string GetString837()
        {
            return "UPnP port forwarding failed";
        }

        public static string CachedString355()
        {
            return "specinv";
        }

        public static string CachedString356()
        {
            return "freq";
        }

        public static string CachedString357()
        {
            return "pol";
        }

        public static string CachedString358()
        {
            return "mtype";
        }

        public static string CachedString359()
        {
            return "src";
        }

        public static string CachedString360()
        {
            return "fec";
        }

        public static string CachedString361()
        {
            return "sr";
        }

        public static string CachedString362()
        {
            return "pids";
        }

        public static string CachedString363()
        {
            return "x_ci";
        }

        public static string CachedString364()
        {
            return "bw";
        }

        public static string CachedString365()
        {
            return "pnum";
        }

        public static string CachedString366()
        {
            return "DVBS2";
        }

        public static string CachedString367()
        {
            return "DVBS";
        }

        public static string CachedString368()
        {
            return "dvbc";
        }

        public static string CachedString369()
        {
            return "DVBC";
        }

        public static string CachedString370()
        {
            return "channel";
        }

        public static string CachedString371()
        {
            return "number";
        }

        public static string CachedString372()
        {
            return "context";
        }

        public static string CachedString373()
        {
            return "visible";
        }

        public static string CachedString374()
        {
            return "true";
        }

        public static string CachedString375()
        {
            return "type";
        }

        public static string CachedString376()
        {
            return "TV";
        }

        public static string CachedString377()
        {
            return "name";
        }

        public static string CachedString378()
        {
            return "ro";
        }

        public static string CachedString379()
        {
            return "0.35";
        }

        public static string CachedString380()
        {
            return "tuneType";
        }

        public static string CachedString381()
        {
            return "x_pmt";
        }

        public static string CachedString382()
        {
            return "1.0";
        }

        public static string CachedString383()
        {
            return "utf-8";
        }

        public static string CachedString384()
        {
            return "yes";
        }

        public static string CachedString385()
        {
            return "Imported ";
        }

        public static string CachedString386()
        {
            return " channels into ";
        }

        public static string CachedString387()
        {
            return "Successfully imported ";
        }

        public static string CachedString388()
        {
            return " channels.";
        }

        public static string CachedString389()
        {
            return "Import failed.";
        }

        public static string CachedString390()
        {
            return "Error importing playlist: ";
        }

        public static string GetString795()
        {
            return "Please select a SAT>IP server first.";
        }

        public static string GetString796()
        {
            return "No transponders to scan.";
        }

        public static string GetString797()
        {
            return "Could not create the scan folder: ";
        }

        public static string GetString798()
        {
            return "Server: ";
        }

        public static string GetString799()
        {
            return "Source (src): ";
        }

        public static string GetString800()
        {
            return "default";
        }

        public static string GetString801()
        {
            return "Transponders: ";
        }

        public static string GetString802()
        {
            return "Scanning transponder ";
        }

        public static string GetString803()
        {
            return " of ";
        }

        public static string GetString804()
        {
            return " ...";
        }

        public static string GetString805()
        {
            return "0,17,18";
        }

        public static string GetString806()
        {
            return "yyyyMMdd_HHmmss";
        }

        public static string GetString807()
        {
            return "[";
        }

        public static string GetString808()
        {
            return "] ";
        }

        public static string GetString810()
        {
            return " bytes, services: ";
        }

        public static string GetString811()
        {
            return "0,17,18,";
        }

        public static string GetString812()
        {
            return "_pmt.ts";
        }

        public static string GetString813()
        {
            return "    PMT capture failed: ";
        }

        public static string GetString814()
        {
            return "    Service: ";
        }

        public static string GetString815()
        {
            return ", PMT PID: ";
        }

        public static string GetString816()
        {
            return ", elementary PIDs: [";
        }

        public static string GetString817()
        {
            return "]";
        }

        public static string GetString818()
        {
            return "    No data received (capture smaller than one TS packet).";
        }

        public static string GetString819()
        {
            return "PLAY";
        }

        public static string GetString820()
        {
            return " - PLAY rejected by server (no lock or tuner busy)";
        }

        public static string GetString821()
        {
            return " - error: ";
        }

        public static string GetString822()
        {
            return "Scan error on transponder ";
        }

        public static string GetString823()
        {
            return "Scan finished. Channels found: ";
        }

        public static string GetString824()
        {
            return "Found ";
        }

        public static string GetString825()
        {
            return " channels:";
        }

        public static string GetString826()
        {
            return "Playlist written: ";
        }

        public static string GetString827()
        {
            return "\r\n... (truncated, see log for full output)";
        }

        public static string GetString828()
        {
            return "\r\n\r\nPlaylist saved to:\r\n";
        }

        public static string GetString829()
        {
            return "Channel scan finished";
        }

        public static string GetString830()
        {
            return "/select,\"";
        }

        public static string GetString831()
        {
            return "Channel scan on ";
        }

        public static string GetString832()
        {
            return "Channel scan error: ";
        }

        public static string dV()
        {
            return "Settings saved successfully.";
        }

        public static string dv()
        {
            return "Error saving settings: ";
        }

        public static string FD()
        {
            return ": Transcoder without viewers stopped: ";
        }

        public static string Fd()
        {
            return ", quality: ";
        }

        public static string es()
        {
            return ": Transcoder requested for channel ";
        }

        public static string eT()
        {
            return ": Starting new transcoder for ";
        }

        public static string et()
        {
            return ":sout=#transcode{vcodec=h264,vb=2000,venc=x264{preset=veryfast,tune=zerolatency,profile=main},acodec=mp4a,ab=128,channels=2,samplerate=48000,scodec=none}:std{access=http,mux=ts,dst=:";
        }

        public static string eU()
        {
            return "/}";
        }

        public static string eu()
        {
            return ":sout-keep";
        }

        public static string eV()
        {
            return ":no-sout-all";
        }

        public static string ev()
        {
            return ":no-sout-spu";
        }

        public static string eW()
        {
            return ":sout-mux-caching=2000";
        }

        public static string ew()
        {
            return ":network-caching=1000";
        }

        public static string eX()
        {
            return ":live-caching=1000";
        }

        public static string ex()
        {
            return ":clock-jitter=0";
        }

        public static string eY()
        {
            return ":clock-synchro=0";
        }

        public static string ey()
        {
            return ":no-sub-autodetect-file";
        }

        public static string eZ()
        {
            return ":ipv4-timeout=5000";
        }

        public static string FA()
        {
            return ":sout=#transcode{vcodec=h264,vb=800,maxwidth=854,maxheight=480,venc=x264{preset=veryfast,tune=zerolatency,profile=baseline},acodec=mp4a,ab=96,channels=2,samplerate=44100,scodec=none}:std{access=http,mux=ts,dst=:";
        }

        public static string Fa()
        {
            return ": Transcoder started by client ";
        }

        public static string FB()
        {
            return " for channel ";
        }

        public static string Fb()
        {
            return ": Client ";
        }

        public static string FC()
        {
            return " connected, viewers on this transcoder: ";
        }

        public static string Fc()
        {
            return ": Transcoder already running, sharing it: ";
        }

        public static string GetString934()
        {
            return ": Transcoder error, it will be restarted on the next request";
        }

        public static string GetString1048()
        {
            return "https://www.channel-list.example/xteve24/";
        }

        public static string GetString1036()
        {
            return "table-";
        }

        public static string SsdpSearchRequest()
        {
            return "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\nST: urn:ses-com:device:SatIPServer:1\r\n\r\n";
        }

        public static string SatIpServerType()
        {
            return "urn:ses-com:device:SatIPServer:1";
        }

        public static string LocationHeader()
        {
            return "LOCATION";
        }

        public static string GetString528()
        {
            return "--no-video-title-show";
        }

        public static string GetString529()
        {
            return "--no-osd";
        }

        public static string GetString530()
        {
            return "--no-stats";
        }

        public static string GetString531()
        {
            return "--no-snapshot-preview";
        }

        public static string GetString532()
        {
            return "--network-caching=1000";
        }

        public static string GetString533()
        {
            return "--live-caching=1000";
        }

        public static string GetString534()
        {
            return "--clock-jitter=0";
        }

        public static string GetString535()
        {
            return "--plugin-path=";
        }

        public static string GetString536()
        {
            return "--avcodec-hw=none";
        }

        public static string GetString537()
        {
            return "--avcodec-threads=1";
        }

        public static string GetString935()
        {
            return "HH:mm:ss.fff";
        }

        public static string GetString903()
        {
            return "[VLC] ";
        }

        public static string GetString394()
        {
            return "stop";
        }

        public static string GetString409()
        {
            return "qlt0";
        }

        public static string GetString416()
        {
            return "++quality";
        }

        public static string GetString410()
        {
            return "qlt1";
        }

        public static string GetString411()
        {
            return "qlt2";
        }

        public static string GetString412()
        {
            return "qlt3";
        }

        public static string GetString413()
        {
            return "qlt4";
        }

        public static string GetString414()
        {
            return "qlt5";
        }

        public static string GetString415()
        {
            return "qlt6";
        }

        public static string GetString417()
        {
            return "--quality";
        }

        public static string GetString418()
        {
            return "+quality";
        }

        public static string GetString419()
        {
            return "-quality";
        }

        public static string GetString420()
        {
            return "---quality";
        }

        public static string GetString421()
        {
            return "audio";
        }

        public static string GetString946()
        {
            return "[Stream] Stream requested for channel ";
        }

        public static string GetString947()
        {
            return "[Stream] Existing stream failed or was stopped, restarting it";
        }

        public static string GetString948()
        {
            return "[Stream] Client ";
        }

        public static string GetString524()
        {
            return " added, clients on this stream: ";
        }

        public static string GetString949()
        {
            return "[Stream] Starting new stream ";
        }

        public static string GetString950()
        {
            return " for client ";
        }

        public static string GetString362()
        {
            return "/stream/";
        }

        public static string GetString951()
        {
            return "vcodec=h264,venc=x264{preset=veryfast,tune=zerolatency,profile=";
        }

        public static string GetString952()
        {
            return ",vbv-bufsize=";
        }

        public static string GetString953()
        {
            return ",vbv-maxrate=";
        }

        public static string GetString954()
        {
            return "},acodec=mp4a,ab=128,channels=2,samplerate=48000,scodec=none}:std{access=http,mux=";
        }

        public static string GetString955()
        {
            return ",dst=:";
        }

        public static string GetString508()
        {
            return "/}";
        }

        public static string GetString956()
        {
            return "direct";
        }

        public static string GetString957()
        {
            return "#std{access=http,mux=";
        }

        public static string GetString958()
        {
            return "vcodec=h264,vb=1000,maxwidth=1024,maxheight=576,venc=x264{preset=veryfast,tune=zerolatency,profile=";
        }

        public static string GetString959()
        {
            return "},acodec=mp4a,ab=96,channels=2,samplerate=44100,scodec=none}:std{access=http,mux=";
        }

        public static string GetString519()
        {
            return ":no-video-title-show";
        }

        public static string GetString884()
        {
            return ":adaptive-logic=highest";
        }

        public static string GetString885()
        {
            return ":network-caching=3000";
        }

        public static string GetString936()
        {
            return "[Stream] Playing: ";
        }

        public static string GetString938()
        {
            return "[Stream] Error while playing: ";
        }

        public static string GetString939()
        {
            return "[Stream] End of stream reached: ";
        }

        public static string GetString1097()
        {
            return "[Stream] Cleaning up stream: ";
        }

        public static string GetString1098()
        {
            return "[Stream] Stream cleaned up: ";
        }

        public static string GetString940()
        {
            return "[Stream] Stopped: ";
        }

        public static string GetString941()
        {
            return "[Stream] Opening: ";
        }

        public static string GetString988()
        {
            return "[Stream] No free tuner on server ";
        }

        public static string GetString456()
        {
            return " (max. ";
        }

        public static string GetString989()
        {
            return " tuners), stream not started";
        }

        public static string GetString990()
        {
            return "[Stream] Stream started for client ";
        }

        public static string GetString522()
        {
            return ", channel: ";
        }

        public static string GetString991()
        {
            return "[Stream] Stream already running, adding client: ";
        }

        public static string GetString937()
        {
            return "[VLC] Log:\r\n";
        }

        public static string GetString943()
        {
            return "[Stream] Stopping stream without clients, clients: ";
        }

        public static string GetString527()
        {
            return ", stream: ";
        }

        public static string GetString944()
        {
            return "[Stream] Removing failed stream, clients: ";
        }

        public static string GetString945()
        {
            return "[Stream] Watchdog error: ";
        }

        public static string GetString538()
        {
            return "[Stream] Stream kept, it is used by the recording of server ";
        }

        public static string @do()
        {
            return "[Dispatcher] Queue item for channel: ";
        }
    }
}
