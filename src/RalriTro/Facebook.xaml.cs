/*
 * Shows a window whose button handler creates a Facebook SDK client with no access token set and
 * sends one Graph API Get request for a named page, keeping the returned object in a local.
 */
using Facebook;
using System.Windows;
using System.Windows.Controls;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace RalriTro
{
    /// <summary>
    /// Interaction logic for Facebook.xaml
    /// </summary>
    public partial class Facebook : Window
    {
        public Facebook()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FacebookClient fb = new FacebookClient();

            object feeds = fb.Get("examplepage");
        }
    }
}
