/*
 * Mutable property bag for a record with title, link, body, images, writer, classification IDs,
 * counters, approval flag and dates. The dates are held as DateTime, alongside a separate text
 * copy of the publish date. Dispose is empty, so a using block releases nothing.
 */
using System;
namespace RalriTro.Classes.ReaderSystem
{
    public class InsertedNews : IDisposable
    {
        public string Title { get; set; }

        public string Link { get; set; }

        public string body { get; set; }

        public int periodical { get; set; }

        public string image1 { get; set; }

        public string image2 { get; set; }

        public string Writer { get; set; }

        public int ClassID { get; set; }

        public DateTime PostedDate { get; set; }

        public int Rate { get; set; }

        public DateTime PublishDate { get; set; }

        public bool approved { get; set; }

        public string createduser { get; set; }

        /// <summary>
        /// EntryCode is a string here, whereas News stores it as a Guid.
        /// </summary>
        public string EntryCode { get; set; }

        public int viewed { get; set; }

        public int userrate { get; set; }

        public bool IsPK { get; set; }

        public int countryId { get; set; }

        public int rsslink { get; set; }

        public int rssclass { get; set; }

        public long gencode { get; set; }

        public string videohtml { get; set; }

        public string videourl { get; set; }

        public string imageurl { get; set; }

        public int writerid { get; set; }

        /// <summary>
        /// Nothing in this class keeps this text in step with PublishDate; each one is set
        /// independently.
        /// </summary>
        public string publishdatestring { get; set; }


        public int LargeImgsize { get; set; }
        public int SmallImgSize { get; set; }

        public int relatedkeywords { get; set; }

        public string DateFormat { get; set; }

        public void Dispose()
        {

        }
    }
}
