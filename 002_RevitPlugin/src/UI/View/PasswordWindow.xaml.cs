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
                    // Basic credentials are "user:password" in UTF-8, then Base64. For example,
                    // "u" and "p" give "u:p", which becomes "dTpw". GetAuthCode trades this for
                    // the token that is saved.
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
                // Any failure, network ones included, is shown as wrong credentials. The details
                // go only to the log.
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
