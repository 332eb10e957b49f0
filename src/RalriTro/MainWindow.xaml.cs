/*
 * Fetches recent tweets for accounts listed in the database through LinqToTwitter, stores them
 * with their media on one or two SQL servers, then downloads photos and marks them copied. Two
 * buttons start background workers that call GetTwitterFeeds endlessly, each with its own
 * procedures, table parameters and image folder. Each call reads the accounts, pages back through
 * each timeline, inserts the kept tweets and media, then repeats a move procedure. After each move
 * it downloads pending photos through DownloadRemoteImageFile and reports the finished tweets. A
 * third button downloads each account's profile picture. The second server is written only when
 * the InsertServer10 setting is exactly the string true.
 */
namespace RalriTro
{
    using RalriTro.Classes;
    using RalriTro.Properties;
    using LinqToTwitter;
    using SystemDAL;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media.Animation;

    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Read once when the class is first used; the second server appears only behind the
        /// InsertServer10 check.
        /// </summary>
        private static string FirstServer = ConfigurationSettings.AppSettings["FirstServer"].ToString();
        private static string SecondServer = ConfigurationSettings.AppSettings["SecondServer"].ToString();

        /// <summary>
        /// The string arguments name the procedures, table-parameter names, select query and image
        /// folder, so one routine serves both tweet sets.
        /// </summary>
        public static void GetTwitterFeeds(int DaysCount, string AccountProcedure, string InsertProcedure, string TweetParameter, string MediaParameter, string PagesCountProcedure, string MoveProcedure, string selectCommand, string UpdateTweets, string UpdateParameter, string DELETETempCompTweets, string ImageFolder)
        {
            SqlDataReader reader;
            bool morePages;
            List<Tweets> tweetsList = new List<Tweets>();
            List<TweetsMedia> tweetMediaList = new List<TweetsMedia>();
            SingleUserAuthorizer authorizer = new SingleUserAuthorizer {
                CredentialStore = new InMemoryCredentialStore { 
                    ConsumerKey = "YOUR_CONSUMER_KEY", 
                    ConsumerSecret = "YOUR_CONSUMER_SECRET", 
                    OAuthToken = "YOUR_OAUTH_TOKEN", 
                    OAuthTokenSecret = "YOUR_OAUTH_TOKEN_SECRET"
                }
             };
            TwitterContext twitterCtx = new TwitterContext(authorizer);
            List<Status> tweetsSearch = new List<Status>();
            List<Profiles> profilesList = new List<Profiles>();
            // A non-numeric id or Count throws here, outside the per-account catch, so the whole
            // call fails.
            using (reader = DB.ReaderCommand(AccountProcedure, CommandType.StoredProcedure, FirstServer))
            {
                while (reader.Read())
                {
                    profilesList.Add(new Profiles { ID = Convert.ToInt32(reader["id"].ToString()), ProfileName = reader["profile_name"].ToString(), ProfileId = reader["profile_id"].ToString(), TweetsCount = Convert.ToInt32(reader["Count"].ToString()) });
                }
            }
            // DaysCount is added to now, so -3 keeps tweets created in the last three days.
            DateTime LastDate = DateTime.Now.AddDays(DaysCount);
            ulong maxId = 0;
            morePages = true;
            // These counters start at 1 each call and keep rising across all accounts; they are
            // batch keys that tie media rows to their tweet, not Twitter IDs.
            int TweetID = 1;
            int MediaID = 1;
            foreach (Profiles profiles in profilesList)
            {
                tweetMediaList = new List<TweetsMedia>();
                tweetsList = new List<Tweets>();
                tweetsSearch = new List<Status>();
                morePages = true;
                // Any error for one account, from the API, database or a download, is swallowed
                // and the next account is processed.
                try
                {
                    // First page: up to 200 of the account's own timeline tweets, without
                    // retweets, in extended mode so FullText holds the text.
                    List<Status> source = (from tweet in twitterCtx.Status
                        where tweet.Type == StatusType.User && tweet.IncludeEntities && tweet.IncludeUserEntities && tweet.TweetMode == TweetMode.Extended && !tweet.IncludeRetweets && tweet.ScreenName == profiles.ProfileId && profiles.TweetsCount != 0 && tweet.CreatedAt >= LastDate && tweet.Count == 200
                        select tweet).ToList();
                    if (source.Count > 0)
                    {
                        // The next request ends one below the oldest tweet seen, so an oldest
                        // StatusID of 1000 gives a MaxID of 999 and no tweet is fetched twice.
                        maxId = source.Last().StatusID - 1;
                        tweetsSearch.AddRange(source);
                    }
                    while (true)
                    {
                        // Paging stops once the last request reports no rate-limit budget left;
                        // tweets gathered so far are still saved.
                        if (twitterCtx.RateLimitRemaining == 0)
                        {
                            morePages = false;
                        }
                        else
                        {
                            source = (from tweet in twitterCtx.Status
                                where tweet.Type == StatusType.User && tweet.IncludeEntities && tweet.IncludeUserEntities && tweet.TweetMode == TweetMode.Extended && !tweet.IncludeRetweets && tweet.ScreenName == profiles.ProfileId && profiles.TweetsCount != 0 && tweet.CreatedAt >= LastDate && tweet.MaxID == maxId && tweet.Count == 200
                                select tweet).ToList();
                            // An empty page means the timeline back to LastDate has been read.
                            if (source.Count == 0)
                            {
                                morePages = false;
                            }
                            else
                            {
                                maxId = source.Last().StatusID - 1;
                                tweetsSearch.AddRange(source);
                            }
                        }
                        // Once paging stops, the tweets are filtered, inserted and their media
                        // downloaded, temporary rows are cleared, and break ends this account.
                        if (!morePages)
                        {
                            foreach (Status tweet in tweetsSearch)
                            {
                                // Replies are dropped unless the author replied to their own
                                // tweet, which keeps self-threads; a status ID of 0 means not a
                                // reply.
                                if ((tweet.InReplyToStatusID != 0) && (tweet.User.UserIDResponse != tweet.InReplyToUserID.ToString()))
                                {
                                    continue;
                                }
                                // Tweets with no Text whose FullText starts with RT are treated as
                                // retweets and dropped.
                                if ((tweet.Text == null) && tweet.FullText.StartsWith("RT"))
                                {
                                    continue;
                                }
                                // Media rows are added before the tweet row takes TweetID, so both
                                // carry the same number; photos get a new GUID .jpg name, other
                                // types keep their URL as the path.
                                if (tweet.Entities.MediaEntities.Count != 0)
                                {
                                    foreach (MediaEntity entity in tweet.ExtendedEntities.MediaEntities)
                                    {
                                        tweetMediaList.Add(new TweetsMedia { Mediaurl = entity.MediaUrl, Type = entity.Type, ID = MediaID++, TweetID = TweetID, Mediapath = (entity.Type == "photo") ? (Guid.NewGuid().ToString() + ".jpg") : entity.MediaUrl });
                                    }
                                }
                                // id = TweetID++ stores the current number, then advances it; link
                                // and picture fall back to an empty string when there are no
                                // entities.
                                tweetsList.Add(new Tweets { message = tweet.FullText, link = (tweet.Entities.UrlEntities.Count != 0) ? tweet.Entities.UrlEntities.FirstOrDefault().Url : "", created_time = tweet.CreatedAt, description = "", inreplystatusid = tweet.InReplyToStatusID.ToString(), picture = (tweet.ExtendedEntities.MediaEntities.Count != 0) ? tweet.ExtendedEntities.MediaEntities.FirstOrDefault().MediaUrl : "", postcode = tweet.StatusID.ToString(), profile_id = profiles.ID, id = TweetID++, IsRetweet = (tweet.Text == null) && tweet.FullText.StartsWith("RT") });
                            }
                            // Tweets and media go in one call as two table parameters.
                            DB.Run_ProcedureWithTable<Tweets>(InsertProcedure, TweetParameter, tweetsList, MediaParameter, tweetMediaList, FirstServer).Dispose();
                            if ( ConfigurationSettings.AppSettings["InsertServer10"].ToString() == "true")
                                DB.Run_ProcedureWithTable<Tweets>(InsertProcedure, TweetParameter, tweetsList, MediaParameter, tweetMediaList, SecondServer).Dispose();
                            List<UpdateMedia> copiedMedia = new List<UpdateMedia>();
                            tweetMediaList = new List<TweetsMedia>();
                            // Sets how many rounds run; each round runs the move procedure, then
                            // handles every media row the select command returns from the first
                            // server.
                            int loopsCount = DB.AggregateCommand(PagesCountProcedure, CommandType.StoredProcedure, FirstServer);
                            for (int i = 0; i < loopsCount; i++)
                            {
                                DB.Run_NonqueryProcedure(MoveProcedure, new ArrayList(), FirstServer);
                                if (ConfigurationSettings.AppSettings["InsertServer10"].ToString() == "true")
                                    DB.Run_NonqueryProcedure(MoveProcedure, new ArrayList(), SecondServer);
                                copiedMedia = new List<UpdateMedia>();
                                List<int> failedTweets = new List<int>();
                                tweetMediaList = new List<TweetsMedia>();
                                using (reader = DB.ReaderCommand(selectCommand, CommandType.Text, FirstServer))
                                {
                                    while (reader.Read())
                                    {
                                        tweetMediaList.Add(new TweetsMedia { Mediaurl = reader["mediaurl"].ToString(), Mediapath = reader["mediapath"].ToString(), TweetID = Convert.ToInt32(reader["tweetid"].ToString()), Type = reader["type"].ToString() });
                                    }
                                }
                                foreach (TweetsMedia media in tweetMediaList)
                                {
                                    // Only photos are downloaded; other media count as copied at
                                    // once.
                                    if (media.Type.Contains("photo"))
                                    {
                                        try
                                        {
                                            DownloadRemoteImageFile(media.Mediaurl, media.Mediapath, ImageFolder);
                                        }
                                        catch
                                        {
                                            failedTweets.Add(media.TweetID);
                                        }
                                    }
                                    // A tweet with several media rows is added once per row, so
                                    // IDs may repeat.
                                    copiedMedia.Add(new UpdateMedia { TweetID = media.TweetID });
                                }
                                // A tweet whose photo failed to download stays uncopied, so it is tried again.
                                copiedMedia.RemoveAll(x => failedTweets.Contains(x.TweetID));
                                // When a photo fails, every row of that tweet is left out,
                                // non-photo ones too.
                                DB.Run_ProcedureWithTable<UpdateMedia>(UpdateTweets, UpdateParameter, copiedMedia, FirstServer);
                                if (ConfigurationSettings.AppSettings["InsertServer10"].ToString() == "true")
                                    DB.Run_ProcedureWithTable<UpdateMedia>(UpdateTweets, UpdateParameter, copiedMedia, SecondServer);
                            }
                            DB.Run_NonqueryProcedure(DELETETempCompTweets, new ArrayList(), FirstServer);
                            if (ConfigurationSettings.AppSettings["InsertServer10"].ToString() == "true")
                                DB.Run_NonqueryProcedure(DELETETempCompTweets, new ArrayList(), SecondServer);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Saves the image at uri as a JPEG named ImageName. The name is appended to folder with no
        /// separator, so folder must end with one. Error statuses throw from GetResponse to the
        /// caller. A response that is not an image returns without saving and without throwing.
        /// </summary>
        private static void DownloadRemoteImageFile(string uri, string ImageName, string folder)
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);

            using HttpWebResponse response = (HttpWebResponse) request.GetResponse();
            if (((response.StatusCode == HttpStatusCode.OK) || (response.StatusCode == HttpStatusCode.MovedPermanently) || (response.StatusCode == HttpStatusCode.Found)) && response.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
            {
                using (Stream stream = response.GetResponseStream())
                {
                    using Bitmap photo = new Bitmap(stream);
                    if (photo != null)
                    {
                        // Re-encoding through Bitmap stores every image as JPEG, whatever format
                        // was sent.
                        photo.Save(folder + ImageName, ImageFormat.Jpeg);
                    }
                }
            }
        }
        // Comp Tweet
        private void CompTweets_Click(object sender, RoutedEventArgs e)
        {
            // Each click starts another endless worker alongside any earlier ones.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(this.CompTweets_DoWork);
            worker.WorkerReportsProgress = true;
            worker.RunWorkerAsync();
        }

        private void CompTweets_DoWork(object sender, DoWorkEventArgs e)
        {
            // Loops with no pause; a failed pass is ignored and the next starts at once.
            while (true)
            {
                try
                {
                    // Uses the comp account list, comp procedures and the CompImageFolder setting;
                    // DaysCount is parsed on every pass.
                    GetTwitterFeeds(Convert.ToInt32(ConfigurationSettings.AppSettings["DaysCount"]), "GetAllAccounts", "usp_Insertcomp_tweets_ByTVP", "CompTweetsList", "CompTweetMediaList", "GetLoopsCountToMoveTweetsComp", "usp_MoveTweetsFromTempCompTweetsToCompTweetsLoop", "select mediaurl, mediapath, tweetid, type from comp_tweet_media where [HasCopied] = 0", "UPDATETweetMediaComp", "@tweets", "DELETETempCompTweets", ConfigurationSettings.AppSettings["CompImageFolder"]);
                }
                catch (Exception)
                {
                }
            }
        }
        // Tweets
        private void Tweets_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(this.Tweets_DoWork);
            worker.WorkerReportsProgress = true;
            worker.RunWorkerAsync();
        }
        private void Tweets_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    // Same routine, with the general account list, tweets tables and the
                    // ImageFolder setting.
                    GetTwitterFeeds(Convert.ToInt32(ConfigurationSettings.AppSettings["DaysCount"]), "GetAllGeneralAccounts2", "usp_Insert_tweets_ByTVP", "TweetsList", "TweetMediaList", "GetLoopsCountToMoveTweets", "usp_MoveTweetsFromTempTweetsToTweetsLoop", "select mediaurl, mediapath, tweetid, type from tweet_media where [HasCopied] = 0", "UPDATETweetMedia", "@tweets", "DELETETempTweets", ConfigurationSettings.AppSettings["ImageFolder"]);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Runs in the click handler itself, so it finishes before the window handles more input.
        /// </summary>
        private void ProfilePictures_Click(object sender, RoutedEventArgs e)
        {
            SingleUserAuthorizer authorizer = new SingleUserAuthorizer {
                CredentialStore = new InMemoryCredentialStore { 
                    ConsumerKey = "YOUR_CONSUMER_KEY", 
                    ConsumerSecret = "YOUR_CONSUMER_SECRET", 
                    OAuthToken = "YOUR_OAUTH_TOKEN", 
                    OAuthTokenSecret = "YOUR_OAUTH_TOKEN_SECRET"
                }
            };
            TwitterContext twitterCtx = new TwitterContext(authorizer);
            List<Profiles> profilesList = new List<Profiles>();
            using (SqlDataReader reader = DB.ReaderCommand("GetAllAccounts2", CommandType.StoredProcedure, FirstServer))
            {
                while (reader.Read())
                {
                    profilesList.Add(new Profiles { ID = Convert.ToInt32(reader["id"].ToString()), ProfileName = reader["profile_name"].ToString(), ProfileId = reader["profile_id"].ToString(), TweetsCount = Convert.ToInt32(reader["Count"].ToString()) });
                }
            }
            foreach (Profiles profiles in profilesList)
            {
                try
                {
                    // One tweet is enough; its User carries the profile image URL.
                    List<Status> source = (from tweet in twitterCtx.Status
                        where tweet.Type == StatusType.User && tweet.IncludeEntities && tweet.IncludeUserEntities && tweet.TweetMode == TweetMode.Extended && !tweet.IncludeRetweets && tweet.ScreenName == profiles.ProfileId && tweet.Count == 1
                        select tweet).ToList();
                    // An account with no returned tweet gets a null picture and is skipped below.
                    profiles.ProfilePicture = source.FirstOrDefault()?.User.ProfileImageUrl;
                    profiles.IsSuspended = false;
                }
                catch
                {
                    // Any API error for the account is taken as suspension.
                    profiles.IsSuspended = true;
                }
            }
            // Pictures are saved as ProfileId.jpg straight under this folder, so the setting must
            // end with a path separator.
            string path = ConfigurationSettings.AppSettings["TwitterAccounts"];
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            foreach (Profiles profiles in profilesList)
            {
                if (!string.IsNullOrEmpty(profiles.ProfilePicture))
                {
                    try
                    {
                        DownloadRemoteImageFile(profiles.ProfilePicture, profiles.ProfileId + ".jpg", path);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
