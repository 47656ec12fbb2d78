using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Devart.SytaTor.StartPage.ViewModels;
using Xunit;

namespace SytaTor.Tests
{
	/// <summary>
	/// The start page part that runs without WPF: the news feed. StartPageViewModel needs a WPF runtime to construct
	/// (ResourceDictionary, brushes, XAML logo), so it does not run here.
	/// </summary>
	public class StartPageTests : IDisposable
	{
		private readonly string feedFile = Path.Combine(Path.GetTempPath(), "StartPageTests-" + Guid.NewGuid().ToString("N") + ".xml");
		private readonly string savedAddress = RssViewModel.FeedAddress;
		private readonly RssViewModel rss;

		public StartPageTests()
		{
			RssViewModel.FeedAddress = feedFile;
			rss = new RssViewModel();
		}

		public void Dispose()
		{
			rss.Dispose();
			RssViewModel.FeedAddress = savedAddress;
			File.Delete(feedFile);
		}

		private void WriteFeed(string items)
		{
			File.WriteAllText(feedFile, "<rss version=\"2.0\"><channel><title>News</title><link>http://news.test/</link><description>news</description>"
				+ items + "</channel></rss>");
		}

		private static string Item(string title, string link, string date = "Tue, 05 Mar 2024 10:30:00 GMT")
		{
			return "<item>" + (title == null ? "" : "<title>" + title + "</title>") + (link == null ? "" : "<link>" + link + "</link>")
				+ "<pubDate>" + date + "</pubDate></item>";
		}

		/// <summary>What the background worker runs when the timer ticks.</summary>
		private void Load()
		{
			typeof(RssViewModel).GetMethod("LoadRss", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(rss, null);
		}

		[Fact]
		public void FeedLoadsAndRotatesWithWrapAround()
		{
			WriteFeed(Item("First", "http://news.test/1") + Item("Second", "http://news.test/2") + Item("Third", "http://news.test/3"));
			Load();
			rss.NextCommand.Execute(null);
			Assert.Equal("First", rss.RssString);
			Assert.Equal("http://news.test/1", rss.RssUrl);
			rss.PrevCommand.Execute(null);
			Assert.Equal("Third", rss.RssString);
			Assert.Equal("http://news.test/3", rss.RssUrl);
			rss.NextCommand.Execute(null);
			Assert.Equal("First", rss.RssString);
		}

		[Fact]
		public void ItemsWithoutTitleOrLinkAreLeftOut()
		{
			WriteFeed(Item("First", "http://news.test/1") + Item("No link", null) + Item(null, "http://news.test/untitled") + Item("Last", "http://news.test/4"));
			Load();
			rss.NextCommand.Execute(null);
			rss.NextCommand.Execute(null);
			Assert.Equal("Last", rss.RssString);
			rss.NextCommand.Execute(null);
			Assert.Equal("First", rss.RssString);
		}

		[Fact]
		public void FailedLoadDisablesTheFeed()
		{
			Load();
			WriteFeed(Item("First", "http://news.test/1"));
			Load();
			rss.NextCommand.Execute(null);
			Assert.Null(rss.RssString);
		}

		[Fact]
		public void DateTimeFixReaderRewritesNonRfcDates()
		{
			WriteFeed(Item("Dated", "http://news.test/1", "2024-03-05T10:30:00Z"));
			Type readerType = typeof(RssViewModel).GetNestedType("DateTimeFixReader", BindingFlags.NonPublic);
			using (XmlReader reader = (XmlReader)Activator.CreateInstance(readerType, feedFile))
			{
				reader.ReadToFollowing("pubDate");
				reader.ReadStartElement();
				Assert.Equal("Tue, 05 Mar 2024 10:30:00 GMT", reader.ReadString());
			}
		}

		[Fact]
		public void CommandNameDropsAccessKeys()
		{
			CommandViewModel command = new CommandViewModel { Name = "&Open Project" };
			Assert.Equal("Open Project", command.Name);
		}
	}
}
