/*
 * Picks the channel whose name best matches an input string and scores the match. FindBestMatch
 * scores successively shorter prefixes of the input through FindBestChannel. FindBestChannel
 * normalizes both names and rates each channel with EditDistance, a Levenshtein distance. Both
 * loops stop early once a score is high enough.
 */
using SAT_IP_Transcoder.channels;

namespace Streaming
{
    public class ChannelNameMatcher
    {
        /// <summary>
        /// Find whether a string matches something in the given list of ChannelItem with the highest level of accuracy
        /// 
        /// Returns the match percentage and the ID of the ChannelItem that matched, if found
        /// </summary>
        /// <param name="substring"></param>
        /// <param name="channels"></param>
        /// <returns></returns>
        public static KeyValuePair<double, int> FindBestMatch(string substring, Dictionary<int, ChannelItem> channels)
        {
            // Starting at (0, -1) means only a positive score replaces it, so input shorter than
            // four characters, which skips the loop, returns ID -1.
            KeyValuePair<double, int> best = new KeyValuePair<double, int>(0d, -1);
            // Dropping one trailing character per pass lets text after the channel name fall away,
            // and each prefix is trimmed before it is scored.
            for (int length = substring.Length; length >= 4; length--)
            {
                KeyValuePair<double, int> match = FindBestChannel(substring.Substring(0, length).Trim(), channels);
                if (match.Key > best.Key)
                {
                    best = match;
                }
                if (best.Key >= 0.95)
                {
                    break;
                }
            }
            return best;
        }
        /// <summary>
        /// Find whether a string matches something in the given list of ChannelItem
        /// 
        /// Returns the match percentage and the ID of the ChannelItem that matched, if found
        /// </summary>
        /// <param name="substring"></param>
        /// <param name="channels"></param>
        /// <returns></returns>
        public static KeyValuePair<double, int> FindBestChannel(string substring, Dictionary<int, ChannelItem> channels)
        {
            Dictionary<int, ChannelItem> channelsCopy = new Dictionary<int, ChannelItem>(channels);

            string normalizedInput = substring.ToLower().Replace('_', ' ').Replace('.', ' ');
            // If no channel passes the prefix check below, (-100, 1) is returned, which
            // FindBestMatch ignores because -100 is not above its starting 0.
            double bestScore = -100;
            int bestId = 1;
            foreach (var entry in channelsCopy)
            {
                double score = 0;
                string longer = entry.Value.getName().ToLower().Replace('_', ' ').Replace('.', ' ');
                string shorter = normalizedInput;

                int longerLength = longer.Length;
                int shorterLength = shorter.Length;

                if (longerLength < shorterLength)
                {
                    int tmpLength = longerLength;
                    longerLength = shorterLength;
                    shorterLength = tmpLength;
                    string tmp = longer;
                    longer = shorter;
                    shorter = tmp;
                }

                // The distance never exceeds the longer length, so the score lies in 0..1: "bbc1"
                // against "BBC One" gives distance 4 and (7 - 4) / 7 ≈ 0.43.
                score = (double)(longerLength - EditDistance(longer, shorter)) / longerLength;

                // The longer name must also start with the shorter one's first characters: none
                // for lengths 0 or 1, one for 2, two from 3 up, so "bbc1" needs "bb".
                if (score > bestScore && longer.StartsWith(shorter.Substring(0, Math.Min(Math.Max(shorter.Length - 1, 0), 2))))
                {
                    bestScore = score;
                    bestId = entry.Key;

                    // The first channel above 0.9 in dictionary order wins, even if a later one
                    // would score higher.
                    if (bestScore > 0.9)
                    {
                        break;
                    }
                }
            }
            return KeyValuePair.Create<double, int>(bestScore, bestId);
        }
        /// <summary>
        /// Levenshtein distance kept in one rolling row: row[j - 1] still holds the diagonal when
        /// read, row[j] holds the value above and previous the value to the left, and a mismatch
        /// adds one to their minimum. "cat" and "cut" give 1, and an empty string gives the other's
        /// length.
        /// </summary>
        public static int EditDistance(string first, string second)
        {
            int[] row = new int[second.Length + 1];
            for (int i = 0; i <= first.Length; i++)
            {
                int previous = i;
                for (int j = 0; j <= second.Length; j++)
                {
                    if (i == 0)
                    {
                        row[j] = j;
                    }
                    else if (j > 0)
                    {
                        int current = row[j - 1];
                        if (first.ElementAt(i - 1) != second.ElementAt(j - 1))
                        {
                            current = Math.Min(Math.Min(current, previous), row[j]) + 1;
                        }
                        // The left value is written into row[j - 1] only after that slot was read
                        // as the diagonal; the last column is stored after the inner loop.
                        row[j - 1] = previous;
                        previous = current;
                    }
                }
                if (i > 0)
                {
                    row[second.Length] = previous;
                }
            }
            return row[second.Length];
        }
    }
}
