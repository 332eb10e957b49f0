/*
 * Checks that RSSItem turns its id and read-flag strings into numbers, resetting both to zero and
 * false when either fails to parse, and that TimeOutWebClient returns a body served locally.
 */
using System.Text;
using RSSReader;
using Xunit;

namespace RalriTro.Tests
{
    public class RSSReaderTests
    {
        private static RSSItem Item(string id, string isRead)
        {
            // Only id and read flag vary; other arguments are fixed filler.
            return new RSSItem(id, isRead, "t", "l", "d", "c", "a", 1, "p", null);
        }

        [Fact]
        public void RSSItem_ReadsIdAndIsRead_AndFallsBackWhenEitherDoesNotParse()
        {
            Assert.Equal(5, Item("5", "2").id);
            Assert.True(Item("5", "2").isRead);
            Assert.False(Item("5", "0").isRead);

            // "7" parses, yet a bad read flag also zeroes the id.
            RSSItem badRead = Item("7", "yes");
            Assert.Equal(0, badRead.id);
            Assert.False(badRead.isRead);

            RSSItem badId = Item("x", "1");
            Assert.Equal(0, badId.id);
            Assert.False(badId.isRead);
        }

        [Fact]
        public void TimeOutWebClient_DownloadsAPage()
        {
            // Server replies with this fixed XML body.
            using (LocalServer server = new LocalServer(Encoding.UTF8.GetBytes("<rss>item</rss>"), "text/xml"))
            using (TimeOutWebClient client = new TimeOutWebClient())
            {
                Assert.Equal("<rss>item</rss>", client.DownloadString(server.Url));
            }
        }
    }
}
