/*
 * A WPF window hosts a WebBrowser that first shows a fixed loading page and then moves to a
 * destination URL taken from the last command-line argument. Other trailing arguments, counted
 * back from the end, set the close button's label, the window's position and size, and a zoom step
 * count. Navigation to a URL containing "success" ends the application with exit code 1, while
 * ".cancel" or ".close" ends it with 0. Zoom is applied by sending Ctrl+Plus keystrokes to the
 * focused browser, and ScriptableClass lets page script read and set the window's title and size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Runtime.InteropServices;
using System.Threading;

namespace WebBrowserControlSample
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        String loading_url = "https://api.portrait-dialog.example/v1/social/dialog.loading";
        private Uri dest_url;
        private int zoomFactor;

        public MainWindow()
        {
            InitializeComponent();
            this.webBrowser.ObjectForScripting = new ScriptableClass(this);

            string[] arr = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < arr.Length; i++)
            {
                Console.WriteLine("GetCommandLineArgs: {0}: {1}", i, arr[i]);
            }

            // GetCommandLineArgs puts the executable path at index 0, so the destination is always
            // the last element.
            dest_url = new System.Uri(arr[arr.Length-1], System.UriKind.RelativeOrAbsolute);
            Uri uri = new System.Uri(loading_url, System.UriKind.RelativeOrAbsolute);
            this.webBrowser.Navigate(uri);

            Console.WriteLine("window size = {0} x{1}", ActualWidth, ActualHeight);
            if (arr.Length >= 2)
            {
                this.CloseButton.Content = arr[arr.Length - 2];

                if (arr.Length >= 6)
                {
                    Left = Convert.ToDouble(arr[arr.Length - 6]);
                    Top = Convert.ToDouble(arr[arr.Length - 5]);
                    Width = Convert.ToDouble(arr[arr.Length - 4]);
                    Height = Convert.ToDouble(arr[arr.Length - 3]);
                    if (arr.Length >= 7)
                    {
                        zoomFactor = Convert.ToInt16(arr[arr.Length - 7]); //zoom
                    }
                }
            }
        }

        /// <summary>
        /// The value passed in becomes the process exit code.
        /// </summary>
        private void close(int ret)
        {
            Application.Current.Shutdown(ret);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            close(0);
        }

        private void webBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
        }
        /// <summary>
        /// Matching is a substring test on the whole URL, query included, and the three checks are
        /// separate ifs rather than else-ifs.
        /// </summary>
        private void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            var url = e.Uri.ToString();
            Console.WriteLine(url);
            if (url.Contains("success"))
            {
                close(1);
            }
            if (url.Contains(".cancel"))
            {
                close(0);
            }
            if (url.Contains(".close"))
            {
                close(0);
            }
        }

        /// <summary>
        /// Each loop pass sends one Ctrl+Plus to the focused browser, so a factor of 3 sends three
        /// keystrokes; SendWait waits until each one is processed.
        /// </summary>
        private void Zoom(int factor)
        {
            webBrowser.Focus();
            for (var i = 0; i < factor; i++)
            {
                System.Windows.Forms.SendKeys.SendWait("^{+}");
            }
        }


        /// <summary>
        /// Widths over 3000 pass both tests and get four keystrokes, widths over 1900 up to 3000
        /// get two, and narrower windows get none.
        /// </summary>
        private void Zoom()
        {
            Console.WriteLine("window size = {0} x{1}", ActualWidth, ActualHeight);
            webBrowser.Focus();
            if (ActualWidth > 3000)
            {
                System.Windows.Forms.SendKeys.SendWait("^{+}");
                System.Windows.Forms.SendKeys.SendWait("^{+}");
            }
            if (ActualWidth > 1900)
            {
                System.Windows.Forms.SendKeys.SendWait("^{+}");
                System.Windows.Forms.SendKeys.SendWait("^{+}");
            }
        }

        private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            var url = e.Uri.ToString();
            // Finishing the loading page starts the real navigation, which chains the two pages in
            // order.
            if (url == this.loading_url)
            {
                this.webBrowser.Navigate(dest_url);
                if (zoomFactor > 0)
                {
                    Zoom(zoomFactor);
                    // The browser keeps its zoom across pages, so the destination is not zoomed again.
                    zoomFactor = 0;
                }
            }
            else if (url == this.dest_url.ToString())
            {
                // This blocks the UI thread for half a second before any zoom keys are sent.
                System.Threading.Thread.Sleep(500);
                if (zoomFactor > 0)
                {
                    Zoom(zoomFactor);
                }
            }
        }
    }

    /// <summary>
    /// ObjectForScripting accepts only a COM-visible public class; page script reaches its members
    /// through window.external.
    /// </summary>
    [ComVisible(true)]
    public class ScriptableClass
    {
        private Window host;

        public ScriptableClass(Window host)
        {
            this.host = host;
        }

        public string Title
        {
            get
            {
                return host.Title;
            }
            set
            {
                host.Title = value;
            }
        }

        public double Width
        {
            // The getter reports the rendered ActualWidth while the setter changes the requested
            // Width, so a read just after a write can return the old value until layout runs.
            get
            {
                return host.ActualWidth;
            }

            set
            {
                host.Width = value;
            }
        }

        public double Height
        {
            get
            {
                return host.ActualHeight;
            }
            set
            {
                host.Height = value;
            }
        }

        /// <summary>
        /// Sets the title first, then the width, then the height, each through the properties
        /// above.
        /// </summary>
        public void SetAllProperties(string title, double width, double height)
        {
            Title = title;
            Width = width;
            Height = height;
        }
    }
}
