/*
 * Holds one news image row: its file name, news ID, publish date, copy status and time processed.
 */
namespace RalriTro.Classes
{
    using System;

    public class FilterdImages
    {
        public string Image { get; set; }

        public long NewsID { get; set; }

        public bool Status { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime PublishDate { get; set; }
    }
}
