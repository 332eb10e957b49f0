/*
 * Property bag for a news record whose dates are kept as text rather than DateTime, unlike
 * InsertedNews, and whose entry code is a Guid. The class does not implement IDisposable, so it is
 * not meant for using blocks.
 */
using System;
namespace RalriTro.Classes.ReaderSystem
{
    public class News
    {
        /// <summary>
        /// The headlines
        /// </summary>
        public string Title { get; set; }
        public string Link { get; set; }
        /// <summary>
        /// News
        /// </summary>
        public string Body { get; set; }
        public int Periodical { get; set; }
        /// <summary>
        /// Bigger
        /// </summary>
        public string Image1 { get; set; }
        /// <summary>
        /// Smaller
        /// </summary>
        public string Image2 { get; set; }
        /// <summary>
        /// Column writer
        /// </summary>
        public string Writer { get; set; }
        public int ClassID { get; set; }
        /// <summary>
        /// The posted and publish dates are plain strings. DateAndNumbers.GetDate is the routine in
        /// this namespace that can turn such text into a DateTime.
        /// </summary>
        public string PostedDate { get; set; }
        /// <summary>
        /// post date
        /// </summary>
        public string PublishDate { get; set; }
        public bool Approved { get; set; }
        public string CreatedUser { get; set; }
        public Guid EntryCode { get; set; }
        public int Viewed { get; set; }
        public int CountryId { get; set; }
        public string VideoUrl { get; set; }
        public string ImageUrl { get; set; }
    }
}
