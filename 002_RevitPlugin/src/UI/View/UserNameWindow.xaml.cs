/*
 * The user-name step of sign-in, hosted inside the grid of the shared Index window. It shows a
 * logo read from an embedded resource and a text box. Continue copies the text into both static
 * fields. An empty value gives a warning; otherwise the grid's content is replaced with a
 * DomainWindow. _userName outlives each instance, so a new control prefills the box with the last
 * name entered, while UserName is reset to empty whenever a new control is built.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RevitPlugin.Utility;

namespace RevitPlugin.UI.View
{
    /// <summary>
    /// Interaction logic for UserNameWindow.xaml
    /// </summary>
    public partial class UserNameWindow : UserControl
    {
        /// <summary>
        /// Public and static, so other steps can read the entered name once Continue is clicked;
        /// each new instance sets it back to empty.
        /// </summary>
        public static string UserName;
        /// <summary>
        /// Keeps the last entered text across instances so the box can be prefilled.
        /// </summary>
        private static string _userName = string.Empty;


        /// <summary>
        /// Initializes a new instance of the <see cref="UserNameWindow"/> class.
        /// </summary>
        public UserNameWindow()
        {
            InitializeComponent();
            UserName = string.Empty;
            btn_continue.Content = Utility.StringResources.btnContinue;
            CON.Source = DomainImg;
            Lbl_Cred.Content = "Enter Your User Name";
            UserName = string.Empty;
            txt_username.Text = _userName; 
        }

        /// <summary>
        /// Gets the domain image.
        /// </summary>
        private ImageSource DomainImg
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                BitmapImage imageSource = new System.Windows.Media.Imaging.BitmapImage();
                using (var imageStream = assembly.GetManifestResourceStream(Utility.StringResources.egnyteLogo))
                {
                    imageSource.BeginInit();
                    imageSource.StreamSource = imageStream;
                    // OnLoad reads the whole stream during EndInit, so the image stays usable
                    // after the using block disposes the stream.
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.EndInit();
                }
                return imageSource;
            }
        }

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UserName = txt_username.Text;
                // This is stored even when empty, so an empty entry also clears the prefill for
                // the next instance.
                _userName = UserName;
                if (string.IsNullOrEmpty(UserName))
                {
                    MessageBox.Show("User-Name cannot be empty.", "Warning!");
                }
                else
                {
                    DomainWindow domainWindow = new DomainWindow();
                    Index mainWindow = Index.GetIndex();
                    // Clearing first leaves the grid holding only the domain step.
                    mainWindow.main_Grid.Children.Clear();
                    mainWindow.main_Grid.Children.Add(domainWindow);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
                MessageBox.Show(ex.Message);
            }
        }
    }
}
