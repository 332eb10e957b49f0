/*
 * Wraps one tweet ID so a list of copied tweets can go as a table parameter.
 */
namespace RalriTro.Classes
{
    public class UpdateMedia
    {
        public int TweetID { get; set; }
    }
}
