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
        /// <summary>
        /// Resets the shared sign-in state and forgets the window, so the next GetIndex builds a
        /// new one.
        /// </summary>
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
        /// <summary>
        /// One Index at a time. It is cleared on Closed, so a closed window is never handed out
        /// again.
        /// </summary>
        private static Index index = null;

        /// <summary>
        /// Call on the UI thread: the constructor builds WPF controls.
        /// </summary>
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


        /// <summary>
        /// Maximising is undone at once, so the window keeps its normal size.
        /// </summary>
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
            // Every new Index starts at the user name step.
            main_Grid.Children.Clear();
            UserNameWindow userNameWindow = new UserNameWindow();
            main_Grid.Children.Add(userNameWindow);
            this.Closed += new System.EventHandler(Index_Closed);
        }
        void Index_Closed(object sender, EventArgs e)
        {
            index = null;
        }
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
        }

    }
}
