/*
 * Downloads a web page and parses it into an HtmlAgilityPack document, retrying up to ten times.
 * The normal path loads through HtmlWeb with a pre-request hook that sets a redirect policy, a
 * 30-second timeout, a browser user agent and the process's default credentials for the server and
 * the proxy. When the page declares a charset that differs from the encoding its stream was read
 * with, the page is fetched a second time with HttpWebRequest and decoded with the declared
 * encoding, and that result replaces the first document. Any exception discards the attempt and
 * starts a new one, and the tenth failure throws instead of returning.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
namespace RalriTro.Classes.ReaderSystem
{
    public static class CaptureSystem
    {
        /// <summary>
        /// Makes the code-page encodings, such as windows-1256, available to the declared-charset
        /// re-read below.
        /// </summary>
        static CaptureSystem()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Never returns null. The loop ends only after an attempt completes without an exception,
        /// and a null result from Load would fail at the DeclaredEncoding check and be retried.
        /// Link must also be a string that UriBuilder accepts, because the re-read path builds its
        /// URI that way.
        /// </summary>
        public static HtmlAgilityPack.HtmlDocument OpenDocument(string Link)
        {
            HtmlAgilityPack.HtmlWeb hw = new HtmlAgilityPack.HtmlWeb();
            hw.OverrideEncoding = Encoding.UTF8;
            HtmlAgilityPack.HtmlDocument html_doc = null;
            string encoding = "";
            var counter = 0;

            // The counter counts failed attempts only, so a successful first attempt leaves it at
            // 0 and exits the loop.
            while (html_doc == null & counter < 10)
            {
                try
                {
                    if (!string.IsNullOrEmpty(encoding))
                    {
                        Encoding enc = Encoding.GetEncoding(encoding);


                        UriBuilder buildedUri = new UriBuilder(Link);
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(buildedUri.Uri);

                        request.AllowAutoRedirect = true;
                        request.Timeout = 30 * 1000;
                        request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:36.0) Gecko/20100101 Firefox/36.0";
                        request.PreAuthenticate = true;
                        request.Credentials = CredentialCache.DefaultCredentials;
                        request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                        request.Accept = "*/*";

                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        Stream responseStream = response.GetResponseStream();
                        StreamReader sr = new System.IO.StreamReader(responseStream, enc);
                        var responseString = sr.ReadToEnd();
                        html_doc = new HtmlAgilityPack.HtmlDocument();
                        html_doc.LoadHtml(responseString);
                    }
                    else
                    {

                        // The document is assigned before Load, so it is already non-null while
                        // the attempt runs. The catch resets it to null; otherwise a failed Load
                        // would leave this empty document in place and end the loop.
                        html_doc = new HtmlAgilityPack.HtmlDocument();
                        // The handler runs for each request HtmlWeb sends, and returning true lets
                        // the request go ahead. Each attempt assigns a new handler that replaces
                        // the previous one.
                        hw.PreRequest = new HtmlAgilityPack.HtmlWeb.PreRequestHandler(
                            delegate (HttpWebRequest request)
                            {
                                request.AllowAutoRedirect = true;
                                request.Timeout = 30 * 1000;
                                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:36.0) Gecko/20100101 Firefox/36.0";
                                request.Accept = "*/*";
                                request.PreAuthenticate = true;
                                request.Credentials = CredentialCache.DefaultCredentials;
                                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                                return true;
                            });
                        hw.AutoDetectEncoding = true;
                        html_doc = hw.Load(Link);

                        // A second download happens only when a charset is declared and it differs
                        // from the stream's encoding. Pages with no declaration keep the first
                        // document.
                        if (html_doc.DeclaredEncoding != null && html_doc.DeclaredEncoding != html_doc.StreamEncoding)
                        {
                            Encoding enc = html_doc.DeclaredEncoding;

                            if (enc != html_doc.StreamEncoding)
                            {
                                UriBuilder buildedUri = new UriBuilder(Link);
                                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(buildedUri.Uri);

                                request.AllowAutoRedirect = true;
                                request.Timeout = 30 * 1000;
                                // This request sends a different user agent string from the one
                                // set in the hook above.
                                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 5.01; Windows NT 5.0)";
                                request.Accept = "*/*";
                                request.PreAuthenticate = true;
                                request.Credentials = CredentialCache.DefaultCredentials;
                                request.Proxy.Credentials = CredentialCache.DefaultCredentials;

                                using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                                using Stream responseStream = response.GetResponseStream();
                                using StreamReader sr = new System.IO.StreamReader(responseStream, enc);
                                // The using declarations dispose the reader, stream and response
                                // when this block ends, after the whole body has been read.
                                var responseString = sr.ReadToEnd();
                                html_doc = new HtmlAgilityPack.HtmlDocument();
                                html_doc.LoadHtml(responseString);
                            }
                        }
                    }
                }
                catch
                {
                    // Every kind of failure lands here, including network errors, timeouts and
                    // encoding names that cannot be resolved.
                    html_doc = null;
                    counter += 1;
                    if (counter == 10)
                    {
                        // Reached on the tenth failure. The nine earlier exceptions were
                        // discarded, so their details never reach the caller.
                        throw new Exception("cannot get full data");
                    }
                }
            }

            return html_doc;
        }
    }
}
