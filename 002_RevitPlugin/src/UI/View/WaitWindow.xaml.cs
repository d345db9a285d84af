using RevitPlugin.Revit.Helpers;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RevitPlugin.UI.View
{
    /// <summary>
    /// Interaction logic for WaitWindow.xaml
    /// </summary>
    public partial class WaitWindow : Window
    {
        /// <summary>
        /// Static, so a minimized state chosen in one wait window carries over to the next one
        /// built with the link-file constructor.
        /// </summary>
        private static System.Windows.WindowState currentState { get; set; }

        #region Override

        /// <summary>
        /// Handles the Closing event of the WaitWindow control.
        /// </summary>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // otherWait lets exactly one close through without stopping transfers, then resets so
            // the following close is handled normally.
            if (Utilis.Instance.otherWait)
            {
                Utilis.Instance.otherWait = false;
                return;
            }
            else
            {
                // Closing is refused by default; it goes through only when canClose was set, and
                // that flag is consumed here.
                e.Cancel = true;

                // When closable is set, a close request stops the running transfer even if the
                // window itself stays open.
                if (Utilis.Instance.closable)
                {
                    EgnyteHelper egnyteHelper = new EgnyteHelper();
                    egnyteHelper.StopAsync();
                }

                if (Utilis.Instance.canClose)
                {
                    Utilis.Instance.canClose = false;
                    e.Cancel = false;
                }
                // Raises Closing, so the handler attached by the message constructor runs.
                base.OnClosing(e);
            }
        }


        /// <summary>
        /// Waits the window_ closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        private void WaitWindow_Closing(object sender, CancelEventArgs e)
        {
            if (Utilis.Instance.otherWait)
            {
                Utilis.Instance.otherWait = false;
                return;
            }
            else
            {
                // Only windows from the message/indeterminate constructor attach this handler, so
                // those stop transfers on close in addition to OnClosing.
                EgnyteHelper egnyteHelper = new EgnyteHelper();
                egnyteHelper.StopAsync();
            }
        }

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WaitWindow"/> class.
        /// </summary>
        public WaitWindow()
        {
            InitializeComponent();
            setIcon();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaitWindow"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="isIndeterminate">if set to <c>true</c> [indeterminate].</param>
        public WaitWindow(string message, bool isIndeterminate = false)
        {
            InitializeComponent();
            setIcon();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            TBox_Wait.Text = message;
            this.Topmost = true;
            this.progressBar1.IsIndeterminate = isIndeterminate;
            this.Closing += new CancelEventHandler(this.WaitWindow_Closing);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaitWindow"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="linkFileName">Name of the link file.</param>
        public WaitWindow(string message, string linkFileName)
        {
            InitializeComponent();
            setIcon();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            TBox_Wait.Text = message;
            Minimize_button.Visibility = Visibility.Visible;
            Close_button.Visibility = Visibility.Hidden;
            this.Topmost = true;
            // Restores the state saved by the previous wait window, so a user who minimized one
            // keeps later ones minimized.
            this.WindowState = currentState;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            // StateChanged keeps the shared static state current whenever the user restores or
            // minimizes this window.
            this.StateChanged += WaitWindow_StateChanged;
        }

        private void WaitWindow_StateChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    currentState = this.WindowState;
                }
                catch (Exception ex)
                {

                }
            });
        }

        #endregion


        #region MINPIMIZE AND RESTORE BUTTON
        /// <summary>
        /// Closes the window.
        /// </summary>
        public void CloseWindow()
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {

                    try
                    {
                        // The window is hidden rather than closed, which bypasses the OnClosing
                        // cancel rules; codeClosed records that code ended it.
                        Utilis.Instance.codeClosed = true;
                        this.Hide();
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        #endregion

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Activated" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        [STAThread]
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        #region LATER USE
        /// <summary>
        /// Set the large Icon.
        /// </summary>
        private void setIcon()
        {
            var assembly = Assembly.GetExecutingAssembly();
            BitmapImage imageSource = new System.Windows.Media.Imaging.BitmapImage();
            using (var imageStream = assembly.GetManifestResourceStream(StringResources.largeIcon))
            {
                imageSource.BeginInit();
                imageSource.StreamSource = imageStream;
                imageSource.CacheOption = BitmapCacheOption.OnLoad;
                imageSource.EndInit();
            }
            Icon = imageSource;
        }
        #endregion

        /// <summary>
        /// Sets the progress value.
        /// </summary>
        /// <param name="p">The progress status.</param>
        /// <param name="etr">The estimate time remaining</param>
        /// <param name="totalFiles">The total amount of files to download</param>
        public void setProgressValue(int p, long etr = 0, int totalFiles = 2)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // fileType picks the status layout: "other" shows no file count, "links" shows
                    // count out of totalFiles, anything else shows count out of a fixed 2.
                    if (Utilis.Instance.fileType.Equals("other"))
                    {
                        // etr is read as ticks, so its hour/minute/second parts form the remaining
                        // time; 1,230,000,000 ticks is 2 m 3 s, shown as "2 m : 3s  ETA". Times of
                        // a day or more lose the whole days.
                        DateTime date = new DateTime(etr);
                        progressBar1.Value = p;
                        // At 100 or above only "Complete." is shown and the time estimate is
                        // dropped.
                        if (p >= 100)
                        {
                            TBox_Status.Text = "Complete.";
                        }
                        else
                        {
                            TBox_Status.Text = p.ToString() + "% Complete.\t\t" +
                                (date.Hour > 0 ? date.Hour + " h : " : "") +
                                (date.Minute > 0 ? date.Minute + " m : " : "") + date.Second + "s  ETA";
                        }
                    }
                    else if (Utilis.Instance.fileType.Equals("links"))
                    {
                        DateTime date = new DateTime(etr);
                        progressBar1.Value = p;
                        if (p >= 100)
                        {
                            TBox_Status.Text = "Complete.";
                        }
                        else
                        {
                            TBox_Status.Text = p.ToString() + "% Complete.  " + 
                                "(" + Utilis.Instance.fileCount + "/" + totalFiles + ") " +
                                (date.Hour > 0 ? date.Hour + " h : " : "") +
                                (date.Minute > 0 ? date.Minute + " m : " : "") + date.Second + "s  ETA";
                        }
                    }
                    else
                    {
                        //general
                        DateTime date = new DateTime(etr);
                        progressBar1.Value = p;
                        if (p >= 100)
                        {
                            TBox_Status.Text = "Complete.";
                        }
                        else
                        {
                            TBox_Status.Text = p.ToString() + "% Complete.  (" + Utilis.Instance.fileCount + "/2)\t" +
                                (date.Hour > 0 ? date.Hour + " h : " : "") +
                                (date.Minute > 0 ? date.Minute + " m : " : "") + date.Second + "s  ETA";
                        }
                    }

                }
                catch (Exception ex)
                {
                    LogManager.Instance.AddExceptionInLog(ex);
                }
            });
        }

        /// <summary>
        /// Sets the progress for link.
        /// </summary>
        /// <param name="p">The p.</param>
        public void setProgressForLink(double p)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // p is a fraction from 0 to 1; 0.456 becomes 46 percent.
                    var percent = int.Parse(Math.Round(p * 100).ToString());
                    progressBar1.Value = percent;
                    TBox_Status.Text = percent.ToString() + " % Complete";
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.AddExceptionInLog(ex);
            }
        }

        #region Events

        /// <summary>
        /// Handles the ValueChanged event of the progressBar1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedPropertyChangedEventArgs{Double}"/> instance containing the event data.</param>
        private void progressBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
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
                // The close button does nothing while a sync runs; even when allowed, Close still
                // goes through OnClosing.
                if (!Utilis.Instance.isSynchronizing)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            this.Close();
                        }
                        catch (Exception ex)
                        {

                        }
                    });
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Handles the Click event of the Minimize_Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Minimize_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    this.WindowState = WindowState.Minimized;
                    // Saved to the shared state as well, so the next link wait window opens
                    // minimized too.
                    currentState = WindowState.Minimized;
                }
                catch (Exception ex)
                {

                }
            });
        }

        #endregion

        #region LATEST CODE

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.MouseLeftButtonDown" /> routed event.
        /// </summary>
        /// <param name="e"><see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data. The event data reports that the left mouse button was pressed.</param>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    base.OnMouseLeftButtonDown(e);
                    // The window has no title bar, so dragging anywhere on it moves it.
                    DragMove();
                }
                catch (Exception ex)
                {

                }
            });
        }

        #endregion

    }
}
