/*
 * Turns a fetched channel-list page into an XML string of channel elements. Header cards hold
 * channel-wide fields: name, quality, logos, a DRM marker and stream properties. These fields stay
 * in local variables and every later card reuses them until the next valid header. Each other card
 * with at least eight child divs becomes one channel element. When such a card links to a detail
 * page, that page is fetched with the same client and scanned for more stream URLs, which are
 * merged into the element's comma-joined ids value.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using App.Resources;
using HtmlAgilityPack;

namespace Streaming
{
    public class EpgScraper
    {
        public async Task<string> ScrapeXmlAsync()
        {
            var listUrl = "https://www.channel-list.example/xteve24/jsonrpc.php?method=getPrograms";

            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("User-Agent", "FinalVLC");
            var html = await client.GetStringAsync(listUrl);
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            var channels = new XElement("channels", new XAttribute("generator", "FinalVLC"));
            var nodes = doc.DocumentNode.SelectNodes("//div[contains(@class, 'card')]");
            // With no card divs at all the result is an empty string, not an XML document with an
            // empty root.
            if (nodes == null) return "";

            string channelName = "", logoUrl = "", secondLogoUrl = "", channelInfo = "", drmFlag = "", streamProperties = "";
            int id = 1;

            foreach (var node in nodes)
            {
                if (node.Attributes["class"]?.Value.Contains("card-header") == true)
                {
                    var parts = Regex.Replace(node.InnerText, @"^[^:]*:\s*", "").Trim().Split(',');
                    // A header with fewer than six parts is skipped, so the previous header's
                    // values, or the empty starting values, stay in force for the following cards.
                    if (parts.Length < 6) continue;
                    channelName = parts[0].Trim(); channelInfo = parts[1].Trim();
                    logoUrl = Regex.Match(parts[2], @"https?://\S+").Value;
                    drmFlag = parts[3].ToLower().Contains("drm") ? "drm" : "";
                    secondLogoUrl = Regex.Match(parts[4], @"https?://\S+").Value;
                    // Removes parentheses and cuts the value at the second alternative's marker,
                    // so " (k=v)" becomes " k=v".
                    streamProperties = Regex.Replace(parts[5], @"[\(\)]|=KODIPROP.*", "");
                }
                else
                {
                    var divs = node.SelectNodes("./div");
                    // The title comes from child 0, an extra URL from child 6 and the link list
                    // from child 7, so a card with fewer than eight child divs is not emitted.
                    if (divs == null || divs.Count < 8) continue;

                    var title = divs[0].InnerText.Trim();
                    var extraUrl = Regex.Match(divs[6].InnerText, @"https?://\S+").Value;
                    var linksText = divs[7].InnerText;
                    // The set starts with one fixed entry and collapses duplicate URLs before they
                    // are joined.
                    var urls = new HashSet<string> { StringTable.GetString1048() };

                    var detailLink = divs[0].SelectSingleNode(".//a")?.GetAttributeValue("href", "");
                    if (!string.IsNullOrEmpty(detailLink))
                    {
                        // Any failure while fetching or parsing the detail page is swallowed, and
                        // the channel is still emitted with the URLs gathered so far.
                        try
                        {
                            // A 50 ms pause before each detail request spaces out the requests
                            // when many cards carry links.
                            await Task.Delay(50);
                            var fullUrl = "https://www.channel-list.example/xteve24/" + detailLink;
                            var detailJson = await client.GetStringAsync(fullUrl);
                            var detailDoc = new HtmlDocument();
                            detailDoc.LoadHtml(detailJson);

                            var rows = detailDoc.DocumentNode.Descendants("tr").Where(row => row.GetAttributeValue("class", "").Contains(StringTable.GetString1036()));

                            foreach (var row in rows)
                            {
                                var rowText = row.InnerText.ToUpper();

                                // 1. SAT-Link suchen
                                if (rowText.Contains("SAT>>"))
                                {
                                    // Link in der nächsten Tabellenzeile
                                    var nextNode = row.NextSibling;
                                    while (nextNode != null && nextNode.Name != "tr") nextNode = nextNode.NextSibling;

                                    // The walk skips text nodes to reach the next tr, and the URL
                                    // is taken from that row; if no row follows, nothing is added.
                                    if (nextNode != null)
                                    {
                                        var match = Regex.Match(nextNode.InnerText, @"https?://\S+");
                                        if (match.Success) urls.Add(match.Value);
                                    }
                                }

                                // 2. AceStream-Link suchen
                                if (rowText.Contains("ACESTREAM USING SHELLS"))
                                {
                                    var nextNode = row.NextSibling;
                                    while (nextNode != null && nextNode.Name != "tr") nextNode = nextNode.NextSibling;

                                    if (nextNode != null)
                                    {
                                        var match = Regex.Match(nextNode.InnerText, @"https?://\S+");
                                        if (match.Success) urls.Add(match.Value);
                                    }
                                }
                            }

                            // The card's extra URL is added only here, after a successful detail
                            // fetch, so a card without a detail link or with a failed fetch leaves
                            // it out.
                            if (!string.IsNullOrEmpty(extraUrl)) urls.Add(extraUrl);
                        }
                        catch (Exception) { }
                    }

                    // Only the first two URLs in the links div are kept.
                    var linkUrls = Regex.Matches(linksText, @"https?://\S+").Cast<Match>().Select(m => m.Value).ToList();
                    if (linkUrls.Count > 0) urls.Add(linkUrls[0]);
                    if (linkUrls.Count > 1)
                    {
                        urls.Add(linkUrls[1]);
                    }
                    var idsString = string.Join(",", urls);

                    // Resolution and frame rate are fixed, logo_url-2 carries the DRM marker
                    // rather than a URL, and id rises by one per emitted channel only.
                    channels.Add(new XElement("channel", new XAttribute("id", id++),
                        new XElement("displayname", channelName),
                        new XElement("quality", channelInfo),
                        new XElement("resolution", "1920x1080"),
                        new XElement("frame_rate", "25,26,27,29,50,59"),
                        new XElement("name", System.Net.WebUtility.HtmlDecode(title)),
                        new XElement("logo_url-1", logoUrl),
                        new XElement("logo_url-2", drmFlag),
                        new XElement("logo_url-3", secondLogoUrl),
                        new XElement("yospace_code", ""),
                        new XElement("ids", idsString),
                        new XElement("streaming_url", streamProperties)));
                }
            }
            return new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), channels).ToString();
        }
    }
}
