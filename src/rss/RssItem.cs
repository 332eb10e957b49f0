/*
 * Plain data holder for a feed entry: title, link, description, author, two image fields, video
 * markup and URL, publish date as DateTime and as text, and related keywords. It has no logic.
 */
using System;
using System.Collections.Generic;
namespace rss
{
    public class RssItem
    {
        public string Title { get; set; }
        public string link { get; set; }
        public string Img1 { get; set; }
        public string Img2 { get; set; }
        public string description { get; set; }
        public DateTime Publishdate { get; set; }
        public string author { get; set; }
        public string videohtml { get; set; }
        public string videourl { get; set; }
        public string publishdatestring { get; set; }
        public List<string> Relatedkeywords { get; set; }
    }
}
