/*
 * Collects elementary-stream PIDs from the program map sections found on one PID and returns them
 * de-duplicated and in ascending order; null data or a non-positive PID gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Streaming;

public static class PmtPidReader
{
    public static List<int> ReadElementaryPids(byte[] data, int pmtPid)
    {
        List<int> pids = [];
        if (data == null || pmtPid <= 0)
        {
            return pids;
        }

        foreach (byte[] section in ServiceTableReader.ExtractSections(data, pmtPid, 2))
        {
            // A section that throws is skipped, so the other sections still contribute.
            try
            {
                ParsePmtSection(section, pids);
            }
            catch (Exception)
            {
            }
        }

        return pids.Distinct().OrderBy(n => n).ToList();
    }

    private static void ParsePmtSection(byte[] section, List<int> pids)
    {
        if (section == null || section.Length < 12)
        {
            return;
        }

        if (section[0] != 2)
        {
            return;
        }

        int sectionLength = ((section[1] & 0xF) << 8) | section[2];
        // The 12-bit section length counts from byte 3 and includes the 4-byte CRC, so a length of
        // 29 gives end = 3 + 29 - 4 = 28.
        int end = Math.Min(section.Length, 3 + sectionLength - 4);
        int programInfoLength = ((section[10] & 0xF) << 8) | section[11];
        int pos = 12 + programInfoLength;
        if (pos > end)
        {
            return;
        }

        // Each entry is 5 bytes plus its descriptors; an entry whose descriptors run past end is
        // not added.
        while (pos + 5 <= end)
        {
            int elementaryPid = ((section[pos + 1] & 0x1F) << 8) | section[pos + 2];
            int esInfoLength = ((section[pos + 3] & 0xF) << 8) | section[pos + 4];
            pos += 5 + esInfoLength;
            if (pos > end)
            {
                break;
            }

            if (elementaryPid > 0)
            {
                pids.Add(elementaryPid);
            }
        }
    }
}
