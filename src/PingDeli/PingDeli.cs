/*
 * Keeps one monitored host's state. The constructor checks reachability with one synchronous ping
 * and, only on success, creates the sample lists, chart data sources and read-only log box. Once a
 * PingHost is valid, MainWindow calls GetParentTreeViewItem to build its tree rows, and after that
 * routes each asynchronous reply into processReply. processReply updates the counters, round-trip
 * statistics, log, chart points and row labels, so it depends on those rows existing first.
 * PingResponseText turns a reply status into display text and also stores it in replyText. A
 * separate Resources class creates the assembly's resource manager on first use and holds an
 * optional lookup culture.
 */
using System;
using System.Windows;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;

namespace PingDeli
{
    /// <summary>
    /// Most fields are filled only for a valid host; when isValid is false, host, the lists, the
    /// data sources and tbox stay null, so callers check validity before using them.
    /// </summary>
    public class PingHost
    {
        public string host;
        /// <summary>
        /// Parallel lists: index i of dates and index i of times form one sample, and addPoint
        /// appends to both together to keep them aligned.
        /// </summary>
        public List<DateTime> dates;
        public List<double> times;
        public ObservableDataSource<DateTime> datesDataSource;
        public ObservableDataSource<double> timesDataSource;

        public CompositeDataSource compositeDataSource;
        public string ipv4;
        public string location;
        /// <summary>
        /// packetsTX counts non-null replies passed to processReply and packetsRX counts the
        /// successful ones. packetsLoss counts failed and null replies; it is a decimal so the loss
        /// percentage is computed in decimal.
        /// </summary>
        public int packetsTX;
        public int packetsRX;
        public decimal packetsLoss;

        /// <summary>
        /// Round-trip statistics in milliseconds; responseCount counts successful replies only.
        /// </summary>
        private double responseMax;
        private double responseMin;
        private double responseAvg;
        private double responseTotal;
        private double responseCount;

        /// <summary>
        /// Set by GetParentTreeViewItem and relabelled by processReply, so that method has to run
        /// before the first reply is processed.
        /// </summary>
        private TreeViewItem tvItemHost;
        private TreeViewItem tvItemIPV4;
        private TreeViewItem tvItemPacketsTX;
        private TreeViewItem tvItemPacketsRX;
        private TreeViewItem tvItemPacketsLost;
        private TreeViewItem tvItemResponseMax;
        private TreeViewItem tvItemResponseMin;
        private TreeViewItem tvItemResponseAvg;

        /// <summary>
        /// tbox is the host's running log; replyText holds the latest status text, which MainWindow
        /// shows in the status bar.
        /// </summary>
        public RichTextBox tbox;
        public string replyText;
        private bool hostIsValid;

        public PingHost(string _hostname)
        {
            // Any exception from Send, such as an unresolvable name, marks the host invalid;
            // replyText is then left unset, because its assignment comes after Send.
            try
            {
                System.Net.NetworkInformation.PingReply pr;
                // Send without a timeout waits up to the default five seconds and blocks the
                // caller; the using block disposes the Ping once the reply is in.
                using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
                    pr = ping.Send(_hostname);

                replyText = "";

                // Host not valid
                if (pr == null || pr.Status != IPStatus.Success)
                {
                    // Only the status text and the flag are set, so the caller can report why the
                    // host was rejected.
                    replyText = this.PingResponseText(pr);
                    hostIsValid = false;
                }
                else
                {
                    // Host is valid, create new object

                    hostIsValid = true;

                    // A responseCount of zero is what lets the first successful reply set the
                    // minimum outright in processReply.
                    responseMin = 0;
                    responseMax = 0;
                    responseAvg = 0;
                    responseTotal = 0;
                    responseCount = 0;

                    packetsLoss = 0;

                    dates = new List<DateTime>();
                    times = new List<double>();

                    host = _hostname;
                    ipv4 = "";

                    // Both data sources are built over the sample lists, and compositeDataSource
                    // is what MainWindow's addToGraph plots.
                    datesDataSource = new ObservableDataSource<DateTime>(dates);
                    timesDataSource = new ObservableDataSource<double>(times);
                    compositeDataSource = new CompositeDataSource(datesDataSource, timesDataSource);

                    tbox = new System.Windows.Controls.RichTextBox();
                    tbox.BorderThickness = new System.Windows.Thickness(0);
                    tbox.IsReadOnly = true;
                    tbox.FontSize = 13;

                    tbox.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                    tbox.AppendText("Pinging " + host + " was started at " + DateTime.Now.ToString() + "\r");

                    // Stays hidden until AddPingHost shows it or the host is selected in the tree.
                    tbox.Visibility = Visibility.Hidden; 
                }
            }
            catch (Exception)
            {
                // Host not valid
                hostIsValid = false;

            }
        }

        public void TextBoxAppendText(string txt)
        {
            tbox.AppendText(txt);
        }
        public bool isValid() 
        { 
            return hostIsValid;
        }

