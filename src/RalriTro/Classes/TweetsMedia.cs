/*
 * Describes one media item of a tweet, linked by TweetID, with its source URL and stored name.
 */
namespace RalriTro.Classes
{
    using System;

    public class TweetsMedia
    {
        public int ID { get; set; }

        public string Mediaurl { get; set; }

        public string Mediapath { get; set; }

        public string Type { get; set; }

        public int TweetID { get; set; }
    }
}
