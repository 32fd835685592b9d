/*
 * Keeps a list of title and address bookmarks in a plain text file, one entry per line with a '|'
 * between title and address. The file sits in the folder that BrowserSettings.GetConfigDirectory
 * creates on demand. Load reads that file. When the file is absent, as on first run, Load writes
 * four default entries through Save and returns them. Save rewrites the whole file from the list
 * it is given, so callers must pass the complete list every time.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace GardaTec
{
    public class BookmarkItem
    {
        public string Title;
        public string Url;
    }

    public static class BookmarkStore
    {
        public static string GetPath()
        {
            return Path.Combine(BrowserSettings.GetConfigDirectory(), "bookmarks.cfg");
        }

        /// <summary>
        /// Any exception is swallowed. The result is then the entries parsed before the failure,
        /// possibly an empty list, but never null.
        /// </summary>
        public static List<BookmarkItem> Load()
        {
            List<BookmarkItem> bookmarks = new List<BookmarkItem>();
            try
            {
                string path = GetPath();
                if (!File.Exists(path))
                {
                    bookmarks.Add(new BookmarkItem { Title = "Home Portal", Url = "https://portal.vendor.example/" });
                    bookmarks.Add(new BookmarkItem { Title = "Example Labs", Url = "https://vendor.example/" });
                    bookmarks.Add(new BookmarkItem { Title = "DuckDuckGo Privacy Search", Url = "https://duckduckgo.com/" });
                    bookmarks.Add(new BookmarkItem { Title = "Brave Search", Url = "https://search.brave.com/" });
                    // Save's result is ignored here. If the defaults cannot be written they are
                    // still returned, and the next Load will try to create them again.
                    Save(bookmarks);
                    return bookmarks;
                }

                string[] lines = File.ReadAllLines(path);
                foreach (string line in lines)
                {
                    // Lines without a '|' are skipped. The split is at the first '|', so 'A|b|c'
                    // gives the title 'A' and the address 'b|c'.
                    if (!string.IsNullOrEmpty(line) && line.Contains("|"))
                    {
                        int idx = line.IndexOf('|');
                        bookmarks.Add(new BookmarkItem
                        {
                            Title = line.Substring(0, idx).Trim(),
                            Url = line.Substring(idx + 1).Trim()
                        });
                    }
                }
            }
            catch { }
            return bookmarks;
        }

        /// <summary>
        /// Returns false when the file could not be written, so the caller can say so.
        /// </summary>
        public static bool Save(List<BookmarkItem> items)
        {
            try
            {
                List<string> lines = new List<string>();
                foreach (BookmarkItem item in items)
                {
                    // A '|' in a title would move the split point on reload, so it becomes '-'; a
                    // null Title throws here and the save fails.
                    lines.Add(item.Title.Replace("|", "-") + "|" + item.Url);
                }
                // The file is replaced whole. An empty list leaves an empty file, which Load reads
                // as no bookmarks rather than restoring the defaults.
                File.WriteAllLines(GetPath(), lines.ToArray());
                return true;
            }
            catch { return false; }
        }
    }
}
