/*
 * Plain container for an item's ID, link, publish date, body text and two image fields. Dispose is
 * empty, so a using block around it releases nothing.
 */
using System;
namespace RalriTro.Classes.ReaderSystem
{
    public class GetNews : IDisposable
    {
        public string ID { get; set; }

        public string image1 { get; set; }

        public string Link { get; set; }

        public DateTime PublishDate { get; set; }

        public string body { get; set; }

        public string imageurl { get; set; }

        public void Dispose()
        {
        }
    }
}
