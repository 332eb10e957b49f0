/*
 * Per-site settings: the site and start link, load-more and paging options, selector strings for
 * the list item, image, title, writer, body and publish date, a default image, and date handling
 * options. Being internal, the type is usable only inside this assembly.
 */
namespace RalriTro.Classes.ReaderSystem
{
    internal class Website
    {
        public string Site { get; set; }
        public int periodical { get; set; }

        public int ClassId { get; set; }
        public string Link { get; set; }
        public string MoreArticles { get; set; }
        public string MoreArticles2 { get; set; }
        public string Script { get; set; }
        public string BlockItem { get; set; }
        public string Attribute { get; set; }
        public string ImageUrlSelector { get; set; }
        public string DefaultImage { get; set; }
        public string TitleSelector { get; set; }
        public string WriterSelector { get; set; }
        public string BodySelector { get; set; }
        public string PublishDateSelector { get; set; }
        /// <summary>
        /// DateAndNumbers.GetDate accepts 1 or 2 as its Type and returns the current time for any
        /// other value.
        /// </summary>
        public int DateType { get; set; }
        public int MoreCount { get; set; }
        public bool IsDateAttr { get; set; }
        public bool IsButton { get; set; }

        public bool IsPaging { get; set; }
        public string AddToRemove { get; set; }
        public int PageNumber { get; set; }
        /// <summary>
        /// This setter is internal while most others are public; since the class itself is
        /// internal, both kinds are reachable only inside this assembly.
        /// </summary>
        public bool IsUnicodedText { get; internal set; }
        public string PublishDateFieldValue { get; internal set; }
        public string ImageAttribute { get; set; }
        public bool IsSinglePage { get; set; }

        public int PageIncreasBy { get; set; }
        public string TimeZone { get; set; }
        public string DateFormat { get; set; }




    }
}
