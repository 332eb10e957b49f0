/*
 * Scrapes news articles from web sites set up in the database, using a Firefox browser, and stages
 * them in SQL Server with downloaded images and thumbnails. A button click starts a worker that
 * reads how many pages exist. One worker per page number then looks up its number in the shared
 * Pages map and runs GetNews in an endless loop. GetNews loads each site's selectors, loads more
 * items until the collected dates fall outside the DaysCount window, and opens each article to
 * read its date, image, title and body, skipping links that LinkExist finds already stored.
 * GetData saves images and thumbnails under date folders and bulk inserts the batch through a
 * table-valued parameter.
 */
using Fizzler.Systems.HtmlAgilityPack;
using HtmlAgilityPack;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Remote;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using Image = System.Drawing.Image;

namespace RalriTro
{
  public partial class CaptureReader : Window
  {
    /// <summary>
    /// Read when the window is constructed, so a missing FirstServer or SecondServer key makes
    /// ToString throw and the window fails to construct. FirstServer serves every read and the
    /// first insert; SecondServer serves only the optional second insert.
    /// </summary>
    private string FirstServer = ConfigurationSettings.AppSettings["FirstServer"].ToString();
    private string SecondServer = ConfigurationSettings.AppSettings["SecondServer"].ToString();
    /// <summary>
    /// Maps each per-page worker to the page number it should scrape. Work_DoWork writes it and
    /// every MainWork_DoWork reads it on worker threads, so all access goes through
    /// lock(this.Pages).
    /// </summary>
    private Dictionary<BackgroundWorker, int> Pages = new Dictionary<BackgroundWorker, int>();

    public CaptureReader() => this.InitializeComponent();

    /// <summary>
    /// Moves the setup in Work_DoWork off the UI thread so the database read and worker creation do
    /// not freeze the window. Each click starts a new set of page workers that run alongside any
    /// already running.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      BackgroundWorker backgroundWorker = new BackgroundWorker();
      backgroundWorker.DoWork += new DoWorkEventHandler(this.Work_DoWork);
      backgroundWorker.WorkerReportsProgress = true;
      backgroundWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Reads the page count and starts one worker per page; this method returns as soon as the
    /// workers are started, without waiting for them.
    /// </summary>
    private void Work_DoWork(object sender, DoWorkEventArgs e)
    {
      int pagesCount = 0;
      // Only the last row's PagesCount is kept. With no rows pagesCount stays 0 and no page worker
      // starts.
      using (SqlDataReader sqlDataReader = SystemDAL.DB.ReaderCommand("GetNewsPapersCount", CommandType.StoredProcedure, this.FirstServer))
      {
        while (sqlDataReader.Read())
          pagesCount = Convert.ToInt32(sqlDataReader["PagesCount"].ToString());
      }
      // Pages are numbered from 1, so a count of 3 starts three workers for pages 1, 2 and 3, all
      // running at the same time.
      for (int pageNumber = 1; pageNumber <= pagesCount; ++pageNumber)
      {
        BackgroundWorker backgroundWorker = new BackgroundWorker();
        // The worker is registered before RunWorkerAsync is called, so MainWork_DoWork always
        // finds its own entry when it looks itself up.
        lock (this.Pages)
          this.Pages.Add(backgroundWorker, pageNumber);
        backgroundWorker.DoWork += new DoWorkEventHandler(this.MainWork_DoWork);
        backgroundWorker.WorkerReportsProgress = true;
        backgroundWorker.RunWorkerAsync();
      }
    }

