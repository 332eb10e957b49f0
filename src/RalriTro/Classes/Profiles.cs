/*
 * Carries one tracked account: database ID, display name, screen name, tweet count, picture URL
 * and suspension flag.
 */
namespace RalriTro.Classes
{
    public class Profiles
    {
        public int ID { get; set; }

        public string ProfileName { get; set; }

        public string ProfileId { get; set; }

        public int TweetsCount { get; set; }

        public string ProfilePicture { get; set; }

        public bool IsSuspended { get; set; }
    }
}
