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
        /// <summary>
        /// Static, so the domain typed last is shown again when a new DomainWindow is built.
        /// </summary>
        private static string _domain = string.Empty;
        /// <summary>
        /// Empty until DomainContinue sets it to the domain plus the service's host suffix.
        /// </summary>
        public static string host = string.Empty;
        /// <summary>
        /// Stays "EGNYTE" unless SetAuthType finds SSO or no such user. Any other value leads to
        /// the password step.
        /// </summary>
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
                // Index.url holds the raw domain as typed. If it is empty, no request is made.
                _domain = txt_domain.Text;
                Index.url = _domain;
                host = _domain + ".egnyte.com";
                if (Index.url != "")
                {
                    LogManager.Instance.WriteMessage("Domain   :   " + host);
                    // SetAuthType needs host, set above, and UserNameWindow.UserName. It rethrows
                    // timeouts, which the catch below reports.
                    SetAuthType();

                    if (authType.Equals("SSO"))
                    {
                        // The sign-in window closes before the SSO window is shown modally. The
                        // token then arrives through that window's navigation.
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
                        // No such user: the user name step is shown again, then the message
                        // appears over the window.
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
                // Matched on the exception's message text, so a timeout worded differently gets
                // the general message instead.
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

        /// <summary>
        /// A reply containing "true" means SSO, and one containing "Not found" means no such user.
        /// Any other reply keeps the current authType.
        /// </summary>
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
                // Set before the rethrow as well, so a failed lookup never leaves SSO from an
                // earlier call.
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
