/*
 * Holds one feed entry: title, link, text, author, read flag, numeric id, publish time as a number
 * and as text, and related keywords. The parameterless constructor leaves every property at its
 * default, while the other fills them all from the given strings and values.
 */
using System;
using System.Collections.Generic;
namespace RSSReader
{
    public class RSSItem
    {
        public string title { get; set; }
        public string link { get; set; }
        public string description { get; set; }
        public long pubDate { get; set; }
        public string content { get; set; }
        public string creator { get; set; }
        public long id { get; set; }
        public bool isRead { get; set; }
        public string publishdatestring { get; set; }
        public List<string> Relatedkeywords { get; set; }

        public RSSItem()
        {

        }
        public RSSItem(string id, string isRead, string t, string l, string d, string content, string creator, long p, string publishdatestring, List<string> relatedkeywords)
        {
            this.publishdatestring = publishdatestring;
            this.title = t;
            this.link = l;
            this.description = d;
            this.pubDate = p;
            this.content = content;
            this.creator = creator;
            this.Relatedkeywords = relatedkeywords;
            // Both numbers are parsed in one try. If id parses but isRead does not, the catch
            // still resets id to 0. An id outside the int range also throws and ends as 0. isRead
            // is false only for "0", so "1" or "5" give true.
            try
            {
                this.id = int.Parse(id);
                this.isRead = int.Parse(isRead) == 0 ? false : true;
            }
            catch (Exception ex)
            {
                this.id = 0;
                this.isRead = false;
            }
        }
    }
}
