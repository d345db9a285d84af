/*
 * Hosts a browser control that loads a sign-in URL and checks every navigation address for result
 * markers. The constructor turns on browser emulation in the registry for the running executable
 * and the plugin dll, and does this before InitializeComponent creates the browser. On "#SUCCESS"
 * the authCode query value is saved through AuthorizationHelper and the window closes. "#EXIT"
 * closes it and returns the shared Index window to a fresh UserNameWindow. Failure, error and
 * access-denied addresses show a message box and leave the window open.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using RevitPlugin.UI.View;
using RevitPlugin.Utility;

namespace RevitPlugin.UI.View
{
    /// <summary>
    /// Interaction logic for TFAWindow.xaml
    /// </summary>
    public partial class TFAWindow : Window
    {
        public TFAWindow(string url)
        {
            var ExeName = System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe";
            var pluginName = "RevitPlugin.dll";
            RegistryHelper reg = RegistryHelper.Instance;
            reg.EnsureBrowserEmulationEnabled(ExeName);
            reg.EnsureBrowserEmulationEnabled(pluginName);
            InitializeComponent();
            // The handler is attached before Navigate so that the first navigation is also
            // checked.
            TfaBrowser.Navigating += OnBrowserNavigating;
            TfaBrowser.Navigate(url);
        }
        private void OnBrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            try
            {
                string address = e.Uri.ToString();
                string accessCode = string.Empty;
                LogManager.Instance.WriteMessage("TFAWindow");
                // Only the part before '?' is logged, so query values such as authCode stay out of
                // the log.
                LogManager.Instance.WriteMessage(address.Split('?')[0]);
                // These are plain substring tests run in order, and the first match wins. An
                // address that holds both "error" and "access_denied" skips the error branch and
                // reaches the access-denied one.
                if (address.Contains("#SUCCESS"))
                {
                    dynamic browser = TfaBrowser.Document;
                    // Clears the browser document's cached authentication before the code is read.
                    browser.ExecCommand("ClearAuthenticationCache", false, null);
                    accessCode = HttpUtility.ParseQueryString(e.Uri.Query).Get("authCode");
                    // If authCode is missing or empty, nothing is saved and the window stays open.
                    if (!string.IsNullOrEmpty(accessCode))
                    {
                        LogManager.Instance.WriteMessage("TFA");
                        AuthorizationHelper.SaveAccessToken(accessCode);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.Close();
                        });
                    }
                }
                else if (address.Contains("#FAILURE"))
                {
                    MessageBox.Show("Authentication failed. Please try again");
                }
                else if (address.Contains("#EXIT"))
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Close();
                    });
                    // After this window closes, the main window's grid is emptied, given the
                    // user-name step and shown modally.
                    Index mainWindow = Index.GetIndex();
                    mainWindow.main_Grid.Children.Clear();
                    UserNameWindow userNameWindow = new UserNameWindow();
                    mainWindow.main_Grid.Children.Add(userNameWindow);
                    mainWindow.ShowDialog();
                }
                else if (address.Contains("error") && !address.Contains("access_denied"))
                {
                    // The message text is the value of the "error" query parameter.
                    MessageBox.Show(HttpUtility.ParseQueryString(e.Uri.Query).Get("error"), "Error");
                }
                else if (address.Contains("access_denied"))
                {
                    MessageBox.Show(StringResources.noAccess, "Access Denied");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks above is logged, then a generic retry message is
                // shown.
                LogManager.Instance.AddExceptionInLog(ex);
                MessageBox.Show("Something went wrong. Please try again.", StringResources.requestTimeOut);
            }
        }
    }
}
