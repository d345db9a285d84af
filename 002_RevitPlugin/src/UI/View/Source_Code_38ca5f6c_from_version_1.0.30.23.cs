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
            var convertedtime = TimeZoneInfo.ConvertTimeFromUtc(File.GetLastWriteTimeUtc(assembly.Location), TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"));
            assemblyDate.Text = "Build Date : " + convertedtime.ToString("dd MMM yy");
        }

        private System.Windows.Media.Imaging.BitmapImage GetBitmapImage(string path)
        {
            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                using (var fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = fileStream;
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

        private void Hyperlink_RequestNavigat_Update(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.UriBuilder GetUri = new System.UriBuilder(OtaUpdater.cdnPath + "/manifest.json");
                WebClient webClient = new WebClient();
                ManifestData obj = Newtonsoft.Json.JsonConvert.DeserializeObject<ManifestData>(webClient.DownloadString(GetUri.Uri));
                Process.Start(OtaUpdater.cdnPath + "/" + obj.MsiLatestVersion);
            }
            catch (Exception exception)
            {
                LogManager.Instance.AddExceptionInLog(exception);
            }
        }
        private void Hyperlink_RequestNavigat_Docs(object sender, RequestNavigateEventArgs e)
        {

            try
            {
                Process.Start("www.egnyte.com");
            }
            catch (Exception)
            {
            }

        }
    }
}

namespace RevitPlugin.UI.View
{
    using RevitPlugin.Utility;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Navigation;
    /// <summary>
    /// Interaction logic for DomainWindow.xaml
    /// </summary>
    public partial class DomainWindow : UserControl
    {
        private static string _domain = string.Empty;
        public static string host = string.Empty;
        private string authType = "EGNYTE";

        public DomainWindow()
        {
            InitializeComponent();
            btn_continue.Content = StringResources.btnContinue;
            CON.Source = DomainImg;
            Lbl_Domain.Content = StringResources.lblenterDomain;
            txt_domain.Tag = StringResources.txtenterDomain;
            txt_domain.Text = _domain;
        }

        private ImageSource DomainImg
        {
            get
            {
                Image cheverons = new Image();
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                using (var fileStream = assembly.GetManifestResourceStream(StringResources.egnyteLogo))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = fileStream;
                    bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                }
                return bitmapImage;
            }
        }

        private void DomainContinue(object sender, RoutedEventArgs e)
        {
            try
            {
                _domain = txt_domain.Text;
                Index.url = _domain;
                host = _domain + ".egnyte.com";
                if (Index.url != "")
                {
                    LogManager.Instance.WriteMessage("Domain   :   " + host);
                    SetAuthType();

                    if (authType.Equals("SSO"))
                    {
                        var index = Index.GetIndex();
                        index.Dispatcher.Invoke(() =>
                        {
                            index.Close();
                        });

                        string deviceId = RegistryHelper.Instance.GetDeviceId();
                        var sso_url = "https://" + host + "/samlrequest/outlook?deviceId=" + deviceId + "&useCustomProtocol=true";

                        LogManager.Instance.WriteMessage("SSO url   :   " + sso_url);

                        SSOLoginWindow sso = new SSOLoginWindow(sso_url);
                        sso.ShowDialog();

                    }
                    else if (authType.Equals("Not found"))
                    {
                        var ind = Index.GetIndex();
                        ind.main_Grid.Children.Clear();
                        UserNameWindow username = new UserNameWindow();
                        ind.main_Grid.Children.Add(username); MessageBox.Show(ind, "User not found. Please try again.", "Not found");
                    }
                    else
                    {
                        PasswordWindow pw = new PasswordWindow();
                        var index = Index.GetIndex();
                        index.main_Grid.Children.Clear();
                        index.main_Grid.Children.Add(pw);
                    }
                }
                else
                {
                    MessageBox.Show(StringResources.noDomain, "No Domain"); txt_domain.Focusable = true;
                    txt_domain.Focus();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                if (ex.Message.Equals("The operation has timed out"))
                {
                    MessageBox.Show(Index.GetIndex(), StringResources.requestTimeOutErrorMessage, StringResources.requestTimeOut);
                }
                else
                {
                    MessageBox.Show(Index.GetIndex(), ex.Message, StringResources.requestTimeOut);
                }
            }

        }

        private void SetAuthType()
        {
            try
            {
                string url = "https://" + host + "/rest/public/1.0/users/sso/" + UserNameWindow.UserName;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                WebClient webClient = new WebClient();
                string result = webClient.DownloadString(url);
                if (result.Contains("true"))
                {
                    authType = "SSO";
                }
                else if (result.Contains("Not found"))
                { authType = "Not found"; }
            }
            catch (Exception e)
            {
                authType = "Not found";
                RevitPlugin.Utility.LogManager.Instance.AddExceptionInLog(e);
                // Only the server's answer (e.g. 404 Not found) means no such user; a timeout or a
                // name that does not resolve goes to the caller's handling.
                if (!(e is WebException we && we.Status == WebExceptionStatus.ProtocolError))
                    throw;
            }
            LogManager.Instance.WriteMessage("AuthType   :   " + authType);
        }

        private void txt_domain_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}

namespace RevitPlugin.UI.View
{
    using RevitPlugin.Utility;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Egnyte.Api;
    public partial class Index : Window
    {
        public void CleanUp()
        {
            url = "";
            filePath = "";
            fileName = "";
            folderPath = StringResources.serverDrive;
            index = null;
        }

