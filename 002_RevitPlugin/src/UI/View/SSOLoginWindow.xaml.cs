/*
 * Shows the sign-in page in an embedded browser and watches every navigation it makes. An address
 * carrying authentication_code ends the sign-in: the browser's authentication cache is cleared,
 * the window closes and AuthorizationHelper.SaveAccessToken exchanges the code for the token.
 * Error addresses show the server's error text, access_denied shows the no-access message, and any
 * exception is logged and reported.
 */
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
            // Subscribed before the first Navigate, so the initial page load also passes through
            // the handler.
            SsoBrowser.Navigating += new NavigatingCancelEventHandler(OnBrowserNavigating);
            SsoBrowser.Navigate(mainUri);
        }

        private void OnBrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {

            try
            {
                string address = e.Uri.ToString();
                string authToken = string.Empty;
                LogManager.Instance.WriteMessage("SSOWindow");
                LogManager.Instance.WriteMessage(e.Uri.GetLeftPart(UriPartial.Path));
                // Branch order matters: an address with both authentication_code and error takes
                // this branch, and "error=access_denied" skips the next branch to reach the
                // access-denied one.
                if (address.Contains("authentication_code"))
                {

                    dynamic doc = this.SsoBrowser.Document;

                    doc.ExecCommand("ClearAuthenticationCache", false, null);

                    authToken = HttpUtility.ParseQueryString(e.Uri.Query).Get("authentication_code");
                    if (!string.IsNullOrEmpty(authToken))
                    {
                        // The window closes before the exchange, so if SaveAccessToken throws, the
                        // catch below still logs it and shows the message after the window is
                        // gone; an empty code does neither and the page stays.
                        this.Dispatcher.Invoke(() =>
                        {
                            this.Close();
                        });
                        AuthorizationHelper.SaveAccessToken(authToken);
                        return;
                    }

                }
                else if (address.Contains("error") && !address.Contains("access_denied"))
                {
                    MessageBox.Show(HttpUtility.ParseQueryString(e.Uri.Query).Get("error"), "Error");
                }
                else if (address.Contains("access_denied"))
                {
                    MessageBox.Show(StringResources.noAccess, "Access Denied");
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                MessageBox.Show(Index.GetIndex(), "Something went wrong. Please try again.", StringResources.requestTimeOut);
            }
        }
    }
}
