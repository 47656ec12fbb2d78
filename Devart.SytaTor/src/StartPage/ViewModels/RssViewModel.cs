/*
 * Rotates news-feed headlines on the start page. An 8-second WinForms timer starts a background
 * load of the feed. When the load completes, NextRss shows the next headline and restarts the
 * timer, so later ticks advance one item every 8 seconds. The Next and Prev commands step by hand
 * with wraparound. After a load that found items, the feed is not downloaded again. A failed load
 * sets the list to null, which stops further loads. Dispose stops the timer, and the null timer
 * then marks the object as disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.ServiceModel.Syndication;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;

namespace Devart.SytaTor.StartPage.ViewModels
{
    using Devart.Shell.Common;

    internal class RssViewModel : ViewModelBase, IDisposable
    {
        #region Fields
        private const string DevartRss = "https://www.news-feed.example/rss";

        /// <summary>
        /// The news feed address: the appSettings key "NewsFeed", else DevartRss.
        /// </summary>
        internal static string FeedAddress = System.Configuration.ConfigurationManager.AppSettings["NewsFeed"] ?? DevartRss;

        /// <summary>
        /// The initial capacity is only a hint. LoadRss replaces the whole list, and null records a
        /// failed load.
        /// </summary>
        private List<SyndicationItem> rssList = new List<SyndicationItem>(10);
        /// <summary>
        /// Starts at -1 so the first NextRss shows item 0.
        /// </summary>
        private int currentRssIndex = -1;

        private string rssString;
        private string rssUrl;
        private string rssContent;

        /// <summary>
        /// The WinForms timer raises Tick on the UI thread. Its null value doubles as the disposed
        /// flag checked by IsDisposed.
        /// </summary>
        private Timer timer;

        private RelayCommand nextCommand;
        private RelayCommand prevCommand;

        /// <summary>
        /// DoWork runs on a pool thread. RunWorkerCompleted is raised on the creating thread's
        /// synchronization context, so NextRss updates bound properties from there.
        /// </summary>
        private BackgroundWorker rssReadWorker;
        #endregion

        #region Constructors

        public RssViewModel()
        {
            this.rssReadWorker = new BackgroundWorker();
            this.rssReadWorker.DoWork += this.rssReadWorker_DoWork;
            this.rssReadWorker.RunWorkerCompleted += this.rssReadWorker_RunWorkerCompleted;

            this.timer = new Timer();
            this.timer.Interval = 8000; // 8 sec
            this.timer.Tick += this.timer_Tick;
            this.timer.Start();
        }

        #endregion

        public ICommand NextCommand
        {
            get
            {
                if (this.nextCommand == null)
                {
                    this.nextCommand = new RelayCommand(this.NextRss);
                }

                return this.nextCommand;
            }
        }

        public ICommand PrevCommand
        {
            get
            {
                if (this.prevCommand == null)
                {
                    this.prevCommand = new RelayCommand(this.PrevRss);
                }

                return this.prevCommand;
            }
        }

        /// <summary>
        /// Assigned by the owner and only exposed here for binding.
        /// </summary>
        public ICommand RequestNavigate { get; set; }

        public string RssString
        {
            get
            {
                return this.rssString;
            }

            set
            {
                if (this.rssString != value)
                {
                    this.rssString = value;
                    this.OnPropertyChanged("RssString");
                }
            }
        }

        public string RssSummary
        {
            get
            {
                return this.rssContent;
            }

            set
            {
                if (this.rssContent != value)
                {
                    this.rssContent = value;
                    this.OnPropertyChanged("RssSummary");
                }
            }
        }

        public string RssUrl
        {
            get
            {
                return this.rssUrl;
            }

            set
            {
                if (this.rssUrl != value)
                {
                    this.rssUrl = value;
                    this.OnPropertyChanged("RssUrl");
                }
            }
        }

        /// <summary>
        /// Only the timer is released. A load already running still completes, and NextRss then
        /// returns early because IsDisposed is true.
        /// </summary>
        public void Dispose()
        {
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer.Dispose();
                this.timer = null;
            }
        }

        private bool IsDisposed()
        {
            return this.timer == null;
        }

        private void NextRss()
        {
            if (this.IsDisposed())
            {
                return;
            }

            // With no items, or after a failed load, the timer is restarted so a later tick can
            // start another load; timer_Tick itself returns early when the list is null.
            if ((this.rssList == null) || (this.rssList.Count == 0))
            {
                if ((this.timer != null) && !this.timer.Enabled)
                {
                    this.timer.Start();
                }

                return;
            }

            // Stopping before the step and starting after it gives a manual step a full fresh
            // interval.
            if (this.timer != null)
            {
                this.timer.Stop();
            }

            // Example: with 3 items, index 2 goes to 3 and wraps to 0.
            this.currentRssIndex++;
            if (this.currentRssIndex >= this.rssList.Count)
            {
                this.currentRssIndex = 0;
            }

            // LoadRss keeps only items with a title and at least one link, so the first link is
            // normally there.
            if ((this.rssList[this.currentRssIndex].Links != null) && (this.rssList[this.currentRssIndex].Links.Count > 0))
            {
                this.RssUrl = this.rssList[this.currentRssIndex].Links[0].Uri.ToString();
            }

            this.RssString = this.rssList[this.currentRssIndex].Title.Text;

            if (this.timer != null)
            {
                this.timer.Start();
            }
        }

        private void PrevRss()
        {
            if (this.IsDisposed())
            {
                return;
            }

            if ((this.rssList == null) || (this.rssList.Count == 0))
            {
                if ((this.timer != null) && !this.timer.Enabled)
                {
                    this.timer.Start();
                }

                return;
            }

            if (this.timer != null)
            {
                this.timer.Stop();
            }

            // Example: from 0, or from the initial -1, the index goes negative and wraps to the
            // last item, Count - 1.
            this.currentRssIndex--;
            if (this.currentRssIndex < 0)
            {
                this.currentRssIndex = this.rssList.Count - 1;
            }

            if ((this.rssList[this.currentRssIndex].Links != null) && (this.rssList[this.currentRssIndex].Links.Count > 0))
            {
                this.RssUrl = this.rssList[this.currentRssIndex].Links[0].Uri.ToString();
            }

            this.RssString = this.rssList[this.currentRssIndex].Title.Text;

            if (this.timer != null)
            {
                this.timer.Start();
            }
        }

        private void LoadRss()
        {
            // Returns for a failed load (null) or a list that already has items; an empty feed
            // leaves an empty list, so the next tick downloads again.
            if ((this.rssList == null) || (this.rssList.Count != 0))
            {
                return;
            }

            // Filled aside and set at the end, so the UI thread never reads a list being filled.
            List<SyndicationItem> loaded = new List<SyndicationItem>(10);
            XmlReader reader = null;
            try
            {
                // The feed is read through DateTimeFixReader so that nonstandard date text does
                // not stop the whole feed from loading.
                reader = new DateTimeFixReader(FeedAddress);
                var feed = SyndicationFeed.Load(reader);
                foreach (var item in feed.Items)
                {
                    // Items without a title or links are dropped, so NextRss and PrevRss can read
                    // Title.Text and Links[0] directly.
                    if ((item.Title != null) && (item.Links != null) && (item.Links.Count > 0))
                    {
                        loaded.Add(item);
                    }
                }

                this.rssList = loaded;
            }
            catch
            {
                // Any failure, network or parse, sets null and thereby turns off further loads and
                // timer restarts from ticks.
                this.rssList = null;
            }
            finally
            {
                reader?.Close();
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (this.timer != null)
            {
                // Each tick stops the timer, and NextRss restarts it after the worker completes,
                // so ticks never queue up loads.
                this.timer.Stop();
            }

            if (this.rssList == null)
            {
                return;
            }

            // RunWorkerAsync throws if the worker is still busy, hence the check.
            if (!this.rssReadWorker.IsBusy)
            {
                this.rssReadWorker.RunWorkerAsync();
            }
        }

        private void rssReadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.NextRss();
        }

        private void rssReadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.LoadRss();
        }

        #region Inner classes

        /// <summary>
        /// Rewrites the text of unqualified lastBuildDate and pubDate elements into RFC 1123 format
        /// ("R"). Date text that DateTime.TryParse rejects becomes the current time. This applies
        /// when the consumer reads such elements through ReadStartElement and ReadString; other
        /// reads pass through unchanged.
        /// </summary>
        private class DateTimeFixReader : XmlTextReader
        {
            private bool readingDate;

            public DateTimeFixReader(string inputUri)
                : base(inputUri)
            {
                // A null resolver keeps the reader from fetching external resources referenced by
                // the feed.
                this.XmlResolver = null;
            }

            public override void ReadStartElement()
            {
                // Only elements in no namespace are matched, and their local names are compared
                // ignoring case.
                if (string.Equals(this.NamespaceURI, string.Empty, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (string.Equals(this.LocalName, "lastBuildDate", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(this.LocalName, "pubDate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.readingDate = true;
                    }
                }

                base.ReadStartElement();
            }

            public override void ReadEndElement()
            {
                if (this.readingDate)
                {
                    this.readingDate = false;
                }

                base.ReadEndElement();
            }

            public override string ReadString()
            {
                if (this.readingDate)
                {
                    DateTime dateTime;
                    // TryParse uses the current culture, and the parsed value is then converted to
                    // UTC below.
                    if (!DateTime.TryParse(base.ReadString(), out dateTime))
                    {
                        dateTime = DateTime.Now;
                    }

                    // "R" with the invariant culture always yields the fixed English RFC 1123
                    // pattern with a GMT suffix.
                    return dateTime.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture);
                }

                return base.ReadString();
            }
        }
        #endregion
    }
}
