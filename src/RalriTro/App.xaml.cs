using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RalriTro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The first argument names the window to open (MainWindow, ImageTransfare, Facebook or
        /// CaptureReader); without one the capture window opens.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length > 0)
                this.StartupUri = new Uri(e.Args[0] + ".xaml", UriKind.Relative);
            base.OnStartup(e);
        }
    }
}
