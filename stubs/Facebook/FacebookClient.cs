// Stand-in for the Facebook package's client and the Graph API, which these machines cannot
// reach. Get answers from a local folder: <path>.json in DataFolder, parsed with System.Text.Json.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace Facebook
{
    public class FacebookClient
    {
        /// <summary>
        /// Where the answers lie: a folder named facebook beside the program, unless set elsewhere.
        /// </summary>
        public static string DataFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "facebook");

        public FacebookClient()
        {
        }

        public object Get(string path)
        {
            string file = Path.Combine(DataFolder, path + ".json");
            if (!File.Exists(file))
                throw new FileNotFoundException("No data for the path \"" + path + "\": " + file + " is missing.", file);
            return JsonNode.Parse(File.ReadAllText(file));
        }
    }
}
