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
        private string FirstServer = ConfigurationSettings.AppSettings["FirstServer"].ToString();

        public ImageTransfare()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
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
                    string str = base.Dispatcher.Invoke(() => this.SourceFolder_txt.Text);
                    string str2 = base.Dispatcher.Invoke(() => this.DistinationFolder_txt.Text);
                    string year = base.Dispatcher.Invoke(() => this.Year_txt.Text);
                    string str3 = "";
                    string path = "";
                    string str5 = "";
                    string str6 = "";
                    DateTime? selectedDate = base.Dispatcher.Invoke(() => this.LastDate_txt.SelectedDate);
                    DateTime time = selectedDate.Value;
                    int num = 1;
                    int num2 = 0;
                    string requestUri = "GetNewsImageToFilter_Count";
                    ArrayList list2 = new ArrayList {
                        new SqlParameter { ParameterName = "Year", SqlValue = int.Parse(year), SqlDbType = SqlDbType.Int },
                        new SqlParameter { ParameterName = "LastDate", SqlValue = time, SqlDbType = SqlDbType.Date }
                    };
                    using (reader = SystemDAL.DB.Run_ReaderProcedure(requestUri, list2, this.FirstServer))
                    {
                        while (reader.Read())
                        {
                            num2 = int.Parse(reader[0].ToString());
                        }
                    }
                    while (num2 >= num)
                    {
                        theNews = new List<FilterdImages>();
                        parameters = new ArrayList {
                            new SqlParameter { ParameterName = "PageNumber", SqlValue = num, SqlDbType = SqlDbType.Int },
                            new SqlParameter { ParameterName = "Year", SqlValue = int.Parse(year), SqlDbType = SqlDbType.Int },
                            new SqlParameter { ParameterName = "LastDate", SqlValue = time, SqlDbType = SqlDbType.Date }
                        };
                        using (reader = SystemDAL.DB.Run_ReaderProcedure("GetNewsImageToFilter", parameters, this.FirstServer))
                            {
                                while (reader.Read())
                                {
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
                            str3 = images.PublishDate.Year.ToString() + "-" + images.PublishDate.Month.ToString("00") + "-" + images.PublishDate.Day.ToString("00");
                            path = str2 + @"\" + images.PublishDate.Year.ToString() + @"\" + str3;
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
                                str6 = str + @"\newsimages\" + images.Image;
                                str5 = path + @"\newsimages\" + images.Image;
                                if (!File.Exists(str5) && File.Exists(str6))
                                {
                                    File.Copy(str6, str5);
                                }
                                if (File.Exists(str5))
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
                                images.Status = false;
                            }
                            images.CreatedDate = DateTime.Now;
                        }
                        SystemDAL.DB.Run_ProcedureWithTable<FilterdImages>("InsertImageFilter", "ImageFilter", theNews, this.FirstServer);
                        num++;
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