        public void setValid(bool _valid)
        {
            hostIsValid = _valid;
        }

        /// <summary>
        /// Appends to both lists, then to both data sources through the dispatcher so the chart
        /// updates on the UI thread.
        /// </summary>
        public void addPoint(Dispatcher d, DateTime time, double value)
        {
            dates.Add(time);
            times.Add(value);
            datesDataSource.AppendAsync(d, time);
            timesDataSource.AppendAsync(d, value);
        }

        public void hideTextBox()
        {
            tbox.Visibility = Visibility.Hidden;
        }

        public string getReplyText()
        {
            return replyText;
        }

        public void showTextBox()
        {
            tbox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each reply is handled on one of three paths. A null reply only logs text and adds a
        /// loss. A success updates the address, log, chart point, statistics and every counter row.
        /// Any other status adds a loss and refreshes the sent and lost rows. The status text is
        /// computed first, so replyText always holds the latest outcome.
        /// </summary>
        public void processReply(Dispatcher d,PingReply reply)
        {
            string statusText = PingResponseText(reply);
            replyText = statusText;
            if(reply == null)
            {
                
                // On this path only the log and the loss count change; the labels catch up on the
                // next non-null reply.
                tbox.AppendText(statusText + "\r");
                tbox.ScrollToEnd();

              
                packetsLoss ++;


            }
            else
            {
                // Counted for every non-null reply before the status is checked, so packetsTX is
                // at least 1 and both loss-percentage divisions below have a non-zero divisor.
                packetsTX ++;

                if (reply.Status == IPStatus.Success)
                {
                    // Only a successful reply carries the host's own address: a timeout gives the
                    // zero address, so the IP row keeps the last real one.
                    ipv4 = reply.Address.ToString();
                    ChangeTreeViewItemLabel(tvItemIPV4, ipv4);

                    tbox.AppendText(DateTime.Now.ToString() + " - " + statusText + "\r");
                    tbox.ScrollToEnd();

                    
                    // The minimum and maximum start at 0 and round trips are never negative, so
                    // the first reply sets the maximum directly. For replies of 20, 10 and 30 ms,
                    // the maximum, minimum and average run 20/20/20, then 20/10/15, then 30/10/20.
                    double respTime = reply.RoundtripTime;
                    addPoint(d, DateTime.Now, respTime);

                    responseMax = respTime > responseMax ? respTime : responseMax;
                    // The first successful reply sets the minimum outright.
                    responseMin = responseCount == 0 ? respTime : responseMin;
                    responseMin = respTime < responseMin ? respTime : responseMin;
                    responseTotal += respTime;
                    responseCount++;

                    responseAvg = responseTotal / responseCount;

                    ChangeTreeViewItemLabel(tvItemResponseMax, "Response Max: " + Convert.ToString(responseMax));
                    ChangeTreeViewItemLabel(tvItemResponseMin, "Response Min: " + Convert.ToString(responseMin));
                    ChangeTreeViewItemLabel(tvItemResponseAvg, "Response Avg: " + responseAvg.ToString("0.00"));

                    
                    packetsRX ++;

                    ChangeTreeViewItemLabel(tvItemPacketsTX, "Packets Sent: " + packetsTX.ToString());
                    ChangeTreeViewItemLabel(tvItemPacketsRX, "Packets Received: " + packetsRX.ToString());

                    // A percentage: for example, 1 lost out of 4 sent shows 25.00%.
                    Decimal percentPacketLoss = packetsLoss * 100 / packetsTX;
                    ChangeTreeViewItemLabel(tvItemPacketsLost, "Packets Lost: " + percentPacketLoss.ToString("0.00") + "%");
                    
                }
                else
                {
                    // For example, three replies with one timeout give a loss of 1 * 100 / 3,
                    // which is shown as 33.33%.
                    packetsLoss++;

                    tbox.AppendText(DateTime.Now.ToString() + " - " + statusText + "\r");
                    tbox.ScrollToEnd();

                    ChangeTreeViewItemLabel(tvItemPacketsTX, "Packets Sent: " + packetsTX.ToString());
                    ChangeTreeViewItemLabel(tvItemPacketsLost, "Packets Lost: " + (packetsLoss * 100 / packetsTX).ToString("0.00") + "%");
                    
                }
            } 
        }

        /// <summary>
        /// Maps a reply status to its display text; statuses with no case of their own keep the
        /// default unknown-failure text.
        /// </summary>
        public string PingResponseText(PingReply reply)
        {
            string statusText = "Failed for unknown reasons.";
            if (reply == null)
            {
                // A null reply returns here before replyText is touched.
                return statusText;
            }
            switch (reply.Status)
            {
                // On success, the text mirrors ping.exe output: address, payload size, round-trip
                // time in ms and, where the reply has options (an IPv6 reply has none), TTL.
                case IPStatus.Success: statusText = "Reply from " + reply.Address + " bytes=" + reply.Buffer.Length + " time=" + reply.RoundtripTime + "ms" + (reply.Options != null ? " TTL=" + reply.Options.Ttl : ""); break;
                case IPStatus.TimedOut: statusText = "Request timed out."; break;
                case IPStatus.BadDestination: statusText = "Bad destination."; break;
                case IPStatus.BadHeader: statusText = "Bad header."; break;
                case IPStatus.BadOption: statusText = "Bad option."; break;
                case IPStatus.BadRoute: statusText = "Bad route."; break;
                case IPStatus.DestinationHostUnreachable: statusText = "Destinatino host unreachable."; break;
                case IPStatus.DestinationNetworkUnreachable: statusText = "Destination nature unreachable."; break;
                case IPStatus.DestinationPortUnreachable: statusText = "Destination port unreachable."; break;
                case IPStatus.DestinationProtocolUnreachable: statusText = "Destination prohibited."; break;
                case IPStatus.DestinationScopeMismatch: statusText = "Destination scope mismatch."; break;
                case IPStatus.DestinationUnreachable: statusText = "Destination unreachable."; break;
                case IPStatus.HardwareError: statusText = "Hardware error."; break;
                case IPStatus.IcmpError: statusText = "ICMP error."; break;
                case IPStatus.NoResources: statusText = "No resources."; break;
                case IPStatus.PacketTooBig: statusText = "Packet is too big."; break;
                case IPStatus.ParameterProblem: statusText = "Parameter problem."; break;
                case IPStatus.SourceQuench: statusText = "Source quench."; break;
                case IPStatus.TimeExceeded: statusText = "Time to Live (TTL) has exceeded."; break;
                case IPStatus.TtlExpired: statusText = "Time to Live (TTL) has expired."; break;
                case IPStatus.TtlReassemblyTimeExceeded: statusText = "Packet reassembly time exceeded."; break;
                case IPStatus.Unknown: statusText = "Failed for unknown reasons."; break;
                case IPStatus.UnrecognizedNextHeader: statusText = "Unrecognized next header."; break;
            }

            // Every non-null call overwrites replyText, so calling this for display also changes
            // what getReplyText returns.
            this.replyText = statusText;
      
            return statusText;
        }

        /// <summary>
        /// Builds the host row with seven child rows in a fixed order and keeps references to the
        /// children for later relabelling. Each call creates fresh items and overwrites those
        /// references. The starting labels stay until processReply relabels them.
        /// </summary>
        public System.Windows.Controls.TreeViewItem GetParentTreeViewItem()
        {
            tvItemHost = GetTreeViewItem(host, "Images/world-16x16.png");

            // IP
            tvItemIPV4 = GetTreeViewItem("IP: ", "Images/ping-16x16.png");
            tvItemPacketsTX = GetTreeViewItem("Packets Sent:", "Images/ping-16x16.png");
            tvItemPacketsRX = GetTreeViewItem("Packets Received:", "Images/ping-16x16.png");
            tvItemPacketsLost = GetTreeViewItem("Packets Lost: ", "Images/ping-16x16.png");
            tvItemResponseMax = GetTreeViewItem("Resonse Max: ", "Images/ping-16x16.png");
            tvItemResponseMin = GetTreeViewItem("Response Min: ", "Images/ping-16x16.png");
            tvItemResponseAvg = GetTreeViewItem("Reponse Avg: ", "Images/ping-16x16.png");

            tvItemHost.Items.Add(tvItemIPV4);
            tvItemHost.Items.Add(tvItemPacketsTX);
            tvItemHost.Items.Add(tvItemPacketsRX);
            tvItemHost.Items.Add(tvItemPacketsLost);
            tvItemHost.Items.Add(tvItemResponseMax);
            tvItemHost.Items.Add(tvItemResponseMin);
            tvItemHost.Items.Add(tvItemResponseAvg);

            return tvItemHost;
        }

        /// <summary>
        /// Relies on the header layout built by GetTreeViewItem, with the image at index 0 and the
        /// label at index 1, and swaps in a new Label at index 1.
        /// </summary>
        private void ChangeTreeViewItemLabel(TreeViewItem item, string text)
        {
            StackPanel spn = ((StackPanel)item.Header);
            spn.Children.RemoveAt(1);

            // Add label
            Label label = new Label();
            label.Content = text;
            spn.Children.Insert(1, label);
        }

        private TreeViewItem GetTreeViewItem(string text, string imagePath)
        {
            TreeViewItem tvi = new TreeViewItem();

            tvi.IsExpanded = true;

            // The Tag is what lets MainWindow's selection handler map any row, parent or child,
            // back to this host.
            tvi.Tag = this;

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
        /// Returns the log as plain text, which MainWindow's report puts into a pre block.
        /// </summary>
        public string toText()
        {
            return new TextRange(tbox.Document.ContentStart, tbox.Document.ContentEnd).Text;
        }
    }
}

namespace PingDeli.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        /// <summary>
        /// Created on the first ResourceManager access and reused after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null unless Culture is set, in which case it is the culture used for lookups.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PingDeli.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
