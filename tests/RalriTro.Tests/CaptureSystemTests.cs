/*
 * Tests CaptureSystem.OpenDocument by pointing it at a LocalServer that returns fixed bytes with a
 * chosen Content-Type. The cases are a UTF-8 page, a windows-1256 page, and a port where no server
 * was started. The first two check the decoded text of one element. The last checks the exception
 * OpenDocument ends with.
 */
using System;
using System.Text;
using RalriTro.Classes.ReaderSystem;
using Xunit;

namespace RalriTro.Tests
{
    public class CaptureSystemTests
    {
        [Fact]
        public void OpenDocument_ParsesThePageServed()
        {
            byte[] page = Encoding.UTF8.GetBytes("<html><head><meta charset=\"utf-8\"><title>خبر</title></head><body><h1 class=\"t\">عنوان الخبر</h1></body></html>");
            using (LocalServer server = new LocalServer(page, "text/html; charset=utf-8"))
            {
                HtmlAgilityPack.HtmlDocument doc = CaptureSystem.OpenDocument(server.Url);

                Assert.Equal("عنوان الخبر", doc.DocumentNode.SelectSingleNode("//h1").InnerText);
            }
        }

        [Fact]
        public void OpenDocument_ReadsAWindows1256PageWithItsDeclaredCharset()
        {
            // "مرحبا بالعالم" in windows-1256, written out so that the test itself needs no code pages.
            byte[] arabic = { 0xe3, 0xd1, 0xcd, 0xc8, 0xc7, 0x20, 0xc8, 0xc7, 0xe1, 0xda, 0xc7, 0xe1, 0xe3 };
            // The server's Content-Type here is plain "text/html" with no charset, so this meta
            // tag is the only place the page names windows-1256; the expected Arabic text comes
            // out only if that declaration is used.
            byte[] head = Encoding.ASCII.GetBytes("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1256\"></head><body><p>");
            byte[] tail = Encoding.ASCII.GetBytes("</p></body></html>");
            byte[] page = new byte[head.Length + arabic.Length + tail.Length];
            head.CopyTo(page, 0);
            arabic.CopyTo(page, head.Length);
            tail.CopyTo(page, head.Length + arabic.Length);
            using (LocalServer server = new LocalServer(page, "text/html"))
            {
                HtmlAgilityPack.HtmlDocument doc = CaptureSystem.OpenDocument(server.Url);

                Assert.Equal("مرحبا بالعالم", doc.DocumentNode.SelectSingleNode("//p").InnerText);
            }
        }

        [Fact]
        public void OpenDocument_ThrowsAfterItsTriesWhenNothingListens()
        {
            // FreePort releases its probe and no server is started on the port, so every
            // connection is refused; Assert.Throws<Exception> passes only for the exact type
            // Exception, not a subclass.
            Exception error = Assert.Throws<Exception>(() => CaptureSystem.OpenDocument("http://127.0.0.1:" + LocalServer.FreePort() + "/"));

            Assert.Equal("cannot get full data", error.Message);
        }
    }
}
