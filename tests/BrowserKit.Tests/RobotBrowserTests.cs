using System;
using System.IO;
using BrowserKit;
using Xunit;

namespace BrowserKit.Tests
{
    public class RobotBrowserTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("browserkit").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Page(string name, string html)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, html);
            return path;
        }

        RobotBrowser Open(string url)
        {
            var browser = new RobotBrowser();
            browser.InitializeWorkingSpace(url);
            Assert.True(browser.LoadFinished());
            return browser;
        }

        [Fact]
        public void OpensPageAndReadsTitleAndHtml()
        {
            string html = "<html><head><title>Café</title></head><body>日本</body></html>";
            var browser = Open("file://" + Page("a.html", html));

            Assert.Equal("Café", browser.GetTitle());
            Assert.Equal(html, browser.GetHtml());
        }
    }
}
