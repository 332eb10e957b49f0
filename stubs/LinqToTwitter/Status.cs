// Stand-in for LinqToTwitter's status types, with only the members that the main window reads.
// The Twitter API is not reached: statuses are read from JSON files (see TwitterContext).
using System;
using System.Collections.Generic;

namespace LinqToTwitter
{
    public enum StatusType
    {
        User = 1
    }

    public enum TweetMode
    {
        Extended = 1
    }

    public class Status
    {
        // Request parameters: a query sets them in its where clause, and every status it
        // returns carries them.
        public StatusType Type { get; set; }
        public bool IncludeEntities { get; set; }
        public bool IncludeUserEntities { get; set; }
        public TweetMode TweetMode { get; set; }
        public bool IncludeRetweets { get; set; }
        public string ScreenName { get; set; }
        public int Count { get; set; }
        public ulong MaxID { get; set; }

        public DateTime CreatedAt { get; set; }
        public ulong StatusID { get; set; }
        public ulong InReplyToStatusID { get; set; }
        public ulong InReplyToUserID { get; set; }
        public string Text { get; set; }
        public string FullText { get; set; }
        public User User { get; set; } = new User();
        public Entities Entities { get; set; } = new Entities();
        public Entities ExtendedEntities { get; set; } = new Entities();
    }

    public class User
    {
        public string UserIDResponse { get; set; }
        public string ProfileImageUrl { get; set; }
    }

    public class Entities
    {
        public List<MediaEntity> MediaEntities { get; set; } = new List<MediaEntity>();
        public List<UrlEntity> UrlEntities { get; set; } = new List<UrlEntity>();
    }

    public class MediaEntity
    {
        public string MediaUrl { get; set; }
        public string Type { get; set; }
    }

    public class UrlEntity
    {
        public string Url { get; set; }
    }
}