        public static string url = "";
        public static string filePath = "";
        public static string fileName = "";
        public static string folderPath = StringResources.serverDrive;
        private static Index index = null;

        public static Index GetIndex()
        {
            if (index == null)
            {
                index = new Index();
                return index;
            }
            else
                return index;
        }


        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
                this.WindowState = WindowState.Normal;
        }
        private Index()
        {
            InitializeComponent();
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            using (var fileStream = assembly.GetManifestResourceStream(StringResources.largeIcon))
            {
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = fileStream;
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
            }
            this.Icon = bitmapImage;
            main_Grid.Children.Clear();
            UserNameWindow UN = new UserNameWindow();
            main_Grid.Children.Add(UN);
            this.Closed += new System.EventHandler(close);
        }
        void close(object sender, EventArgs e)
        {
            index = null;
        }
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
        }

    }
}

namespace RevitPlugin.UI.View
{
    using RevitPlugin.Utility;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow : System.Windows.Controls.UserControl
    {
        public static string deviceId = System.String.Empty;
        public PasswordWindow()
        {
            InitializeComponent();
            InitializeComponent();
            btn_continue.Content = StringResources.btnContinue;
            CON.Source = DomainImg;
            Lbl_Cred.Content = "Enter Your Password";
        }
        private ImageSource DomainImg
        {
            get
            {
                Image cheverons = new Image();
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                using (var fileStream = assembly.GetManifestResourceStream(StringResources.egnyteLogo))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = fileStream;
                    bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                }
                return bitmapImage;
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txt_password.Password == "" || txt_password.Password == null)
                {
                    MessageBox.Show("Password cannot be empty.");
                }
                else
                {
                    string tempAuthToken = UserNameWindow.UserName + ":" + txt_password.Password;
                    AuthorizationHelper.SaveAccessToken(AuthorizationHelper.GetAuthCode(Convert.ToBase64String(Encoding.UTF8.GetBytes(tempAuthToken))));
                    // Closed only once signed in, so a wrong password can be entered again.
                    var index = Index.GetIndex();
                    index.Dispatcher.Invoke(() =>
                    {
                        index.Close();
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                MessageBox.Show("Incorrect User-Name or Password. Please try again.");
            }
        }
        private bool IsEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
        private void txt_domain_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}

namespace RevitPlugin.UI.View
{
    using RevitPlugin.Utility;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic for SSOLoginWindow.xaml
    /// </summary>
    public partial class SSOLoginWindow : Window
    {
        string mainUri = System.String.Empty;

        public SSOLoginWindow(string url)
        {
            InitializeComponent();
            string appName = Process.GetCurrentProcess().ProcessName + ".exe";
            string dllName = "RevitPlugin.dll";
            var registryHelper = RegistryHelper.Instance;

            //Added for use of HTML5 in IE browser
            registryHelper.EnsureBrowserEmulationEnabled(appName);
            registryHelper.EnsureBrowserEmulationEnabled(dllName);

            InitializeComponent();
            mainUri = url;
            SsoBrowser.Navigating += new NavigatingCancelEventHandler(OnLoadComplete);
            SsoBrowser.Navigate(mainUri);
        }

        private void OnLoadComplete(object sender, NavigatingCancelEventArgs e)
        {

            try
            {
                string UrlView = e.Uri.ToString();
                string status = string.Empty;
                string authToken = string.Empty;
                LogManager.Instance.WriteMessage("SSOWindow");
                LogManager.Instance.WriteMessage(e.Uri.GetLeftPart(UriPartial.Path));
                if (UrlView.Contains("authentication_code"))
                {

                    dynamic doc = this.SsoBrowser.Document;

                    doc.ExecCommand("ClearAuthenticationCache", false, null);

                    authToken = HttpUtility.ParseQueryString(e.Uri.Query).Get("authentication_code");
                    if (!string.IsNullOrEmpty(authToken))
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.Close();
                        });
                        AuthorizationHelper.SaveAccessToken(authToken);
                        return;
                    }

                }
                else if (UrlView.Contains("error") && !UrlView.Contains("access_denied"))
                {
                    MessageBox.Show(HttpUtility.ParseQueryString(e.Uri.Query).Get("error"), "Error");
                }
                else if (UrlView.Contains("access_denied"))
                {
                    MessageBox.Show(StringResources.noAccess, "Access Denied");
                }
            }
            catch (Exception e2)
            {
                LogManager.Instance.AddExceptionInLog(e2);
                MessageBox.Show(Index.GetIndex(), "Something went wrong. Please try again.", StringResources.requestTimeOut);
            }
        }
    }
}
