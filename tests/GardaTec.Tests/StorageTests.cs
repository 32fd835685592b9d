/*
 * Checks how settings.cfg and bookmarks.cfg are read and written. Missing files fall back to
 * defaults, and malformed lines are skipped. Values keep every character after the first
 * separator.
 */
using System.Collections.Generic;
using System.IO;
using GardaTec;
using Xunit;

namespace GardaTec.Tests
{
    public class StorageTests
    {
        [Fact]
        public void SettingsFileRules()
        {
            File.Delete(BrowserSettings.GetSettingsPath());
            var defaults = BrowserSettings.Load();
            Assert.Equal(new object[] { "light", "Silent Stealth", "Personal", true, true, true, "about:home", "" },
                new object[] { defaults.Theme, defaults.SearchEngine, defaults.WorkspaceProfile, defaults.DntEnabled, defaults.SecGpcEnabled, defaults.AdblockEnabled, defaults.HomeUrl, defaults.DownloadFolder });

            // HomeUrl splits at its first '=' and keeps its query string. The later empty HomeUrl,
            // the unknown key and the line without '=' all leave the loaded values unchanged. The
            // test expects lowercase true to leave DntEnabled false.
            File.WriteAllLines(BrowserSettings.GetSettingsPath(), new[] { "HomeUrl=https://start.example/?a=1&b=2", "Unknown=1", "no separator", "DntEnabled=true", "SecGpcEnabled=False", "HomeUrl=" });
            var loaded = BrowserSettings.Load();
            Assert.Equal("https://start.example/?a=1&b=2", loaded.HomeUrl);
            Assert.False(loaded.DntEnabled);
            Assert.False(loaded.SecGpcEnabled);
            // AdblockEnabled is absent from the file, so it keeps its default of true.
            Assert.True(loaded.AdblockEnabled);

            loaded.Save();
            Assert.Contains("DntEnabled=False", File.ReadAllLines(BrowserSettings.GetSettingsPath()));
            Assert.Equal("https://start.example/?a=1&b=2", BrowserSettings.Load().HomeUrl);
        }

        [Fact]
        public void BookmarksFileRules()
        {
            // Splitting at the first '|' keeps the URL's own '|'. The separator-less line and the
            // blank line yield no items.
            File.WriteAllLines(BookmarkStore.GetPath(), new[] { "Search|https://find.example/?q=a|b", "no separator", "" });
            var items = BookmarkStore.Load();
            Assert.Single(items);
            Assert.Equal("https://find.example/?q=a|b", items[0].Url);

            // A '|' in a title is saved as '-', so the line splits back into the same title and
            // URL.
            BookmarkStore.Save(new List<BookmarkItem> { new BookmarkItem { Title = "A|B", Url = "https://ab.example/" } });
            Assert.Equal(new[] { "A-B|https://ab.example/" }, File.ReadAllLines(BookmarkStore.GetPath()));
        }
    }
}
