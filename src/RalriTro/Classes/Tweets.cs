/*
 * Holds one fetched tweet for the insert procedure; id is a per-batch number that
 * TweetsMedia.TweetID points to, and postcode carries the tweet's status ID.
 */
namespace RalriTro.Classes
{
    using System;

    public class Tweets
    {
        public int id { get; set; }

        public string message { get; set; }

        public string picture { get; set; }

        public string description { get; set; }

        public string link { get; set; }

        public DateTime created_time { get; set; }

        public int profile_id { get; set; }

        public string postcode { get; set; }

        public string inreplystatusid { get; set; }

        public bool IsRetweet { get; set; }
    }
}
