/*
 * Extends WebClient so that each request it creates takes its timeout from the Timeout field,
 * which counts minutes.
 */
using System;
using System.Net;

namespace RSSReader
{
    public class TimeOutWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var result = base.GetWebRequest(uri);
            // The default of 10 minutes becomes 10 * 60 * 1000 = 600000 ms.
            result.Timeout = Timeout * 60 * 1000;
            return result;
        }

        public int Timeout = 10;

        public TimeOutWebClient()
            : base()
        {
        }
    }
}