    /// <summary>
    /// Gets the page number for the running worker by matching the sender against the Pages keys,
    /// then hands it to GetNews, which loops forever. If no key matches, page 0 is requested.
    /// </summary>
    private void MainWork_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        BackgroundWorker worker = (BackgroundWorker) sender;
        int pageNumber = 0;
        lock (this.Pages)
        {
          foreach (KeyValuePair<BackgroundWorker, int> page in this.Pages)
          {
            if (page.Key == worker)
            {
              pageNumber = page.Value;
              break;
            }
          }
        }
        this.GetNews(pageNumber);
      }
      catch (Exception ex)
      {
        // Only exceptions thrown out of GetNews reach this handler, and the message box is shown
        // from the worker thread.
        MessageBox.Show(ex.Message);
      }
    }

    /// <summary>
    /// Endless scrape loop for one page number. Each round re-reads the site list, so PageNumber
    /// and MoreCount changes made during a round are reset from the database in the next one. One
    /// Firefox driver is shared by all sites of a round and quit at its end. Exceptions inside are
    /// swallowed so the loop carries on.
    /// </summary>
    public void GetNews(int PageNumber)
    {
      while (true)
      {
        try
        {
          FirefoxDriver firefoxDriver = null;
          try
          {
            ArrayList arrayList = new ArrayList();
            // @PageNumber selects the group of site configurations this worker handles.
            arrayList.Add(new SqlParameter()
            {
              ParameterName = "@PageNumber",
              SqlDbType = SqlDbType.Int,
              SqlValue = PageNumber
            });
            List<Classes.ReaderSystem.Website> websiteList = new List<Classes.ReaderSystem.Website>();
            using (SqlDataReader sqlDataReader = SystemDAL.DB.Run_ReaderProcedure("GetNewsDepartments", arrayList, this.FirstServer))
            {
              while (sqlDataReader.Read())
              {
                // Each row becomes one Website holding the CSS selectors and flags that drive
                // navigation, loading and field extraction below. A row whose numeric or boolean
                // columns cannot be converted throws here, and the whole round is abandoned until
                // the next one.
                websiteList.Add(new Classes.ReaderSystem.Website()
                {
                  ClassId = Convert.ToInt32(sqlDataReader["ClassId"].ToString()),
                  Link = sqlDataReader["Link"].ToString(),
                  periodical = Convert.ToInt32(sqlDataReader["periodical"].ToString()),
                  MoreArticles = sqlDataReader["MoreArticles"].ToString(),
                  MoreArticles2 = sqlDataReader["MoreArticles2"].ToString(),
                  Script = sqlDataReader["Script"].ToString(),
                  BlockItem = sqlDataReader["BlockItem"].ToString(),
                  Attribute = sqlDataReader["Attribute"].ToString(),
                  ImageUrlSelector = sqlDataReader["ImageUrlSelector"].ToString(),
                  DefaultImage = sqlDataReader["DefaultImage"].ToString(),
                  TitleSelector = sqlDataReader["TitleSelector"].ToString(),
                  WriterSelector = sqlDataReader["WriterSelector"].ToString(),
                  BodySelector = sqlDataReader["BodySelector"].ToString(),
                  PublishDateSelector = sqlDataReader["PublishDateSelector"].ToString(),
                  AddToRemove = sqlDataReader["AddToRemove"].ToString(),
                  DateType = Convert.ToInt32(sqlDataReader["DateType"].ToString()),
                  MoreCount = Convert.ToInt32(sqlDataReader["MoreCount"].ToString()),
                  PageNumber = Convert.ToInt32(sqlDataReader["PageNumber"].ToString()),
                  IsButton = Convert.ToBoolean(sqlDataReader["IsButton"].ToString()),
                  IsDateAttr = Convert.ToBoolean(sqlDataReader["IsDateAttr"].ToString()),
                  IsPaging = Convert.ToBoolean(sqlDataReader["IsPaging"].ToString()),
                  Site = sqlDataReader["Site"].ToString(),
                  PublishDateFieldValue = sqlDataReader["PublishDateFieldValue"].ToString(),
                  ImageAttribute = sqlDataReader["ImageAttribute"].ToString(),
                  IsSinglePage = Convert.ToBoolean(sqlDataReader["IsSinglePage"].ToString()),
                  PageIncreasBy = Convert.ToInt32(sqlDataReader["PageIncreasBy"].ToString()),
                  DateFormat = sqlDataReader["DateFormat"].ToString(),
                  TimeZone = sqlDataReader["TimeZone"].ToString()
                });
              }
            }
            try
            {
              // If the driver cannot start, firefoxDriver is still null, so the Quit call in the
              // catch throws and the continue restarts the round from the database read.
              firefoxDriver = new FirefoxDriver();
            }
            catch
            {
              try
              {
                firefoxDriver.Quit();
                firefoxDriver.Dispose();
              }
              catch
              {
                continue;
              }
            }
            IWebElement webElement = null;
            HtmlNode htmlNode = null;
            string body = string.Empty;
            string dateText = string.Empty;
            bool nextPage = false;

            // Sites are handled one after another, in the order the procedure returned them, in
            // the same browser session. A failure on one site ends only that site.
            foreach (Classes.ReaderSystem.Website website in websiteList)
            {
              // nextPage is reset for each site, so a new site always starts on its configured
              // PageNumber.
              nextPage = false;
              try
              {
                FirefoxOptions firefoxOptions = new FirefoxOptions();
                FirefoxProfile profile = new FirefoxProfile();
                firefoxOptions.Profile = profile;
                RemoteSessionSettings sessionSettings = new RemoteSessionSettings(firefoxOptions);
                string profileDirectory = profile.ProfileDirectory;
                firefoxOptions.Profile.Clean();
                // For paged sites Link is a format string whose {0} receives PageNumber; a link
                // ending in "page={0}" with PageNumber 2 opens page 2.
                if (!website.IsPaging)
                  firefoxDriver.Navigate().GoToUrl(website.Link);
                else
                  firefoxDriver.Navigate().GoToUrl(string.Format(website.Link, website.PageNumber.ToString()));
                // Holds every link found for this site across all load passes; entries are filled
                // in place as their articles are read.
                List<Classes.ReaderSystem.News> news = new List<Classes.ReaderSystem.News>();
                // Each pass loads more items (by script, click or next page) and then reads the
                // list. The loop repeats only when the reading step sets loadMore.
                while (true)
                {
                  try
                  {
                    // On every pass, before loading more, removes the element whose id is
                    // AddToRemove; failures such as a missing element are ignored.
                    if (!string.IsNullOrEmpty(website.AddToRemove))
                      firefoxDriver.ExecuteScript("return document.getElementById('" + website.AddToRemove + "').remove();");
                  }
                  catch
                  {
                  }
                  if (!website.IsButton)
                  {
                    if (!website.IsPaging)
                    {
                      try
                      {
                        if (!string.IsNullOrEmpty(website.MoreArticles))
                        {
                          try
                          {
                            webElement = firefoxDriver.FindElement(By.CssSelector(website.MoreArticles));
                          }
                          catch (Exception ex)
                          {
                            webElement = firefoxDriver.FindElement(By.CssSelector(website.MoreArticles2));
                          }
                          // The script runs MoreCount + 1 times with a 5 second pause after each
                          // run. With MoreCount 2 it runs three times and waits 15 seconds. If
                          // neither MoreArticles nor MoreArticles2 matches, loading is skipped and
                          // the current items are read.
                          int num = 0;
                          while (true)
                          {
                            firefoxDriver.ExecuteScript(website.Script, webElement);
                            Thread.Sleep(5000);
                            if (num < website.MoreCount)
                              ++num;
                            else
                              break;
                          }
                        }
                      }
                      catch
                      {
                      }
                    }
                    else
                    {
                      // For paged sites, the page number is only advanced after a pass has set
                      // nextPage, meaning the collected dates were still recent. The first pass uses
                      // the configured PageNumber.
                      if (nextPage)
                        website.PageNumber += website.PageIncreasBy;
                      // Navigates on every pass, including the first, so the first pass reloads
                      // the page that was already opened with the same PageNumber.
                      firefoxDriver.Navigate().GoToUrl(string.Format(website.Link, website.PageNumber.ToString()));
                    }
                  }
                  else if (website.IsButton && !website.IsPaging)
                  {
                    try
                    {
                      // Button sites get one click per pass, on MoreArticles or else on
                      // MoreArticles2; more items come from repeating the pass. Sites that are
                      // both button and paged load nothing at this step.
                      firefoxDriver.FindElementByCssSelector(website.MoreArticles).Click();
                    }
                    catch
                    {
                      try
                      {
                        firefoxDriver.FindElementByCssSelector(website.MoreArticles2).Click();
                      }
                      catch (Exception ex)
                      {
                      }
                    }
                  }
                  // newsCount stores the link count from before this pass, so the code can tell
                  // later whether the pass found anything new.
                  bool loadMore = false;
                  int newsCount = news.Count;
                  // Repeats the read only after a stale element error (see the catch); every other
                  // path leaves after one run.
                  while (true)
                  {
                    try
                    {
                      HtmlDocument doc = null;
                      string ImageUrl = "";
                      System.DateTime publishDate = System.DateTime.Now;
                      string writer = string.Empty;
                      string link = string.Empty;

                      foreach (IWebElement element in firefoxDriver.FindElements(By.CssSelector(website.BlockItem)))
                      {
                        try
                        {
                          link = Uri.UnescapeDataString(element.GetAttribute(website.Attribute));
                          // Links are compared with https replaced by http, so the same article
                          // found under both schemes is stored once.
                          if (news.Count(x => x.Link.Replace("https", "http") == link.Replace("https", "http")) == 0)
                            news.Add(new Classes.ReaderSystem.News()
                            {
                              Link = Uri.UnescapeDataString(element.GetAttribute(website.Attribute))
                            });
                        }
                        catch (Exception ex)
                        {
                        }
                      }

                      // Only links without a PublishDate are opened, so articles read in an
                      // earlier pass are not fetched again.
                      foreach (Classes.ReaderSystem.News news1 in news.Where(x => x.PublishDate == null))
                      {
                        try
                        {
                          body = string.Empty;

                          // Skips a link when another entry with the same link already has both a
                          // body and a date.
                          if (news.Count(x => x.Link == news1.Link && !string.IsNullOrEmpty(x.Body) && x.PublishDate != null) != 0)
                            continue;
                          // https becomes http before the article is opened, and LinkExist and the
                          // insert receive this form of the link.
                          news1.Link = news1.Link.Replace("https", "http");
                          if (website.periodical == 2845)
                            news1.Link = news1.Link.Replace("#fragment-", "news.php?action=show&id=");

                          // The article is fetched through CaptureSystem.OpenDocument, separately
                          // from the Firefox session. All selectors below are applied to its html
                          // node.
                          doc = Classes.ReaderSystem.CaptureSystem.OpenDocument(news1.Link);

                          if (website.periodical != 2741)
                          {
                            htmlNode = HtmlNodeSelection.QuerySelector(doc.DocumentNode.ChildNodes["html"], website.PublishDateSelector);
                            // With IsDateAttr the date comes from the attribute named by
                            // PublishDateFieldValue, with T replaced by a space, so
                            // yyyy-MM-ddTHH:mm becomes yyyy-MM-dd HH:mm. Otherwise the element
                            // text is used, with line breaks, non-breaking space entities and the
                            // Arabic comma removed.
                            dateText = website.IsDateAttr ? htmlNode.Attributes[website.PublishDateFieldValue].Value.Replace("T", " ") : HtmlNodeSelection.QuerySelector(doc.DocumentNode.ChildNodes["html"], website.PublishDateSelector).InnerText.Replace("\n", "").Replace("&nbsp;", " ").Replace("،", "");

                            // Cleanups for each site follow, chosen by periodical. They turn local
                            // words into tokens that DateFormat can parse: day names become
                            // English or are dropped, month names become numbers, and for some
                            // sites single letters become AM or PM.
                            if (website.periodical == 2652)
                              dateText = dateText.Replace(" بتوقيت أبوظبي", "").Replace(" -", "").Replace("آخر تحديث ", "");
                            else if (website.periodical == 2873 || website.periodical == 2589 || website.periodical == 1125 || website.periodical == 2817 || website.periodical == 2732 || website.periodical == 2718 || website.periodical == 2852 || website.periodical == 2962 || website.periodical == 2847 || website.periodical == 2605 || website.periodical == 2864)
                            {
                              if (website.periodical == 2732)
                                dateText = dateText.Replace("الخميس", "Thursday").Replace("الجمعة", "Friday").Replace("السبت", "Saturday").Replace("الاحد", "Sunday").Replace("الأحد", "Sunday").Replace("الاثنين", "Monday").Replace("الثلاثاء", "Tuesday").Replace("الأربعاء", "wednesday").Replace("الاربعاء", "wednesday");
                              else if (website.periodical == 2847)
                                dateText = dateText.Split('|')[1].Replace(" - ", "/").Replace("يناير", "1").Replace("فبراير", "2").Replace("مارس", "3").Replace("ابريل", "4").Replace("مايو", "5").Replace("يونيو", "6").Replace("يوليو", "7").Replace("أغسطس", "8").Replace("اغسطس", "8").Replace("سبتمبر", "9").Replace("أكتوبر", "10").Replace("اكتوبر", "10").Replace("نوفمبر", "11").Replace("ديسمبر", "12").Replace("م", "").Replace("ص", "").Replace("  ", " ");
                              else if (website.periodical == 2873)
                              {
                                // Month names between spaces become slash-separated numbers and
                                // day names are dropped, so a day, a month name and a year read as
                                // day/month/year. The digits are then converted to Western digits.
                                dateText = dateText.Replace(" يناير ", "/1/").Replace(" فبراير ", "/2/").Replace(" مارس ", "/3/")
                                  .Replace(" إبريل ", "/4/").Replace(" ابريل ", "/4/").Replace(" أبريل ", "/4/")
                                  .Replace(" مايو ", "/5/").Replace(" يونيو ", "/6/").Replace(" يوليو ", "/7/")
                                  .Replace(" أغسطس ", "/8/").Replace(" اغسطس ", "/8/").Replace(" سبتمبر ", "/9/")
                                  .Replace(" أكتوبر ", "/10/").Replace(" اكتوبر ", "/10/").Replace(" نوفمبر ", "/11/").Replace(" ديسمبر ", "/12/")
                                  .Replace("الخميس", "").Replace("الجمعة", "").Replace("السبت", "").Replace("الاحد", "").Replace("الأحد", "")
                                  .Replace("الاثنين", "").Replace("الإثنين", "").Replace("الثلاثاء", "").Replace("الأربعاء", "").Replace("الاربعاء", "");
                                dateText = Classes.ReaderSystem.DateAndNumbers.ConvertToWesternArabicNumerals(dateText);
                                dateText = dateText.Replace("م", "PM").Replace("ص", "AM");
                              }
                              // The cleaned text is parsed once below with website.DateFormat.
                            }

                            // For this site the text is a Hijri date. Month names become -n-
                            // numbers, day and time words are removed, and the spaces around
                            // hyphens are closed. The second space-separated token is then parsed
                            // as d-M-yyyy with the ar-SA culture set to HijriCalendar, which gives
                            // the Gregorian DateTime.
                            if (website.periodical == 2886)
                            {
                              CultureInfo cultureInfo = new CultureInfo("ar-SA");
                              dateText = dateText.Replace(" جمادى الآخرة ", "-6-").Replace("محرم", "-1-").Replace("صفر", "-2-")
                                .Replace("ربيع اول", "-3-").Replace("ربيع أول", "-3-").Replace("ربيع الاول", "-3-").Replace("ربيع الأول", "-3-")
                                .Replace("ربيع ثانى", "-4-").Replace("ربيع الثانى", "-4-")
                                .Replace("جمادى الاولى", "-5-").Replace("جمادى الآول", "-5-").Replace("جمادى الأولى", "-5-").Replace("جمادى اول", "-5-")
                                .Replace("جمادي الأول", "-5-").Replace("جمادى أول", "-5-").Replace("جمادى الاول", "-5-").Replace("جمادى الأول", "-5-")
                                .Replace("جمادى الاخرة", "-6-").Replace("جمادى الآخر", "-6-").Replace("جمادى الأخرة", "-6-").Replace("جمادى ثانى", "-6-").Replace("جمادى الثانى", "-6-")
                                .Replace("رجب", "-7-").Replace("شعبان", "-8-").Replace("رمضان", "-9-").Replace("شوال", "-10-")
                                .Replace("ذو القعدة", "-11-").Replace("ذى القعدة", "-11-").Replace("ذو الحجة", "-12-").Replace("ذى الحجة", "-12-");
                              dateText = dateText.Replace("مساءً", " ").Replace("صباحًا", " ");
                              dateText = dateText.Replace("الخميس", "").Replace("الجمعة", "").Replace("السبت", "").Replace("الاحد", "").Replace("الأحد", "")
                                .Replace("الاثنين", "").Replace("الأثنين", "").Replace("الثلاثاء", "").Replace("الأربعاء", "").Replace("الاربعاء", "")
                                .Replace(" -", "-").Replace("- ", "-");
                              // Index 1 expects a token before the date. Text with no space
                              // throws, so the article is skipped and its PublishDate stays empty.
                              dateText = dateText.Split(' ')[1];
                              cultureInfo.DateTimeFormat.Calendar = new HijriCalendar();
                              dateText = System.DateTime.ParseExact(dateText, "d-M-yyyy", cultureInfo).ToString();
                            }
                            else
                            {
                              // Text that does not match DateFormat throws. The article then gets
                              // no PublishDate, so it is neither inserted nor counted as the last
                              // date. A parsed value goes back to a string in the current culture
                              // for GetDate.
                              dateText = System.DateTime.ParseExact(dateText, website.DateFormat, CultureInfo.InvariantCulture).ToString();
                            }
                            try
                            {
                              // If GetDate fails, publishDate keeps its last value: the previous
                              // article's date in this pass, or the current time if no earlier
                              // article set one.
                              publishDate = Classes.ReaderSystem.DateAndNumbers.GetDate(website.DateType, dateText);
                            }
                            catch (Exception ex)
                            {
                            }
                          }
                          else
                          {
                            string[] linkParts = news1.Link.Split('/');
                            publishDate = new System.DateTime(int.Parse(linkParts[3]), int.Parse(linkParts[4]), int.Parse(linkParts[5]));
                          }
                          // From this point PublishDate is set, so the article is not opened again
                          // even if later steps fail or skip it.
                          news1.PublishDate = publishDate.ToString();
                          // Links already in the database keep a date but no body. They still
                          // count for the DaysCount check but never reach GetData.
                          if (this.LinkExist(news1.Link, website.periodical))
                            continue;
                          try
                          {
                            // A missing selector match or attribute throws and falls back to
                            // DefaultImage, the same as an empty value.
                            ImageUrl = HtmlNodeSelection.QuerySelector(doc.DocumentNode.ChildNodes["html"], website.ImageUrlSelector).Attributes[website.ImageAttribute].Value;
                            if (ImageUrl == "")
                              ImageUrl = website.DefaultImage;
                          }
                          catch
                          {
                            ImageUrl = website.DefaultImage;
                          }
                          // Skips the article when an entry with the same link already carries
                          // this image URL.
                          if (news.Count(x => x.Link == news1.Link.Replace("https", "http") && x.ImageUrl == ImageUrl) == 0)
                          {
                            if (website.BodySelector != "")
                            {
                              // The body is the text of every node matching BodySelector, each
                              // followed by a newline. An empty BodySelector leaves the body
                              // empty, so the article is filtered out before GetData.
                              foreach (HtmlNode node in HtmlNodeSelection.QuerySelectorAll(doc.DocumentNode.ChildNodes["html"], website.BodySelector))
                                body = string.Format("{0}{1}\n", body, node.InnerText);
                            }
                            // A missing title node throws here, leaving the article with a date
                            // but no body.
                            news1.Title = HtmlNodeSelection.QuerySelector(doc.DocumentNode.ChildNodes["html"], website.TitleSelector).InnerText;
                            news1.ImageUrl = ImageUrl;
                            news1.Writer = writer;
                            news1.Body = body;
                            // The fields below are fixed values for captured items. PostedDate is
                            // the capture time in the current culture's format.
                            news1.PostedDate = DateTime.Now.ToString();
                            news1.Periodical = website.periodical;
                            news1.ClassID = website.ClassId;
                            news1.CreatedUser = "capture";
                            news1.Approved = true;
                            news1.EntryCode = Guid.NewGuid();
                            news1.Image1 = "";
                            news1.Image2 = "";
                            news1.VideoUrl = "";
                            news1.Viewed = 1;
                            news1.CountryId = 682;
                          }
                          else
                            continue;
                        }
                        catch (Exception ex)
                        {
                        }
                      }

                      // The date of the last collected link decides whether more articles are
                      // loaded. If it is still within the window set by the DaysCount setting,
                      // this site loads another batch. DaysCount is added to today, so it must be
                      // zero or negative to reach back in time: with -2 on the 10th, anything
                      // dated before the 8th counts as old. Links whose PublishDate is not set,
                      // because they failed to open or parse, are passed over. If no link has a
                      // date, an exception is thrown and handled by the outer catch.
                      System.DateTime lastDate = System.DateTime.Parse(news.Select(x => x.PublishDate).Last(x => x != null));
                      // DaysCount is parsed on every pass, so a missing or non-numeric setting
                      // ends this site through the catch below.
                      bool isOld = lastDate.Date < System.DateTime.Now.Date.AddDays(int.Parse(ConfigurationSettings.AppSettings["DaysCount"]));

                      if (!isOld)
                      {
                        if (website.IsButton && !website.IsPaging)
                        {
                          ++website.MoreCount;
                        }
                        // nextPage makes the next pass add PageIncreasBy to PageNumber; PageNumber
                        // 1 with a step of 1 becomes 2.
                        if (website.IsPaging)
                          nextPage = true;
                        // Sites marked IsSinglePage, and rounds that collected no new link, are
                        // not loaded further. They go straight to GetData even when their dates
                        // are recent.
                        if (!website.IsSinglePage && news.Count > newsCount)
                        {
                          // loadMore sends control back to the outer pass to load another batch.
                          // GetData is not called yet, so items pile up in news until the dates
                          // are old or a pass adds no link.
                          loadMore = true;
                          break;
                        }
                      }
                      // Only articles that got a body are sent. Skipped, existing or failed links
                      // are left out.
                      List<Classes.ReaderSystem.News> getNews = news.Where(x => !string.IsNullOrEmpty(x.Body)).ToList();
                      // GetData is called once for each site in each round, with everything
                      // collected for that site; its result string is not checked.
                      this.GetData(getNews, website.DateType, website.Site, website.DateFormat);
                      break;
                    }
                    catch (Exception ex)
                    {
                      // A stale element error repeats the read step without loading more. Any
                      // other error ends this site, because loadMore stays false.
                      if (ex.Message.ToLower().Contains("the element is not attached to the dom"))
                        continue;
                      break;
                    }
                  }
                  if (!loadMore)
                    break;
                }
              }
              catch (Exception ex)
              {
              }
            }
          }
          catch (Exception ex)
          {
          }
          // The browser is closed after all sites of the round, before the outer loop starts a new
          // round with a new driver.
          try
          {
            firefoxDriver.Quit();
            firefoxDriver.Dispose();
          }
          catch
          {
          }
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Saves each article's image and a 150x120 thumbnail, builds InsertedNews rows, and bulk
    /// inserts them. Articles whose image cannot be fetched, decoded or saved, or whose dates
    /// cannot be parsed, are dropped without notice. Returns "OK = true" after the insert and "OK =
    /// false" if the insert or the setup throws.
    /// </summary>
    public string GetData(
      List<Classes.ReaderSystem.News> getNews,
      int DateType,
      string website,
      string Dateformat)
    {
      try
      {
        List<Classes.ReaderSystem.InsertedNews> insertedNewsList = new List<Classes.ReaderSystem.InsertedNews>();
        using (new Classes.ReaderSystem.InsertedNews())
        {
          string imageUrl = "";
          string imageFile = "";
          string imageFolder = ConfigurationSettings.AppSettings["ImageFolder"];
          string thumbFolder = ConfigurationSettings.AppSettings["ThumbImageFolder"];
          using (List<Classes.ReaderSystem.News>.Enumerator enumerator = getNews.GetEnumerator())
          {
            while (enumerator.MoveNext())
            {
              Classes.ReaderSystem.News current = enumerator.Current;
              try
              {
                imageFolder = ConfigurationSettings.AppSettings["ImageFolder"];
                thumbFolder = ConfigurationSettings.AppSettings["ThumbImageFolder"];
                // Reduces the Site value to a bare host string by removing "/ar" and every slash,
                // so host/ar/ becomes host. Repeating this for each item changes nothing after the
                // first time.
                website = website.Replace("/ar", "").Replace("/", "");
                // For periodical 2817 a fixed prefix is cut from the stored image URL. For 2962,
                // 2864 and 2845 the URL is used as stored.
                if (current.Periodical == 2817)
                  imageUrl = current.ImageUrl.Replace("http://riyadhpost.live#", "");
                if (current.Periodical == 2962 || current.Periodical == 2864 || current.Periodical == 2845)
                  imageUrl = current.ImageUrl;
                if (current.Periodical != 2845 && current.Periodical != 2817 && current.Periodical != 2962 && current.Periodical != 2864)
                  imageUrl = current.ImageUrl.StartsWith("data:image") ? current.ImageUrl : (current.ImageUrl.Contains(website) ? current.ImageUrl : "http://" + website + current.ImageUrl);
                // A new GUID names the file, so two articles never overwrite each other's images.
                string imageName = System.Guid.NewGuid().ToString();
                // Folders follow the publish date. For day 5 of March in year Y, the image goes to
                // ImageFolder/Filterd_News/Y/Y-03-05/newsimages/ and the thumbnail to the matching
                // smallimages folder; month and day are padded to two digits.
                string dateFolder = System.DateTime.Parse(current.PublishDate).Year.ToString() + "-" + System.DateTime.Parse(current.PublishDate).Month.ToString("00") + "-" + System.DateTime.Parse(current.PublishDate).Day.ToString("00");
                string newsImagesFolder = imageFolder + "/Filterd_News/" + System.DateTime.Parse(current.PublishDate).Year.ToString() + "/" + dateFolder + "/newsimages/";
                string smallImagesFolder = thumbFolder + "/Filterd_News/" + System.DateTime.Parse(current.PublishDate).Year.ToString() + "/" + dateFolder + "/smallimages/";
                if (!Directory.Exists(newsImagesFolder))
                  Directory.CreateDirectory(newsImagesFolder);
                if (!Directory.Exists(smallImagesFolder))
                  Directory.CreateDirectory(smallImagesFolder);

                imageFile = imageName + ".jpg";

                // The download writes the .jpg into newsImagesFolder, and the file is then loaded
                // back from that path. If nothing was written, FromFile throws and the article is
                // skipped.
                CaptureReader.DownloadRemoteImageFile(imageUrl, imageName, newsImagesFolder);
                using Image image1 = Image.FromFile(newsImagesFolder + imageFile);
                using (Image image2 = CaptureReader.ResizeImage(image1, 150, 120))
                  image2.Save(smallImagesFolder + imageFile);
                // When OnlyFilter is "false", the full image and a new thumbnail are also written
                // to newsimages and smallimages folders directly under the configured roots.
                // Otherwise images go only into the dated folders.
                if (ConfigurationSettings.AppSettings["OnlyFilter"] == "false")
                {
                  newsImagesFolder = ConfigurationSettings.AppSettings["ImageFolder"] + "newsimages/";
                  smallImagesFolder = ConfigurationSettings.AppSettings["ThumbImageFolder"] + "smallimages/";
                  if (!Directory.Exists(newsImagesFolder))
                    Directory.CreateDirectory(newsImagesFolder);
                  if (!Directory.Exists(smallImagesFolder))
                    Directory.CreateDirectory(smallImagesFolder);
                  image1.Save(newsImagesFolder + imageFile);
                  using (Image image2 = CaptureReader.ResizeImage(image1, 150, 120))
                    image2.Save(smallImagesFolder + imageFile);
                }
                // Line breaks are removed before Convert.ToDateTime, which parses in the current
                // culture.
                current.PublishDate = current.PublishDate.Replace("\n", "");
                // imageurl keeps the scraped URL, while image1 holds only the local file name that
                // the full image and the thumbnail share.
                insertedNewsList.Add(new Classes.ReaderSystem.InsertedNews()
                {
                  Title = current.Title,
                  body = current.Body,
                  imageurl = current.ImageUrl,
                  image1 = imageFile,
                  Link = current.Link,
                  periodical = current.Periodical,
                  ClassID = current.ClassID,
                  PostedDate = Convert.ToDateTime(current.PostedDate),
                  PublishDate = Convert.ToDateTime(current.PublishDate),
                  approved = current.Approved,
                  countryId = current.CountryId,
                  createduser = current.CreatedUser,
                  videourl = current.VideoUrl,
                  Writer = current.Writer,
                  viewed = current.Viewed,
                  gencode = 15082560L
                });
              }
              catch (Exception ex)
              {
              }
            }
          }
          // The whole batch goes in one procedure call per server, and an empty list is still
          // sent.
          SystemDAL.DB.Run_ProcedureWithTable<Classes.ReaderSystem.InsertedNews>("sp_InsertNewsTempStaging_4DataEntry_ByTVP", "@NewsListParameterTVP", insertedNewsList, this.FirstServer);
          // A missing InsertServer2 key throws after the first insert has run, and the method
          // returns "OK = false".
          if (ConfigurationSettings.AppSettings["InsertServer2"].ToString() == "true")
            SystemDAL.DB.Run_ProcedureWithTable<Classes.ReaderSystem.InsertedNews>("sp_InsertNewsTempStaging_4DataEntry_ByTVP", "@NewsListParameterTVP", insertedNewsList, this.SecondServer);
        }
        return "OK = true";
      }
      catch (Exception ex)
      {
        return "OK = false";
      }
    }

    /// <summary>
    /// Returns true when GetNewsIDByNewsLink yields any row for this link and periodical. Only
    /// periodical 1121 gets the https to http change here.
    /// </summary>
    private bool LinkExist(string Link, int periodical)
    {
      if (periodical == 1121 && Link.Contains("https"))
        Link = Link.Replace("https", "http");
      ArrayList arrayList = new ArrayList();
      arrayList.Add(new SqlParameter()
      {
        ParameterName = "@Link",
        SqlDbType = SqlDbType.NVarChar,
        SqlValue = Link
      });
      arrayList.Add(new SqlParameter()
      {
        ParameterName = "@PeriodicalID",
        SqlDbType = SqlDbType.Int,
        SqlValue = periodical
      });
      using (SqlDataReader sqlDataReader = SystemDAL.DB.Run_ReaderProcedure("GetNewsIDByNewsLink", arrayList, this.FirstServer))
      {
        if (sqlDataReader.HasRows)
          return true;
        return false;
      }
    }

    /// <summary>
    /// Replaces each Unicode decimal digit with its Western digit through its numeric value; an
    /// Arabic-Indic five becomes "5", and other characters pass through unchanged. The double from
    /// GetNumericValue prints without a decimal part for whole digits.
    /// </summary>
    private string toEnglishNumber(string input)
    {
      string str = "";
      for (int index = 0; index < input.Length; ++index)
      {
        if (char.IsDigit(input[index]))
          str += char.GetNumericValue(input, index).ToString();
        else
          str += input[index].ToString();
      }
      return str;
    }

    /// <summary>
    /// Downloads an image and saves it in JPEG format as folder + ImageName + ".jpg". When the
    /// status is 200, 301 or 302 and the content type is an image or octet-stream, the response
    /// stream is decoded directly; otherwise the URL is fetched again with WebClient and decoded
    /// anyway. Data that cannot be decoded as an image throws, and GetData drops the article.
    /// </summary>
    private static void DownloadRemoteImageFile(string uri, string ImageName, string folder)
    {
      HttpWebRequest webRequest = (HttpWebRequest) WebRequest.Create(uri);
      using HttpWebResponse response = (HttpWebResponse) webRequest.GetResponse();
      if ((response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.MovedPermanently || response.StatusCode == HttpStatusCode.Found) && (response.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase) || response.ContentType.EndsWith("octet-stream", StringComparison.OrdinalIgnoreCase)))
      {
        using (Stream responseStream = response.GetResponseStream())
        {
          using Bitmap bitmap = new Bitmap(responseStream);
          if (bitmap != null)
            bitmap.Save(folder + ImageName + ".jpg", ImageFormat.Jpeg);
        }
      }
      else
      {
        using WebClient webClient = new WebClient();
        using Stream stream = webClient.OpenRead(uri);
        using Bitmap bitmap1 = new Bitmap(stream);
        if (bitmap1 != null)
          bitmap1.Save(folder + ImageName + ".jpg", ImageFormat.Jpeg);
        stream.Flush();
        stream.Close();
        webClient.Dispose();
      }
    }

    /// <summary>
    /// Draws the image stretched to exactly width by height, without keeping the aspect ratio. A
    /// 600x400 image drawn into 150x120 is scaled by 0.25 across and 0.3 down. The caller owns the
    /// returned bitmap and must dispose it.
    /// </summary>
    public static Bitmap ResizeImage(Image image, int width, int height)
    {
      Rectangle destRect = new Rectangle(0, 0, width, height);
      Bitmap bitmap = new Bitmap(width, height);
      // Keeps the source DPI, so the thumbnail reports the same resolution as the original.
      bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
      using (Graphics graphics = Graphics.FromImage(bitmap))
      {
        // SourceCopy overwrites pixels instead of blending them, which suits drawing onto a new
        // blank bitmap.
        graphics.CompositingMode = CompositingMode.SourceCopy;
        graphics.CompositingQuality = CompositingQuality.HighQuality;
        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        graphics.SmoothingMode = SmoothingMode.HighQuality;
        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        using (ImageAttributes imageAttr = new ImageAttributes())
        {
          // TileFlipXY mirrors the edge pixels during interpolation, so the borders do not fade
          // toward transparent.
          imageAttr.SetWrapMode(WrapMode.TileFlipXY);
          graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttr);
        }
      }
      return bitmap;
    }

    /// <summary>
    /// Sends data as a UTF-8, form-encoded POST body and reads the whole reply only to finish the
    /// request; the reply text is thrown away. Any failure returns "OK = false" instead of
    /// throwing.
    /// </summary>
    public string Post(string url, string data)
    {
      try
      {
        byte[] bytes = Encoding.UTF8.GetBytes(data);
        HttpWebRequest webRequest = (HttpWebRequest) WebRequest.Create(url);
        webRequest.Method = "POST";
        webRequest.ContentType = "application/x-www-form-urlencoded";
        // ContentLength is the byte count of the UTF-8 data, not the character count, so non-ASCII
        // text is sized correctly.
        webRequest.ContentLength = bytes.Length;
        Stream requestStream = webRequest.GetRequestStream();
        requestStream.Write(bytes, 0, bytes.Length);
        requestStream.Close();
        using WebResponse response = webRequest.GetResponse();
        using StreamReader reader = new StreamReader(response.GetResponseStream());
        reader.ReadToEnd();
        return "OK = true";
      }
      catch (Exception ex)
      {
        return "OK = false";
      }
    }
  }
}
