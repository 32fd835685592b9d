using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GardaTec.Tests
{
    /// <summary>
    /// Jobs that need a web engine, run on the stand-in from stubs/ (MONO_BROWSER_ENGINE=webkit).
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Types the text into the address bar and presses Go, as a user submitting it would.
        /// </summary>
        static void Submit(BrowserForm form, string text)
        {
            Ui.Get<TextBox>(form, "addressBar").Text = text;
            Ui.Click(form, "btnGo");
        }

        [Fact]
        public void AHostTypedInTheAddressBarIsNavigated()
        {
            using (var form = Ui.Browser())
            {
                Submit(form, "example.com");
                Assert.Equal("https://example.com/", Ui.Page(form).Url.ToString());
                Assert.Equal("https://example.com/", Ui.Get<TextBox>(form, "addressBar").Text);
                Assert.Equal("GardaTec", Ui.Get<TabControl>(form, "tabControl").SelectedTab.Text);
                Assert.Equal("Ready — GardaTec", Ui.Get<ToolStripStatusLabel>(form, "statusLabel").Text);

                // Each tab keeps its own address. Switching back to the first tab puts its page's
                // address into the bar again.
                Ui.Click(form, "btnNewTab");
                Assert.Equal("about:home", Ui.Get<TextBox>(form, "addressBar").Text);
                Ui.Get<TabControl>(form, "tabControl").SelectedIndex = 0;
                Assert.Equal("https://example.com/", Ui.Get<TextBox>(form, "addressBar").Text);
            }
        }

        [Fact]
        public void SearchGoesToTheChosenEngineFromTheAddressBarAndTheDashboard()
        {
            using (var form = Ui.Browser())
            {
                // Text with a space is searched rather than opened as a host. The space is encoded
                // as %20, and the default engine's query adds engine=silent.
                Submit(form, "1.5 kg");
                Assert.Equal("https://search.example/search.php?q=1.5%20kg&engine=silent", Ui.Page(form).Url.AbsoluteUri);

                Ui.Get<ComboBox>(form, "engineCombo").SelectedItem = "DuckDuckGo";
                form.NavigateCurrent("silent-search://privacy");
                Assert.Equal("https://duckduckgo.com/?q=privacy", Ui.Page(form).Url.AbsoluteUri);
            }
        }

        [Fact]
        public void AZipLinkIsSavedIntoTheDownloadFolderWithoutOverwriting()
        {
            string folder = Ui.TempFolder();
            // Every request gets the same body, and any path containing missing gets status 404.
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18731/");
            listener.Start();
            var server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives. Stop in the finally makes it
                        // throw HttpListenerException, which ends the loop, and IsBackground keeps
                        // the thread from holding the process open.
                        var context = listener.GetContext();
                        if (context.Request.Url.AbsolutePath.Contains("missing")) context.Response.StatusCode = 404;
                        byte[] body = Encoding.ASCII.GetBytes("PK-archive");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
            }) { IsBackground = true };
            server.Start();
            try
            {
                using (var form = Ui.Browser("DownloadFolder=" + folder))
                {
                    Submit(form, "example.com");
                    // Three dialogs are answered OK, and their captions are gathered in order in
                    // shown.
                    var shown = Ui.WhenOpen("OK", "OK", "OK");
                    form.NavigateCurrent("http://127.0.0.1:18731/files/tools.zip");
                    // The same link a second time is saved as tools (1).zip, leaving the first
                    // copy in place.
                    form.NavigateCurrent("http://127.0.0.1:18731/files/tools.zip");
                    // The 404 on this file brings up a Download Notice dialog instead of the
                    // download one.
                    form.NavigateCurrent("http://127.0.0.1:18731/files/missing.zip");

                    Assert.Equal(new[] { "GardaTec Download", "GardaTec Download", "Download Notice" }, shown);
                    Assert.Equal("PK-archive", File.ReadAllText(Path.Combine(folder, "tools.zip")));
                    Assert.Equal("PK-archive", File.ReadAllText(Path.Combine(folder, "tools (1).zip")));
                    // Download links don't move the tab: it stays on the page opened before them.
                    Assert.Equal("https://example.com/", Ui.Page(form).Url.ToString());
                    Assert.Equal("https://example.com/", Ui.Get<TextBox>(form, "addressBar").Text);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void BackForwardHomeAndReloadOnTheDashboard()
        {
            using (var form = Ui.Browser())
            {
                Submit(form, "https://one.example/");
                Submit(form, "https://two.example/");
                // Back goes to one.example. Forward then returns to two.example, the last page, so
                // nothing is left ahead of it.
                Ui.Click(form, "btnBack");
                Assert.Equal("https://one.example/", Ui.Get<TextBox>(form, "addressBar").Text);
                Ui.Click(form, "btnForward");
                Assert.Equal("https://two.example/", Ui.Page(form).Url.ToString());
                Assert.False(Ui.Page(form).CanGoForward);

                Ui.Click(form, "btnHome");
                Assert.Equal("about:home", Ui.Get<TextBox>(form, "addressBar").Text);
                // The page HTML is replaced by hand. Refresh then shows the dashboard again, with
                // its Browse Without Footprints text, instead of the replaced HTML.
                Ui.Page(form).DocumentText = "<html></html>";
                Ui.Click(form, "btnRefresh");
                Assert.Contains("Browse Without Footprints", Ui.Page(form).DocumentText);
            }
        }

        [Fact]
        public void TheDashboardShowsBookmarksAndWorkspaceAndLongTitlesAreCut()
        {
            using (var form = Ui.Browser("WorkspaceProfile=Research"))
            {
                // Started in the Research workspace, the dashboard lists each bookmark as its
                // title followed by its address in a span, and names the workspace in capitals.
                string html = Ui.Page(form).DocumentText;
                Assert.Contains("Brave Search<span>https://search.brave.com/</span>", html);
                Assert.Contains("RESEARCH WORKSPACE", html);

                // Titles longer than 20 characters are cut. A very long page title indeed keeps
                // its first 20 characters, A very long page tit, and gets ... appended.
                Ui.Page(form).DocumentText = "<html><head><title>A very long page title indeed</title></head></html>";
                Assert.Equal("A very long page tit...", Ui.Get<TabControl>(form, "tabControl").SelectedTab.Text);
            }
        }

        [Fact]
        public void BookmarksDialogOpensTheChosenBookmarkInTheTab()
        {
            using (var form = Ui.Browser())
            {
                Ui.WhenOpen(new Action<BookmarksForm>(d =>
                {
                    // Index 1 is the second default bookmark, and its address is what the tab
                    // opens.
                    Ui.Get<ListBox>(d, "lst").SelectedIndex = 1;
                    Ui.Button(d, "Open in Tab").PerformClick();
                }));
                Ui.Click(form, "btnBookmarks");
                Assert.Equal("https://vendor.example/", Ui.Page(form).Url.ToString());
            }
        }
    }
}
