/*
 * Integration tests for RobotBrowser write small HTML pages into a temporary directory, open them
 * through Open, and check titles, HTML, history, clicks, the cursor and settings. xUnit builds a
 * new instance for each test, so each test gets its own directory from the field initializer, and
 * Dispose deletes it afterwards. Open requires LoadFinished to be true straight after
 * InitializeWorkingSpace. Later LoadFinished calls after navigation are made without checking
 * their result.
 */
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

        /// <summary>
        /// Writes html under name inside the test directory and returns the full path, which
        /// callers use as the page URL.
        /// </summary>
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
            // The non-ASCII characters in the title and body check that text comes back unchanged,
            // and GetHtml must return the file's markup exactly.
            string html = "<html><head><title>Café</title></head><body>日本</body></html>";
            var browser = Open("file://" + Page("a.html", html));

            Assert.Equal("Café", browser.GetTitle());
            Assert.Equal(html, browser.GetHtml());
        }

        [Fact]
        public void NavigatesCancelsAndRefreshes()
        {
            string b = Page("b.html", "<title>B</title>");
            var browser = Open(Page("a.html", "<title>A</title>"));

            browser.SetURL(b);
            Assert.True(browser.LoadFinished());
            Assert.Equal("B", browser.GetTitle());

            browser.SetURL(Page("c.html", "<title>C</title>"));
            // The title staying B after CancelLoad shows that the cancelled navigation to C never
            // replaced the current page.
            browser.CancelLoad();
            browser.LoadFinished();
            Assert.Equal("B", browser.GetTitle());

            // Rewriting b.html on disk and refreshing must give B2, so Refresh reloads the file
            // instead of keeping the old page.
            File.WriteAllText(b, "<title>B2</title>");
            browser.Refresh();
            browser.LoadFinished();
            Assert.Equal("B2", browser.GetTitle());
        }

        [Fact]
        public void GoesBackAndForwardThroughHistory()
        {
            var browser = Open(Page("a.html", "<title>A</title>"));
            browser.SetURL(Page("b.html", "<title>B</title>"));
            browser.LoadFinished();
            browser.SetURL(Page("c.html", "<title>C</title>"));
            browser.LoadFinished();
            // History is A, B, C with C current: two steps back reach A, and nothing lies ahead.
            Assert.True(browser.CanGoBack(2));
            Assert.False(browser.CanGoForward(1));

            Assert.True(browser.GoBack());
            browser.LoadFinished();
            Assert.Equal("B", browser.GetTitle());
            Assert.True(browser.GoBack());
            browser.LoadFinished();
            Assert.Equal("A", browser.GetTitle());
            // Now at A, no step back remains, and B and C lie two steps ahead.
            Assert.False(browser.CanGoBack(1));
            Assert.True(browser.CanGoForward(2));

            Assert.True(browser.GoForward());
            browser.LoadFinished();
            Assert.Equal("B", browser.GetTitle());
            // Back at B, only C remains ahead, so one step forward is possible but two are not.
            Assert.True(browser.CanGoForward(1));
            Assert.False(browser.CanGoForward(2));
        }

        [Theory]
        [InlineData("id")]
        [InlineData("name")]
        [InlineData("class")]
        [InlineData("text")]
        public void ClicksElementAndFollowsItsLink(string by)
        {
            Page("to-id.html", "<title>by id</title>");
            Page("to-name.html", "<title>by name</title>");
            Page("to-class.html", "<title>by class</title>");
            Page("to-text.html", "<title>by text</title>");
            // Each link leads to a page titled "by " plus the lookup kind, so the final title
            // shows which element the click followed. The class value "big go" checks matching one
            // class among several, and "Über" checks non-ASCII text.
            var browser = Open(Page("links.html", "<p id=\"plain\">x</p><a id=\"go\" href=\"to-id.html\">One</a>"
                + "<a name=\"go\" href=\"to-name.html\">Two</a><a class=\"big go\" href=\"to-class.html\">Three</a>"
                + "<a href=\"to-text.html\">Über</a>"));

            bool clicked = by == "id" ? browser.ClickElementById("go")
                : by == "name" ? browser.ClickElementByName("go")
                : by == "class" ? browser.ClickElementsByClass("go")
                : browser.ClickElementByText("Über");

            Assert.True(clicked);
            browser.LoadFinished();
            Assert.Equal("by " + by, browser.GetTitle());
        }

        [Fact]
        public void FillsField()
        {
            var browser = Open(Page("form.html", "<input id=\"q\" type=\"text\">"));

            browser.SetElementTextById("q", "hello");

            // The filled text appears in GetHtml as a value attribute placed after id.
            Assert.Equal("<input id=\"q\" value=\"hello\" type=\"text\">", browser.GetHtml());
        }

        [Fact]
        public unsafe void MovesCursorAndClicksAtPoints()
        {
            var browser = Open(Page("a.html", "<title>A</title>"));
            int x, y;

            browser.SetCursorPosition(10, 20);
            browser.GetCursorPosition(&x, &y);
            Assert.Equal((10, 20), (x, y));
            Assert.True(browser.Click());

            // A point with x 2000 gives false, and a plain Click right after it also gives false,
            // while the point (1023, 767) succeeds.
            Assert.False(browser.ClickElementByPoint(2000, 20));
            Assert.False(browser.Click());
            Assert.True(browser.ClickElementByPoint(1023, 767));
        }

        [Fact]
        public void BackForwardSettingTurnsHistoryOffAndOn()
        {
            var browser = Open(Page("a.html", "<title>A</title>"));
            browser.SetURL(Page("b.html", "<title>B</title>"));
            browser.LoadFinished();

            // Turning the setting off hides the existing step back to A, and turning it on again
            // restores it, so the history itself is kept.
            browser.SetEnableBackForward(false);
            Assert.False(browser.CanGoBack(1));
            Assert.False(browser.GoBack());

            browser.SetEnableBackForward(true);
            Assert.True(browser.CanGoBack(1));
            Assert.True(browser.GoBack());
        }

        [Fact]
        public void CloseEmptiesPageAndStopsLoading()
        {
            var browser = Open(Page("a.html", "<title>A</title>"));

            browser.Close();

            // After Close, reads give empty strings and LoadFinished gives false instead of
            // throwing.
            Assert.Equal("", browser.GetHtml());
            Assert.Equal("", browser.GetTitle());
            Assert.False(browser.LoadFinished());
        }

        [Fact]
        public void BeforeInitializingGivesEmptyAndFalse()
        {
            // InitializeWorkingSpace is never called, so no native frame exists, and every read
            // and click must still return empty or false.
            var browser = new RobotBrowser();

            Assert.Equal("", browser.GetHtml());
            Assert.Equal("", browser.GetTitle());
            Assert.False(browser.LoadFinished());
            Assert.False(browser.ClickElementById("a"));
            Assert.False(browser.ClickElementByName("a"));
            Assert.False(browser.ClickElementsByClass("a"));
            Assert.False(browser.ClickElementByText("a"));
            Assert.False(browser.ClickElementByPoint(1, 1));
        }

        [Fact]
        public void MissingElementsGiveFalse()
        {
            // Every attribute is "ab" and the text is "abc", so the lookups for "a" and for the
            // text "ab" must fail: matching is on whole values, not prefixes.
            var browser = Open(Page("a.html", "<a id=\"ab\" name=\"ab\" class=\"ab\">abc</a>"));

            Assert.False(browser.ClickElementById("a"));
            Assert.False(browser.ClickElementByName("a"));
            Assert.False(browser.ClickElementsByClass("a"));
            Assert.False(browser.ClickElementByText("ab"));
        }

        [Fact]
        public void UnreadablePageGivesEmptyHtml()
        {
            // No file exists at this path, yet Open still expects LoadFinished to be true, and the
            // HTML comes back empty.
            Assert.Equal("", Open(Path.Combine(dir, "missing.html")).GetHtml());
        }
    }
}
