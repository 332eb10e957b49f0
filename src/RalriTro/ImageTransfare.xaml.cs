/*
 * Copies news images into a folder tree arranged by date and records, page by page, whether each
 * image is present. A button click starts a background worker. The worker reads the folders, year
 * and cutoff date from the window and asks a stored procedure for the page count. For each page it
 * loads news rows, creates the day folders and copies missing images from the source newsimages
 * folder. It then sends the page's results back as one table parameter. Any exception outside the
 * per-file copy ends the whole run in a message box.
 */
namespace RalriTro
{
    using RalriTro.Classes;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public partial class ImageTransfare : Window
    {
        /// <summary>
        /// Read from app settings when the window is built, so a missing FirstServer key makes
        /// construction throw.
        /// </summary>
        private string FirstServer = ConfigurationSettings.AppSettings["FirstServer"].ToString();

        public ImageTransfare()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Runs the transfer off the UI thread; each click starts a separate worker.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(this.Work_DoWork);
            worker.WorkerReportsProgress = true;
            worker.RunWorkerAsync();
        }

        private void Work_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                {
                    List<FilterdImages> theNews = new List<FilterdImages>();
                    SqlDataReader reader;
                    ArrayList parameters;
                    // WPF controls can only be read on their own thread, so each input is fetched
                    // through Dispatcher.Invoke.
                    string sourceFolder = this.Dispatcher.Invoke(() => this.SourceFolder_txt.Text);
                    string destinationFolder = this.Dispatcher.Invoke(() => this.DistinationFolder_txt.Text);
                    string year = this.Dispatcher.Invoke(() => this.Year_txt.Text);
                    string dateFolder = "";
                    string path = "";
                    string destinationImage = "";
                    string sourceImage = "";
                    // Value throws InvalidOperationException when no date is picked; the outer
                    // catch shows that message and nothing is copied.
                    DateTime lastDate = this.Dispatcher.Invoke(() => this.LastDate_txt.SelectedDate).Value;
                    int pageNumber = 1;
                    int pagesCount = 0;
                    ArrayList countParameters = new ArrayList {
                        new SqlParameter { ParameterName = "Year", SqlValue = int.Parse(year), SqlDbType = SqlDbType.Int },
                        new SqlParameter { ParameterName = "LastDate", SqlValue = lastDate, SqlDbType = SqlDbType.Date }
                    };
                    // If the procedure returns several rows, the last one wins; with no rows
                    // pagesCount stays 0 and the page loop never runs.
                    using (reader = SystemDAL.DB.Run_ReaderProcedure("GetNewsImageToFilter_Count", countParameters, this.FirstServer))
                    {
                        while (reader.Read())
                        {
                            pagesCount = int.Parse(reader[0].ToString());
                        }
                    }
                    // Pages run from 1 through pagesCount inclusive, so a count of 3 runs pages 1,
                    // 2 and 3, each saved before the next is fetched.
                    while (pagesCount >= pageNumber)
                    {
                        theNews = new List<FilterdImages>();
                        parameters = new ArrayList {
                            new SqlParameter { ParameterName = "PageNumber", SqlValue = pageNumber, SqlDbType = SqlDbType.Int },
                            new SqlParameter { ParameterName = "Year", SqlValue = int.Parse(year), SqlDbType = SqlDbType.Int },
                            new SqlParameter { ParameterName = "LastDate", SqlValue = lastDate, SqlDbType = SqlDbType.Date }
                        };
                        using (reader = SystemDAL.DB.Run_ReaderProcedure("GetNewsImageToFilter", parameters, this.FirstServer))
                            {
                                while (reader.Read())
                                {
                                // A null or unparsable PublishDate throws here and ends the whole
                                // run.
                                theNews.Add(new FilterdImages
                                {
                                    NewsID = long.Parse(reader["ID"].ToString()),
                                    PublishDate = DateTime.Parse(reader["PublishDate"].ToString()),
                                    Image = reader["image1"].ToString()
                                });
                                }
                            }
                        foreach (FilterdImages images in theNews)
                        {
                            // Month and day are zero-padded, so month 3 and day 7 of year Y give
                            // the day folder Y-03-07 under destination\Y.
                            dateFolder = images.PublishDate.Year.ToString() + "-" + images.PublishDate.Month.ToString("00") + "-" + images.PublishDate.Day.ToString("00");
                            path = destinationFolder + @"\" + images.PublishDate.Year.ToString() + @"\" + dateFolder;
                            // CreateDirectory also builds any missing year and day folders above
                            // the subfolder.
                            if (!Directory.Exists(path + @"\newsimages"))
                            {
                                Directory.CreateDirectory(path + @"\newsimages");
                            }
                            if (!Directory.Exists(path + @"\smallimages"))
                            {
                                Directory.CreateDirectory(path + @"\smallimages");
                            }
                            try
                            {
                                sourceImage = sourceFolder + @"\newsimages\" + images.Image;
                                destinationImage = path + @"\newsimages\" + images.Image;
                                // An existing destination file is never overwritten, so rerunning
                                // the same range skips images already copied.
                                if (!File.Exists(destinationImage) && File.Exists(sourceImage))
                                {
                                    File.Copy(sourceImage, destinationImage);
                                }
                                // Status shows whether the image is at the destination after this
                                // step, whether it was just copied or already there; a missing
                                // source with no earlier copy gives false.
                                if (File.Exists(destinationImage))
                                {
                                    images.Status = true;
                                }
                                else
                                {
                                    images.Status = false;
                                }
                            }
                            catch
                            {
                                // A file error marks only this image as failed and the rest of the
                                // page goes on.
                                images.Status = false;
                            }
                            images.CreatedDate = DateTime.Now;
                        }
                        // The whole page, successes and failures alike, goes to InsertImageFilter
                        // in one call.
                        SystemDAL.DB.Run_ProcedureWithTable<FilterdImages>("InsertImageFilter", "ImageFilter", theNews, this.FirstServer);
                        pageNumber++;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
