/*
 * Drives the browser window through its named controls and checks what the start, the toolbar, the
 * settings and bookmarks dialogs and the tab buttons change, both on screen and in the saved
 * files. Each test builds a fresh window with Ui.Browser and disposes of it at the end. Dialogs
 * are answered by a handler passed to Ui.WhenOpen, which is set up before the click that opens
 * them. Afterwards the test reads the stored settings and bookmarks back to see what was kept.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GardaTec;
using Xunit;

namespace GardaTec.Tests
{
    public class BrowserTests
    {
        [Fact]
        public void StartOpensOneHomeTabAndSeedsTheDefaultBookmarks()
        {
            using (var form = Ui.Browser())
            {
                Assert.Single(Ui.Get<TabControl>(form, "tabControl").TabPages);
                Assert.Equal("about:home", Ui.Get<TextBox>(form, "addressBar").Text);
                Assert.Equal("DNT: 1 | SEC-GPC: 1 | PERSONAL | ZERO-TELEMETRY (x64)", Ui.Get<ToolStripStatusLabel>(form, "privacyLabel").Text);
                // The defaults are seeded as four lines. The bookmark test below relies on that
                // count when it expects its new page at index 4.
                Assert.Equal(4, File.ReadAllLines(BookmarkStore.GetPath()).Length);
            }
        }

        [Fact]
        public void ToolbarChangesAreSavedAndShown()
        {
            using (var form = Ui.Browser())
            {
                // Each toolbar change is saved as soon as it is made, with no separate save step,
                // so the reads below see all three.
                Ui.Get<ComboBox>(form, "workspaceCombo").SelectedItem = "Stealth";
                Ui.Get<ComboBox>(form, "engineCombo").SelectedItem = "Mojeek";
                Ui.Click(form, "btnThemeToggle");

                Assert.Contains("WorkspaceProfile=Stealth", Ui.Settings());
                Assert.Contains("SearchEngine=Mojeek", Ui.Settings());
                Assert.Contains("Theme=dark", Ui.Settings());
                Assert.Equal("Workspace switched to: Stealth", Ui.Get<ToolStripStatusLabel>(form, "statusLabel").Text);
                Assert.Contains("| STEALTH |", Ui.Get<ToolStripStatusLabel>(form, "privacyLabel").Text);
                // The toggle is labelled with the theme it would switch to, so once dark is on it
                // reads Light.
                Assert.Equal("Light", Ui.Get<Button>(form, "btnThemeToggle").Text);
                Assert.Equal(System.Drawing.Color.FromArgb(15, 22, 35), Ui.Get<Panel>(form, "topPanel").BackColor);
            }
        }

        [Fact]
        public void SettingsDialogSaveAppliesEveryFieldAndCancelChangesNothing()
        {
            using (var form = Ui.Browser())
            {
                string folder = Ui.TempFolder();
                // The dialog handler fills every field, then saves. Ui.WhenOpen is called before
                // the Settings click, because that click is what opens the dialog.
                Ui.WhenOpen(new Action<SettingsForm>(d =>
                {
                    Ui.Get<ComboBox>(d, "cmbTheme").SelectedItem = "dark";
                    Ui.Get<ComboBox>(d, "cmbEngine").SelectedItem = "Ecosia";
                    Ui.Get<ComboBox>(d, "cmbWorkspace").SelectedItem = "Research";
                    // Home text made only of spaces is saved as about:home. The folder is a fresh
                    // temporary one, so the saved path can be compared exactly.
                    Ui.Get<TextBox>(d, "txtHome").Text = "  ";
                    Ui.Get<TextBox>(d, "txtDownloads").Text = folder;
                    Ui.Get<CheckBox>(d, "chkDnt").Checked = false;
                    Ui.Get<CheckBox>(d, "chkAdblock").Checked = false;
                    Ui.Button(d, "Save & Apply").PerformClick();
                }));
                Ui.Click(form, "btnSettings");

                var saved = BrowserSettings.Load();
                // SEC-GPC stays true because its box is left untouched. DNT turned off shows as
                // DNT: 0 in the privacy label below.
                Assert.Equal(new object[] { "dark", "Ecosia", "Research", "about:home", folder, false, true, false },
                    new object[] { saved.Theme, saved.SearchEngine, saved.WorkspaceProfile, saved.HomeUrl, saved.DownloadFolder, saved.DntEnabled, saved.SecGpcEnabled, saved.AdblockEnabled });
                Assert.Equal("Ecosia", Ui.Get<ComboBox>(form, "engineCombo").SelectedItem);
                Assert.Equal("Research", Ui.Get<ComboBox>(form, "workspaceCombo").SelectedItem);
                Assert.Equal("Light", Ui.Get<Button>(form, "btnThemeToggle").Text);
                Assert.Equal("DNT: 0 | SEC-GPC: 1 | RESEARCH | ZERO-TELEMETRY (x64)", Ui.Get<ToolStripStatusLabel>(form, "privacyLabel").Text);

                // The whole settings text is kept, so the cancelled dialog can be shown to change
                // nothing at all, not even order or spacing.
                string before = Ui.Settings();
                Ui.WhenOpen(new Action<SettingsForm>(d =>
                {
                    Ui.Get<ComboBox>(d, "cmbTheme").SelectedItem = "light";
                    Ui.Get<CheckBox>(d, "chkGpc").Checked = false;
                    Ui.Button(d, "Cancel").PerformClick();
                }));
                Ui.Click(form, "btnSettings");
                Assert.Equal(before, Ui.Settings());
                // The theme stays dark even though light was picked in the cancelled dialog.
                Assert.Equal("Light", Ui.Get<Button>(form, "btnThemeToggle").Text);
            }
        }

        [Fact]
        public void BookmarksDialogAddsTheCurrentPageRefusesHomeAndRemoves()
        {
            using (var form = Ui.Browser())
            {
                // Only the address bar text is set and no page is loaded; that text is what
                // Bookmark Current stores.
                Ui.Get<TextBox>(form, "addressBar").Text = "https://news.example/";
                Ui.WhenOpen(new Action<BookmarksForm>(d =>
                {
                    Ui.Button(d, "Bookmark Current").PerformClick();
                    Ui.Button(d, "Close").PerformClick();
                }));
                Ui.Click(form, "btnBookmarks");
                // The four defaults come first, so the new entry lands at index 4.
                Assert.Equal("https://news.example/", BookmarkStore.Load()[4].Url);

                Ui.Get<TextBox>(form, "addressBar").Text = "about:home";
                Ui.WhenOpen(new Action<BookmarksForm>(d =>
                {
                    Ui.Button(d, "Bookmark Current").PerformClick();
                    // Count trace: four defaults plus the news page make five. Had about:home been
                    // taken there would be six. Removing the first entry leaves four, which shows
                    // home was refused, and the old second entry now leads.
                    Ui.Get<ListBox>(d, "lst").SelectedIndex = 0;
                    Ui.Button(d, "Remove").PerformClick();
                    Ui.Button(d, "Close").PerformClick();
                }));
                Ui.Click(form, "btnBookmarks");
                var left = BookmarkStore.Load();
                Assert.Equal(4, left.Count);
                Assert.Equal("Example Labs", left[0].Title);
            }
        }

        [Fact]
        public void TabsOpenAndCloseButTheLastOneStays()
        {
            using (var form = Ui.Browser())
            {
                var tabs = Ui.Get<TabControl>(form, "tabControl");
                // A new tab is appended and selected, giving two tabs with the new one at index 1.
                Ui.Click(form, "btnNewTab");
                Assert.Equal(2, tabs.TabPages.Count);
                Assert.Equal(1, tabs.SelectedIndex);
                Ui.Click(form, "btnCloseTab");
                Assert.Single(tabs.TabPages);
                // With one tab left, Close keeps the tab but puts the home address back, replacing
                // the typed text.
                Ui.Get<TextBox>(form, "addressBar").Text = "typed";
                Ui.Click(form, "btnCloseTab");
                Assert.Single(tabs.TabPages);
                Assert.Equal("about:home", Ui.Get<TextBox>(form, "addressBar").Text);
            }
        }
    }
}
