/*
 * Pings a user-entered set of hosts every second and shows each host's results in a tree, a log
 * box and a shared chart. AddPingHost splits the comma-separated entry and keeps only hosts whose
 * PingHost reports valid. For each of those it wires up the tree rows, log box and graph, then
 * starts the DispatcherTimer. On each tick, SendPing starts one asynchronous ping per listed host,
 * and PingCompletedCallback passes the reply to that host's processReply. The pingHosts list is
 * the state shared by the timer, pause, selection, save and reset handlers; reset empties it and
 * stops the timer, and adding a host starts the timer again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay;
using System.Net.NetworkInformation;

namespace PingDeli
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Ticks on the UI thread, so SendPing and everything it triggers can edit controls
        /// directly; it stays stopped until a host is added.
        /// </summary>
        System.Windows.Threading.DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Holds only hosts that passed validation in AddPingHost, in the order they were added;
        /// each timer tick pings every one of them.
        /// </summary>
        List<PingHost> pingHosts;

        public MainWindow()
        {
            InitializeComponent();
            
            pingHosts = new List<PingHost>();

            // The timer is set up but not started here; AddPingHost starts it once a host exists,
            // so an empty list is never polled.
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(OnTimedEvent);
            // Ping ever 1 seconds
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }

        /// <summary>
        /// Each send returns at once without waiting for a reply. With a 6000 ms timeout and a
        /// one-second tick, about six sends per host can be pending together, and one Ping object
        /// cannot start a second async send while one is outstanding, so each send gets a fresh
        /// Ping.
        /// </summary>
        public void SendPing()
        {
            foreach (var host in pingHosts)
            {
                System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                ping.PingCompleted += new System.Net.NetworkInformation.PingCompletedEventHandler(PingCompletedCallback);
                // A 32-byte ASCII payload, so a successful reply's text shows bytes=32.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
                int timeout = 6000;
                // Sets a TTL of 64 and the don't-fragment flag.
                System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions(64, true);

                // The host passed as user state comes back in e.UserState, which is how the
                // callback knows which PingHost the reply belongs to.
                ping.SendAsync(host.host, timeout, buffer, options, host);
            }
        }

        /// <summary>
        /// The send was started on the UI thread, so SendAsync raises PingCompleted back on that
        /// thread; processReply relies on this because it edits the host's log and tree labels
        /// directly. Cancelled and failed sends return early and change no counters.
        /// </summary>
        private void PingCompletedCallback(object sender, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            // SendPing makes a Ping for each send: release it now that the send is done.
            ((System.Net.NetworkInformation.Ping)sender).Dispose();

            // If the operation was canceled, display a message to the user.
            if (e.Cancelled)
            {
                Console.WriteLine("Ping canceled.");

                return;
            }

            // If an error occurred, display the exception to the user.
            if (e.Error != null)
            {
                Console.WriteLine("Ping failed:");
                Console.WriteLine(e.Error.ToString());

                return;
            }

            PingHost host = (PingHost) e.UserState;
            host.processReply(this.Dispatcher, e.Reply);
        }

        
        private void OnTimedEvent(object source, EventArgs e)
        {
            SendPing();
        }

        /// <summary>
        /// Handles one entry such as "hostA, hostB". Each trimmed name is checked by constructing a
        /// PingHost, which sends one blocking ping before the duplicate check below runs. Valid
        /// hosts go into the tree, grid, graph and list; the rest are written back into the textbox
        /// for correction. The status bar keeps only the message from the last name processed.
        /// </summary>
        private void AddPingHost()
        {
            // Split 
            String[] hosts = hostText.Text.Split(',');
            List<string> failedHosts = new List<string>();  

            foreach (String host in hosts)
            {
                // Add host to ping
                PingHost ph = new PingHost(host.Trim());
                // This is an exact string match against the listed hosts' names, so the same
                // machine typed once as a name and once as an address is added twice.
                foreach (var _host in pingHosts) {
                    if (_host.host == host.Trim())
                    {
                        StatusBarText1.Text = "Host is already being pinged.";
                        hostText.Background = Brushes.Pink;

                        // Forcing the host invalid sends it down the failure branch, and the
                        // status bar then shows its replyText.
                        ph.replyText = "Host is already being pinged.";
                        ph.setValid(false);
                    }
                }

                // An empty piece, as left by a trailing comma, makes the constructor's Send throw,
                // so it arrives here as invalid.
                if (ph.isValid()) {
                    StatusBarText1.Text = "Host " + ph.host + " was added.";

                    // The tree rows must exist before the first reply arrives, because
                    // processReply relabels them.
                    treeView1.Items.Add(ph.GetParentTreeViewItem());

                    // The newest host's log box is shown; selecting a tree row later hides every
                    // box except the selected host's.
                    ContentGrid.Children.Add(ph.tbox);
                    ph.tbox.Visibility = Visibility.Visible;
                    

                    addToGraph(ph);
                    pingHosts.Add(ph);

                    // Starting the timer here also returns the pause button to its Pause state, so
                    // adding a host after a pause or reset resumes polling of every listed host.
                    if (!dispatcherTimer.IsEnabled)
                    {
                        dispatcherTimer.Start();
                        ChangeImageButtonLabel(pauseBtn, "Pause");
                        ChangeImageButtonImage(pauseBtn, "Images/media-playback-pause.png");
                    }

                    hostText.Background = Brushes.Green;
                    hostText.Text = "";
                    hostText.Background = Brushes.White;
                }
                else
                {
                    StatusBarText1.Text = ph.getReplyText();
                    ph = null;
                    
                    failedHosts.Add(host.Trim());
                }
            }

            // Text is set before the background because changing Text fires hostText_TextChanged,
            // which turns the background white; the other order would lose the pink.
            if (failedHosts.Count > 0)
            {
                hostText.Text = String.Join(",", failedHosts.ToArray());
                hostText.Background = Brushes.Pink;
            }
        }

        private void pingBtn_Click(object sender, RoutedEventArgs e)
        {
            AddPingHost();

        }

        /// <summary>
        /// Builds a tree row whose header is a 16x16 icon beside a label; the leading slash makes
        /// the relative image URI resolve from the application root.
        /// </summary>
        private TreeViewItem GetTreeViewItem(string text,string imagePath)
        {
            TreeViewItem tvi = new TreeViewItem();

            tvi.IsExpanded = true;

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            Image image = new Image();
            image.Source = new System.Windows.Media.Imaging.BitmapImage(
                new Uri(@"/" + imagePath, UriKind.Relative));
            image.Width = 16;
            image.Height = 16;

            Label label = new Label();
            label.Content = text;

            sp.Children.Add(image);
            sp.Children.Add(label);

            tvi.Header = sp;

            return tvi;
        }

        /// <summary>
        /// Returns the window to its empty state; the pause button is left as it is, and the next
        /// AddPingHost starts the timer again.
        /// </summary>
        private void clearChartAll() {
            // Stop polling
            dispatcherTimer.Stop();

            // Remove server from graph
            plotter.Children.RemoveAll(typeof(LineGraph));
            // Removing by type takes away every host's line and markers, because addToGraph adds
            // exactly one of each per host.
            plotter.Children.RemoveAll(typeof(MarkerPointsGraph));

            // Clear error log
            ContentGrid.Children.RemoveRange(0, ContentGrid.Children.Count);

            // Clear server container
            treeView1.Items.Clear();

            // Clear server objects
            pingHosts.Clear();
        }



        private void exit1_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Any edit clears the pink or green marking that AddPingHost left on the box.
        /// </summary>
        private void hostText_TextChanged(object sender, TextChangedEventArgs e)
        {
            hostText.Background = Brushes.White;
        }

        private void hostText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddPingHost();
            }
        }

        private void reset_Click(object sender, RoutedEventArgs e)
        {
            clearChartAll();
        }

        /// <summary>
        /// The chart's date axis turns each DateTime into the double it plots on X.
        /// </summary>
        private double Xconvert(DateTime x)
        {
            return dateAxis.ConvertToDouble(x);
        }

        /// <summary>
        /// Round-trip milliseconds are plotted on Y unchanged.
        /// </summary>
        private static double Yconvert(double y)
        {
            return y;
        }

        /// <summary>
        /// The composite source pairs the n-th date with the n-th round trip to make the n-th
        /// point; the mappings are set before the graphs that read through them are created.
        /// </summary>
        private void addToGraph(PingHost ph)
        {
            // Dates give the X and round trips the Y of the host's points
            ph.datesDataSource.SetXMapping(Xconvert);
            ph.timesDataSource.SetYMapping(Yconvert);

            // Add the host's line and its markers to the graph
            plotter.Children.Add(new LineGraph(ph.compositeDataSource));
            plotter.Children.Add(new MarkerPointsGraph(ph.compositeDataSource));
        }

        private void treeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Every row built by PingHost carries that PingHost in Tag, so choosing either the
            // host row or any of its stat rows shows the same host's log. SelectedItem is null
            // after a reset clears the tree.
            TreeViewItem selectedItem = (TreeViewItem)treeView1.SelectedItem;
            if (selectedItem != null)
            {
                var pingHost = (PingHost)selectedItem.Tag;

                StatusBarText1.Text = pingHost.host;

                hideAllTextbox();
                pingHost.showTextBox();

            }
        }

        public void hideAllTextbox()
        {
            foreach (var _host in pingHosts)
            {
                _host.hideTextBox();
            }
        }

        /// <summary>
        /// Toggles polling, and each host's log gets a timestamped line saying when polling stopped
        /// or resumed.
        /// </summary>
        private void pauseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (dispatcherTimer.IsEnabled)
            {
                ChangeImageButtonLabel(pauseBtn, "Resume");
                ChangeImageButtonImage(pauseBtn, "Images/media-playback-start.png");
                dispatcherTimer.Stop();

                foreach (var _host in pingHosts)
                {
                    _host.TextBoxAppendText("Pinging was paused at " + DateTime.Now.ToString() + "\r");
                }
            }
            else
            {
                ChangeImageButtonLabel(pauseBtn,"Pause");
                ChangeImageButtonImage(pauseBtn, "Images/media-playback-pause.png");
                dispatcherTimer.Start();
                
                foreach (var _host in pingHosts)
                {
                    _host.TextBoxAppendText("Pinging was resumed at " + DateTime.Now.ToString() + "\r");
                }
            }
        }

        /// <summary>
        /// Cancelling or leaving the name empty writes nothing. Otherwise each host's log goes into
        /// its own pre block, and the chart is saved as plot.png in the same folder, because the
        /// page's img tag names it relatively; the two files have to stay together.
        /// </summary>
        private void SaveItem_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".html"; // Default file extension
            dlg.Filter = "HTML documents (.html)|*.html"; // Filter files by extension

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true && dlg.FileName != "" )
            {
                // Save document
                
                string body = "";
                foreach (var _host in pingHosts)
                {
                    body += "<pre>" + _host.toText() + "</pre>";
                }

                string html = renderHTML("PingDeli Report",body);
                System.IO.File.WriteAllText(dlg.FileName, html);

                // Save plot as png
                string path = new System.IO.FileInfo(dlg.FileName).Directory.FullName;
                plotter.SaveScreenshot(path + "/plot.png");


            }
        }

        /// <summary>
        /// The title argument fills only the h1 heading; the head's title element is fixed text.
        /// The body is inserted exactly as given.
        /// </summary>
        public string renderHTML(string title, string body)
        {
            string template = "";
            template += "<!DOCTYPE html>";
            template += "<html>\n";
            template += "<head>\n";
            template += "<title>PingDeli Report</title>\n";
            template += "<style>body{ font-family: Arial;} h1{ text-align: center; } img.displayed { display: block; margin-left: auto; margin-right: auto } </style>";
            template += "</head>\n";
            template += "<body>\n";
            template += "<h1>" + title + "</h1>\n";
            template += "<img class=\"displayed\"  src=\"plot.png\" />\n";
            template += "<hr />\n"; 
            template += body;
            template += "\n</body>\n";
            template += "</html>\n";

            return template;

        }

        /// <summary>
        /// Expects the button's content to be a StackPanel with the image at index 0 and the label
        /// at index 1. Only the label is replaced, so the child count stays at two and
        /// ChangeImageButtonImage can run before or after this.
        /// </summary>
        private void ChangeImageButtonLabel(Button item, string text)
        {
            StackPanel spn = ((StackPanel)item.Content);
            spn.Children.RemoveAt(1);

            // Add label
            Label label = new Label();
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Content = text;
            spn.Children.Insert(1, label);
        }

        /// <summary>
        /// Replaces only the image at index 0, leaving the label at index 1 in place; the new image
        /// is drawn at 22x22 without stretching.
        /// </summary>
        private void ChangeImageButtonImage(Button item, string imagePath)
        {
            StackPanel spn = ((StackPanel)item.Content);
            spn.Children.RemoveAt(0);

            // Add image
            Image image = new Image();
            image.Source = new System.Windows.Media.Imaging.BitmapImage(
                new Uri(@"/" + imagePath, UriKind.Relative));

            image.Stretch = System.Windows.Media.Stretch.None;

            image.Height = 22;
            image.Width = 22;
            spn.Children.Insert(0, image);
           
        }

    }
}
