namespace RevitPlugin.UI.View
{
    using RevitPlugin.Utility;
    using System;
    using System.IO;
    using System.Net;
    using System.Windows;
    using System.Linq;
    using System.Text;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using System.Diagnostics;
    using System.Reflection;
    using System.Security.Cryptography;
    using Egnyte.Api;
    using Newtonsoft.Json;
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            MainImage.Source = GetBitmapImage(StringResources.EgnyteLogo);
            var assembly = Assembly.GetExecutingAssembly();
            assemblyVer.Text = "Version : " + assembly.GetName().Version.ToString();
            // The build date is the plugin file's last write time, converted from UTC to one fixed
            // zone rather than the user's. FindSystemTimeZoneById throws if that zone id is not on
            // the machine.
            var convertedtime = TimeZoneInfo.ConvertTimeFromUtc(File.GetLastWriteTimeUtc(assembly.Location), TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"));
            assemblyDate.Text = "Build Date : " + convertedtime.ToString("dd MMM yy");
        }

        /// <summary>
        /// On any failure the exception is logged and the uninitialised image is still returned, so
        /// the window opens without a logo.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage GetBitmapImage(string path)
        {
            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                using (var fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = fileStream;
                    // OnLoad reads the whole stream during EndInit, so the image stays usable
                    // after the using block disposes the stream.
                    bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                }
            }
            catch (System.Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            return bitmapImage;
        }

        /// <summary>
        /// Reads the manifest from the update location and opens the latest installer through the
        /// shell. A failed download, parse or start is only logged.
        /// </summary>
        private void Hyperlink_RequestNavigate_Update(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.UriBuilder manifestUri = new System.UriBuilder(OtaUpdater.cdnPath + "/manifest.json");
                WebClient webClient = new WebClient();
                ManifestData manifest = Newtonsoft.Json.JsonConvert.DeserializeObject<ManifestData>(webClient.DownloadString(manifestUri.Uri));
                Process.Start(OtaUpdater.cdnPath + "/" + manifest.MsiLatestVersion);
            }
            catch (Exception exception)
            {
                LogManager.Instance.AddExceptionInLog(exception);
            }
        }
        private void Hyperlink_RequestNavigate_Docs(object sender, RequestNavigateEventArgs e)
        {

            try
            {
                // A failure to start the browser is ignored without logging.
                Process.Start("www.egnyte.com");
            }
            catch (Exception)
            {
            }

        }
    }
}
