/*
 * Serves a fixed set of strings out of one shared UTF-8 byte buffer, decoding each one the first
 * time it is asked for and keeping the result for later calls. Every accessor reads its slot of
 * CachedStrings. While that slot is still null, the accessor passes its slot index, a byte offset
 * and a byte length to DecodeAndCache, which decodes that span of Utf8Data, stores the string in
 * the same slot and returns it. The spans sit back to back: each offset equals the previous slot's
 * offset plus its length, from byte 0 up to a final end of 7543 bytes across slots 0 to 354. Both
 * static arrays must be assigned before any accessor runs, because nothing here creates them.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace App.Resources
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Holds the encoded bytes of every slot laid end to end, and is read only through
        /// DecodeAndCache. It must be non-null and at least 7543 bytes long before the first
        /// accessor call, because the last span, slot 354, starts at 7535 and runs 8 bytes: 7535 +
        /// 8 = 7543. A null array makes GetString throw ArgumentNullException. A shorter array
        /// makes it throw ArgumentOutOfRangeException for whichever span runs past the end.
        /// Changing these bytes after a slot has been decoded does not change that slot, because
        /// later calls return the cached string and never read the bytes again.
        /// </summary>
        internal static byte[] Utf8Data;

        /// <summary>
        /// Holds one entry per slot, indexed by the number in each accessor's name, where null
        /// means the slot has not been decoded yet. The array needs at least 355 entries because
        /// indices run from 0 to 354. If it is shorter, the first read of a higher index throws
        /// IndexOutOfRangeException before any decoding happens. Nothing here ever clears an entry,
        /// so a filled slot keeps its string. Any non-null value already placed in a slot is
        /// returned as it is, without Utf8Data being looked at.
        /// </summary>
        internal static string[] CachedStrings;

        /// <summary>
        /// Decodes one span and records it, so that the calling accessor's null check succeeds on
        /// the next call. The index picks the cache slot, while offset and length pick the bytes,
        /// and this method does not tie the two together. For example, index 4 with offset 99 and
        /// length 15 fills slot 4 with bytes 99 through 113. Each caller passes the same index it
        /// read from CachedStrings. If those two numbers ever differed, the slot that was read
        /// would stay null, so every call would decode again and overwrite a different slot.
        /// </summary>
        private static string DecodeAndCache(int index, int offset, int length)
        {
            // Offset and length count bytes, not characters, so a span that holds multibyte
            // sequences decodes to fewer characters than its length. A 15-byte span gives 15
            // characters only if every byte is below 0x80. Encoding.UTF8 replaces malformed or
            // cut-off sequences with U+FFFD instead of throwing, so a span that starts or ends
            // inside a character still decodes. If GetString throws because the range does not fit
            // the buffer, the store below never runs and the slot stays null.
            string value = Encoding.UTF8.GetString(Utf8Data, offset, length);
            // This write is what makes the cache work: without it, every call would decode the
            // bytes again and allocate a new string. The value stored is the same reference that
            // is returned next, so the first caller and all later callers of this slot get one
            // instance.
            CachedStrings[index] = value;
            return value;
        }

        /// <summary>
        /// Slot 0 opens the buffer at byte 0 and covers 55 bytes, 0 through 54. Its end, 0 + 55 =
        /// 55, is exactly where slot 1 begins. The rule that each offset equals the previous offset
        /// plus the previous length holds for every slot through 354.
        /// </summary>
        public static string CachedString000()
        {
            // The ?? operator short-circuits, so DecodeAndCache runs only while CachedStrings[0]
            // is null; after that, each call is a single array read. The global:: prefix makes the
            // name resolve from the root namespace, so a type or member named App in a nearer
            // scope cannot capture it.
            return global::App.Resources.StringTable.CachedStrings[0] ?? global::App.Resources.StringTable.DecodeAndCache(0, 0, 55);
        }

        /// <summary>
        /// Starts at 55, the end of slot 0, and takes 34 bytes, so it stops just before 55 + 34 =
        /// 89, where slot 2 starts.
        /// </summary>
        public static string CachedString001()
        {
            return global::App.Resources.StringTable.CachedStrings[1] ?? global::App.Resources.StringTable.DecodeAndCache(1, 55, 34);
        }

        /// <summary>
        /// Covers the 10 bytes from 89 through 98, and 89 + 10 = 99 is the offset that both slot 3
        /// and slot 4 use.
        /// </summary>
        public static string CachedString002()
        {
            return global::App.Resources.StringTable.CachedStrings[2] ?? global::App.Resources.StringTable.DecodeAndCache(2, 89, 10);
        }

        /// <summary>
        /// A length of 0 at offset 99 decodes to a string with no characters. Because that string
        /// is not null, the first call caches it and later calls skip decoding. A zero-length span
        /// uses no bytes, which is why slot 4 also starts at 99.
        /// </summary>
        public static string CachedString003()
        {
            // GetString still checks the range for a zero count, so this call succeeds only when
            // Utf8Data holds at least 99 bytes, even though it reads none of them.
            return global::App.Resources.StringTable.CachedStrings[3] ?? global::App.Resources.StringTable.DecodeAndCache(3, 99, 0);
        }

        /// <summary>
        /// Begins at 99 even though slot 3 is numbered in between, because slot 3 uses no bytes.
        /// Then 99 + 15 = 114 gives the start of slot 5.
        /// </summary>
        public static string CachedString004()
        {
            return global::App.Resources.StringTable.CachedStrings[4] ?? global::App.Resources.StringTable.DecodeAndCache(4, 99, 15);
        }

        /// <summary>
        /// Eleven bytes, 114 through 124, so the first byte of slot 6 is 125.
        /// </summary>
        public static string CachedString005()
        {
            return global::App.Resources.StringTable.CachedStrings[5] ?? global::App.Resources.StringTable.DecodeAndCache(5, 114, 11);
        }

        /// <summary>
        /// Seventeen bytes from 125, and 125 + 17 = 142 is the offset that slot 7 uses.
        /// </summary>
        public static string CachedString006()
        {
            return global::App.Resources.StringTable.CachedStrings[6] ?? global::App.Resources.StringTable.DecodeAndCache(6, 125, 17);
        }

        /// <summary>
        /// Runs 15 bytes from 142 and ends at byte 156, and 142 + 15 = 157 gives the start of slot
        /// 8.
        /// </summary>
        public static string CachedString007()
        {
            return global::App.Resources.StringTable.CachedStrings[7] ?? global::App.Resources.StringTable.DecodeAndCache(7, 142, 15);
        }

        /// <summary>
        /// 157 + 11 = 168 is handed on to slot 9.
        /// </summary>
        public static string CachedString008()
        {
            return global::App.Resources.StringTable.CachedStrings[8] ?? global::App.Resources.StringTable.DecodeAndCache(8, 157, 11);
        }

        /// <summary>
        /// Six bytes, 168 through 173, decode to at most six characters, and to fewer when a
        /// character needs more than one byte.
        /// </summary>
        public static string CachedString009()
        {
            return global::App.Resources.StringTable.CachedStrings[9] ?? global::App.Resources.StringTable.DecodeAndCache(9, 168, 6);
        }

        /// <summary>
        /// Slots 10, 11, 13, 14 and 15 each take 5 bytes, and slot 12 takes 6. For this slot, 174 +
        /// 5 = 179 opens slot 11.
        /// </summary>
        public static string CachedString010()
        {
            return global::App.Resources.StringTable.CachedStrings[10] ?? global::App.Resources.StringTable.DecodeAndCache(10, 174, 5);
        }

        public static string CachedString011()
        {
            return global::App.Resources.StringTable.CachedStrings[11] ?? global::App.Resources.StringTable.DecodeAndCache(11, 179, 5);
        }

        /// <summary>
        /// The one 6-byte span in this run, 184 through 189, puts slot 13 at 190 rather than at
        /// 189.
        /// </summary>
        public static string CachedString012()
        {
            return global::App.Resources.StringTable.CachedStrings[12] ?? global::App.Resources.StringTable.DecodeAndCache(12, 184, 6);
        }

        public static string CachedString013()
        {
            return global::App.Resources.StringTable.CachedStrings[13] ?? global::App.Resources.StringTable.DecodeAndCache(13, 190, 5);
        }

        public static string CachedString014()
        {
            return global::App.Resources.StringTable.CachedStrings[14] ?? global::App.Resources.StringTable.DecodeAndCache(14, 195, 5);
        }

        public static string CachedString015()
        {
            // The last of the 5-byte spans, bytes 200 through 204, so slot 16 begins at 205.
            return global::App.Resources.StringTable.CachedStrings[15] ?? global::App.Resources.StringTable.DecodeAndCache(15, 200, 5);
        }

        /// <summary>
        /// Fifteen bytes from 205 end at 219, which leaves slot 17 a single byte at 220.
        /// </summary>
        public static string CachedString016()
        {
            return global::App.Resources.StringTable.CachedStrings[16] ?? global::App.Resources.StringTable.DecodeAndCache(16, 205, 15);
        }

        /// <summary>
        /// A one-byte span decodes to one ordinary character when that byte is below 0x80. A lone
        /// lead or continuation byte decodes to the U+FFFD replacement character instead, because
        /// Encoding.UTF8 does not throw on bad input.
        /// </summary>
        public static string CachedString017()
        {
            return global::App.Resources.StringTable.CachedStrings[17] ?? global::App.Resources.StringTable.DecodeAndCache(17, 220, 1);
        }

        public static string CachedString018()
        {
            return global::App.Resources.StringTable.CachedStrings[18] ?? global::App.Resources.StringTable.DecodeAndCache(18, 221, 12);
        }

        /// <summary>
        /// Twenty-one bytes starting at 233 reach 253, so slot 20 starts at 254.
        /// </summary>
        public static string CachedString019()
        {
            return global::App.Resources.StringTable.CachedStrings[19] ?? global::App.Resources.StringTable.DecodeAndCache(19, 233, 21);
        }

        public static string CachedString020()
        {
            return global::App.Resources.StringTable.CachedStrings[20] ?? global::App.Resources.StringTable.DecodeAndCache(20, 254, 12);
        }

        public static string CachedString021()
        {
            return global::App.Resources.StringTable.CachedStrings[21] ?? global::App.Resources.StringTable.DecodeAndCache(21, 266, 7);
        }

        public static string CachedString022()
        {
            return global::App.Resources.StringTable.CachedStrings[22] ?? global::App.Resources.StringTable.DecodeAndCache(22, 273, 9);
        }

        public static string CachedString023()
        {
            // Three bytes from 282 through 284. If Utf8Data were shorter than 285 bytes, this call
            // would throw on every attempt, because a failed decode caches nothing.
            return global::App.Resources.StringTable.CachedStrings[23] ?? global::App.Resources.StringTable.DecodeAndCache(23, 282, 3);
        }

        public static string CachedString024()
        {
            return global::App.Resources.StringTable.CachedStrings[24] ?? global::App.Resources.StringTable.DecodeAndCache(24, 285, 5);
        }

        /// <summary>
        /// 290 + 31 = 321 becomes the offset of slot 26.
        /// </summary>
        public static string CachedString025()
        {
            return global::App.Resources.StringTable.CachedStrings[25] ?? global::App.Resources.StringTable.DecodeAndCache(25, 290, 31);
        }

        /// <summary>
        /// Twenty bytes, 321 through 340, and slot 27 begins at 341.
        /// </summary>
        public static string CachedString026()
        {
            return global::App.Resources.StringTable.CachedStrings[26] ?? global::App.Resources.StringTable.DecodeAndCache(26, 321, 20);
        }

        public static string CachedString027()
        {
            return global::App.Resources.StringTable.CachedStrings[27] ?? global::App.Resources.StringTable.DecodeAndCache(27, 341, 6);
        }

        public static string CachedString028()
        {
            return global::App.Resources.StringTable.CachedStrings[28] ?? global::App.Resources.StringTable.DecodeAndCache(28, 347, 2);
        }

        /// <summary>
        /// Slots 29 and 30 are consecutive one-byte spans at 349 and 350. Each of them decodes to
        /// one character, which is U+FFFD unless its byte is below 0x80.
        /// </summary>
        public static string CachedString029()
        {
            return global::App.Resources.StringTable.CachedStrings[29] ?? global::App.Resources.StringTable.DecodeAndCache(29, 349, 1);
        }

        public static string CachedString030()
        {
            return global::App.Resources.StringTable.CachedStrings[30] ?? global::App.Resources.StringTable.DecodeAndCache(30, 350, 1);
        }

        /// <summary>
        /// Two bytes at 351 and 352, so 351 + 2 = 353 opens slot 32.
        /// </summary>
        public static string CachedString031()
        {
            return global::App.Resources.StringTable.CachedStrings[31] ?? global::App.Resources.StringTable.DecodeAndCache(31, 351, 2);
        }

        /// <summary>
        /// 353 + 26 = 379 is where slot 33 starts.
        /// </summary>
        public static string CachedString032()
        {
            return global::App.Resources.StringTable.CachedStrings[32] ?? global::App.Resources.StringTable.DecodeAndCache(32, 353, 26);
        }

        /// <summary>
        /// Forty-two bytes from 379 end at 420, and slot 34 picks up at 421.
        /// </summary>
        public static string CachedString033()
        {
            return global::App.Resources.StringTable.CachedStrings[33] ?? global::App.Resources.StringTable.DecodeAndCache(33, 379, 42);
        }

        /// <summary>
        /// 421 + 23 = 444 gives the start of slot 35.
        /// </summary>
        public static string CachedString034()
        {
            return global::App.Resources.StringTable.CachedStrings[34] ?? global::App.Resources.StringTable.DecodeAndCache(34, 421, 23);
        }

        public static string CachedString035()
        {
            return global::App.Resources.StringTable.CachedStrings[35] ?? global::App.Resources.StringTable.DecodeAndCache(35, 444, 6);
        }

        public static string CachedString036()
        {
            return global::App.Resources.StringTable.CachedStrings[36] ?? global::App.Resources.StringTable.DecodeAndCache(36, 450, 7);
        }

        public static string CachedString037()
        {
            return global::App.Resources.StringTable.CachedStrings[37] ?? global::App.Resources.StringTable.DecodeAndCache(37, 457, 7);
        }

        public static string CachedString038()
        {
            return global::App.Resources.StringTable.CachedStrings[38] ?? global::App.Resources.StringTable.DecodeAndCache(38, 464, 4);
        }

        /// <summary>
        /// Twelve bytes, 468 through 479, so slot 40 starts at 480.
        /// </summary>
        public static string CachedString039()
        {
            return global::App.Resources.StringTable.CachedStrings[39] ?? global::App.Resources.StringTable.DecodeAndCache(39, 468, 12);
        }

        public static string CachedString040()
        {
            return global::App.Resources.StringTable.CachedStrings[40] ?? global::App.Resources.StringTable.DecodeAndCache(40, 480, 4);
        }

        public static string CachedString041()
        {
            return global::App.Resources.StringTable.CachedStrings[41] ?? global::App.Resources.StringTable.DecodeAndCache(41, 484, 13);
        }

        public static string CachedString042()
        {
            return global::App.Resources.StringTable.CachedStrings[42] ?? global::App.Resources.StringTable.DecodeAndCache(42, 497, 9);
        }

        /// <summary>
        /// Eighteen bytes from 506 end at 523, right before the longest span in the buffer.
        /// </summary>
        public static string CachedString043()
        {
            return global::App.Resources.StringTable.CachedStrings[43] ?? global::App.Resources.StringTable.DecodeAndCache(43, 506, 18);
        }

        /// <summary>
        /// The longest span, 301 bytes from 524 through 824. Only the first call pays for decoding
        /// it, since the cache hands the same string back afterwards. Changing this length by one
        /// byte would shift the offsets of every later slot, from 825 up to 7535, by one.
        /// </summary>
        public static string CachedString044()
        {
            return global::App.Resources.StringTable.CachedStrings[44] ?? global::App.Resources.StringTable.DecodeAndCache(44, 524, 301);
        }

        /// <summary>
        /// Starts at 825, which is 524 + 301, the end of slot 44.
        /// </summary>
        public static string CachedString045()
        {
            return global::App.Resources.StringTable.CachedStrings[45] ?? global::App.Resources.StringTable.DecodeAndCache(45, 825, 20);
        }

        public static string CachedString046()
        {
            return global::App.Resources.StringTable.CachedStrings[46] ?? global::App.Resources.StringTable.DecodeAndCache(46, 845, 4);
        }

        /// <summary>
        /// Thirty-three bytes from 849, and 849 + 33 = 882 opens slot 48.
        /// </summary>
        public static string CachedString047()
        {
            return global::App.Resources.StringTable.CachedStrings[47] ?? global::App.Resources.StringTable.DecodeAndCache(47, 849, 33);
        }

        public static string CachedString048()
        {
            return global::App.Resources.StringTable.CachedStrings[48] ?? global::App.Resources.StringTable.DecodeAndCache(48, 882, 11);
        }

        /// <summary>
        /// 893 + 34 = 927 is the offset for slot 50.
        /// </summary>
        public static string CachedString049()
        {
            return global::App.Resources.StringTable.CachedStrings[49] ?? global::App.Resources.StringTable.DecodeAndCache(49, 893, 34);
        }

        public static string CachedString050()
        {
            return global::App.Resources.StringTable.CachedStrings[50] ?? global::App.Resources.StringTable.DecodeAndCache(50, 927, 12);
        }

        /// <summary>
        /// One hundred sixteen bytes, 939 through 1054, so slot 52 starts at 1055.
        /// </summary>
        public static string CachedString051()
        {
            return global::App.Resources.StringTable.CachedStrings[51] ?? global::App.Resources.StringTable.DecodeAndCache(51, 939, 116);
        }

        /// <summary>
        /// 1055 + 59 = 1114, which slot 53 uses.
        /// </summary>
        public static string CachedString052()
        {
            return global::App.Resources.StringTable.CachedStrings[52] ?? global::App.Resources.StringTable.DecodeAndCache(52, 1055, 59);
        }

        public static string CachedString053()
        {
            return global::App.Resources.StringTable.CachedStrings[53] ?? global::App.Resources.StringTable.DecodeAndCache(53, 1114, 12);
        }

        /// <summary>
        /// Sixty bytes from 1126 end at 1185, and slot 55 begins at 1186.
        /// </summary>
        public static string CachedString054()
        {
            return global::App.Resources.StringTable.CachedStrings[54] ?? global::App.Resources.StringTable.DecodeAndCache(54, 1126, 60);
        }

        public static string CachedString055()
        {
            return global::App.Resources.StringTable.CachedStrings[55] ?? global::App.Resources.StringTable.DecodeAndCache(55, 1186, 13);
        }

        /// <summary>
        /// Ninety-three bytes from 1199 end at 1291, and 1292 begins slot 57.
        /// </summary>
        public static string CachedString056()
        {
            return global::App.Resources.StringTable.CachedStrings[56] ?? global::App.Resources.StringTable.DecodeAndCache(56, 1199, 93);
        }

        public static string CachedString057()
        {
            return global::App.Resources.StringTable.CachedStrings[57] ?? global::App.Resources.StringTable.DecodeAndCache(57, 1292, 4);
        }

        /// <summary>
        /// 1296 + 40 = 1336 opens slot 59, whose 41 bytes then end at 1376.
        /// </summary>
        public static string CachedString058()
        {
            return global::App.Resources.StringTable.CachedStrings[58] ?? global::App.Resources.StringTable.DecodeAndCache(58, 1296, 40);
        }

        public static string CachedString059()
        {
            return global::App.Resources.StringTable.CachedStrings[59] ?? global::App.Resources.StringTable.DecodeAndCache(59, 1336, 41);
        }

        public static string CachedString060()
        {
            return global::App.Resources.StringTable.CachedStrings[60] ?? global::App.Resources.StringTable.DecodeAndCache(60, 1377, 6);
        }

        public static string CachedString061()
        {
            return global::App.Resources.StringTable.CachedStrings[61] ?? global::App.Resources.StringTable.DecodeAndCache(61, 1383, 3);
        }

        public static string CachedString062()
        {
            return global::App.Resources.StringTable.CachedStrings[62] ?? global::App.Resources.StringTable.DecodeAndCache(62, 1386, 17);
        }

        /// <summary>
        /// A single byte at 1403, and slot 64 follows at 1404.
        /// </summary>
        public static string CachedString063()
        {
            return global::App.Resources.StringTable.CachedStrings[63] ?? global::App.Resources.StringTable.DecodeAndCache(63, 1403, 1);
        }

        public static string CachedString064()
        {
            return global::App.Resources.StringTable.CachedStrings[64] ?? global::App.Resources.StringTable.DecodeAndCache(64, 1404, 15);
        }

        /// <summary>
        /// Thirty bytes from 1419, so 1419 + 30 = 1449 is the start of slot 66.
        /// </summary>
        public static string CachedString065()
        {
            return global::App.Resources.StringTable.CachedStrings[65] ?? global::App.Resources.StringTable.DecodeAndCache(65, 1419, 30);
        }

        public static string CachedString066()
        {
            return global::App.Resources.StringTable.CachedStrings[66] ?? global::App.Resources.StringTable.DecodeAndCache(66, 1449, 10);
        }

        public static string CachedString067()
        {
            return global::App.Resources.StringTable.CachedStrings[67] ?? global::App.Resources.StringTable.DecodeAndCache(67, 1459, 13);
        }

        public static string CachedString068()
        {
            return global::App.Resources.StringTable.CachedStrings[68] ?? global::App.Resources.StringTable.DecodeAndCache(68, 1472, 10);
        }

        /// <summary>
        /// 1482 + 38 = 1520 is handed to slot 70.
        /// </summary>
        public static string CachedString069()
        {
            return global::App.Resources.StringTable.CachedStrings[69] ?? global::App.Resources.StringTable.DecodeAndCache(69, 1482, 38);
        }

        public static string CachedString070()
        {
            return global::App.Resources.StringTable.CachedStrings[70] ?? global::App.Resources.StringTable.DecodeAndCache(70, 1520, 3);
        }

        public static string CachedString071()
        {
            return global::App.Resources.StringTable.CachedStrings[71] ?? global::App.Resources.StringTable.DecodeAndCache(71, 1523, 9);
        }

        public static string CachedString072()
        {
            return global::App.Resources.StringTable.CachedStrings[72] ?? global::App.Resources.StringTable.DecodeAndCache(72, 1532, 9);
        }

        public static string CachedString073()
        {
            return global::App.Resources.StringTable.CachedStrings[73] ?? global::App.Resources.StringTable.DecodeAndCache(73, 1541, 16);
        }

        public static string CachedString074()
        {
            return global::App.Resources.StringTable.CachedStrings[74] ?? global::App.Resources.StringTable.DecodeAndCache(74, 1557, 5);
        }

        /// <summary>
        /// Thirty bytes, 1562 through 1591, which places slot 76 at 1592.
        /// </summary>
        public static string CachedString075()
        {
            return global::App.Resources.StringTable.CachedStrings[75] ?? global::App.Resources.StringTable.DecodeAndCache(75, 1562, 30);
        }

        /// <summary>
        /// Eighty-five bytes from 1592, and 1592 + 85 = 1677 opens slot 77.
        /// </summary>
        public static string CachedString076()
        {
            return global::App.Resources.StringTable.CachedStrings[76] ?? global::App.Resources.StringTable.DecodeAndCache(76, 1592, 85);
        }

        public static string CachedString077()
        {
            return global::App.Resources.StringTable.CachedStrings[77] ?? global::App.Resources.StringTable.DecodeAndCache(77, 1677, 16);
        }

        /// <summary>
        /// Thirty-seven bytes from 1693 end at 1729, so slot 79 starts at 1730.
        /// </summary>
        public static string CachedString078()
        {
            return global::App.Resources.StringTable.CachedStrings[78] ?? global::App.Resources.StringTable.DecodeAndCache(78, 1693, 37);
        }

        public static string CachedString079()
        {
            return global::App.Resources.StringTable.CachedStrings[79] ?? global::App.Resources.StringTable.DecodeAndCache(79, 1730, 15);
        }

        public static string CachedString080()
        {
            return global::App.Resources.StringTable.CachedStrings[80] ?? global::App.Resources.StringTable.DecodeAndCache(80, 1745, 12);
        }

        /// <summary>
        /// Sixty-five bytes from 1757 end at 1821, leaving slot 82 its single byte at 1822.
        /// </summary>
        public static string CachedString081()
        {
            return global::App.Resources.StringTable.CachedStrings[81] ?? global::App.Resources.StringTable.DecodeAndCache(81, 1757, 65);
        }

        /// <summary>
        /// One byte at 1822. It still goes through the full cache path, so after the first call the
        /// one-character string comes straight from the array.
        /// </summary>
        public static string CachedString082()
        {
            return global::App.Resources.StringTable.CachedStrings[82] ?? global::App.Resources.StringTable.DecodeAndCache(82, 1822, 1);
        }

        public static string CachedString083()
        {
            return global::App.Resources.StringTable.CachedStrings[83] ?? global::App.Resources.StringTable.DecodeAndCache(83, 1823, 19);
        }

        /// <summary>
        /// 1842 + 59 = 1901 gives slot 85 its offset.
        /// </summary>
        public static string CachedString084()
        {
            return global::App.Resources.StringTable.CachedStrings[84] ?? global::App.Resources.StringTable.DecodeAndCache(84, 1842, 59);
        }

        public static string CachedString085()
        {
            return global::App.Resources.StringTable.CachedStrings[85] ?? global::App.Resources.StringTable.DecodeAndCache(85, 1901, 16);
        }

        public static string CachedString086()
        {
            return global::App.Resources.StringTable.CachedStrings[86] ?? global::App.Resources.StringTable.DecodeAndCache(86, 1917, 6);
        }

        public static string CachedString087()
        {
            return global::App.Resources.StringTable.CachedStrings[87] ?? global::App.Resources.StringTable.DecodeAndCache(87, 1923, 12);
        }

        public static string CachedString088()
        {
            return global::App.Resources.StringTable.CachedStrings[88] ?? global::App.Resources.StringTable.DecodeAndCache(88, 1935, 2);
        }

        public static string CachedString089()
        {
            return global::App.Resources.StringTable.CachedStrings[89] ?? global::App.Resources.StringTable.DecodeAndCache(89, 1937, 17);
        }

        /// <summary>
        /// Twenty-two bytes from 1954 end at 1975, and slot 91 starts at 1976.
        /// </summary>
        public static string CachedString090()
        {
            return global::App.Resources.StringTable.CachedStrings[90] ?? global::App.Resources.StringTable.DecodeAndCache(90, 1954, 22);
        }

        public static string CachedString091()
        {
            return global::App.Resources.StringTable.CachedStrings[91] ?? global::App.Resources.StringTable.DecodeAndCache(91, 1976, 4);
        }

        public static string CachedString092()
        {
            return global::App.Resources.StringTable.CachedStrings[92] ?? global::App.Resources.StringTable.DecodeAndCache(92, 1980, 4);
        }

        /// <summary>
        /// 1984 + 27 = 2011, which slot 94 uses.
        /// </summary>
        public static string CachedString093()
        {
            return global::App.Resources.StringTable.CachedStrings[93] ?? global::App.Resources.StringTable.DecodeAndCache(93, 1984, 27);
        }

        public static string CachedString094()
        {
            return global::App.Resources.StringTable.CachedStrings[94] ?? global::App.Resources.StringTable.DecodeAndCache(94, 2011, 21);
        }

        /// <summary>
        /// One hundred seven bytes from 2032 through 2138, so slot 96 is at 2139.
        /// </summary>
        public static string CachedString095()
        {
            return global::App.Resources.StringTable.CachedStrings[95] ?? global::App.Resources.StringTable.DecodeAndCache(95, 2032, 107);
        }

        public static string CachedString096()
        {
            return global::App.Resources.StringTable.CachedStrings[96] ?? global::App.Resources.StringTable.DecodeAndCache(96, 2139, 16);
        }

        public static string CachedString097()
        {
            return global::App.Resources.StringTable.CachedStrings[97] ?? global::App.Resources.StringTable.DecodeAndCache(97, 2155, 2);
        }

        /// <summary>
        /// One hundred twenty-four bytes, 2157 through 2280, and 2157 + 124 = 2281 opens slot 99.
        /// </summary>
        public static string CachedString098()
        {
            return global::App.Resources.StringTable.CachedStrings[98] ?? global::App.Resources.StringTable.DecodeAndCache(98, 2157, 124);
        }

        public static string CachedString099()
        {
            return global::App.Resources.StringTable.CachedStrings[99] ?? global::App.Resources.StringTable.DecodeAndCache(99, 2281, 3);
        }

        public static string CachedString100()
        {
            return global::App.Resources.StringTable.CachedStrings[100] ?? global::App.Resources.StringTable.DecodeAndCache(100, 2284, 6);
        }

        /// <summary>
        /// One hundred eleven bytes from 2290 end at 2400, so slot 102 starts at 2401.
        /// </summary>
        public static string CachedString101()
        {
            return global::App.Resources.StringTable.CachedStrings[101] ?? global::App.Resources.StringTable.DecodeAndCache(101, 2290, 111);
        }

        /// <summary>
        /// 2401 + 42 = 2443 is where slot 103 starts.
        /// </summary>
        public static string CachedString102()
        {
            return global::App.Resources.StringTable.CachedStrings[102] ?? global::App.Resources.StringTable.DecodeAndCache(102, 2401, 42);
        }

        /// <summary>
        /// The last slot declared in numeric order before the pairs swap. It ends at 2459, and the
        /// next offset, 2460, belongs to slot 104, not to slot 105, which is declared just below.
        /// </summary>
        public static string CachedString103()
        {
            return global::App.Resources.StringTable.CachedStrings[103] ?? global::App.Resources.StringTable.DecodeAndCache(103, 2443, 17);
        }

        /// <summary>
        /// Declared ahead of slot 104, yet its offset 2477 is 2460 + 17, the end of slot 104's
        /// span. Declaration order has no effect on the result, because only the index, offset and
        /// length numbers matter. Reordering methods therefore changes nothing, while editing any
        /// length shifts all later offsets.
        /// </summary>
        public static string CachedString105()
        {
            return global::App.Resources.StringTable.CachedStrings[105] ?? global::App.Resources.StringTable.DecodeAndCache(105, 2477, 36);
        }

        /// <summary>
        /// 2460 + 17 = 2477, which is the offset given to slot 105 above.
        /// </summary>
        public static string CachedString104()
        {
            return global::App.Resources.StringTable.CachedStrings[104] ?? global::App.Resources.StringTable.DecodeAndCache(104, 2460, 17);
        }

        /// <summary>
        /// Takes 2532 from slot 106, declared below, because 2513 + 19 = 2532. Its own 54 bytes end
        /// at 2585.
        /// </summary>
        public static string CachedString107()
        {
            return global::App.Resources.StringTable.CachedStrings[107] ?? global::App.Resources.StringTable.DecodeAndCache(107, 2532, 54);
        }

        /// <summary>
        /// Starts where slot 105 ends: 2477 + 36 = 2513.
        /// </summary>
        public static string CachedString106()
        {
            return global::App.Resources.StringTable.CachedStrings[106] ?? global::App.Resources.StringTable.DecodeAndCache(106, 2513, 19);
        }

        /// <summary>
        /// 2586 + 21 = 2607 comes from slot 108, declared next.
        /// </summary>
        public static string CachedString109()
        {
            return global::App.Resources.StringTable.CachedStrings[109] ?? global::App.Resources.StringTable.DecodeAndCache(109, 2607, 28);
        }

        public static string CachedString108()
        {
            return global::App.Resources.StringTable.CachedStrings[108] ?? global::App.Resources.StringTable.DecodeAndCache(108, 2586, 21);
        }

        /// <summary>
        /// Begins at 2665 because slot 110, declared after it, spans 2635 + 30.
        /// </summary>
        public static string CachedString111()
        {
            return global::App.Resources.StringTable.CachedStrings[111] ?? global::App.Resources.StringTable.DecodeAndCache(111, 2665, 9);
        }

        public static string CachedString110()
        {
            return global::App.Resources.StringTable.CachedStrings[110] ?? global::App.Resources.StringTable.DecodeAndCache(110, 2635, 30);
        }

        /// <summary>
        /// 2674 + 10 = 2684 from slot 112, and this slot's 14 bytes end at 2697.
        /// </summary>
        public static string CachedString113()
        {
            return global::App.Resources.StringTable.CachedStrings[113] ?? global::App.Resources.StringTable.DecodeAndCache(113, 2684, 14);
        }

        public static string CachedString112()
        {
            return global::App.Resources.StringTable.CachedStrings[112] ?? global::App.Resources.StringTable.DecodeAndCache(112, 2674, 10);
        }

        /// <summary>
        /// Starts at 2710, which is 2698 + 12 from slot 114 below. Its 24 bytes end at 2733.
        /// </summary>
        public static string CachedString115()
        {
            return global::App.Resources.StringTable.CachedStrings[115] ?? global::App.Resources.StringTable.DecodeAndCache(115, 2710, 24);
        }

        public static string CachedString114()
        {
            return global::App.Resources.StringTable.CachedStrings[114] ?? global::App.Resources.StringTable.DecodeAndCache(114, 2698, 12);
        }

        /// <summary>
        /// 2734 + 51 = 2785, taken from the 51-byte span of slot 116.
        /// </summary>
        public static string CachedString117()
        {
            return global::App.Resources.StringTable.CachedStrings[117] ?? global::App.Resources.StringTable.DecodeAndCache(117, 2785, 14);
        }

        public static string CachedString116()
        {
            return global::App.Resources.StringTable.CachedStrings[116] ?? global::App.Resources.StringTable.DecodeAndCache(116, 2734, 51);
        }

        /// <summary>
        /// 2799 + 15 = 2814, from slot 118 declared below.
        /// </summary>
        public static string CachedString119()
        {
            return global::App.Resources.StringTable.CachedStrings[119] ?? global::App.Resources.StringTable.DecodeAndCache(119, 2814, 16);
        }

        public static string CachedString118()
        {
            return global::App.Resources.StringTable.CachedStrings[118] ?? global::App.Resources.StringTable.DecodeAndCache(118, 2799, 15);
        }

        /// <summary>
        /// Begins at 2951, the end of slot 120's 121-byte span: 2830 + 121.
        /// </summary>
        public static string CachedString121()
        {
            return global::App.Resources.StringTable.CachedStrings[121] ?? global::App.Resources.StringTable.DecodeAndCache(121, 2951, 59);
        }

        /// <summary>
        /// One hundred twenty-one bytes from 2830 through 2950, and the next byte, 2951, starts
        /// slot 121 above.
        /// </summary>
        public static string CachedString120()
        {
            return global::App.Resources.StringTable.CachedStrings[120] ?? global::App.Resources.StringTable.DecodeAndCache(120, 2830, 121);
        }

        /// <summary>
        /// Starts at 3095, which is 3010 + 85 from slot 122. Its 64 bytes end at 3158.
        /// </summary>
        public static string CachedString123()
        {
            return global::App.Resources.StringTable.CachedStrings[123] ?? global::App.Resources.StringTable.DecodeAndCache(123, 3095, 64);
        }

        public static string CachedString122()
        {
            return global::App.Resources.StringTable.CachedStrings[122] ?? global::App.Resources.StringTable.DecodeAndCache(122, 3010, 85);
        }

        public static string CachedString125()
        {
            return global::App.Resources.StringTable.CachedStrings[125] ?? global::App.Resources.StringTable.DecodeAndCache(125, 3174, 6);
        }

        /// <summary>
        /// 3159 + 15 = 3174, the offset of slot 125 above.
        /// </summary>
        public static string CachedString124()
        {
            return global::App.Resources.StringTable.CachedStrings[124] ?? global::App.Resources.StringTable.DecodeAndCache(124, 3159, 15);
        }

        /// <summary>
        /// Four bytes, 3192 through 3195. Slot 128, declared below slot 129, begins at 3196.
        /// </summary>
        public static string CachedString127()
        {
            return global::App.Resources.StringTable.CachedStrings[127] ?? global::App.Resources.StringTable.DecodeAndCache(127, 3192, 4);
        }

        public static string CachedString126()
        {
            return global::App.Resources.StringTable.CachedStrings[126] ?? global::App.Resources.StringTable.DecodeAndCache(126, 3180, 12);
        }

        public static string CachedString129()
        {
            return global::App.Resources.StringTable.CachedStrings[129] ?? global::App.Resources.StringTable.DecodeAndCache(129, 3199, 5);
        }

        /// <summary>
        /// Three bytes from 3196, so 3196 + 3 = 3199 is slot 129's offset.
        /// </summary>
        public static string CachedString128()
        {
            return global::App.Resources.StringTable.CachedStrings[128] ?? global::App.Resources.StringTable.DecodeAndCache(128, 3196, 3);
        }

        public static string CachedString131()
        {
            return global::App.Resources.StringTable.CachedStrings[131] ?? global::App.Resources.StringTable.DecodeAndCache(131, 3213, 12);
        }

        public static string CachedString130()
        {
            return global::App.Resources.StringTable.CachedStrings[130] ?? global::App.Resources.StringTable.DecodeAndCache(130, 3204, 9);
        }

        /// <summary>
        /// Two bytes at 3242 and 3243, which follow slot 132's 17 bytes from 3225.
        /// </summary>
        public static string CachedString133()
        {
            return global::App.Resources.StringTable.CachedStrings[133] ?? global::App.Resources.StringTable.DecodeAndCache(133, 3242, 2);
        }

        public static string CachedString132()
        {
            return global::App.Resources.StringTable.CachedStrings[132] ?? global::App.Resources.StringTable.DecodeAndCache(132, 3225, 17);
        }

        public static string CachedString135()
        {
            return global::App.Resources.StringTable.CachedStrings[135] ?? global::App.Resources.StringTable.DecodeAndCache(135, 3262, 24);
        }

        public static string CachedString134()
        {
            return global::App.Resources.StringTable.CachedStrings[134] ?? global::App.Resources.StringTable.DecodeAndCache(134, 3244, 18);
        }

        /// <summary>
        /// Forty-five bytes from 3288, and 3288 + 45 = 3333 opens slot 138.
        /// </summary>
        public static string CachedString137()
        {
            return global::App.Resources.StringTable.CachedStrings[137] ?? global::App.Resources.StringTable.DecodeAndCache(137, 3288, 45);
        }

        public static string CachedString136()
        {
            return global::App.Resources.StringTable.CachedStrings[136] ?? global::App.Resources.StringTable.DecodeAndCache(136, 3286, 2);
        }

        /// <summary>
        /// 3333 + 11 = 3344 comes from slot 138 below, and this slot's 51 bytes end at 3394.
        /// </summary>
        public static string CachedString139()
        {
            return global::App.Resources.StringTable.CachedStrings[139] ?? global::App.Resources.StringTable.DecodeAndCache(139, 3344, 51);
        }

        public static string CachedString138()
        {
            return global::App.Resources.StringTable.CachedStrings[138] ?? global::App.Resources.StringTable.DecodeAndCache(138, 3333, 11);
        }

        /// <summary>
        /// Ninety-six bytes from 3452, an offset derived from slot 140: 3395 + 57.
        /// </summary>
        public static string CachedString141()
        {
            return global::App.Resources.StringTable.CachedStrings[141] ?? global::App.Resources.StringTable.DecodeAndCache(141, 3452, 96);
        }

        public static string CachedString140()
        {
            return global::App.Resources.StringTable.CachedStrings[140] ?? global::App.Resources.StringTable.DecodeAndCache(140, 3395, 57);
        }

        public static string CachedString143()
        {
            return global::App.Resources.StringTable.CachedStrings[143] ?? global::App.Resources.StringTable.DecodeAndCache(143, 3565, 25);
        }

        public static string CachedString142()
        {
            return global::App.Resources.StringTable.CachedStrings[142] ?? global::App.Resources.StringTable.DecodeAndCache(142, 3548, 17);
        }

        /// <summary>
        /// 3590 + 5 = 3595 from slot 144, and this slot's 59 bytes end at 3653.
        /// </summary>
        public static string CachedString145()
        {
            return global::App.Resources.StringTable.CachedStrings[145] ?? global::App.Resources.StringTable.DecodeAndCache(145, 3595, 59);
        }

        public static string CachedString144()
        {
            return global::App.Resources.StringTable.CachedStrings[144] ?? global::App.Resources.StringTable.DecodeAndCache(144, 3590, 5);
        }

        /// <summary>
        /// 3654 + 18 = 3672 from slot 146 below.
        /// </summary>
        public static string CachedString147()
        {
            return global::App.Resources.StringTable.CachedStrings[147] ?? global::App.Resources.StringTable.DecodeAndCache(147, 3672, 19);
        }

        public static string CachedString146()
        {
            return global::App.Resources.StringTable.CachedStrings[146] ?? global::App.Resources.StringTable.DecodeAndCache(146, 3654, 18);
        }

        public static string CachedString149()
        {
            return global::App.Resources.StringTable.CachedStrings[149] ?? global::App.Resources.StringTable.DecodeAndCache(149, 3705, 15);
        }

        public static string CachedString148()
        {
            return global::App.Resources.StringTable.CachedStrings[148] ?? global::App.Resources.StringTable.DecodeAndCache(148, 3691, 14);
        }

        /// <summary>
        /// 3720 + 24 = 3744, taken from slot 150.
        /// </summary>
        public static string CachedString151()
        {
            return global::App.Resources.StringTable.CachedStrings[151] ?? global::App.Resources.StringTable.DecodeAndCache(151, 3744, 25);
        }

        public static string CachedString150()
        {
            return global::App.Resources.StringTable.CachedStrings[150] ?? global::App.Resources.StringTable.DecodeAndCache(150, 3720, 24);
        }

        public static string CachedString153()
        {
            return global::App.Resources.StringTable.CachedStrings[153] ?? global::App.Resources.StringTable.DecodeAndCache(153, 3791, 23);
        }

        public static string CachedString152()
        {
            return global::App.Resources.StringTable.CachedStrings[152] ?? global::App.Resources.StringTable.DecodeAndCache(152, 3769, 22);
        }

        /// <summary>
        /// The last swapped pair: slot 155 starts at 3834 because slot 154, declared next, covers
        /// 3814 through 3833.
        /// </summary>
        public static string CachedString155()
        {
            return global::App.Resources.StringTable.CachedStrings[155] ?? global::App.Resources.StringTable.DecodeAndCache(155, 3834, 21);
        }

        /// <summary>
        /// Twenty bytes, 3814 through 3833. From slot 156 on, the methods are declared in numeric
        /// order again.
        /// </summary>
        public static string CachedString154()
        {
            return global::App.Resources.StringTable.CachedStrings[154] ?? global::App.Resources.StringTable.DecodeAndCache(154, 3814, 20);
        }

        /// <summary>
        /// 3834 + 21 = 3855 resumes the in-order chain.
        /// </summary>
        public static string CachedString156()
        {
            return global::App.Resources.StringTable.CachedStrings[156] ?? global::App.Resources.StringTable.DecodeAndCache(156, 3855, 9);
        }

        public static string CachedString157()
        {
            return global::App.Resources.StringTable.CachedStrings[157] ?? global::App.Resources.StringTable.DecodeAndCache(157, 3864, 16);
        }

        public static string CachedString158()
        {
            return global::App.Resources.StringTable.CachedStrings[158] ?? global::App.Resources.StringTable.DecodeAndCache(158, 3880, 6);
        }

        public static string CachedString159()
        {
            return global::App.Resources.StringTable.CachedStrings[159] ?? global::App.Resources.StringTable.DecodeAndCache(159, 3886, 6);
        }

        public static string CachedString160()
        {
            return global::App.Resources.StringTable.CachedStrings[160] ?? global::App.Resources.StringTable.DecodeAndCache(160, 3892, 24);
        }

        public static string CachedString161()
        {
            return global::App.Resources.StringTable.CachedStrings[161] ?? global::App.Resources.StringTable.DecodeAndCache(161, 3916, 2);
        }

        /// <summary>
        /// Two single-byte spans follow one another, slot 162 at 3918 after this slot's two bytes
        /// at 3916 and 3917.
        /// </summary>
        public static string CachedString162()
        {
            return global::App.Resources.StringTable.CachedStrings[162] ?? global::App.Resources.StringTable.DecodeAndCache(162, 3918, 1);
        }

        /// <summary>
        /// Eighty bytes from 3919 end at 3998, so slot 164 starts at 3999.
        /// </summary>
        public static string CachedString163()
        {
            return global::App.Resources.StringTable.CachedStrings[163] ?? global::App.Resources.StringTable.DecodeAndCache(163, 3919, 80);
        }

        public static string CachedString164()
        {
            return global::App.Resources.StringTable.CachedStrings[164] ?? global::App.Resources.StringTable.DecodeAndCache(164, 3999, 12);
        }

        public static string CachedString165()
        {
            return global::App.Resources.StringTable.CachedStrings[165] ?? global::App.Resources.StringTable.DecodeAndCache(165, 4011, 1);
        }

        public static string CachedString166()
        {
            return global::App.Resources.StringTable.CachedStrings[166] ?? global::App.Resources.StringTable.DecodeAndCache(166, 4012, 42);
        }

        /// <summary>
        /// 4054 + 35 = 4089, which opens the 154-byte slot 168.
        /// </summary>
        public static string CachedString167()
        {
            return global::App.Resources.StringTable.CachedStrings[167] ?? global::App.Resources.StringTable.DecodeAndCache(167, 4054, 35);
        }

        /// <summary>
        /// One hundred fifty-four bytes, 4089 through 4242, and slot 169 starts at 4243.
        /// </summary>
        public static string CachedString168()
        {
            return global::App.Resources.StringTable.CachedStrings[168] ?? global::App.Resources.StringTable.DecodeAndCache(168, 4089, 154);
        }

        public static string CachedString169()
        {
            return global::App.Resources.StringTable.CachedStrings[169] ?? global::App.Resources.StringTable.DecodeAndCache(169, 4243, 5);
        }

        public static string CachedString170()
        {
            return global::App.Resources.StringTable.CachedStrings[170] ?? global::App.Resources.StringTable.DecodeAndCache(170, 4248, 4);
        }

        public static string CachedString171()
        {
            return global::App.Resources.StringTable.CachedStrings[171] ?? global::App.Resources.StringTable.DecodeAndCache(171, 4252, 3);
        }

        public static string CachedString172()
        {
            return global::App.Resources.StringTable.CachedStrings[172] ?? global::App.Resources.StringTable.DecodeAndCache(172, 4255, 4);
        }

        public static string CachedString173()
        {
            return global::App.Resources.StringTable.CachedStrings[173] ?? global::App.Resources.StringTable.DecodeAndCache(173, 4259, 9);
        }

        public static string CachedString174()
        {
            return global::App.Resources.StringTable.CachedStrings[174] ?? global::App.Resources.StringTable.DecodeAndCache(174, 4268, 4);
        }

        public static string CachedString175()
        {
            return global::App.Resources.StringTable.CachedStrings[175] ?? global::App.Resources.StringTable.DecodeAndCache(175, 4272, 7);
        }

        public static string CachedString176()
        {
            return global::App.Resources.StringTable.CachedStrings[176] ?? global::App.Resources.StringTable.DecodeAndCache(176, 4279, 25);
        }

        public static string CachedString177()
        {
            return global::App.Resources.StringTable.CachedStrings[177] ?? global::App.Resources.StringTable.DecodeAndCache(177, 4304, 9);
        }

        /// <summary>
        /// 4313 + 77 = 4390 is where slot 179 begins.
        /// </summary>
        public static string CachedString178()
        {
            return global::App.Resources.StringTable.CachedStrings[178] ?? global::App.Resources.StringTable.DecodeAndCache(178, 4313, 77);
        }

        public static string CachedString179()
        {
            return global::App.Resources.StringTable.CachedStrings[179] ?? global::App.Resources.StringTable.DecodeAndCache(179, 4390, 31);
        }

        public static string CachedString180()
        {
            return global::App.Resources.StringTable.CachedStrings[180] ?? global::App.Resources.StringTable.DecodeAndCache(180, 4421, 30);
        }

        /// <summary>
        /// Slots 181 and 182 are both 39 bytes: 4451 + 39 = 4490, and 4490 + 39 = 4529.
        /// </summary>
        public static string CachedString181()
        {
            return global::App.Resources.StringTable.CachedStrings[181] ?? global::App.Resources.StringTable.DecodeAndCache(181, 4451, 39);
        }

        public static string CachedString182()
        {
            return global::App.Resources.StringTable.CachedStrings[182] ?? global::App.Resources.StringTable.DecodeAndCache(182, 4490, 39);
        }

        /// <summary>
        /// Two hundred fifty-one bytes, 4529 through 4779. Only slot 44 is longer. The next offset,
        /// 4780, belongs to slot 184.
        /// </summary>
        public static string CachedString183()
        {
            return global::App.Resources.StringTable.CachedStrings[183] ?? global::App.Resources.StringTable.DecodeAndCache(183, 4529, 251);
        }

        public static string CachedString184()
        {
            return global::App.Resources.StringTable.CachedStrings[184] ?? global::App.Resources.StringTable.DecodeAndCache(184, 4780, 30);
        }

        public static string CachedString185()
        {
            return global::App.Resources.StringTable.CachedStrings[185] ?? global::App.Resources.StringTable.DecodeAndCache(185, 4810, 29);
        }

        public static string CachedString186()
        {
            return global::App.Resources.StringTable.CachedStrings[186] ?? global::App.Resources.StringTable.DecodeAndCache(186, 4839, 5);
        }

        public static string CachedString187()
        {
            return global::App.Resources.StringTable.CachedStrings[187] ?? global::App.Resources.StringTable.DecodeAndCache(187, 4844, 16);
        }

        public static string CachedString188()
        {
            return global::App.Resources.StringTable.CachedStrings[188] ?? global::App.Resources.StringTable.DecodeAndCache(188, 4860, 10);
        }

        /// <summary>
        /// One byte at 4870, between slot 188 ending at 4869 and slot 190 starting at 4871.
        /// </summary>
        public static string CachedString189()
        {
            return global::App.Resources.StringTable.CachedStrings[189] ?? global::App.Resources.StringTable.DecodeAndCache(189, 4870, 1);
        }

        /// <summary>
        /// Fifty-eight bytes from 4871, and 4871 + 58 = 4929 opens slot 191.
        /// </summary>
        public static string CachedString190()
        {
            return global::App.Resources.StringTable.CachedStrings[190] ?? global::App.Resources.StringTable.DecodeAndCache(190, 4871, 58);
        }

        public static string CachedString191()
        {
            return global::App.Resources.StringTable.CachedStrings[191] ?? global::App.Resources.StringTable.DecodeAndCache(191, 4929, 13);
        }

        public static string CachedString192()
        {
            return global::App.Resources.StringTable.CachedStrings[192] ?? global::App.Resources.StringTable.DecodeAndCache(192, 4942, 32);
        }

        public static string CachedString193()
        {
            return global::App.Resources.StringTable.CachedStrings[193] ?? global::App.Resources.StringTable.DecodeAndCache(193, 4974, 5);
        }

        public static string CachedString194()
        {
            return global::App.Resources.StringTable.CachedStrings[194] ?? global::App.Resources.StringTable.DecodeAndCache(194, 4979, 31);
        }

        public static string CachedString195()
        {
            return global::App.Resources.StringTable.CachedStrings[195] ?? global::App.Resources.StringTable.DecodeAndCache(195, 5010, 20);
        }

        public static string CachedString196()
        {
            return global::App.Resources.StringTable.CachedStrings[196] ?? global::App.Resources.StringTable.DecodeAndCache(196, 5030, 24);
        }

        /// <summary>
        /// 5054 + 71 = 5125, the offset of slot 198.
        /// </summary>
        public static string CachedString197()
        {
            return global::App.Resources.StringTable.CachedStrings[197] ?? global::App.Resources.StringTable.DecodeAndCache(197, 5054, 71);
        }

        public static string CachedString198()
        {
            return global::App.Resources.StringTable.CachedStrings[198] ?? global::App.Resources.StringTable.DecodeAndCache(198, 5125, 56);
        }

        /// <summary>
        /// Fifty-two bytes from 5181 end at 5232, so slot 200 begins at 5233.
        /// </summary>
        public static string CachedString199()
        {
            return global::App.Resources.StringTable.CachedStrings[199] ?? global::App.Resources.StringTable.DecodeAndCache(199, 5181, 52);
        }

        public static string CachedString200()
        {
            return global::App.Resources.StringTable.CachedStrings[200] ?? global::App.Resources.StringTable.DecodeAndCache(200, 5233, 16);
        }

        public static string CachedString201()
        {
            return global::App.Resources.StringTable.CachedStrings[201] ?? global::App.Resources.StringTable.DecodeAndCache(201, 5249, 27);
        }

        public static string CachedString202()
        {
            return global::App.Resources.StringTable.CachedStrings[202] ?? global::App.Resources.StringTable.DecodeAndCache(202, 5276, 7);
        }

        public static string CachedString203()
        {
            return global::App.Resources.StringTable.CachedStrings[203] ?? global::App.Resources.StringTable.DecodeAndCache(203, 5283, 23);
        }

        public static string CachedString204()
        {
            return global::App.Resources.StringTable.CachedStrings[204] ?? global::App.Resources.StringTable.DecodeAndCache(204, 5306, 8);
        }

        public static string CachedString205()
        {
            return global::App.Resources.StringTable.CachedStrings[205] ?? global::App.Resources.StringTable.DecodeAndCache(205, 5314, 10);
        }

        public static string CachedString206()
        {
            return global::App.Resources.StringTable.CachedStrings[206] ?? global::App.Resources.StringTable.DecodeAndCache(206, 5324, 21);
        }

        public static string CachedString207()
        {
            return global::App.Resources.StringTable.CachedStrings[207] ?? global::App.Resources.StringTable.DecodeAndCache(207, 5345, 5);
        }

        public static string CachedString208()
        {
            return global::App.Resources.StringTable.CachedStrings[208] ?? global::App.Resources.StringTable.DecodeAndCache(208, 5350, 37);
        }

        /// <summary>
        /// 5387 + 50 = 5437 gives slot 210 its offset.
        /// </summary>
        public static string CachedString209()
        {
            return global::App.Resources.StringTable.CachedStrings[209] ?? global::App.Resources.StringTable.DecodeAndCache(209, 5387, 50);
        }

        public static string CachedString210()
        {
            return global::App.Resources.StringTable.CachedStrings[210] ?? global::App.Resources.StringTable.DecodeAndCache(210, 5437, 25);
        }

        public static string CachedString211()
        {
            return global::App.Resources.StringTable.CachedStrings[211] ?? global::App.Resources.StringTable.DecodeAndCache(211, 5462, 41);
        }

        /// <summary>
        /// Sixty-two bytes from 5503 end at 5564, and slot 213 starts at 5565.
        /// </summary>
        public static string CachedString212()
        {
            return global::App.Resources.StringTable.CachedStrings[212] ?? global::App.Resources.StringTable.DecodeAndCache(212, 5503, 62);
        }

        public static string CachedString213()
        {
            return global::App.Resources.StringTable.CachedStrings[213] ?? global::App.Resources.StringTable.DecodeAndCache(213, 5565, 4);
        }

        public static string CachedString214()
        {
            return global::App.Resources.StringTable.CachedStrings[214] ?? global::App.Resources.StringTable.DecodeAndCache(214, 5569, 3);
        }

        public static string CachedString215()
        {
            return global::App.Resources.StringTable.CachedStrings[215] ?? global::App.Resources.StringTable.DecodeAndCache(215, 5572, 4);
        }

        /// <summary>
        /// One hundred thirty-three bytes, 5576 through 5708, and 5576 + 133 = 5709 opens slot 217.
        /// </summary>
        public static string CachedString216()
        {
            return global::App.Resources.StringTable.CachedStrings[216] ?? global::App.Resources.StringTable.DecodeAndCache(216, 5576, 133);
        }

        public static string CachedString217()
        {
            return global::App.Resources.StringTable.CachedStrings[217] ?? global::App.Resources.StringTable.DecodeAndCache(217, 5709, 37);
        }

        /// <summary>
        /// 5746 + 72 = 5818 for slot 219.
        /// </summary>
        public static string CachedString218()
        {
            return global::App.Resources.StringTable.CachedStrings[218] ?? global::App.Resources.StringTable.DecodeAndCache(218, 5746, 72);
        }

        public static string CachedString219()
        {
            return global::App.Resources.StringTable.CachedStrings[219] ?? global::App.Resources.StringTable.DecodeAndCache(219, 5818, 19);
        }

        /// <summary>
        /// Fifty-five bytes from 5837 end at 5891, and slot 221 begins at 5892.
        /// </summary>
        public static string CachedString220()
        {
            return global::App.Resources.StringTable.CachedStrings[220] ?? global::App.Resources.StringTable.DecodeAndCache(220, 5837, 55);
        }

        public static string CachedString221()
        {
            return global::App.Resources.StringTable.CachedStrings[221] ?? global::App.Resources.StringTable.DecodeAndCache(221, 5892, 9);
        }

        public static string CachedString222()
        {
            return global::App.Resources.StringTable.CachedStrings[222] ?? global::App.Resources.StringTable.DecodeAndCache(222, 5901, 3);
        }

        public static string CachedString223()
        {
            return global::App.Resources.StringTable.CachedStrings[223] ?? global::App.Resources.StringTable.DecodeAndCache(223, 5904, 17);
        }

        /// <summary>
        /// A single byte at 5921, and slot 225 follows at 5922.
        /// </summary>
        public static string CachedString224()
        {
            return global::App.Resources.StringTable.CachedStrings[224] ?? global::App.Resources.StringTable.DecodeAndCache(224, 5921, 1);
        }

        public static string CachedString225()
        {
            return global::App.Resources.StringTable.CachedStrings[225] ?? global::App.Resources.StringTable.DecodeAndCache(225, 5922, 9);
        }

        public static string CachedString226()
        {
            return global::App.Resources.StringTable.CachedStrings[226] ?? global::App.Resources.StringTable.DecodeAndCache(226, 5931, 6);
        }

        public static string CachedString227()
        {
            return global::App.Resources.StringTable.CachedStrings[227] ?? global::App.Resources.StringTable.DecodeAndCache(227, 5937, 9);
        }

        public static string CachedString228()
        {
            return global::App.Resources.StringTable.CachedStrings[228] ?? global::App.Resources.StringTable.DecodeAndCache(228, 5946, 8);
        }

        public static string CachedString229()
        {
            return global::App.Resources.StringTable.CachedStrings[229] ?? global::App.Resources.StringTable.DecodeAndCache(229, 5954, 3);
        }

        public static string CachedString230()
        {
            return global::App.Resources.StringTable.CachedStrings[230] ?? global::App.Resources.StringTable.DecodeAndCache(230, 5957, 7);
        }

        public static string CachedString231()
        {
            return global::App.Resources.StringTable.CachedStrings[231] ?? global::App.Resources.StringTable.DecodeAndCache(231, 5964, 7);
        }

        public static string CachedString232()
        {
            return global::App.Resources.StringTable.CachedStrings[232] ?? global::App.Resources.StringTable.DecodeAndCache(232, 5971, 6);
        }

        public static string CachedString233()
        {
            return global::App.Resources.StringTable.CachedStrings[233] ?? global::App.Resources.StringTable.DecodeAndCache(233, 5977, 4);
        }

        public static string CachedString234()
        {
            return global::App.Resources.StringTable.CachedStrings[234] ?? global::App.Resources.StringTable.DecodeAndCache(234, 5981, 6);
        }

        public static string CachedString235()
        {
            return global::App.Resources.StringTable.CachedStrings[235] ?? global::App.Resources.StringTable.DecodeAndCache(235, 5987, 9);
        }

        public static string CachedString236()
        {
            return global::App.Resources.StringTable.CachedStrings[236] ?? global::App.Resources.StringTable.DecodeAndCache(236, 5996, 13);
        }

        /// <summary>
        /// 6009 + 66 = 6075, where slot 238 starts.
        /// </summary>
        public static string CachedString237()
        {
            return global::App.Resources.StringTable.CachedStrings[237] ?? global::App.Resources.StringTable.DecodeAndCache(237, 6009, 66);
        }

        public static string CachedString238()
        {
            return global::App.Resources.StringTable.CachedStrings[238] ?? global::App.Resources.StringTable.DecodeAndCache(238, 6075, 11);
        }

        /// <summary>
        /// One byte at 6086. If Utf8Data were shorter than 6087 bytes, this slot and every later
        /// one would throw on each call.
        /// </summary>
        public static string CachedString239()
        {
            return global::App.Resources.StringTable.CachedStrings[239] ?? global::App.Resources.StringTable.DecodeAndCache(239, 6086, 1);
        }

        public static string CachedString240()
        {
            return global::App.Resources.StringTable.CachedStrings[240] ?? global::App.Resources.StringTable.DecodeAndCache(240, 6087, 15);
        }

        public static string CachedString241()
        {
            return global::App.Resources.StringTable.CachedStrings[241] ?? global::App.Resources.StringTable.DecodeAndCache(241, 6102, 3);
        }

        public static string CachedString242()
        {
            return global::App.Resources.StringTable.CachedStrings[242] ?? global::App.Resources.StringTable.DecodeAndCache(242, 6105, 18);
        }

        public static string CachedString243()
        {
            return global::App.Resources.StringTable.CachedStrings[243] ?? global::App.Resources.StringTable.DecodeAndCache(243, 6123, 21);
        }

        public static string CachedString244()
        {
            return global::App.Resources.StringTable.CachedStrings[244] ?? global::App.Resources.StringTable.DecodeAndCache(244, 6144, 6);
        }

        public static string CachedString245()
        {
            return global::App.Resources.StringTable.CachedStrings[245] ?? global::App.Resources.StringTable.DecodeAndCache(245, 6150, 5);
        }

        public static string CachedString246()
        {
            return global::App.Resources.StringTable.CachedStrings[246] ?? global::App.Resources.StringTable.DecodeAndCache(246, 6155, 4);
        }

        /// <summary>
        /// Slots 247, 250 and 251 take two bytes each, and slots 252 and 253 take one byte each, so
        /// the offsets climb slowly from 6159 to 6175.
        /// </summary>
        public static string CachedString247()
        {
            return global::App.Resources.StringTable.CachedStrings[247] ?? global::App.Resources.StringTable.DecodeAndCache(247, 6159, 2);
        }

        public static string CachedString248()
        {
            return global::App.Resources.StringTable.CachedStrings[248] ?? global::App.Resources.StringTable.DecodeAndCache(248, 6161, 4);
        }

        public static string CachedString249()
        {
            return global::App.Resources.StringTable.CachedStrings[249] ?? global::App.Resources.StringTable.DecodeAndCache(249, 6165, 4);
        }

        public static string CachedString250()
        {
            return global::App.Resources.StringTable.CachedStrings[250] ?? global::App.Resources.StringTable.DecodeAndCache(250, 6169, 2);
        }

        public static string CachedString251()
        {
            return global::App.Resources.StringTable.CachedStrings[251] ?? global::App.Resources.StringTable.DecodeAndCache(251, 6171, 2);
        }

        /// <summary>
        /// A one-byte span at 6173, followed directly by slot 253's single byte at 6174.
        /// </summary>
        public static string CachedString252()
        {
            return global::App.Resources.StringTable.CachedStrings[252] ?? global::App.Resources.StringTable.DecodeAndCache(252, 6173, 1);
        }

        public static string CachedString253()
        {
            return global::App.Resources.StringTable.CachedStrings[253] ?? global::App.Resources.StringTable.DecodeAndCache(253, 6174, 1);
        }

        public static string CachedString254()
        {
            return global::App.Resources.StringTable.CachedStrings[254] ?? global::App.Resources.StringTable.DecodeAndCache(254, 6175, 4);
        }

        public static string CachedString255()
        {
            return global::App.Resources.StringTable.CachedStrings[255] ?? global::App.Resources.StringTable.DecodeAndCache(255, 6179, 5);
        }

        /// <summary>
        /// Seventy-two bytes from 6184, and 6184 + 72 = 6256 opens slot 257.
        /// </summary>
        public static string CachedString256()
        {
            return global::App.Resources.StringTable.CachedStrings[256] ?? global::App.Resources.StringTable.DecodeAndCache(256, 6184, 72);
        }

        public static string CachedString257()
        {
            return global::App.Resources.StringTable.CachedStrings[257] ?? global::App.Resources.StringTable.DecodeAndCache(257, 6256, 12);
        }

        public static string CachedString258()
        {
            return global::App.Resources.StringTable.CachedStrings[258] ?? global::App.Resources.StringTable.DecodeAndCache(258, 6268, 22);
        }

        public static string CachedString259()
        {
            return global::App.Resources.StringTable.CachedStrings[259] ?? global::App.Resources.StringTable.DecodeAndCache(259, 6290, 2);
        }

        public static string CachedString260()
        {
            return global::App.Resources.StringTable.CachedStrings[260] ?? global::App.Resources.StringTable.DecodeAndCache(260, 6292, 4);
        }

        public static string CachedString261()
        {
            return global::App.Resources.StringTable.CachedStrings[261] ?? global::App.Resources.StringTable.DecodeAndCache(261, 6296, 7);
        }

        public static string CachedString262()
        {
            return global::App.Resources.StringTable.CachedStrings[262] ?? global::App.Resources.StringTable.DecodeAndCache(262, 6303, 22);
        }

        public static string CachedString263()
        {
            return global::App.Resources.StringTable.CachedStrings[263] ?? global::App.Resources.StringTable.DecodeAndCache(263, 6325, 19);
        }

        /// <summary>
        /// 6344 + 65 = 6409 is slot 265's offset.
        /// </summary>
        public static string CachedString264()
        {
            return global::App.Resources.StringTable.CachedStrings[264] ?? global::App.Resources.StringTable.DecodeAndCache(264, 6344, 65);
        }

        public static string CachedString265()
        {
            return global::App.Resources.StringTable.CachedStrings[265] ?? global::App.Resources.StringTable.DecodeAndCache(265, 6409, 3);
        }

        public static string CachedString266()
        {
            return global::App.Resources.StringTable.CachedStrings[266] ?? global::App.Resources.StringTable.DecodeAndCache(266, 6412, 2);
        }

        public static string CachedString267()
        {
            return global::App.Resources.StringTable.CachedStrings[267] ?? global::App.Resources.StringTable.DecodeAndCache(267, 6414, 2);
        }

        public static string CachedString268()
        {
            return global::App.Resources.StringTable.CachedStrings[268] ?? global::App.Resources.StringTable.DecodeAndCache(268, 6416, 5);
        }

        public static string CachedString269()
        {
            return global::App.Resources.StringTable.CachedStrings[269] ?? global::App.Resources.StringTable.DecodeAndCache(269, 6421, 4);
        }

        public static string CachedString270()
        {
            return global::App.Resources.StringTable.CachedStrings[270] ?? global::App.Resources.StringTable.DecodeAndCache(270, 6425, 5);
        }

        public static string CachedString271()
        {
            return global::App.Resources.StringTable.CachedStrings[271] ?? global::App.Resources.StringTable.DecodeAndCache(271, 6430, 6);
        }

        public static string CachedString272()
        {
            return global::App.Resources.StringTable.CachedStrings[272] ?? global::App.Resources.StringTable.DecodeAndCache(272, 6436, 3);
        }

        public static string CachedString273()
        {
            return global::App.Resources.StringTable.CachedStrings[273] ?? global::App.Resources.StringTable.DecodeAndCache(273, 6439, 4);
        }

        public static string CachedString274()
        {
            return global::App.Resources.StringTable.CachedStrings[274] ?? global::App.Resources.StringTable.DecodeAndCache(274, 6443, 5);
        }

        public static string CachedString275()
        {
            return global::App.Resources.StringTable.CachedStrings[275] ?? global::App.Resources.StringTable.DecodeAndCache(275, 6448, 4);
        }

        /// <summary>
        /// One byte at 6452, between 6448 + 4 from slot 275 and slot 277 at 6453.
        /// </summary>
        public static string CachedString276()
        {
            return global::App.Resources.StringTable.CachedStrings[276] ?? global::App.Resources.StringTable.DecodeAndCache(276, 6452, 1);
        }

        public static string CachedString277()
        {
            return global::App.Resources.StringTable.CachedStrings[277] ?? global::App.Resources.StringTable.DecodeAndCache(277, 6453, 3);
        }

        public static string CachedString278()
        {
            return global::App.Resources.StringTable.CachedStrings[278] ?? global::App.Resources.StringTable.DecodeAndCache(278, 6456, 7);
        }

        public static string CachedString279()
        {
            return global::App.Resources.StringTable.CachedStrings[279] ?? global::App.Resources.StringTable.DecodeAndCache(279, 6463, 7);
        }

        public static string CachedString280()
        {
            return global::App.Resources.StringTable.CachedStrings[280] ?? global::App.Resources.StringTable.DecodeAndCache(280, 6470, 13);
        }

        public static string CachedString281()
        {
            return global::App.Resources.StringTable.CachedStrings[281] ?? global::App.Resources.StringTable.DecodeAndCache(281, 6483, 14);
        }

        public static string CachedString282()
        {
            return global::App.Resources.StringTable.CachedStrings[282] ?? global::App.Resources.StringTable.DecodeAndCache(282, 6497, 6);
        }

        public static string CachedString283()
        {
            return global::App.Resources.StringTable.CachedStrings[283] ?? global::App.Resources.StringTable.DecodeAndCache(283, 6503, 12);
        }

        public static string CachedString284()
        {
            return global::App.Resources.StringTable.CachedStrings[284] ?? global::App.Resources.StringTable.DecodeAndCache(284, 6515, 1);
        }

        public static string CachedString285()
        {
            return global::App.Resources.StringTable.CachedStrings[285] ?? global::App.Resources.StringTable.DecodeAndCache(285, 6516, 7);
        }

        public static string CachedString286()
        {
            return global::App.Resources.StringTable.CachedStrings[286] ?? global::App.Resources.StringTable.DecodeAndCache(286, 6523, 2);
        }

        public static string CachedString287()
        {
            return global::App.Resources.StringTable.CachedStrings[287] ?? global::App.Resources.StringTable.DecodeAndCache(287, 6525, 5);
        }

        public static string CachedString288()
        {
            return global::App.Resources.StringTable.CachedStrings[288] ?? global::App.Resources.StringTable.DecodeAndCache(288, 6530, 4);
        }

        public static string CachedString289()
        {
            return global::App.Resources.StringTable.CachedStrings[289] ?? global::App.Resources.StringTable.DecodeAndCache(289, 6534, 7);
        }

        /// <summary>
        /// Forty-five bytes from 6541 end at 6585, and slot 291 starts at 6586.
        /// </summary>
        public static string CachedString290()
        {
            return global::App.Resources.StringTable.CachedStrings[290] ?? global::App.Resources.StringTable.DecodeAndCache(290, 6541, 45);
        }

        public static string CachedString291()
        {
            return global::App.Resources.StringTable.CachedStrings[291] ?? global::App.Resources.StringTable.DecodeAndCache(291, 6586, 16);
        }

        public static string CachedString292()
        {
            return global::App.Resources.StringTable.CachedStrings[292] ?? global::App.Resources.StringTable.DecodeAndCache(292, 6602, 8);
        }

        public static string CachedString293()
        {
            return global::App.Resources.StringTable.CachedStrings[293] ?? global::App.Resources.StringTable.DecodeAndCache(293, 6610, 5);
        }

        public static string CachedString294()
        {
            return global::App.Resources.StringTable.CachedStrings[294] ?? global::App.Resources.StringTable.DecodeAndCache(294, 6615, 2);
        }

        public static string CachedString295()
        {
            return global::App.Resources.StringTable.CachedStrings[295] ?? global::App.Resources.StringTable.DecodeAndCache(295, 6617, 5);
        }

        public static string CachedString296()
        {
            return global::App.Resources.StringTable.CachedStrings[296] ?? global::App.Resources.StringTable.DecodeAndCache(296, 6622, 19);
        }

        public static string CachedString297()
        {
            return global::App.Resources.StringTable.CachedStrings[297] ?? global::App.Resources.StringTable.DecodeAndCache(297, 6641, 12);
        }

        public static string CachedString298()
        {
            return global::App.Resources.StringTable.CachedStrings[298] ?? global::App.Resources.StringTable.DecodeAndCache(298, 6653, 15);
        }

        public static string CachedString299()
        {
            return global::App.Resources.StringTable.CachedStrings[299] ?? global::App.Resources.StringTable.DecodeAndCache(299, 6668, 2);
        }

        public static string CachedString300()
        {
            return global::App.Resources.StringTable.CachedStrings[300] ?? global::App.Resources.StringTable.DecodeAndCache(300, 6670, 6);
        }

        public static string CachedString301()
        {
            return global::App.Resources.StringTable.CachedStrings[301] ?? global::App.Resources.StringTable.DecodeAndCache(301, 6676, 6);
        }

        public static string CachedString302()
        {
            return global::App.Resources.StringTable.CachedStrings[302] ?? global::App.Resources.StringTable.DecodeAndCache(302, 6682, 5);
        }

        public static string CachedString303()
        {
            return global::App.Resources.StringTable.CachedStrings[303] ?? global::App.Resources.StringTable.DecodeAndCache(303, 6687, 26);
        }

        public static string CachedString304()
        {
            return global::App.Resources.StringTable.CachedStrings[304] ?? global::App.Resources.StringTable.DecodeAndCache(304, 6713, 5);
        }

        public static string CachedString305()
        {
            return global::App.Resources.StringTable.CachedStrings[305] ?? global::App.Resources.StringTable.DecodeAndCache(305, 6718, 6);
        }

        public static string CachedString306()
        {
            return global::App.Resources.StringTable.CachedStrings[306] ?? global::App.Resources.StringTable.DecodeAndCache(306, 6724, 1);
        }

        /// <summary>
        /// 6725 + 75 = 6800 for slot 308.
        /// </summary>
        public static string CachedString307()
        {
            return global::App.Resources.StringTable.CachedStrings[307] ?? global::App.Resources.StringTable.DecodeAndCache(307, 6725, 75);
        }

        public static string CachedString308()
        {
            return global::App.Resources.StringTable.CachedStrings[308] ?? global::App.Resources.StringTable.DecodeAndCache(308, 6800, 5);
        }

        public static string CachedString309()
        {
            return global::App.Resources.StringTable.CachedStrings[309] ?? global::App.Resources.StringTable.DecodeAndCache(309, 6805, 10);
        }

        public static string CachedString310()
        {
            return global::App.Resources.StringTable.CachedStrings[310] ?? global::App.Resources.StringTable.DecodeAndCache(310, 6815, 12);
        }

        public static string CachedString311()
        {
            return global::App.Resources.StringTable.CachedStrings[311] ?? global::App.Resources.StringTable.DecodeAndCache(311, 6827, 11);
        }

        public static string CachedString312()
        {
            return global::App.Resources.StringTable.CachedStrings[312] ?? global::App.Resources.StringTable.DecodeAndCache(312, 6838, 4);
        }

        public static string CachedString313()
        {
            return global::App.Resources.StringTable.CachedStrings[313] ?? global::App.Resources.StringTable.DecodeAndCache(313, 6842, 5);
        }

        public static string CachedString314()
        {
            return global::App.Resources.StringTable.CachedStrings[314] ?? global::App.Resources.StringTable.DecodeAndCache(314, 6847, 8);
        }

        public static string CachedString315()
        {
            return global::App.Resources.StringTable.CachedStrings[315] ?? global::App.Resources.StringTable.DecodeAndCache(315, 6855, 2);
        }

        public static string CachedString316()
        {
            return global::App.Resources.StringTable.CachedStrings[316] ?? global::App.Resources.StringTable.DecodeAndCache(316, 6857, 2);
        }

        public static string CachedString317()
        {
            return global::App.Resources.StringTable.CachedStrings[317] ?? global::App.Resources.StringTable.DecodeAndCache(317, 6859, 3);
        }

        /// <summary>
        /// A single byte at 6862, so 6862 + 1 = 6863 opens slot 319.
        /// </summary>
        public static string CachedString318()
        {
            return global::App.Resources.StringTable.CachedStrings[318] ?? global::App.Resources.StringTable.DecodeAndCache(318, 6862, 1);
        }

        public static string CachedString319()
        {
            return global::App.Resources.StringTable.CachedStrings[319] ?? global::App.Resources.StringTable.DecodeAndCache(319, 6863, 10);
        }

        public static string CachedString320()
        {
            return global::App.Resources.StringTable.CachedStrings[320] ?? global::App.Resources.StringTable.DecodeAndCache(320, 6873, 11);
        }

        public static string CachedString321()
        {
            return global::App.Resources.StringTable.CachedStrings[321] ?? global::App.Resources.StringTable.DecodeAndCache(321, 6884, 12);
        }

        public static string CachedString322()
        {
            return global::App.Resources.StringTable.CachedStrings[322] ?? global::App.Resources.StringTable.DecodeAndCache(322, 6896, 7);
        }

        public static string CachedString323()
        {
            return global::App.Resources.StringTable.CachedStrings[323] ?? global::App.Resources.StringTable.DecodeAndCache(323, 6903, 15);
        }

        public static string CachedString324()
        {
            return global::App.Resources.StringTable.CachedStrings[324] ?? global::App.Resources.StringTable.DecodeAndCache(324, 6918, 28);
        }

        public static string CachedString325()
        {
            return global::App.Resources.StringTable.CachedStrings[325] ?? global::App.Resources.StringTable.DecodeAndCache(325, 6946, 13);
        }

        /// <summary>
        /// Sixty-nine bytes from 6959 end at 7027, and slot 327 starts at 7028.
        /// </summary>
        public static string CachedString326()
        {
            return global::App.Resources.StringTable.CachedStrings[326] ?? global::App.Resources.StringTable.DecodeAndCache(326, 6959, 69);
        }

        public static string CachedString327()
        {
            return global::App.Resources.StringTable.CachedStrings[327] ?? global::App.Resources.StringTable.DecodeAndCache(327, 7028, 8);
        }

        /// <summary>
        /// 7036 + 74 = 7110 becomes slot 329's offset.
        /// </summary>
        public static string CachedString328()
        {
            return global::App.Resources.StringTable.CachedStrings[328] ?? global::App.Resources.StringTable.DecodeAndCache(328, 7036, 74);
        }

        public static string CachedString329()
        {
            return global::App.Resources.StringTable.CachedStrings[329] ?? global::App.Resources.StringTable.DecodeAndCache(329, 7110, 17);
        }

        public static string CachedString330()
        {
            return global::App.Resources.StringTable.CachedStrings[330] ?? global::App.Resources.StringTable.DecodeAndCache(330, 7127, 16);
        }

        public static string CachedString331()
        {
            return global::App.Resources.StringTable.CachedStrings[331] ?? global::App.Resources.StringTable.DecodeAndCache(331, 7143, 3);
        }

        public static string CachedString332()
        {
            return global::App.Resources.StringTable.CachedStrings[332] ?? global::App.Resources.StringTable.DecodeAndCache(332, 7146, 13);
        }

        public static string CachedString333()
        {
            return global::App.Resources.StringTable.CachedStrings[333] ?? global::App.Resources.StringTable.DecodeAndCache(333, 7159, 20);
        }

        public static string CachedString334()
        {
            return global::App.Resources.StringTable.CachedStrings[334] ?? global::App.Resources.StringTable.DecodeAndCache(334, 7179, 20);
        }

        public static string CachedString335()
        {
            return global::App.Resources.StringTable.CachedStrings[335] ?? global::App.Resources.StringTable.DecodeAndCache(335, 7199, 4);
        }

        public static string CachedString336()
        {
            return global::App.Resources.StringTable.CachedStrings[336] ?? global::App.Resources.StringTable.DecodeAndCache(336, 7203, 14);
        }

        public static string CachedString337()
        {
            return global::App.Resources.StringTable.CachedStrings[337] ?? global::App.Resources.StringTable.DecodeAndCache(337, 7217, 15);
        }

        public static string CachedString338()
        {
            return global::App.Resources.StringTable.CachedStrings[338] ?? global::App.Resources.StringTable.DecodeAndCache(338, 7232, 12);
        }

        /// <summary>
        /// Sixty-seven bytes from 7244, and 7244 + 67 = 7311 is where slot 340's single byte sits.
        /// </summary>
        public static string CachedString339()
        {
            return global::App.Resources.StringTable.CachedStrings[339] ?? global::App.Resources.StringTable.DecodeAndCache(339, 7244, 67);
        }

        public static string CachedString340()
        {
            return global::App.Resources.StringTable.CachedStrings[340] ?? global::App.Resources.StringTable.DecodeAndCache(340, 7311, 1);
        }

        /// <summary>
        /// Seventy bytes from 7312 end at 7381, so slot 342 starts at 7382.
        /// </summary>
        public static string CachedString341()
        {
            return global::App.Resources.StringTable.CachedStrings[341] ?? global::App.Resources.StringTable.DecodeAndCache(341, 7312, 70);
        }

        public static string CachedString342()
        {
            return global::App.Resources.StringTable.CachedStrings[342] ?? global::App.Resources.StringTable.DecodeAndCache(342, 7382, 29);
        }

        public static string CachedString343()
        {
            return global::App.Resources.StringTable.CachedStrings[343] ?? global::App.Resources.StringTable.DecodeAndCache(343, 7411, 2);
        }

        /// <summary>
        /// 7413 + 46 = 7459 opens slot 345.
        /// </summary>
        public static string CachedString344()
        {
            return global::App.Resources.StringTable.CachedStrings[344] ?? global::App.Resources.StringTable.DecodeAndCache(344, 7413, 46);
        }

        public static string CachedString345()
        {
            return global::App.Resources.StringTable.CachedStrings[345] ?? global::App.Resources.StringTable.DecodeAndCache(345, 7459, 15);
        }

        public static string CachedString346()
        {
            return global::App.Resources.StringTable.CachedStrings[346] ?? global::App.Resources.StringTable.DecodeAndCache(346, 7474, 12);
        }

        public static string CachedString347()
        {
            return global::App.Resources.StringTable.CachedStrings[347] ?? global::App.Resources.StringTable.DecodeAndCache(347, 7486, 4);
        }

        public static string CachedString348()
        {
            return global::App.Resources.StringTable.CachedStrings[348] ?? global::App.Resources.StringTable.DecodeAndCache(348, 7490, 10);
        }

        public static string CachedString349()
        {
            return global::App.Resources.StringTable.CachedStrings[349] ?? global::App.Resources.StringTable.DecodeAndCache(349, 7500, 8);
        }

        public static string CachedString350()
        {
            return global::App.Resources.StringTable.CachedStrings[350] ?? global::App.Resources.StringTable.DecodeAndCache(350, 7508, 9);
        }

        public static string CachedString351()
        {
            return global::App.Resources.StringTable.CachedStrings[351] ?? global::App.Resources.StringTable.DecodeAndCache(351, 7517, 3);
        }

        public static string CachedString352()
        {
            return global::App.Resources.StringTable.CachedStrings[352] ?? global::App.Resources.StringTable.DecodeAndCache(352, 7520, 8);
        }

        /// <summary>
        /// 7528 + 7 = 7535, the offset of the final slot.
        /// </summary>
        public static string CachedString353()
        {
            return global::App.Resources.StringTable.CachedStrings[353] ?? global::App.Resources.StringTable.DecodeAndCache(353, 7528, 7);
        }

        /// <summary>
        /// The highest index and the last span: 8 bytes from 7535 through 7542. For this accessor
        /// to work, Utf8Data needs at least 7543 bytes and CachedStrings needs at least 355
        /// entries.
        /// </summary>
        public static string CachedString354()
        {
            // If either array is too short, the exception comes from this line on every call. A
            // failed first call leaves slot 354 null, so each retry reads and decodes again.
            return global::App.Resources.StringTable.CachedStrings[354] ?? global::App.Resources.StringTable.DecodeAndCache(354, 7535, 8);
        }
    }
}
